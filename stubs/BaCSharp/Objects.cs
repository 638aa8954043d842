// Stand-in for the BaCSharp library (no registry serves it): the server-side BACnet objects that the
// emulator's controllers build their devices from, served through the System.IO.BACnet stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.BACnet;

namespace BaCSharp
{
    /// <summary>What every object has: its identifier and name, and how it answers the network.</summary>
    [Serializable]
    public abstract class BaCSharpObject
    {
        public BacnetObjectId PROP_OBJECT_IDENTIFIER { get; private set; }
        public string PROP_OBJECT_NAME { get; private set; }
        public string PROP_DESCRIPTION { get; private set; }

        protected BaCSharpObject(BacnetObjectTypes type, long instance, string name, string description)
        {
            PROP_OBJECT_IDENTIFIER = new BacnetObjectId(type, (uint)instance);
            PROP_OBJECT_NAME = name;
            PROP_DESCRIPTION = description;
        }

        /// <summary>The present value as it goes on the wire; null where the object has none.</summary>
        protected virtual IList<BacnetValue> ReadPresentValue() { return null; }

        /// <summary>A write of the present value from the network; inputs refuse it.</summary>
        protected virtual bool WritePresentValue(BacnetValue value, uint priority) { return false; }

        /// <summary>The value in the highest-priority slot in use (the lowest number) of a priority array; null when none is.</summary>
        protected static object HighestPriority(object[] priorityArray)
        {
            foreach (object v in priorityArray)
                if (v != null) return v;
            return null;
        }

        /// <summary>
        /// Only the object name and the present value are answered here, plus the device's object
        /// list and the calendar's date list, so a read of any other property gives false. BaCSharp
        /// objects, by contrast, answer each property they expose under its PROP_ name.
        /// </summary>
        internal virtual bool ReadProperty(BacnetPropertyIds propertyId, out IList<BacnetValue> values)
        {
            values = null;
            if (propertyId == BacnetPropertyIds.PROP_OBJECT_NAME)
                values = new[] { new BacnetValue(PROP_OBJECT_NAME) };
            else if (propertyId == BacnetPropertyIds.PROP_PRESENT_VALUE)
                values = ReadPresentValue();
            return values != null;
        }

        internal virtual bool WriteProperty(BacnetPropertyIds propertyId, IList<BacnetValue> values, uint priority)
        {
            return propertyId == BacnetPropertyIds.PROP_PRESENT_VALUE && values.Count == 1 && WritePresentValue(values[0], priority);
        }
    }

    /// <summary>A device's objects, looked up by instance number.</summary>
    [Serializable]
    public class BacnetObjectList
    {
        internal readonly List<BaCSharpObject> InOrder = new List<BaCSharpObject>();
        readonly Dictionary<uint, BaCSharpObject> byInstance = new Dictionary<uint, BaCSharpObject>();

        public BaCSharpObject this[long instance] { get { return byInstance[(uint)instance]; } }

        internal void Add(BaCSharpObject obj)
        {
            byInstance.Add(obj.PROP_OBJECT_IDENTIFIER.instance, obj);
            InOrder.Add(obj);
        }

        internal BaCSharpObject Find(BacnetObjectId id)
        {
            BaCSharpObject obj;
            return byInstance.TryGetValue(id.instance, out obj) && obj.PROP_OBJECT_IDENTIFIER.type == id.type ? obj : null;
        }
    }

    /// <summary>
    /// A BACnet device and its objects. Requests from the network are handled under lock on this
    /// instance, as the controllers lock it.
    /// </summary>
    [Serializable]
    public class DeviceObject : BaCSharpObject, IBacnetDevice
    {
        public BacnetObjectList ObjectsList { get; private set; }

        public DeviceObject(uint deviceId, string name, string description, bool flag)
            : base(BacnetObjectTypes.OBJECT_DEVICE, deviceId, name, description)
        {
            ObjectsList = new BacnetObjectList();
        }

        public void AddBacnetObject(BaCSharpObject obj) { ObjectsList.Add(obj); }

        public uint DeviceId { get { return PROP_OBJECT_IDENTIFIER.instance; } }

        internal override bool ReadProperty(BacnetPropertyIds propertyId, out IList<BacnetValue> values)
        {
            if (propertyId != BacnetPropertyIds.PROP_OBJECT_LIST) return base.ReadProperty(propertyId, out values);
            List<BacnetValue> list = new List<BacnetValue> { new BacnetValue(PROP_OBJECT_IDENTIFIER) };
            foreach (BaCSharpObject obj in ObjectsList.InOrder) list.Add(new BacnetValue(obj.PROP_OBJECT_IDENTIFIER));
            values = list;
            return true;
        }

        BaCSharpObject find(BacnetObjectId id)
        {
            return id.type == BacnetObjectTypes.OBJECT_DEVICE ? (id.instance == DeviceId ? this : null) : ObjectsList.Find(id);
        }

        public bool ReadProperty(BacnetObjectId objectId, BacnetPropertyIds propertyId, out IList<BacnetValue> values)
        {
            values = null;
            lock (this)
            {
                BaCSharpObject obj = find(objectId);
                return obj != null && obj.ReadProperty(propertyId, out values);
            }
        }

