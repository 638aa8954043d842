/*
 * Runs the fan-coil control for one floor of the Shizuku building model and exposes it as a BACnet
 * device. The device's objects hold calendar numbers, weekly operation schedules, seasonal
 * setpoints and on/off bands, plus the live temperature, humidity and operating state of two
 * fan-coil units. On each manipulation step the controller picks the first of four calendars that
 * fits the model's current date and takes the mode scheduled for the current minute. It then
 * applies on/off control with a dead band to both units and opens the matching hot or chilled
 * water regulators. On each measurement step it copies the units' states back into the BACnet
 * input objects; both steps lock the device object and depend on the object positions fixed in
 * makeDeviceObject matching the obj_Indices values.
 */
namespace Shizuku.Controllers
{
    using System;
    using System.IO.BACnet;
    using Shizuku.Models;

    /// <summary>
    /// Controls the two fan-coil units of one floor: index 0 is the EV hall unit and index 1 the WC
    /// unit, judging by the setpoints each is compared with.
    /// </summary>
    [Serializable]
    public class FCUController : AbstractShizukuController, ImmutableFCUController
    {
        /// <summary>
        /// Mode taken from the active weekly schedule; the numbers are the values stored in the
        /// schedule objects and listed in their descriptions, so they must stay in step with them.
        /// </summary>
        public enum OperatingMode
        {
            ShutOff = 0,
            Blow = 1,
            Cooling = 2,
            Heating = 3
        }

        /// <summary>
        /// Resolves the calendar numbers held in objects 0 to 3 to calendar objects through
        /// GetCalendar.
        /// </summary>
        private BuildingController bController = null;
        /// <summary>
        /// Zero-based floor index: it selects the floor's units in FCUs and its regulators, and
        /// shows up as FloorNumber + 1 in the device name and ID.
        /// </summary>
        public int FloorNumber { get; private set; }
        /// <summary>
        /// Last mode taken from a schedule; it keeps its value between switch times and starts at
        /// ShutOff, the enum's default of 0.
        /// </summary>
        public OperatingMode Mode { get; private set; }

        /// <summary>
        /// Shizukuの制御器のオペジェクトを作る．
        /// </summary>

        public FCUController(int floorNumber, uint buildingID, BuildingController bCntrl)
        {
            // The device ID is the decimal concatenation of the building ID, "05", the one-based
            // floor number and "00": building 1 with floor index 2 gives "105300", i.e. 105300.
            // The floor part has no fixed width, so floor index 9 gives "1051000", one digit
            // longer. FloorNumber and DeviceID must be set before makeDeviceObject, which uses
            // both.
            FloorNumber = floorNumber;
            bController = bCntrl;
            DeviceID = uint.Parse(buildingID.ToString() + "05" + (floorNumber + 1).ToString() + "00");
            makeDeviceObject();
        }

        // FCU制御器の機器コマンド・センサネットワーク化用デバイスオブジェクトを作る関数

