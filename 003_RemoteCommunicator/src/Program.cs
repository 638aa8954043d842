/*
 * Reads BACnet device addresses from ExclusivePort.csv, starts a BACnet/IP client, and loads
 * communicator plugins from DLLs in the "Communicators" directory. Each plugin gets the shared
 * id-to-address map. The main loop polls about once per TIME_INTERVAL, reading the current date
 * and time from device 100000 and passing it to every communicator's Communicate in load order. On
 * Ctrl+C the time is read again and each communicator's EndCommunication is called with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.BACnet;
using System.Reflection;

using Shizuku;

namespace RemoteCommunicator
{
    class Program
    {
        /// <summary>
        /// Polling period of the main loop; also used to back-date the first poll.
        /// </summary>
        const int TIME_INTERVAL = 1;   // [s]

        static void Main(string[] args)
        {
            // ExclusivePortの取り込み
            var addList = new Dictionary<uint, BacnetAddress>();
            using (StreamReader reader = new StreamReader("ExclusivePort.csv"))
            {
                // The first line is the shared IP part; each later line is "id,port", so id 100000
                // with port 47809 maps to ipAdd + ":47809". A duplicate id, a non-numeric id or a
                // line without a comma throws here, and nothing catches it.
                var ipAdd = reader.ReadLine();

                string line;
                while((line=reader.ReadLine()) != null)
                {
                    var c = line.Split(',');
                    addList.Add(uint.Parse(c[0]), new BacnetAddress(BacnetAddressTypes.IP, ipAdd + ":" + c[1]));
                }
            }

            // BACnetClientの生成
            var client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false), 1000, 3);
            // The client must be bound before any ReadPropertyRequest; the CSV must contain id
            // 100000, or the lookups below throw.
            client.Start();    // バインド

            var comms = loadCommunicators();
            foreach (var c in comms)
                c.BacnetAddressList = addList;

            // シャットダウン時はコミュニケータを全て停止する
            Console.CancelKeyPress += delegate
            {
                DateTime dtNow;
                // Communicators are ended only if the time read succeeds; on failure none of them
                // is told.
                if (getDateTime(client, addList[100000u], out dtNow))
                    foreach (var c in comms)
                    {
                        Console.WriteLine("Closing " + c.GetType().FullName);
                        c.EndCommunication(dtNow);
                    }
            };

            // Back-dating by one interval makes the first pass run at once.
            DateTime dtGot = DateTime.Now.AddSeconds(-TIME_INTERVAL);
            while (true)
            {
                // The loop spins without sleeping and only acts after the interval has elapsed.
                if (dtGot.AddSeconds(TIME_INTERVAL) < DateTime.Now)
                {
                    dtGot = DateTime.Now;

                    DateTime dtNow;

                    // 日時を取得
                    if(getDateTime(client, addList[100000u], out dtNow))
                    {
                        Console.WriteLine(dtNow.ToString());

                        foreach (var c in comms)
                        {
                            Console.WriteLine("Start: " + c.GetType().FullName);
                            c.Communicate(dtNow);
                        }
                        Console.WriteLine();
                    }
                    else
                        Console.WriteLine("Connection error.");
                }
            }
        }


        /// <summary>
        /// Returns an empty array when the directory is missing, so Main then polls with no
        /// communicators.
        /// </summary>
        static AbstractShizukuBACnetCommunicator[] loadCommunicators()
        {
            string dir = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "Communicators";
            if (!Directory.Exists(dir))
            {
                Console.WriteLine("Warning : Can't find \"Communicators\" directory.");
                return new AbstractShizukuBACnetCommunicator[0];
            }

            var retList = new List<AbstractShizukuBACnetCommunicator>();

            var files = Directory.GetFiles(dir, "*.dll");
            foreach (var f in files)
            {
                try
                {
                    // Any DLL that fails to load or yields a failing type is skipped with a
                    // warning. Communicators found earlier in that file are kept.
                    var asm = Assembly.LoadFrom(f);
                    foreach (Type t in asm.GetTypes())
                    {
                        if (t.IsClass
                            && t.IsPublic
                            && !t.IsAbstract
                            && t.IsSubclassOf(typeof(AbstractShizukuBACnetCommunicator)))
                            retList.Add((AbstractShizukuBACnetCommunicator)asm.CreateInstance(t.FullName));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Warning : Can't load \"" + Path.GetFileName(f) + "\" (" + e.Message + ").");
                }
            }

            return retList.ToArray();
        }

        /// <summary>
        /// Combines the date of the first returned value with the hour, minute and second of the
        /// second value, so milliseconds are dropped. On failure it falls back to the local clock
        /// and returns false, and callers ignore dtNow in that case.
        /// </summary>
        static bool getDateTime(BacnetClient client, BacnetAddress address, out DateTime dtNow)
        {
            IList<BacnetValue> values;
            var oid = new BacnetObjectId(BacnetObjectTypes.OBJECT_DATETIME_VALUE, 0);
            if (client.ReadPropertyRequest(address, oid, BacnetPropertyIds.PROP_PRESENT_VALUE, out values))
            {
                var dtDay = (DateTime)values[0].Value;
                var dtMin = (DateTime)values[1].Value;
                dtNow = new DateTime(dtDay.Year, dtDay.Month, dtDay.Day, dtMin.Hour, dtMin.Minute, dtMin.Second);
                return true;
            }
            else
            {
                dtNow = DateTime.Now;
                return false;
            }
        }
    }
}
