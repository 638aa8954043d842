/*
 * Starts the installed emulator in a folder of its own and lets tests reach its BACnet devices.
 * The constructor gathers everything the process prints into Output, waits for it to announce it
 * is serving, then reads the device address table it wrote. Read and Now use a BACnet client that
 * is opened on first use. TestCommunicator reaches the same devices through the project's
 * communicator base class instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.BACnet;
using System.Text;
using System.Threading;

namespace Shizuku.Tests
{
    /// <summary>The built emulator running under Mono in a folder of its own, and the addresses it wrote.</summary>
    public sealed class Emulator : IDisposable
    {
        public readonly string Dir;
        public readonly StringBuilder Output = new StringBuilder();
        public readonly Dictionary<uint, BacnetAddress> Addresses = new Dictionary<uint, BacnetAddress>();
        readonly Process process;
        BacnetClient client;

        public Emulator(string args, string dir = null)
        {
            // With no folder given, a fresh install is made; passing one lets a later emulator
            // reuse an earlier one's files.
            Dir = dir ?? Programs.Install();
            process = Programs.Start(Path.Combine(Dir, "Shizuku.exe"), Dir, args);
            // One handler serves both streams, and the output events come on other threads, so
            // appends and later reads both lock Output.
            DataReceivedEventHandler keep = (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.OutputDataReceived += keep;
            process.ErrorDataReceived += keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // "Serving" is printed once ExclusivePort.csv is written.
            try { Wait(() => { lock (Output) return Output.ToString().Contains("Serving"); }, 120, "the emulator to start"); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + ": " + Output); }
            // The first line holds the host address; each later line is "device,port", which
            // becomes "host:port" under that device number. Add throws if a device number repeats.
            string[] lines = File.ReadAllLines(Path.Combine(Dir, "ExclusivePort.csv"));
            for (int i = 1; i < lines.Length; i++)
            {
                string[] c = lines[i].Split(',');
                Addresses.Add(uint.Parse(c[0]), new BacnetAddress(BacnetAddressTypes.IP, lines[0] + ":" + c[1]));
            }
        }

        /// <summary>A property of one of the device's objects, read with a client of the tests' own.</summary>
        public IList<BacnetValue> Read(uint device, BacnetObjectId objectId, BacnetPropertyIds property)
        {
            // The client is created on the first read and then kept for the rest of the emulator's
            // life.
            if (client == null)
            {
                client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false), 1000, 3);
                client.Start();
            }
            IList<BacnetValue> v;
            // Throws KeyNotFoundException for a device missing from the address table, and
            // IOException when the request gets no answer.
            if (!client.ReadPropertyRequest(Addresses[device], objectId, property, out v))
                throw new IOException("Device " + device + " does not answer");
            return v;
        }

        /// <summary>The simulated clock, read from the building device as 003 reads it.</summary>
        public DateTime Now()
        {
            // The present value comes back as two values: the date is taken from the first and the
            // time of day from the second.
            IList<BacnetValue> v = Read(100000, new BacnetObjectId(BacnetObjectTypes.OBJECT_DATETIME_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE);
            return ((DateTime)v[0].Value).Date + ((DateTime)v[1].Value).TimeOfDay;
        }

        /// <summary>
        /// The limit is 120 real seconds, however fast the simulated clock runs.
        /// </summary>
        public void WaitUntil(DateTime time) { Wait(() => Now() >= time, 120, time.ToString()); }

        public static void Wait(Func<bool> done, int seconds, string what)
        {
            // done is checked before the deadline, so a condition that is already true passes even
            // after a long call.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already ended; that case
            // is ignored.
            try { process.Kill(); process.WaitForExit(10000); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>Reads and writes present values through the project's own plug-in base class.</summary>
    public class TestCommunicator : AbstractShizukuBACnetCommunicator
    {
        /// <summary>The numbers of the base class's object types.</summary>
        public enum Kind { AI = 0, AO = 1, BI = 2, BO = 3 }

        /// <summary>
        /// The base class finds devices through this table, so it must be the one the emulator
        /// wrote.
        /// </summary>
        public TestCommunicator(Dictionary<uint, BacnetAddress> addresses) { BacnetAddressList = addresses; }

        /// <summary>
        /// Both are empty, because this class is only used for single reads and writes.
        /// </summary>
        public override void Communicate(DateTime dtNow) { }
        public override void EndCommunication(DateTime dtNow) { }

        public object Read(uint device, Kind kind, uint instance)
        {
            object value;
            // The cast relies on the numbers in Kind matching the base class's object types.
            if (!readPropertyRequest(device, new bacnetObjectID((bacnetObjectType)kind, instance), out value))
                throw new IOException("Reading " + kind + " " + instance + " of device " + device + " failed");
            return value;
        }

        public bool Write(uint device, Kind kind, uint instance, object value, uint priority = 7)
        {
            // Priority 7 is used unless one is given; the caller receives the base class's success
            // flag.
            return writePropertyRequest(device, new bacnetObjectID((bacnetObjectType)kind, instance), value, priority);
        }
    }
}
