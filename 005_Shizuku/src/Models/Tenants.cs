using System;
using Popolo.HumanBody;

namespace Shizuku.Models
{
    /// <summary>An occupant's working day: when it comes in and leaves on weekdays.</summary>
    [Serializable]
    public class Worker
    {
        public TimeSpan ArrivalTime { get; private set; }
        public TimeSpan LeavingTime { get; private set; }
        public bool StayInOffice { get; private set; }

        public Worker(TimeSpan arrival, TimeSpan leaving)
        {
            ArrivalTime = arrival;
            LeavingTime = leaving;
        }

        internal void Update(DateTime now)
        {
            StayInOffice = now.DayOfWeek != DayOfWeek.Saturday && now.DayOfWeek != DayOfWeek.Sunday
                && ArrivalTime <= now.TimeOfDay && now.TimeOfDay < LeavingTime;
        }
    }

    public interface ImmutableOccupant
    {
        /// <summary>Clothing [clo].</summary>
        double CloValue { get; }
        /// <summary>PMV of the zone it is in; 0 while out.</summary>
        double ThermalSensation { get; }
        /// <summary>|PMV| beyond 1.5: a vote of ±2 or ±3.</summary>
        bool Dissatisfied { get; }
        Zone DeskZone { get; }
        /// <summary>The zone it is in; null while out.</summary>
        Zone CurrentZone { get; }
        /// <summary>The number of the zone it is in on its floor (1, 2, ...); 0 while out.</summary>
        int StayZoneNumber { get; }
        Worker Worker { get; }
    }

    /// <summary>An office worker who sits at its desk zone while in and feels that zone's climate.</summary>
    [Serializable]
    public class Occupant : ImmutableOccupant
    {
        private const double SENSIBLE_HEAT = 0.07;          // [kW]
        private const double MOISTURE = 50e-3 / 3600;       // [kg/s]
        private const double CO2 = 0.02 / 3600;             // [m³/s]
        private const double AIR_VELOCITY = 0.1;            // still air [m/s]
        private const double METABOLIC_RATE = 1.2;          // office work [met]
        private const double DISSATISFIED_PMV = 1.5;

        private int deskZoneNumber;
        private double cloOffset;

        public double CloValue { get; private set; }
        public double ThermalSensation { get; private set; }
        public bool Dissatisfied { get { return Math.Abs(ThermalSensation) > DISSATISFIED_PMV; } }
        public Zone DeskZone { get; private set; }
        public Zone CurrentZone { get; private set; }
        public int StayZoneNumber { get { return CurrentZone == null ? 0 : deskZoneNumber; } }
        public Worker Worker { get; private set; }

        public Occupant(Zone deskZone, int deskZoneNumber, Worker worker, double cloOffset)
        {
            DeskZone = deskZone;
            this.deskZoneNumber = deskZoneNumber;
            Worker = worker;
            this.cloOffset = cloOffset;
        }

        internal void Update(DateTime now, double clothing)
        {
            CloValue = clothing + cloOffset;
            Worker.Update(now);
            CurrentZone = Worker.StayInOffice ? DeskZone : null;
            ThermalSensation = CurrentZone == null ? 0 : ThermalComfort.GetPMV(CurrentZone.Temperature, CurrentZone.MeanRadiantTemperature,
                CurrentZone.RelativeHumidity, AIR_VELOCITY, CloValue, METABOLIC_RATE);
            if (CurrentZone == null) return;
            CurrentZone.OccupantHeat += SENSIBLE_HEAT;
            CurrentZone.OccupantMoisture += MOISTURE;
            CurrentZone.OccupantCO2 += CO2;
        }
    }

    public interface ImmutableTenant
    {
        ImmutableOccupant[] Occupants { get; }
    }

    [Serializable]
    public class Tenant : ImmutableTenant
    {
        private Occupant[] occupants;
        public ImmutableOccupant[] Occupants { get { return occupants; } }

        public Tenant(Occupant[] occupants) { this.occupants = occupants; }

        internal void Update(DateTime now, double clothing)
        {
            foreach (Occupant o in occupants) o.Update(now, clothing);
        }
    }

    /// <summary>
    /// The building's twelve tenants, in floor order (floor 0: 0-1, 1: 2-3, 2: 4, 3: 5, 4: 6-8, 5: 9-10,
    /// 6: 11). The tenants of a floor share its office zones in turn, five desks a zone; each occupant's
    /// hours are drawn once from a fixed-seed generator, so runs repeat.
    /// </summary>
    [Serializable]
    public class TenantList
    {
        private static readonly int[] TENANTS_ON_FLOOR = { 2, 2, 1, 1, 3, 2, 1 };
        private const int OCCUPANTS_PER_ZONE = 5;
        private const int SEED = 1;
        private const double ARRIVAL = 8.0, ARRIVAL_SPREAD = 1.0;   // from 8:00 within an hour [h]
        private const double LEAVING = 17.5, LEAVING_SPREAD = 2.5;  // from 17:30 within 2.5 hours [h]
        private const double MAX_CLO = 1.1, MIN_CLO = 0.5, CLO_SPREAD = 0.1;
        private const double COLD_MORNING = 5, HOT_MORNING = 25;    // outdoor at 6:00 for the heaviest and lightest clothing [°C]
        private const int CLOTHING_HOUR = 6;

        private Tenant[] tenants;
        private double clothing;

        public ImmutableTenant[] Tenants { get { return tenants; } }

        public TenantList(Building building)
        {
            Random random = new Random(SEED);
            tenants = new Tenant[12];
            int t = 0;
            for (int f = 0; f < 7; f++)
            {
                // The office zones of the floor, in order; floor 0's entrance hall (AHU 4) has no desks.
                var zones = new System.Collections.Generic.List<Zone>();
                for (int a = 0; a < 4; a++) zones.AddRange(building.HeatLoadSystem.AHUZones[f][a]);
                int n = TENANTS_ON_FLOOR[f];
                for (int k = 0; k < n; k++, t++)
                {
                    var occupants = new System.Collections.Generic.List<Occupant>();
                    for (int z = k * zones.Count / n; z < (k + 1) * zones.Count / n; z++)
                        for (int i = 0; i < OCCUPANTS_PER_ZONE; i++)
                        {
                            Worker worker = new Worker(TimeSpan.FromHours(ARRIVAL + ARRIVAL_SPREAD * random.NextDouble()),
                                TimeSpan.FromHours(LEAVING + LEAVING_SPREAD * random.NextDouble()));
                            occupants.Add(new Occupant(zones[z], z + 1, worker, CLO_SPREAD * (2 * random.NextDouble() - 1)));
                        }
                    tenants[t] = new Tenant(occupants.ToArray());
                }
            }
            dressFor(building.OutdoorTemperature);
        }

        private void dressFor(double morningTemperature)
        {
            double f = Math.Max(0, Math.Min(1, (morningTemperature - COLD_MORNING) / (HOT_MORNING - COLD_MORNING)));
            clothing = MAX_CLO - f * (MAX_CLO - MIN_CLO);
        }

        /// <summary>Who is in, their clothing and sensation, and what they give off to their zones for the next step.</summary>
        public void Update(Building building)
        {
            if (building.Now.Hour == CLOTHING_HOUR && building.Now.Minute == 0) dressFor(building.OutdoorTemperature);
            foreach (Zone[][] floor in building.HeatLoadSystem.AHUZones)
                foreach (Zone[] zones in floor)
                    foreach (Zone z in zones) z.OccupantHeat = z.OccupantMoisture = z.OccupantCO2 = 0;
            foreach (Tenant tenant in tenants) tenant.Update(building.Now, clothing);
        }
    }
}
