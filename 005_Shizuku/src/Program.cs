using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Shizuku.Controllers;
using Shizuku.Models;

namespace Shizuku
{
    /// <summary>
    /// The emulator's start. Settings are "name=value" arguments, each with a default:
    /// start=yyyy-MM-dd (today), rate=60 (simulated seconds per real second), speed=on (off: as fast
    /// as it can), ip=127.0.0.1 (written to ExclusivePort.csv), backup=FILE (where a backup is saved;
    /// Shizuku.backup beside the executable), resume=FILE (a backup to resume from).
    /// </summary>
    class Program
    {
        const uint BUILDING_ID = 1;
        const double TIME_STEP = 60;    // [s]

        static void Main(string[] args)
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Dictionary<string, string> settings = new Dictionary<string, string>
            {
                { "start", DateTime.Today.ToString("yyyy-MM-dd") }, { "rate", "60" }, { "speed", "on" },
                { "ip", "127.0.0.1" }, { "backup", Path.Combine(dir, "Shizuku.backup") }, { "resume", "" },
            };
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq < 0 || !settings.ContainsKey(arg.Substring(0, eq)))
                {
                    Console.WriteLine("Unknown setting \"" + arg + "\"; settings are " + string.Join(", ", settings.Keys) + " (name=value).");
                    return;
                }
                settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }

            // The served building, and a reference stepped on the same clock under the controllers'
            // default settings, never served, against which the reduction rates are reckoned.
            Building building, reference;
            SystemController systemController;
            BuildingController buildingController, referenceController;
            double[] sums;  // since the start: energy and dissatisfied of the building, then of the reference
            if (settings["resume"] != "")
            {
                object[] state;
                using (FileStream fs = File.OpenRead(settings["resume"]))
                    state = (object[])new BinaryFormatter().Deserialize(fs);
                building = (Building)state[0];
                systemController = (SystemController)state[1];
                buildingController = (BuildingController)state[2];
                reference = (Building)state[3];
                referenceController = (BuildingController)state[4];
                sums = (double[])state[5];
                systemController.MakeBackup = false;    // the saved flag asked for this backup
                Console.WriteLine("Resumed from " + settings["resume"] + " at " + building.Now);
            }
            else
            {
                DateTime start = DateTime.ParseExact(settings["start"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                building = new Building(BUILDING_ID, TIME_STEP, start);
                reference = new Building(BUILDING_ID, TIME_STEP, start);
                systemController = new SystemController(building.ID, uint.Parse(settings["rate"]), settings["speed"] != "off");
                buildingController = new BuildingController(building);
                referenceController = new BuildingController(reference);
                sums = new double[4];
            }

            systemController.Initialize(building);
            buildingController.Initialize(building);
            referenceController.Initialize(reference);
            // The controllers start from their buildings' present readings, and the devices hold
            // them from the first request on.
            buildingController.UpdateMeasuredVariables(building);
            referenceController.UpdateMeasuredVariables(reference);
            Dictionary<uint, int> portList = new Dictionary<uint, int>();
            systemController.StartService(building, ref portList);
            buildingController.StartService(building, ref portList);

            // The tools read the devices' addresses from here: the IP, then "deviceId,port" a device.
            using (StreamWriter sw = new StreamWriter(Path.Combine(dir, "ExclusivePort.csv")))
            {
                sw.WriteLine(settings["ip"]);
                foreach (KeyValuePair<uint, int> p in portList) sw.WriteLine(p.Key + "," + p.Value);
            }
            Console.WriteLine("Serving " + portList.Count + " devices; Ctrl+C stops.");

            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                systemController.UpdateManipulatedVariables(building);
                buildingController.UpdateManipulatedVariables(building);
                referenceController.UpdateManipulatedVariables(reference);
                building.Update();
                reference.Update();
                buildingController.UpdateMeasuredVariables(building);
                referenceController.UpdateMeasuredVariables(reference);

                uint stay, dissatisfied, referenceStay, referenceDissatisfied;
                countOccupants(building, out stay, out dissatisfied);
                countOccupants(reference, out referenceStay, out referenceDissatisfied);
                systemController.StayNumber = stay;
                systemController.DissatisfiedNumber = dissatisfied;
                double energy = building.PowerConsumption, referenceEnergy = reference.PowerConsumption;
                sums[0] += energy;
                sums[1] += dissatisfied;
                sums[2] += referenceEnergy;
                sums[3] += referenceDissatisfied;
                systemController.EnergyReductionRate = reductionRate(sums[0], sums[2]);
                systemController.DissatisfiedOccupantReductionRate = reductionRate(sums[1], sums[3]);
                systemController.EnergyReductionRate_Instantaneous = reductionRate(energy, referenceEnergy);
                systemController.DissatisfiedOccupantReductionRate_Instantaneous = reductionRate(dissatisfied, referenceDissatisfied);
                systemController.UpdateMeasuredVariables(building);

                if (building.Now.Minute == 0 && building.Now.Second == 0)
                    Console.WriteLine(building.Now.ToString("yyyy/MM/dd HH:mm"));

                if (systemController.MakeBackup)
                {
                    using (FileStream fs = File.Create(settings["backup"]))
                        new BinaryFormatter().Serialize(fs, new object[] { building, systemController, buildingController, reference, referenceController, sums });
                    systemController.MakeBackup = false;
                    Console.WriteLine("Backup saved to " + settings["backup"]);
                }

                // At most AccerarationRate simulated seconds per real second while the speed is controlled.
                if (systemController.ControlCalcSpeed)
                {
                    int wait = (int)(building.TimeStep * 1000 / systemController.AccerarationRate - watch.ElapsedMilliseconds);
                    if (wait > 0) Thread.Sleep(wait);
                }
                watch.Restart();
            }
        }

        /// <summary>Occupants in the building, and those of them dissatisfied.</summary>
        static void countOccupants(Building building, out uint stay, out uint dissatisfied)
        {
            stay = dissatisfied = 0;
            foreach (ImmutableTenant tenant in building.Tenants.Tenants)
                foreach (ImmutableOccupant o in tenant.Occupants)
                {
                    if (!o.Worker.StayInOffice) continue;
                    stay++;
                    if (o.Dissatisfied) dissatisfied++;
                }
        }

        /// <summary>1 − controlled / reference; 0 while the reference is 0.</summary>
        static double reductionRate(double controlled, double reference)
        {
            return reference == 0 ? 0 : 1 - controlled / reference;
        }
    }
}
