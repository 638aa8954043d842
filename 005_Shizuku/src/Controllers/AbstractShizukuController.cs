using System;
using System.Collections.Generic;
using System.IO.BACnet;
using Shizuku.Models;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Base of every controller: one BACnet device (dObject) and the controllers below it. Initialize,
    /// StartService and the two updates run the same call on every child, in the order they were
    /// added; the overrides call base first, so children finish before their parent's own work.
    /// </summary>
    [Serializable]
    public abstract class AbstractShizukuController : IShizukuController
    {
        public uint DeviceID { get; protected set; }

        protected BaCSharp.DeviceObject dObject;

        protected List<AbstractShizukuController> childControllers = new List<AbstractShizukuController>();

        /// <summary>Serves dObject; built again by StartService after a backup is loaded.</summary>
        [NonSerialized]
        private BacnetClient client;

        public virtual void Initialize(Building building)
        {
            foreach (AbstractShizukuController c in childControllers) c.Initialize(building);
        }

        /// <summary>
        /// Serves dObject through a client of its own on 0xBAC0: Who-Is reaches it on the shared port,
        /// requests on its private port, which is recorded in portList[DeviceID].
        /// </summary>
        public virtual void StartService(Building building, ref Dictionary<uint, int> portList)
        {
            BacnetIpUdpProtocolTransport transport = new BacnetIpUdpProtocolTransport(0xBAC0, false);
            client = new BacnetClient(transport);
            client.Start();
            client.Serve(dObject);
            portList[DeviceID] = transport.LocalPort;
            foreach (AbstractShizukuController c in childControllers) c.StartService(building, ref portList);
        }

        public virtual void UpdateManipulatedVariables(Building building)
        {
            foreach (AbstractShizukuController c in childControllers) c.UpdateManipulatedVariables(building);
        }

        public virtual void UpdateMeasuredVariables(Building building)
        {
            foreach (AbstractShizukuController c in childControllers) c.UpdateMeasuredVariables(building);
        }

        /// <summary>True when 'date' matches any date of the calendar's list; a field of 255 matches anything.</summary>
        protected static bool isAFittingDate(BACnetCalendarEntry entries, DateTime date)
        {
            foreach (object entry in entries.Entries)
            {
                if (!(entry is BacnetDate)) continue;
                BacnetDate d = (BacnetDate)entry;
                if ((d.year == 255 || d.year + 1900 == date.Year)
                    && (d.month == 255 || d.month == date.Month)
                    && (d.day == 255 || d.day == date.Day)
                    && (d.wday == 255 || d.wday == ((int)date.DayOfWeek + 6) % 7 + 1))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the value at priority 8 and returns the output's effective present value, so a
        /// client's write at a higher priority (such as 7) wins over the controller.
        /// </summary>
        protected static T WriteValueWithPriority8<T>(T value, BaCSharp.AnalogOutput<T> ao)
        {
            ao.WriteWithPriority(value, 8);
            return ao.m_PROP_PRESENT_VALUE;
        }

        protected static bool WriteValueWithPriority8(bool value, BaCSharp.BinaryOutput bo)
        {
            bo.WriteWithPriority(value ? 1u : 0u, 8);
            return bo.PROP_PRESENT_VALUE == 1;
        }

        /// <summary>A schedule value as a switch: non-zero is true.</summary>
        protected static bool convertToBool(object value)
        {
            return Convert.ToDouble(value) != 0;
        }
    }
}