        public bool WriteProperty(BacnetObjectId objectId, BacnetPropertyIds propertyId, IList<BacnetValue> values, uint priority)
        {
            lock (this)
            {
                BaCSharpObject obj = find(objectId);
                return obj != null && obj != this && obj.WriteProperty(propertyId, values, priority);
            }
        }
    }

    [Serializable]
    public class AnalogInput<T> : BaCSharpObject
    {
        public T m_PROP_PRESENT_VALUE { get; set; }
        public BacnetUnitsId m_PROP_UNITS { get; private set; }

        public AnalogInput(long id, string name, string description, T initialValue, BacnetUnitsId units)
            : base(BacnetObjectTypes.OBJECT_ANALOG_INPUT, id, name, description)
        {
            m_PROP_PRESENT_VALUE = initialValue;
            m_PROP_UNITS = units;
        }

        protected override IList<BacnetValue> ReadPresentValue() { return new[] { new BacnetValue(m_PROP_PRESENT_VALUE) }; }
    }

    /// <summary>
    /// A commandable analog output: a 16-slot priority array whose highest-priority slot in use (the
    /// lowest number) gives the present value, else the initial value (the relinquish default).
    /// </summary>
    [Serializable]
    public class AnalogOutput<T> : BaCSharpObject
    {
        readonly object[] priorityArray = new object[16];
        public T m_PROP_RELINQUISH_DEFAULT { get; private set; }
        public BacnetUnitsId m_PROP_UNITS { get; private set; }

        public AnalogOutput(long id, string name, string description, T initialValue, BacnetUnitsId units)
            : base(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, id, name, description)
        {
            m_PROP_RELINQUISH_DEFAULT = initialValue;
            m_PROP_UNITS = units;
        }

        public T m_PROP_PRESENT_VALUE
        {
            get
            {
                object v = HighestPriority(priorityArray);
                return v == null ? m_PROP_RELINQUISH_DEFAULT : (T)v;
            }
        }

        /// <summary>Writes one slot (1-16) of the priority array.</summary>
        public void WriteWithPriority(T value, uint priority) { priorityArray[priority - 1] = value; }

        protected override IList<BacnetValue> ReadPresentValue() { return new[] { new BacnetValue(m_PROP_PRESENT_VALUE) }; }

        protected override bool WritePresentValue(BacnetValue value, uint priority)
        {
            // A NULL relinquishes the slot; any number is converted to the output's type.
            priorityArray[priority - 1] = value.Value == null ? null : (object)(T)Convert.ChangeType(value.Value, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
    }

    [Serializable]
    public class BinaryInput : BaCSharpObject
    {
        public uint m_PROP_PRESENT_VALUE { get; set; }

        public BinaryInput(long id, string name, string description, bool initialValue)
            : base(BacnetObjectTypes.OBJECT_BINARY_INPUT, id, name, description)
        {
            m_PROP_PRESENT_VALUE = initialValue ? 1u : 0u;
        }

        protected override IList<BacnetValue> ReadPresentValue()
        {
            return new[] { new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, m_PROP_PRESENT_VALUE) };
        }
    }

    /// <summary>A commandable binary output (1 active, 0 inactive), with the priority array of AnalogOutput.</summary>
    [Serializable]
    public class BinaryOutput : BaCSharpObject
    {
        readonly object[] priorityArray = new object[16];
        uint relinquishDefault;

        public BinaryOutput(long id, string name, string description, bool initialValue)
            : base(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, id, name, description)
        {
            relinquishDefault = initialValue ? 1u : 0u;
        }

        public uint PROP_PRESENT_VALUE
        {
            get
            {
                object v = HighestPriority(priorityArray);
                return v == null ? relinquishDefault : (uint)v;
            }
        }

        /// <summary>The present value; setting it from code clears every slot and makes it the relinquish default.</summary>
        public uint m_PROP_PRESENT_VALUE
        {
            get { return PROP_PRESENT_VALUE; }
            set
            {
                for (int i = 0; i < priorityArray.Length; i++) priorityArray[i] = null;
                relinquishDefault = value;
            }
        }

        public void WriteWithPriority(uint value, uint priority) { priorityArray[priority - 1] = value; }

        protected override IList<BacnetValue> ReadPresentValue()
        {
            return new[] { new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, PROP_PRESENT_VALUE) };
        }

        protected override bool WritePresentValue(BacnetValue value, uint priority)
        {
            priorityArray[priority - 1] = value.Value == null ? null : (object)(Convert.ToDouble(value.Value, CultureInfo.InvariantCulture) != 0 ? 1u : 0u);
            return true;
        }
    }

    /// <summary>One entry of a day's schedule: from the time of day dt, Value applies.</summary>
    [Serializable]
    public class DaySchedule
    {
        public DateTime dt { get; private set; }
        public object Value { get; private set; }

        public DaySchedule(DateTime dt, object value)
        {
            this.dt = dt;
            Value = value;
        }
    }

