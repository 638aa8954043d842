// Stand-in for the System.IO.BACnet library (no registry serves it): addresses, object IDs, values and
// the records of read and write requests.
using System.Collections.Generic;
using System.Net;

namespace System.IO.BACnet
{
    /// <summary>A device's address; for IP, "address:port".</summary>
    [Serializable]
    public class BacnetAddress
    {
        public BacnetAddressTypes type;
        public string address;

        public BacnetAddress(BacnetAddressTypes type, string address)
        {
            this.type = type;
            this.address = address;
        }

        internal BacnetAddress(IPEndPoint ep) : this(BacnetAddressTypes.IP, ep.Address + ":" + ep.Port) { }

        internal IPEndPoint EndPoint
        {
            get
            {
                int colon = address.LastIndexOf(':');
                return new IPEndPoint(IPAddress.Parse(address.Substring(0, colon)), int.Parse(address.Substring(colon + 1)));
            }
        }

        public override string ToString() { return address; }
    }

    [Serializable]
    public struct BacnetObjectId
    {
        public BacnetObjectTypes type;
        public uint instance;

        public BacnetObjectId(BacnetObjectTypes type, uint instance)
        {
            this.type = type;
            this.instance = instance;
        }

        public BacnetObjectTypes Type { get { return type; } }
        public uint Instance { get { return instance; } }

        public override string ToString() { return type + ":" + instance; }
    }

    /// <summary>A value with its application tag; the tag follows the CLR type where none is given.</summary>
    [Serializable]
    public struct BacnetValue
    {
        public BacnetApplicationTags Tag;
        public object Value;

        public BacnetValue(BacnetApplicationTags tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public BacnetValue(object value) : this(TagOf(value), value) { }

        static BacnetApplicationTags TagOf(object value)
        {
            if (value == null) return BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL;
            if (value is bool) return BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN;
            if (value is uint) return BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT;
            if (value is int) return BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT;
            if (value is float) return BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL;
            if (value is double) return BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE;
            if (value is string) return BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING;
            if (value is BacnetObjectId) return BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID;
            if (value is BACnetCalendarEntry) return BacnetApplicationTags.BACNET_APPLICATION_TAG_CALENDAR_ENTRY;
            throw new ArgumentException("No BACnet application tag for " + value.GetType());
        }

        public override string ToString() { return Value == null ? "null" : Value.ToString(); }
    }

    /// <summary>A date; 255 in a field means "any".</summary>
    [Serializable]
    public struct BacnetDate
    {
        public byte year, month, day, wday;

        public BacnetDate(byte year, byte month, byte day, byte wday)
        {
            this.year = year;
            this.month = month;
            this.day = day;
            this.wday = wday;
        }
    }

    /// <summary>A calendar's date list; its entries are BacnetDates.</summary>
    [Serializable]
    public class BACnetCalendarEntry
    {
        public IList<object> Entries { get; set; }

        public BACnetCalendarEntry() { Entries = new List<object>(); }
    }

    public struct BacnetPropertyReference
    {
        public uint propertyIdentifier;
        public uint propertyArrayIndex;

        public BacnetPropertyReference(uint propertyId, uint arrayIndex)
        {
            propertyIdentifier = propertyId;
            propertyArrayIndex = arrayIndex;
        }
    }

    public struct BacnetReadAccessSpecification
    {
        public BacnetObjectId objectIdentifier;
        public IList<BacnetPropertyReference> propertyReferences;

        public BacnetReadAccessSpecification(BacnetObjectId objectIdentifier, IList<BacnetPropertyReference> propertyReferences)
        {
            this.objectIdentifier = objectIdentifier;
            this.propertyReferences = propertyReferences;
        }
    }

    public struct BacnetPropertyValue
    {
        public BacnetPropertyReference property;
        public IList<BacnetValue> value;
        public byte priority;
    }

    public struct BacnetReadAccessResult
    {
        public BacnetObjectId objectIdentifier;
        public IList<BacnetPropertyValue> values;

        public BacnetReadAccessResult(BacnetObjectId objectIdentifier, IList<BacnetPropertyValue> values)
        {
            this.objectIdentifier = objectIdentifier;
            this.values = values;
        }
    }
}