        private void makeDeviceObject()
        {
            // Builds the device with 26 objects whose instance numbers run 0 to 25 in the order
            // they are added. obj_Indices repeats these numbers and the update methods index
            // ObjectsList with them, so adding, removing or reordering an object here needs the
            // enum changed too. Objects 0 to 3 hold the calendar numbers 2 to 5 by default, one
            // per season slot, each tied to one of schedules 4 to 7 and one of setpoints 8 to 11
            // and 13 to 16.
            string deviceName = "Controller of FCU " + (FloorNumber + 1).ToString() + "F";
            dObject = new BaCSharp.DeviceObject(DeviceID, deviceName, deviceName, true);
            // 0
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<int>(0, "Calendar number of schedule 1", "Calendar number of schedule 1", 2, BacnetUnitsId.UNITS_NO_UNITS));
            // 1
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<int>(1, "Calendar number of schedule 2", "Calendar number of schedule 2", 3, BacnetUnitsId.UNITS_NO_UNITS));
            // 2
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<int>(2, "Calendar number of schedule 3", "Calendar number of schedule 3", 4, BacnetUnitsId.UNITS_NO_UNITS));
            // 3
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<int>(3, "Calendar number of schedule 4", "Calendar number of schedule 4", 5, BacnetUnitsId.UNITS_NO_UNITS));

            // スケジュール制御のための時刻表を保持する時刻表
            BaCSharp.Schedule aSchedule = new BaCSharp.Schedule(4, "Operation Schedule 1", "Operation Schedule 1(0:Shutoff; 1:Blow; 2:Cooling; 3:Heating)");
            // Day indices 0 to 4 are Monday to Friday under the mapping in
            // UpdateManipulatedVariables. Only the hour and minute of these DateTimes are
            // compared, so the calendar date plays no part. Weekdays switch to heating (3) at 8:30
            // and back to shutoff at 22:00.
            for (int i = 0; i < 5; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1,  0, 00, 00), 0);
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1,  8, 30, 00), 3);
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 22,  0, 00), 0);
            }
            // Saturday and Sunday (indices 5 and 6) stay shut off all day.
            for (int i = 5; i < 7; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 00, 00, 00), 0);
            }
            // 4
            dObject.AddBacnetObject(aSchedule);

            aSchedule = new BaCSharp.Schedule(5, "Operation Schedule 2", "Operation Schedule 2(0:Shutoff; 1:Blow; 2:Cooling; 3:Heating)");
            // Same weekday pattern as schedule 1, but with cooling (2) from 8:30 to 22:00.
            for (int i = 0; i < 5; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1,  0, 00, 00), 0);
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1,  8, 30, 00), 2);
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 22,  0, 00), 0);
            }
            for (int i = 5; i < 7; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 00, 00, 00), 0);
            }
            // 5
            dObject.AddBacnetObject(aSchedule);

            aSchedule = new BaCSharp.Schedule(6, "Operation Schedule 3", "Operation Schedule 3(0:Shutoff; 1:Blow; 2:Cooling; 3:Heating)");
            // Identical to schedule 2 by default.
            for (int i = 0; i < 5; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1,  0, 00, 00), 0);
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1,  8, 30, 00), 2);
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 22,  0, 00), 0);
            }
            for (int i = 5; i < 7; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 00, 00, 00), 0);
            }
            // 6
            dObject.AddBacnetObject(aSchedule);

            aSchedule = new BaCSharp.Schedule(7, "Operation Schedule 4", "Operation Schedule 4(0:Shutoff; 1:Blow; 2:Cooling; 3:Heating)");
            // The fourth slot is shut off on all seven days.
            for (int i = 0; i < 7; i++)
            {
                aSchedule.AddSchedule(i, new DateTime(1999, 1, 1, 00, 00, 00), 0);
            }
            // 7
            dObject.AddBacnetObject(aSchedule);

            // 8
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(8,  "Setpoint of EV Hall Temperature[C]", "Setpoint of EV Hall Temperature[C] for season 1", 22.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 9
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(9,  "Setpoint of EV Hall Temperature[C]", "Setpoint of EV Hall Temperature[C] for season 2", 26.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 10
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(10, "Setpoint of EV Hall Temperature[C]", "Setpoint of EV Hall Temperature[C] for season 3", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 11
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(11, "Setpoint of EV Hall Temperature[C]", "Setpoint of EV Hall Temperature[C] for season 4", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 12
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(12, "On/Off band of EV Hall Temperature control", "On/Off band of EV Hall Temperature control for season 4", 2.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // 13
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(13, "Setpoint of WC Temperature[C]", "Setpoint of WC Temperature[C] for season 1", 22.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 14
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(14, "Setpoint of WC Temperature[C]", "Setpoint of WC Temperature[C] for season 2", 26.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 15
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(15, "Setpoint of WC Temperature[C]", "Setpoint of WC Temperature[C] for season 3", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 16
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(16, "Setpoint of WC Temperature[C]", "Setpoint of WC Temperature[C] for season 4", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 17
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(17, "On/Off band of WC Temperature control", "On/Off band of WC Temperature control for season 4", 2.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // 18
            dObject.AddBacnetObject(new BaCSharp.BinaryInput(18, "Is EV Hall FCU Operating", "Is EV Hall FCU Operating", false));
            // 19
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(19, "EV Hall Drybulb Temperature [C]", "EV Hall Drybulb Temperature [C]", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 20
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(20, "EV Hall Relative Humidity [%]", "EV Hall Relative Humidity [%]", 50.0, BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            // 21
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(21, "Setpoint of EV Hall Temperature[C]", "Setpoint of EV Hall Temperature[C]", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // 22
            dObject.AddBacnetObject(new BaCSharp.BinaryInput(22, "Is WC FCU Operating", "Is WC FCU Operating", false));
            // 23
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(23, "WC Drybulb Temperature [C]", "WC Drybulb Temperature [C]", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // 24
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(24, "WC Relative Humidity [%]", "WC Relative Humidity [%]", 50.0, BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            // 25
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<double>(25, "Setpoint of WC Temperature[C]", "Setpoint of WC Temperature[C]", 24.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
        }

        /// <summary>
        /// Positions of the device objects in ObjectsList. The calendar, schedule and seasonal
        /// setpoint groups are laid out in the same order, so adding the calendar offset i (0 to 3)
        /// to the first member of a group picks the matching season: i = 2 selects schedule 6, EV
        /// setpoint 10 and WC setpoint 15.
        /// </summary>
        private enum obj_Indices
        {
            obj_calendar1 = 0,
            obj_calendar2 = 1,
            obj_calendar3 = 2,
            obj_calendar4 = 3,

            /// <summary>
            /// Schedule 4 + i belongs to calendar i.
            /// </summary>
            obj_operationSchedule1 = 4,
            obj_operationSchedule2 = 5,
            obj_operationSchedule3 = 6,
            obj_operationSchedule4 = 7,

            obj_evTemperatureSetPoint1 = 8,
            obj_evTemperatureSetPoint2 = 9,
            obj_evTemperatureSetPoint3 = 10,
            obj_evTemperatureSetPoint4 = 11,
            /// <summary>
            /// One band per area serves all four seasons; it is not offset by i.
            /// </summary>
            obj_evTemperatureSetPointOnOffBand = 12,

            obj_wcTemperatureSetPoint1 = 13,
            obj_wcTemperatureSetPoint2 = 14,
            obj_wcTemperatureSetPoint3 = 15,
            obj_wcTemperatureSetPoint4 = 16,
            obj_wcTemperatureSetPointOnOffBand = 17,

            /// <summary>
            /// Inputs 18 to 20 and 22 to 24 are refreshed only by UpdateMeasuredVariables.
            /// </summary>
            obj_evOperating = 18,
            obj_evTemperature = 19,
            obj_evRelativeHumdity = 20,
            /// <summary>
            /// Setpoint in use, passed to WriteValueWithPriority8 on each manipulation step.
            /// </summary>
            obj_evTemperatureSetPointC = 21,

            obj_wcOperating = 22,
            obj_wcTemperature = 23,
            obj_wcRelativeHumdity = 24,
            obj_wcTemperatureSetPointC = 25
        }

        /// <summary>
        /// Runs one control step; nothing in the device or the building changes unless one of the
        /// four calendars fits building.Now.
        /// </summary>
        public override void UpdateManipulatedVariables(Building building)
        {
            // The base step runs before the lock is taken.
            base.UpdateManipulatedVariables(building);

            // Both update methods lock the device object, so reading the configured values and
            // writing the inputs don't interleave with other code that locks it.
            lock (dObject)
            {
                // DayOfWeek counts from Sunday = 0; adding 6 and taking modulo 7 shifts it so
                // Monday = 0 and Sunday = 6, matching the day indices used when filling the
                // schedules. Example: Wednesday (3) gives 9 % 7 = 2.
                var today = ((int)building.Now.DayOfWeek + 6) % 7;
                // Calendars are tried in order 0 to 3 and the first fitting one wins, so a lower
                // slot takes precedence where calendars overlap.
                var i = (int)obj_Indices.obj_calendar1;
                while (true)
                {
                    // The output holds a calendar number, not a calendar; bController turns it
                    // into the Calendar whose entries are tested against the current date.
                    int calInd = ((BaCSharp.AnalogOutput<int>)dObject.ObjectsList[i]).m_PROP_PRESENT_VALUE;
                    BaCSharp.Calendar cal = bController.GetCalendar(calInd);
                    if (isAFittingDate(cal.CalenarEntry, building.Now))
                    {
                        // Today's list of switch times from the schedule paired with this
                        // calendar, with the seasonal setpoints taken from the same offset i.
                        var aSchedule = ((BaCSharp.Schedule)dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule1 + i]).m_PROP_WEEKLY_SCHEDULE.days[today];
                        var evTempSetPoint = ((BaCSharp.AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_evTemperatureSetPoint1 + i]).m_PROP_PRESENT_VALUE;
                        var wcTempSetPoint = ((BaCSharp.AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wcTemperatureSetPoint1 + i]).m_PROP_PRESENT_VALUE;
                        foreach (var aDaySchedule in aSchedule)
                        {
                            // Only an entry whose hour and minute equal the current time changes
                            // Mode. Between switch times the previous Mode is kept, so a switch
                            // takes effect only if a step falls within that minute. The first
                            // matching entry is used.
                            if (aDaySchedule.dt.Hour == building.Now.Hour && aDaySchedule.dt.Minute == building.Now.Minute)
                            {
                                // A value outside 0 to 3 gives an unnamed enum value, which falls
                                // through to the shutoff branch below.
                                Mode = (OperatingMode)aDaySchedule.Value;
                                break;
                            }
                        }

                        // Setpoint temperature manipulation is locked by PC priority 8.
                        var wcSetPointObject = (BaCSharp.AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wcTemperatureSetPointC];
                        // The seasonal setpoint and the current-setpoint object 25 go to
                        // WriteValueWithPriority8; its return value, not the seasonal one, is what
                        // the WC on/off control uses.
                        wcTempSetPoint = WriteValueWithPriority8(wcTempSetPoint, wcSetPointObject);
                        var evSetPointObject = (BaCSharp.AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_evTemperatureSetPointC];
                        // Same for the EV hall, with object 21.
                        evTempSetPoint = WriteValueWithPriority8(evTempSetPoint, evSetPointObject);

                        // Unit 0 on the floor uses regulator iNet and unit 1 uses iNet + 1 below.
                        var evShizukuFCU = building.AirConditioningSystem.FCUs[FloorNumber][0];
                        var wcShizukuFCU = building.AirConditioningSystem.FCUs[FloorNumber][1];
                        var evOnOffBand = ((BaCSharp.AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_evTemperatureSetPointOnOffBand]).m_PROP_PRESENT_VALUE;
                        var wcOnOffBand = ((BaCSharp.AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wcTemperatureSetPointOnOffBand]).m_PROP_PRESENT_VALUE;

                        // On/Off control of evShizukuFCU
                        if (Mode == OperatingMode.Heating)
                        {
                            // Dead-band control around the setpoint. With setpoint 22 and band 2,
                            // a heating unit drops to Blow above 24 and a non-heating unit starts
                            // heating below 20; between 20 and 24 its mode is left as it is. The
                            // cooling branch mirrors this: with 26 and band 2, cooling starts
                            // above 28 and stops below 24.
                            if (evShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Heating &&
                                evTempSetPoint + evOnOffBand < evShizukuFCU.ThermoMeter.Value)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 0, Models.FanCoilUnit.OperatingMode.Blow);
                            else if (evShizukuFCU.Mode != Models.FanCoilUnit.OperatingMode.Heating &&
                                     evShizukuFCU.ThermoMeter.Value < evTempSetPoint - evOnOffBand)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 0, Models.FanCoilUnit.OperatingMode.Heating);
                            // On/Off control of wcShizukuFCU
                            if (wcShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Heating &&
                                wcTempSetPoint + wcOnOffBand < wcShizukuFCU.ThermoMeter.Value)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 1, Models.FanCoilUnit.OperatingMode.Blow);
                            else if (wcShizukuFCU.Mode != Models.FanCoilUnit.OperatingMode.Heating &&
                                     wcShizukuFCU.ThermoMeter.Value < wcTempSetPoint - wcOnOffBand)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 1, Models.FanCoilUnit.OperatingMode.Heating);
                        }
                        else if (Mode == OperatingMode.Cooling)
                        {
                            // On/Off control of evShizukuFCU
                            if (evShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Cooling &&
                                evShizukuFCU.ThermoMeter.Value < evTempSetPoint - evOnOffBand)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 0, Models.FanCoilUnit.OperatingMode.Blow);
                            else if (evShizukuFCU.Mode != Models.FanCoilUnit.OperatingMode.Cooling &&
                                     evTempSetPoint + evOnOffBand < evShizukuFCU.ThermoMeter.Value)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 0, Models.FanCoilUnit.OperatingMode.Cooling);
                            // On/Off control of wcShizukuFCU
                            if (wcShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Cooling &&
                                wcShizukuFCU.ThermoMeter.Value < wcTempSetPoint - wcOnOffBand)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 1, Models.FanCoilUnit.OperatingMode.Blow);
                            else if (wcShizukuFCU.Mode != Models.FanCoilUnit.OperatingMode.Cooling &&
                                     wcTempSetPoint + wcOnOffBand < wcShizukuFCU.ThermoMeter.Value)
                                building.AirConditioningSystem.
                                    SetFCUMode(FloorNumber, 1, Models.FanCoilUnit.OperatingMode.Cooling);
                        }
                        else if (Mode == OperatingMode.Blow)
                        {
                            // In blow mode both units run fan only, with no temperature check.
                            building.AirConditioningSystem.SetFCUMode(FloorNumber, 0,  Models.FanCoilUnit.OperatingMode.Blow);
                            building.AirConditioningSystem.SetFCUMode(FloorNumber, 1,  Models.FanCoilUnit.OperatingMode.Blow);
                        }
                        else
                        {
                            // Shutoff, or any other Mode value, switches both units off.
                            building.AirConditioningSystem.SetFCUMode(FloorNumber, 0,  Models.FanCoilUnit.OperatingMode.ShutOff);
                            building.AirConditioningSystem.SetFCUMode(FloorNumber, 1,  Models.FanCoilUnit.OperatingMode.ShutOff);
                        }

                        // Regulator numbers for this floor's two units are 4 and 5, or 5 and 6 on
                        // floor index 0; the same numbers are used on the hot and chilled water
                        // networks.
                        int iNet = 4;
                        if (FloorNumber == 0)
                        {
                            iNet = 5;
                        }
                        // All four regulators are closed first, so each unit ends with at most one
                        // open regulator, and a unit in Blow or ShutOff with none.
                        building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, iNet, 0.0);
                        building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, iNet + 1, 0.0);

                        building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, iNet, 0.0);
                        building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, iNet + 1, 0.0);
                        // Reads each unit's Mode after the switching above and fully opens the
                        // regulator on the network that matches it: hot water for heating, chilled
                        // water for cooling.
                        if (evShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Heating)
                        {
                            building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, iNet, 1.0);
                        }
                        else if (evShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Cooling)
                        {
                            building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, iNet, 1.0);
                        }
                        if (wcShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Heating)
                        {
                            building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, iNet + 1, 1.0);
                        }
                        else if (wcShizukuFCU.Mode == Models.FanCoilUnit.OperatingMode.Cooling)
                        {
                            building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, iNet + 1, 1.0);
                        }

                        // Returns after the first fitting calendar, so later calendars are not
                        // applied in the same step.
                        return;
                    }
                    i++;  // next calendar
                    // After calendar 3 the loop ends without any change to the units or
                    // regulators.
                    if (i > (int)obj_Indices.obj_calendar4)
                    {
                        break; // end of while (true)!
                    }
                }
            }
        }

        /// <summary>
        /// Copies the state of this floor's two units into the device's input objects: the
        /// operating flag, dry-bulb temperature and relative humidity. The EV hall objects come
        /// from unit 0 and the WC objects from unit 1; the setpoint objects 21 and 25 are not
        /// touched here.
        /// </summary>
        public override void UpdateMeasuredVariables(Building building)
        {
            // The base step runs first, outside the lock.
            base.UpdateMeasuredVariables(building);

            lock (dObject)
            {
                var shizukuFCUs = building.AirConditioningSystem.FCUs[FloorNumber];

                // The operating flag is 1 only for heating or cooling; a unit in Blow counts as
                // not operating, just like ShutOff.
                if (shizukuFCUs[0].Mode == Models.FanCoilUnit.OperatingMode.Cooling ||
                    shizukuFCUs[0].Mode == Models.FanCoilUnit.OperatingMode.Heating)
                {
                    ((BaCSharp.BinaryInput)dObject.ObjectsList[(int)obj_Indices.obj_evOperating])
                        .m_PROP_PRESENT_VALUE
                        = 1;
                }
                else
                {
                    ((BaCSharp.BinaryInput)dObject.ObjectsList[(int)obj_Indices.obj_evOperating])
                        .m_PROP_PRESENT_VALUE
                        = 0;
                }
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_evTemperature])
                    .m_PROP_PRESENT_VALUE
                    = shizukuFCUs[0].ThermoMeter.Value;
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_evRelativeHumdity])
                    .m_PROP_PRESENT_VALUE
                    = shizukuFCUs[0].HumidityMeter.Value;

                // Same mapping for the WC unit, into objects 22 to 24.
                if (shizukuFCUs[1].Mode == Models.FanCoilUnit.OperatingMode.Cooling ||
                    shizukuFCUs[1].Mode == Models.FanCoilUnit.OperatingMode.Heating)
                {
                    ((BaCSharp.BinaryInput)dObject.ObjectsList[(int)obj_Indices.obj_wcOperating])
                        .m_PROP_PRESENT_VALUE
                        = 1;
                }
                else
                {
                    ((BaCSharp.BinaryInput)dObject.ObjectsList[(int)obj_Indices.obj_wcOperating])
                        .m_PROP_PRESENT_VALUE
                        = 0;
                }
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wcTemperature])
                    .m_PROP_PRESENT_VALUE
                    = shizukuFCUs[1].ThermoMeter.Value;
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wcRelativeHumdity])
                    .m_PROP_PRESENT_VALUE
                    = shizukuFCUs[1].HumidityMeter.Value;

            }
        }
    } // FCUController class
} // Shizuku.Controllers namespace