    [Serializable]
    public class WeeklySchedule
    {
        /// <summary>Monday = 0 ... Sunday = 6; no day is null.</summary>
        public readonly List<DaySchedule>[] days = new List<DaySchedule>[7];

        public WeeklySchedule()
        {
            for (int i = 0; i < days.Length; i++) days[i] = new List<DaySchedule>();
        }
    }

    [Serializable]
    public class Schedule : BaCSharpObject
    {
        public WeeklySchedule m_PROP_WEEKLY_SCHEDULE { get; private set; }

        public Schedule(long id, string name, string description)
            : base(BacnetObjectTypes.OBJECT_SCHEDULE, id, name, description)
        {
            m_PROP_WEEKLY_SCHEDULE = new WeeklySchedule();
        }

        /// <summary>Adds an entry to day 'day' (Monday = 0); only the time of day of 'time' counts.</summary>
        public void AddSchedule(int day, DateTime time, object value) { m_PROP_WEEKLY_SCHEDULE.days[day].Add(new DaySchedule(time, value)); }

        /// <summary>A write of the weekly schedule replaces all seven day lists, in the order received.</summary>
        internal override bool WriteProperty(BacnetPropertyIds propertyId, IList<BacnetValue> values, uint priority)
        {
            if (propertyId != BacnetPropertyIds.PROP_WEEKLY_SCHEDULE) return base.WriteProperty(propertyId, values, priority);
            if (values.Count != 7) return false;
            List<DaySchedule>[] days = new List<DaySchedule>[7];
            for (int d = 0; d < 7; d++)
            {
                if (values[d].Tag != BacnetApplicationTags.BACNET_APPLICATION_TAG_DAILY_SCHEDULE) return false;
                IList<BacnetValue> pairs = (IList<BacnetValue>)values[d].Value;
                days[d] = new List<DaySchedule>();
                for (int i = 0; i + 1 < pairs.Count; i += 2)
                    days[d].Add(new DaySchedule((DateTime)pairs[i].Value, pairs[i + 1].Value));
            }
            Array.Copy(days, m_PROP_WEEKLY_SCHEDULE.days, 7);
            return true;
        }
    }

    [Serializable]
    public class Calendar : BaCSharpObject
    {
        /// <summary>The date list.</summary>
        public BACnetCalendarEntry CalenarEntry { get; private set; }

        public Calendar(uint id, string name, string description)
            : base(BacnetObjectTypes.OBJECT_CALENDAR, id, name, description)
        {
            CalenarEntry = new BACnetCalendarEntry();
        }

        public void AddEntry(BacnetDate date) { CalenarEntry.Entries.Add(date); }

        internal override bool ReadProperty(BacnetPropertyIds propertyId, out IList<BacnetValue> values)
        {
            if (propertyId != BacnetPropertyIds.PROP_DATE_LIST) return base.ReadProperty(propertyId, out values);
            values = CalenarEntry.Entries.Count == 0 ? new BacnetValue[0] : new[] { new BacnetValue(CalenarEntry) };
            return true;
        }

        /// <summary>A write of the date list replaces all its entries.</summary>
        internal override bool WriteProperty(BacnetPropertyIds propertyId, IList<BacnetValue> values, uint priority)
        {
            if (propertyId != BacnetPropertyIds.PROP_DATE_LIST) return base.WriteProperty(propertyId, values, priority);
            BACnetCalendarEntry entries = new BACnetCalendarEntry();
            foreach (BacnetValue v in values)
            {
                BACnetCalendarEntry received = v.Value as BACnetCalendarEntry;
                if (received == null) return false;
                foreach (object e in received.Entries) entries.Entries.Add(e);
            }
            CalenarEntry = entries;
            return true;
        }
    }

    [Serializable]
    public class CharacterString : BaCSharpObject
    {
        readonly bool readOnly;
        public string m_PROP_PRESENT_VALUE { get; set; }

        public CharacterString(uint id, string name, string description, string initialValue, bool readOnly)
            : base(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, id, name, description)
        {
            m_PROP_PRESENT_VALUE = initialValue;
            this.readOnly = readOnly;
        }

        protected override IList<BacnetValue> ReadPresentValue() { return new[] { new BacnetValue(m_PROP_PRESENT_VALUE) }; }

        protected override bool WritePresentValue(BacnetValue value, uint priority)
        {
            if (readOnly || !(value.Value is string)) return false;
            m_PROP_PRESENT_VALUE = (string)value.Value;
            return true;
        }
    }

    /// <summary>A date and time value, read as a DATE then a TIME.</summary>
    [Serializable]
    public class BacnetDateTime : BaCSharpObject
    {
        public DateTime m_PresentValue { get; set; }

        public BacnetDateTime(uint id, string name, string description)
            : base(BacnetObjectTypes.OBJECT_DATETIME_VALUE, id, name, description) { }

        protected override IList<BacnetValue> ReadPresentValue()
        {
            DateTime now = m_PresentValue;
            return new[] { new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DATE, now), new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME, now) };
        }
    }
}
