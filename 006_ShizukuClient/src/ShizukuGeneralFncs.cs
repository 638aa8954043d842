/*
 * Static helpers used by the client's forms. Two of them convert between a speed track bar
 * position and an acceleration rate. The others read fixed BACnet objects from one device address:
 * the date-time value at instance 0, analog inputs 1 and 2, and character-string values 23 to 42.
 * Each reader sends one request through the BacnetClient it is given and takes values from the
 * reply by position, so results come back in the order the specifications were listed. When a
 * request fails, the readers return defaults or null.
 */
using System;
using System.Collections.Generic;

using System.IO.BACnet;
using System.Windows.Forms;

namespace ShizukuClient {
    internal static class ShizukuGeneralFncs {
        /// <summary>
        /// The acceleration rate a speed track bar stands for: position 0 means a rate of 1 (as
        /// Apply writes it), the top position full speed, and the others position times 60
        /// (position 5 shows 300).
        /// </summary>
        internal static string RateText(TrackBar trackBar) {
            if (trackBar.Value == trackBar.Minimum) return "1";
            else if (trackBar.Value == trackBar.Maximum) return "Max Speed";
            else return (trackBar.Value * 60).ToString("F0");
        }

        /// <summary>
        /// The speed track bar position for a rate read from the emulator: the rate over 60 while
        /// the speed is controlled (600 gives 10, and a rate beyond the last position stands
        /// there), the top position at full speed.
        /// </summary>
        internal static int RatePosition(TrackBar trackBar, uint accRate, bool ctrlSpd) {
            // The division is floored before the cap, so 659 gives 10 and 59 gives 0.
            if (ctrlSpd) return Math.Min(trackBar.Maximum, (int)Math.Floor(accRate / 60d));
            else return trackBar.Maximum;
        }

        /// <summary>
        /// The ordinals match the instance numbers the readers use. obj_dateTime is 0,
        /// obj_outdoorTemp 1 and obj_outdoorHumd 2. obj_calendar1 to obj_calendar20 are 3 to 22,
        /// and obj_calendar1_name to obj_calendar20_name are 23 to 42, which are the
        /// character-string instances LoadCalendarNames requests.
        /// </summary>
        internal enum obj_Indices_General {
            obj_dateTime = 0,
            obj_outdoorTemp,
            obj_outdoorHumd,
            obj_calendar1,
            obj_calendar2,
            obj_calendar3,
            obj_calendar4,
            obj_calendar5,
            obj_calendar6,
            obj_calendar7,
            obj_calendar8,
            obj_calendar9,
            obj_calendar10,
            obj_calendar11,
            obj_calendar12,
            obj_calendar13,
            obj_calendar14,
            obj_calendar15,
            obj_calendar16,
            obj_calendar17,
            obj_calendar18,
            obj_calendar19,
            obj_calendar20,
            obj_calendar1_name,
            obj_calendar2_name,
            obj_calendar3_name,
            obj_calendar4_name,
            obj_calendar5_name,
            obj_calendar6_name,
            obj_calendar7_name,
            obj_calendar8_name,
            obj_calendar9_name,
            obj_calendar10_name,
            obj_calendar11_name,
            obj_calendar12_name,
            obj_calendar13_name,
            obj_calendar14_name,
            obj_calendar15_name,
            obj_calendar16_name,
            obj_calendar17_name,
            obj_calendar18_name,
            obj_calendar19_name,
            obj_calendar20_name
        }

        /// <summary>
        /// Reads the present value of date-time object 0 and joins the date of the first returned
        /// element with the hour, minute and second of the second element, so milliseconds are
        /// dropped. If the read fails it returns new DateTime(), which equals DateTime.MinValue.
        /// </summary>
        public static DateTime LoadDateTime(BacnetClient client, BacnetAddress bacAddress) {
            //現在の時刻
            BacnetObjectId oid_dateTime = new BacnetObjectId(BacnetObjectTypes.OBJECT_DATETIME_VALUE, 0);

            IList<BacnetValue> result;
            // uint.MaxValue as the array index requests the whole property, which here holds two
            // elements.
            if (client.ReadPropertyRequest(bacAddress, oid_dateTime, BacnetPropertyIds.PROP_PRESENT_VALUE,
                                out result, 0, uint.MaxValue)) {
                DateTime date = (DateTime)result[0].Value;
                DateTime time = (DateTime)result[1].Value;
                return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
            } else return new DateTime();
        }

