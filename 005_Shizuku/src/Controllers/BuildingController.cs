/*
 * Builds the building-wide BACnet device for one simulated building and owns every per-equipment
 * controller beneath it. The constructor first derives the device number, then creates the device
 * object with its date-time, outdoor-air, calendar and solar objects, and only then constructs the
 * heat source, AHU, FCU, blind and occupant controllers, registering each in childControllers.
 * UpdateMeasuredVariables copies the building's current time, outdoor readings and sun position
 * into the device objects while holding a lock on the device object. GetCalendar looks up one of
 * the twenty Calendar objects by its 1-based number, and the read-only properties hand out the
 * controller arrays typed as their Immutable counterparts.
 */
using BaCSharp;
using System;
using System.IO.BACnet;
using Shizuku.Models;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Top of the controller tree for one building: its own device carries the shared
    /// building-level points, while the arrays below are indexed first by a position from 0 to 6
    /// that is also passed to each child's constructor.
    /// </summary>
    [Serializable]
    public class BuildingController : AbstractShizukuController
    {
        /// <summary>
        /// Returns the same jagged array the field holds, not a copy, viewed as
        /// ImmutableAHUController[][] through array covariance; row 0 has 5 entries and rows 1 to 6
        /// have 4 each, so code looping over it must use each row's own Length.
        /// </summary>
        public ImmutableAHUController[][] AHUCntrl
        {
            get
            {
                return this.ahuCtrls;
            }
        }
        /// <summary>
        /// Seven entries, one per index 0 to 6, all filled in the constructor.
        /// </summary>
        public ImmutableFCUController[] FCUCntrl
        {
            get
            {
                return this.fcuCtrls;
            }
        }
        /// <summary>
        /// Each row holds exactly two blinds: element 0 was built with true and element 1 with
        /// false as the constructor's second argument.
        /// </summary>
        public ImmutableBlindController[][] BlindCntrl
        {
            get
            {
                return this.bldCtrls;
            }
        }
        /// <summary>
        /// The single heat source controller, assigned once in the constructor.
        /// </summary>
        public ImmutableHeatSourceSystemController HeatSourceSystemCntrl
        {
            get
            {
                return this.hsrcCtrl;
            }
        }
        /// <summary>
        /// Row 0 of ocCtrls, built with Info.Clo; the next four properties expose rows 1 to 4 the
        /// same way, so these row numbers must stay in step with the Info values used for each row
        /// in the constructor.
        /// </summary>
        public ImmutableOccupantsController[] OccupantsControllers_CloValue
        {
            get
            {
                return ocCtrls[0];
            }
        }
        /// <summary>
        /// Row 1, the controllers built with Info.Comfort.
        /// </summary>
        public ImmutableOccupantsController[] OccupantsControllers_ThermalSensation
        {
            get
            {
                return ocCtrls[1];
            }
        }
        /// <summary>
        /// Row 2, the controllers built with Info.Stay.
        /// </summary>
        public ImmutableOccupantsController[] OccupantsControllers_StayAtDesk
        {
            get
            {
                return ocCtrls[2];
            }
        }
        /// <summary>
        /// Row 3, the controllers built with Info.StayZone.
        /// </summary>
        public ImmutableOccupantsController[] OccupantsControllers_StayZoneNumber
        {
            get
            {
                return ocCtrls[3];
            }
        }
        /// <summary>
        /// Row 4, the controllers built with Info.Dissatisfied.
        /// </summary>
        public ImmutableOccupantsController[] OccupantsControllers_Dissatisfied
        {
            get
            {
                return ocCtrls[4];
            }
        }

        /// <summary>
        /// Only the outer seven rows exist here; each row stays null until the constructor
        /// allocates it with its own length.
        /// </summary>
        private AHUController[][] ahuCtrls = new AHUController[7][];
        private FCUController[] fcuCtrls = new FCUController[7];
        private BlindController[][] bldCtrls = new BlindController[7][];
        /// <summary>
        /// Five rows, one per OccupantsController.Info kind, each with seven slots indexed like the
        /// other arrays.
        /// </summary>
        private OccupantsController[][] ocCtrls = new OccupantsController[][] {
            new OccupantsController[7],
            new OccupantsController[7],
            new OccupantsController[7],
            new OccupantsController[7],
            new OccupantsController[7]
        };
        /// <summary>
        /// Set once in the constructor and also added to childControllers.
        /// </summary>
        private HeatSourceSystemController hsrcCtrl;

        public BuildingController(Building building)
        {
            // Appends five zeros to the building ID as text, so ID 3 gives device 300000 and ID 12
            // gives 1200000; uint.Parse throws OverflowException when the result exceeds
            // uint.MaxValue, for example ID 42950 giving 4295000000, or when the ID is negative.
            this.DeviceID = uint.Parse(building.ID.ToString() + "00000");

            // Must follow the DeviceID assignment, because the device object is created with that
            // number.
            this.makeDeviceObject();

            // Registered before all other children, so it comes first in childControllers.
            hsrcCtrl = new HeatSourceSystemController(building.ID, building.TimeStep, this);
            childControllers.Add(hsrcCtrl);

            // AHU Controllers initializing
            ahuCtrls[0] = new AHUController[5];
            // Row 0 gets five AHUs and rows 1 to 6 four each, 29 in total; the loop below walks
            // each row's own Length so it follows these sizes.
            for (int i = 1; i < 7; ++i) ahuCtrls[i] = new AHUController[4];
            for (int i = 0; i < 7; ++i)
            {
                for (int j = 0; j < ahuCtrls[i].Length; ++j)
                {
                    // Each AHU receives its row i and position j, so position 4 exists only in row
                    // 0.
                    ahuCtrls[i][j] = new AHUController(i, j, building.ID, building.TimeStep, this);
                    childControllers.Add(ahuCtrls[i][j]);
                }
            }

            // FCU Controllers initializing
            for (int i = 0; i < 7; ++i)
            {
                // One FCU per index, seven in total.
                fcuCtrls[i] = new FCUController(i, building.ID, this);
                childControllers.Add(fcuCtrls[i]);
            }

            // Blind Controllers initializing
            for (int i = 0; i < 7; ++i)
            {
                // Two blinds per index, told apart by the boolean argument, fourteen in total.
                bldCtrls[i] = new BlindController[2];
                bldCtrls[i][0] = new BlindController(i, true, building.ID);
                bldCtrls[i][1] = new BlindController(i, false, building.ID);
                childControllers.Add(bldCtrls[i][0]);
                childControllers.Add(bldCtrls[i][1]);
            }

            // Occupants controller
            for (int i = 0; i < 7; ++i)
            {
                // Five controllers per index, one for each Info kind, stored in the matching
                // ocCtrls row, 35 in total; with one heat source, 29 AHUs, 7 FCUs and 14 blinds,
                // the constructor adds 86 entries to childControllers.
                ocCtrls[0][i] = new OccupantsController(building.ID, this, (uint)i, OccupantsController.Info.Clo);
                ocCtrls[1][i] = new OccupantsController(building.ID, this, (uint)i, OccupantsController.Info.Comfort);
                ocCtrls[2][i] = new OccupantsController(building.ID, this, (uint)i, OccupantsController.Info.Stay);
                ocCtrls[3][i] = new OccupantsController(building.ID, this, (uint)i, OccupantsController.Info.StayZone);
                ocCtrls[4][i] = new OccupantsController(building.ID, this, (uint)i, OccupantsController.Info.Dissatisfied);
                childControllers.Add(ocCtrls[0][i]);
                childControllers.Add(ocCtrls[1][i]);
                childControllers.Add(ocCtrls[2][i]);
                childControllers.Add(ocCtrls[3][i]);
                childControllers.Add(ocCtrls[4][i]);
            }
        }

        /// <summary>
        /// Instance numbers of this device's objects, counting from 0: date-time 0, outdoor
        /// temperature 1, humidity 2, calendars 1 to 20 at 3 to 22, their names at 23 to 42, and
        /// solar altitude and orientation at 43 and 44. Calendar n is therefore at n + 2 and its
        /// name at n + 22. Inserting a member shifts every later value and with it the instance
        /// number of every later object.
        /// </summary>
        internal enum obj_Indices
        {
            obj_dateTime = 0,   // BACnetDateTime
            obj_outdoorTemp,    // AnalogInput<double>, unit:DegreesCelsius
            obj_outdoorHumd,    // AnalogInput<double>, unit:PercentRelativeHumidity
            obj_calendar1,      // None
            obj_calendar2,      // Heating season
            obj_calendar3,      // Cooling season
            obj_calendar4,      // Mid season
            obj_calendar5,      // Whole year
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
            obj_calendar1_name, // None
            obj_calendar2_name, // Heating season
            obj_calendar3_name, // Cooling season
            obj_calendar4_name, // Mid season
            obj_calendar5_name, // Whole year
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
            obj_calendar20_name,
            obj_sunAlt,     // AnalogInput<double>, unit:Radians
            obj_sunOri,     // AnalogInput<double>, unit:Radians
        }

        /// <summary>
        /// Creates the device and adds each object with its enum value as instance number, which is
        /// the key that UpdateMeasuredVariables and GetCalendar later use to find it in
        /// ObjectsList.
        /// </summary>
        private void makeDeviceObject()
        {
            this.dObject = new DeviceObject(this.DeviceID, "Whole Building Controller", "Whole Building Controller", true);

            BacnetDateTime timestamp = new BacnetDateTime((uint)obj_Indices.obj_dateTime, "Date and time", "Date and time");
            this.dObject.AddBacnetObject(timestamp);
            // 26 and 50 are starting present values, reported until the first
            // UpdateMeasuredVariables call overwrites them.
            AnalogInput<double> outdoorTemp = new AnalogInput<double>((uint)obj_Indices.obj_outdoorTemp, "Outdoor air drybulb temperature [C]", "Outdoor air drybulb temperature [C]", 26, BacnetUnitsId.UNITS_DEGREES_CELSIUS);
            this.dObject.AddBacnetObject(outdoorTemp);
            AnalogInput<double> outdoorRelHumd = new AnalogInput<double>((uint)obj_Indices.obj_outdoorHumd, "Outdoor air relative humidity [%]", "Outdoor air relative humidity [%]", 50, BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY);
            this.dObject.AddBacnetObject(outdoorRelHumd);
            // Calendar 1 (each)
            Calendar calendar1 = new Calendar((uint)obj_Indices.obj_calendar1, "Calendar 1", "Calendar 1");
            this.dObject.AddBacnetObject(calendar1);
            // Calendar 2 (winter)
            Calendar calendar2 = new Calendar((uint)obj_Indices.obj_calendar2, "Calendar 2", "Calendar 2");
            // 0xFF is BACnet's unspecified value, so each entry leaves year, day and weekday open
            // and matches every day of the given month in any year; this calendar covers December
            // through March.
            calendar2.AddEntry(new BacnetDate(0xFF, 12, 0xFF, 0xFF));
            calendar2.AddEntry(new BacnetDate(0xFF, 1, 0xFF, 0xFF));
            calendar2.AddEntry(new BacnetDate(0xFF, 2, 0xFF, 0xFF));
            calendar2.AddEntry(new BacnetDate(0xFF, 3, 0xFF, 0xFF));
            this.dObject.AddBacnetObject(calendar2);
            // Calendar 3 (summer)
            Calendar calendar3 = new Calendar((uint)obj_Indices.obj_calendar3, "Calendar 3", "Calendar 3");
            // Months 6 to 9 (June through September).
            calendar3.AddEntry(new BacnetDate(0xFF, 6, 0xFF, 0xFF));
            calendar3.AddEntry(new BacnetDate(0xFF, 7, 0xFF, 0xFF));
            calendar3.AddEntry(new BacnetDate(0xFF, 8, 0xFF, 0xFF));
            calendar3.AddEntry(new BacnetDate(0xFF, 9, 0xFF, 0xFF));
            this.dObject.AddBacnetObject(calendar3);
            // Calendar 4 (mid-season)
            Calendar calendar4 = new Calendar((uint)obj_Indices.obj_calendar4, "Calendar 4", "Calendar 4");
            // Months 4, 5, 10 and 11 are exactly those missing from calendars 2 and 3, so those
            // three calendars together cover each month once.
            calendar4.AddEntry(new BacnetDate(0xFF, 4, 0xFF, 0xFF));
            calendar4.AddEntry(new BacnetDate(0xFF, 5, 0xFF, 0xFF));
            calendar4.AddEntry(new BacnetDate(0xFF, 10, 0xFF, 0xFF));
            calendar4.AddEntry(new BacnetDate(0xFF, 11, 0xFF, 0xFF));
            this.dObject.AddBacnetObject(calendar4);
            // Calendar 5 (whole year)
            Calendar calendar5 = new Calendar((uint)obj_Indices.obj_calendar5, "Calendar 5", "Calendar 5");
            // With every field unspecified, this single entry matches any date.
            calendar5.AddEntry(new BacnetDate(0xFF, 0xFF, 0xFF, 0xFF));
            this.dObject.AddBacnetObject(calendar5);
            // Calendar 6-20 (each)
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar6, "Calendar 6", "Calendar 6"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar7, "Calendar 7", "Calendar 7"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar8, "Calendar 8", "Calendar 8"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar9, "Calendar 9", "Calendar 9"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar10, "Calendar 10", "Calendar 10"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar11, "Calendar 11", "Calendar 11"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar12, "Calendar 12", "Calendar 12"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar13, "Calendar 13", "Calendar 13"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar14, "Calendar 14", "Calendar 14"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar15, "Calendar 15", "Calendar 15"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar16, "Calendar 16", "Calendar 16"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar17, "Calendar 17", "Calendar 17"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar18, "Calendar 18", "Calendar 18"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar19, "Calendar 19", "Calendar 19"));
            this.dObject.AddBacnetObject(new Calendar((uint)obj_Indices.obj_calendar20, "Calendar 20", "Calendar 20"));
            // Calendar names
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar1_name, "Calendar 1 name", "Calendar 1 name", "None", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar2_name, "Calendar 2 name", "Calendar 2 name", "Winter season", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar3_name, "Calendar 3 name", "Calendar 3 name", "Summer season", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar4_name, "Calendar 4 name", "Calendar 4 name", "Mid season", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar5_name, "Calendar 5 name", "Calendar 5 name", "Whole year", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar6_name, "Calendar 6 name", "Calendar 6 name", "Calendar 6", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar7_name, "Calendar 7 name", "Calendar 7 name", "Calendar 7", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar8_name, "Calendar 8 name", "Calendar 8 name", "Calendar 8", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar9_name, "Calendar 9 name", "Calendar 9 name", "Calendar 9", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar10_name, "Calendar 10 name", "Calendar 10 name", "Calendar 10", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar11_name, "Calendar 11 name", "Calendar 11 name", "Calendar 11", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar12_name, "Calendar 12 name", "Calendar 12 name", "Calendar 12", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar13_name, "Calendar 13 name", "Calendar 13 name", "Calendar 13", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar14_name, "Calendar 14 name", "Calendar 14 name", "Calendar 14", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar15_name, "Calendar 15 name", "Calendar 15 name", "Calendar 15", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar16_name, "Calendar 16 name", "Calendar 16 name", "Calendar 16", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar17_name, "Calendar 17 name", "Calendar 17 name", "Calendar 17", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar18_name, "Calendar 18 name", "Calendar 18 name", "Calendar 18", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar19_name, "Calendar 19 name", "Calendar 19 name", "Calendar 19", false));
            this.dObject.AddBacnetObject(new CharacterString((uint)obj_Indices.obj_calendar20_name, "Calendar 20 name", "Calendar 20 name", "Calendar 20", false));
            // Solar altitude and orientation start at 0 and are set on each update.
            AnalogInput<double> sunAlt = new AnalogInput<double>((uint)obj_Indices.obj_sunAlt, "Solar altitude [radian]", "Solar altitude [radian]", 0, BacnetUnitsId.UNITS_RADIANS);
            this.dObject.AddBacnetObject(sunAlt);
            AnalogInput<double> sunOri = new AnalogInput<double>((uint)obj_Indices.obj_sunOri, "Solar orientation [radian]", "Solar orientation [radian]", 0, BacnetUnitsId.UNITS_RADIANS);
            this.dObject.AddBacnetObject(sunOri);
        }

        /// <summary>
        /// Runs the base update first, then writes five values into objects found by enum key; if a
        /// different object type were stored under one of these keys, the cast would throw
        /// InvalidCastException.
        /// </summary>
        public override void UpdateMeasuredVariables(Building building)
        {
            base.UpdateMeasuredVariables(building);
            // Holding the device object's lock makes the five writes a single step for any other
            // code that locks the same object, so such code sees either all old or all new values.
            lock (this.dObject)
            {
                ((BacnetDateTime)this.dObject.ObjectsList[(uint)obj_Indices.obj_dateTime]).m_PresentValue = building.Now;
                ((AnalogInput<double>)this.dObject.ObjectsList[(uint)obj_Indices.obj_outdoorTemp]).m_PROP_PRESENT_VALUE = building.OAThermoMeter.Value;
                ((AnalogInput<double>)this.dObject.ObjectsList[(uint)obj_Indices.obj_outdoorHumd]).m_PROP_PRESENT_VALUE = building.OAHumidityMeter.Value;
                ((AnalogInput<double>)this.dObject.ObjectsList[(uint)obj_Indices.obj_sunAlt]).m_PROP_PRESENT_VALUE = building.HeatLoadSystem.Sun.Altitude;
                ((AnalogInput<double>)this.dObject.ObjectsList[(uint)obj_Indices.obj_sunOri]).m_PROP_PRESENT_VALUE = building.HeatLoadSystem.Sun.Orientation;
            }
        }

        /// <summary>
        /// Maps a 1-based calendar number to its object; for example 5 selects key 7, the
        /// whole-year calendar with one all-unspecified entry. Each case uses the same key that
        /// calendarNumber + 2 would give.
        /// </summary>
        internal Calendar GetCalendar(int calendarNumber)
        {
            switch (calendarNumber)
            {
                case 1:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar1];
                case 2:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar2];
                case 3:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar3];
                case 4:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar4];
                case 5:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar5];
                case 6:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar6];
                case 7:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar7];
                case 8:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar8];
                case 9:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar9];
                case 10:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar10];
                case 11:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar11];
                case 12:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar12];
                case 13:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar13];
                case 14:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar14];
                case 15:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar15];
                case 16:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar16];
                case 17:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar17];
                case 18:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar18];
                case 19:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar19];
                case 20:
                    return (Calendar)this.dObject.ObjectsList[(uint)obj_Indices.obj_calendar20];

                // Any number outside 1 to 20, including 0, 21 and negatives, returns null instead
                // of throwing, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
