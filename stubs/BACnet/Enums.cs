// Stand-in for the System.IO.BACnet library (no registry serves it): the enumerations the project uses,
// with BACnet's own numbers, since they go on the wire.
namespace System.IO.BACnet
{
    public enum BacnetAddressTypes { None = 0, IP = 1 }

    public enum BacnetSegmentations { SEGMENTATION_BOTH = 0, SEGMENTATION_TRANSMIT = 1, SEGMENTATION_RECEIVE = 2, SEGMENTATION_NONE = 3 }

    public enum BacnetObjectTypes : uint
    {
        OBJECT_ANALOG_INPUT = 0,
        OBJECT_ANALOG_OUTPUT = 1,
        OBJECT_ANALOG_VALUE = 2,
        OBJECT_BINARY_INPUT = 3,
        OBJECT_BINARY_OUTPUT = 4,
        OBJECT_CALENDAR = 6,
        OBJECT_DEVICE = 8,
        OBJECT_SCHEDULE = 17,
        OBJECT_CHARACTERSTRING_VALUE = 40,
        OBJECT_DATETIME_VALUE = 44,
    }

    public enum BacnetPropertyIds : uint
    {
        PROP_DATE_LIST = 23,
        PROP_OBJECT_LIST = 76,
        PROP_OBJECT_NAME = 77,
        PROP_PRESENT_VALUE = 85,
        PROP_WEEKLY_SCHEDULE = 123,
    }

    /// <summary>The application tags; the last two name the constructed values of schedules and date lists.</summary>
    public enum BacnetApplicationTags
    {
        BACNET_APPLICATION_TAG_NULL = 0,
        BACNET_APPLICATION_TAG_BOOLEAN = 1,
        BACNET_APPLICATION_TAG_UNSIGNED_INT = 2,
        BACNET_APPLICATION_TAG_SIGNED_INT = 3,
        BACNET_APPLICATION_TAG_REAL = 4,
        BACNET_APPLICATION_TAG_DOUBLE = 5,
        BACNET_APPLICATION_TAG_CHARACTER_STRING = 7,
        BACNET_APPLICATION_TAG_ENUMERATED = 9,
        BACNET_APPLICATION_TAG_DATE = 10,
        BACNET_APPLICATION_TAG_TIME = 11,
        BACNET_APPLICATION_TAG_OBJECT_ID = 12,
        BACNET_APPLICATION_TAG_DAILY_SCHEDULE = 100,
        BACNET_APPLICATION_TAG_CALENDAR_ENTRY = 101,
    }

    public enum BacnetConfirmedServices : byte
    {
        SERVICE_CONFIRMED_READ_PROPERTY = 12,
        SERVICE_CONFIRMED_READ_PROP_MULTIPLE = 14,
        SERVICE_CONFIRMED_WRITE_PROPERTY = 15,
        SERVICE_CONFIRMED_WRITE_PROP_MULTIPLE = 16,
    }

    public enum BacnetUnitsId : uint
    {
        UNITS_PERCENT_RELATIVE_HUMIDITY = 29,
        UNITS_KILOWATTS = 48,
        UNITS_DEGREES_CELSIUS = 62,
        UNITS_MINUTES = 72,
        UNITS_LITERS_PER_MINUTE = 88,
        UNITS_NO_UNITS = 95,
        UNITS_PARTS_PER_MILLION = 96,
        UNITS_RADIANS = 103,
        UNITS_MEGAJOULES = 126,
    }
}