        /// <summary>
        /// Reads the date-time, outdoor temperature and outdoor humidity in a single
        /// ReadPropertyMultiple request. All three specifications share the one PROP_PRESENT_VALUE
        /// reference array. result[0], result[1] and result[2] follow the order of the
        /// specifications built below.
        /// </summary>
        public static void LoadGeneralInfo(BacnetClient client, BacnetAddress bacAddress, out DateTime currentDTime, out double temperature, out double rHumidity) {
            //現在の時刻
            BacnetObjectId oid_dateTime = new BacnetObjectId(BacnetObjectTypes.OBJECT_DATETIME_VALUE, 0);

            //外調温度
            BacnetObjectId oid_outdoorTemp = new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 1);

            //外調相対湿度
            BacnetObjectId oid_outdoorHumd = new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 2);

            BacnetPropertyReference[] propertyReferences = new BacnetPropertyReference[1] {
                new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue)
            };

            BacnetReadAccessSpecification[] bacnetReadAccessSpecifications = new BacnetReadAccessSpecification[3] {
                new BacnetReadAccessSpecification(oid_dateTime, propertyReferences),
                new BacnetReadAccessSpecification(oid_outdoorTemp, propertyReferences),
                new BacnetReadAccessSpecification(oid_outdoorHumd, propertyReferences)
            };

            IList<BacnetReadAccessResult> result;
            if (client.ReadPropertyMultipleRequest(bacAddress, bacnetReadAccessSpecifications, out result)) {
                // The present value is a date and a time of day, as in LoadDateTime.
                currentDTime = ((DateTime)result[0].values[0].value[0].Value).Date + ((DateTime)result[0].values[0].value[1].Value).TimeOfDay;

                // The values are unboxed straight to double, so the reply must carry double-typed
                // values for these casts to succeed.
                temperature = (double)result[1].values[0].value[0].Value;
                rHumidity = (double)result[2].values[0].value[0].Value;
            } else {
                // Out parameters must be assigned on every path, so a failed request still sets
                // DateTime.MinValue and 0 for both readings.
                currentDTime = new DateTime();
                temperature = rHumidity = 0;
            }
        }

        /// <summary>
        /// Reads the twenty calendar name strings, instances 23 through 42, in one request. The
        /// i-th returned name belongs to instance 23 + i, so names[0] is instance 23 and names[19]
        /// is instance 42.
        /// </summary>
        public static string[] LoadCalendarNames(BacnetClient client, BacnetAddress bAddress) {
            BacnetPropertyReference[] propertyReferences = new BacnetPropertyReference[1] {
                new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue)
            };

            BacnetReadAccessSpecification[] bacnetReadAccessSpecifications = new BacnetReadAccessSpecification[] {
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 23), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 24), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 25), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 26), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 27), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 28), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 29), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 30), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 31), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 32), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 33), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 34), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 35), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 36), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 37), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 38), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 39), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 40), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 41), propertyReferences),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 42), propertyReferences)
            };

            IList<BacnetReadAccessResult> result;
            // A null return means the request failed, so callers must check for it before
            // indexing.
            if (client.ReadPropertyMultipleRequest(bAddress, bacnetReadAccessSpecifications, out result)) {
                // The array is sized from the number of results in the reply, not from the twenty
                // requested.
                string[] names = new string[result.Count];
                for (int i = 0; i < result.Count; i++) names[i] = (string)result[i].values[0].value[0].Value;

                return names;
            } else return null;
        }
    }
}
