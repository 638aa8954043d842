/*
 * Runs one air handling unit of the simulated building as a BACnet device. makeDeviceObject
 * publishes schedules, setpoints, PID gains, readings and commands as objects of dObject.
 * UpdateMeasuredVariables copies the building AHU's meter readings into the input objects.
 * UpdateManipulatedVariables reads the objects back to choose the season and operating mode, steps
 * a supply-air PID that sets the coil valve lift and one PID per zone that sets its VAV opening,
 * then commands fan speed, outdoor air, humidification and heat recovery. Initialize must run
 * first so the PIDs and timers start from the building's current time.
 */
using System.Linq;
using System.Collections.Generic;
using BaCSharp;
using Shizuku.Models;
using IO = System.IO;

namespace Shizuku.Controllers
{
    /// <summary>
    /// 空調ユニットを運用するクラスです．
    /// </summary>
    [System.Serializable]
    public class AHUController : AbstractShizukuController, ImmutableAHUController
    {
        /// <summary>
        /// 動作モード
        /// </summary>
        public enum OperatingMode
        {
            /// <summary>
            /// The four values are 0 to 3 in this order, which is how the operation schedules'
            /// values (0:Shutoff, 1:Ventilation, 2:Cooling, 3:Heating) are cast into a mode. Mode
            /// starts as ShutOff, the enum's default value, so the first schedule entry that names
            /// any other mode counts as a change.
            /// </summary>
            ShutOff,
            Ventilating,
            Cooling,
            Heating
        }

        /// <summary>
        /// 階の番号
        /// </summary>
        public int FloorNumber { get; private set; }

        /// <summary>
        /// 空調機の番号
        /// </summary>
        public int AHUNumber { get; private set; }

        /// <summary>
        /// 動作モード
        /// </summary>
        public OperatingMode Mode { get; private set; }

        /// <summary>
        /// 給気温度設定値[℃]
        /// </summary>
        public double SupplyAirTemperatureSetPoint
        {
            // Returns the supply-air PID's current setpoint. UpdateManipulatedVariables sets it
            // from the present value of obj_suplyTemperatureSetPointC on each cooling or heating
            // step; in other modes it keeps its last value.
            get { return vwvPID.SetPoint; }
        }

        /// <summary>
        /// 給気温度設定値の最適化を行うならばtrue，そうでなければfalse．
        /// </summary>
        public bool OptimizeSupplyAirTemperatureSetPoint { get; private set; } = false;

        /// <summary>
        /// 給気温度を更新する時間間隔[s]
        /// </summary>
        public double SupplyAirTemperatureControlInterval { get; private set; } = 300.0;

        /// <summary>
        /// air flow rateを更新する時間間隔[s]
        /// </summary>
        public double AirFlowRateControlInterval { get; private set; } = 60.0;

        /// <summary>
        /// 給気温度設定値の変動幅[℃]
        /// </summary>
        public double SupplyAirTemperatureSetPointVariationRange { get; private set; } = 0.5;
        /// <summary>
        /// Step applied to fanDeltaR once per AirFlowRateControlInterval. With the default 60 s
        /// interval, fanDeltaR climbs from 0.0 to its 1.0 cap in 100 steps (100 minutes) and falls
        /// to its -0.6 floor in 60 steps (60 minutes).
        /// </summary>
        const double FAN_ROTATION_RATIO_DELTA = 0.01;

        /// <summary>
        /// Serves four roles: the lower clamp of every VAV PID output, the opening that
        /// getNewSupplyTemperatureSetpoint treats as a VAV at minimum, the floor of the fan
        /// rotation ratio in updateRotationRatio, and the fixed rotation ratio while ventilating.
        /// </summary>
        public const double MIN_VAV_OPENINGRATE = 0.4;
        /// <summary>
        /// Bounds on the supply air setpoint when load reset moves it: heating stays within 20 to
        /// 50 °C and cooling within 8 to 20 °C. The minimums also give the starting setpoints
        /// written on entering a coil mode: 20 + 15 = 35 °C for heating and 8 + 6 = 14 °C for
        /// cooling.
        /// </summary>
        const double MAX_SP_HEATING = 50.0;
        const double MIN_SP_HEATING = 20.0;
        const double MAX_SP_COOLING = 20.0;
        const double MIN_SP_COOLING = 8.0;


        /// <summary>
        /// Building-level controller whose GetCalendar turns the calendar numbers stored in
        /// obj_calendar1 to obj_calendar4 into the calendars used for season selection.
        /// </summary>
        BuildingController bController;
        /// <summary>
        /// Supply air temperature PID. Its output is bounded to 0..1 in the constructor and becomes
        /// the valve lift of this AHU's chilled or hot water regulator.
        /// </summary>
        PIDController vwvPID;
        /// <summary>
        /// One zone temperature PID per VAV, indexed like the zone objects; the six entries set the
        /// upper limit on the AHU's VAVNumber.
        /// </summary>
        PIDController[] vavPIDs;
        /// <summary>
        /// Accumulated correction that updateRotationRatio adds to the flow-based rotation ratio.
        /// It is kept between -0.6 and 1.0 and reset to 0.0 on every ShutOff step. Being
        /// non-serialized, it comes back as 0.0 after deserialization, and Initialize does not
        /// touch it.
        /// </summary>
        [System.NonSerialized]
        double fanDeltaR = 0.0;
        /// <summary>
        /// Time of the last load-reset adjustment. It is excluded from serialization and is set
        /// again by Initialize and on each mode change, so the 300 s interval counts from those
        /// moments.
        /// </summary>
        [System.NonSerialized]
        System.DateTime lstSATCtrlTime;
        /// <summary>
        /// Time of the last fan rotation ratio update, used to space updateRotationRatio's work by
        /// AirFlowRateControlInterval. It is reset by Initialize and on each mode change.
        /// </summary>
        [System.NonSerialized]
        System.DateTime lstAFRCtrlTime;
        /// <summary>
        /// The outdoor air damper is held shut until this time. It is set to the start time plus
        /// obj_OACutMinute when the unit leaves ShutOff. Initialize sets it to building.Now, which
        /// means there is no cut period at start-up.
        /// </summary>
        [System.NonSerialized]
        System.DateTime oaCutTime;


        /// <summary>
        /// floorNumber and ahuNumber are zero-based. The device ID and object names use each number
        /// plus one, and the parity of ahuNumber selects the season 1 supply air default.
        /// </summary>
        public AHUController(int floorNumber, int ahuNumber, uint buildingID, double timeStep, BuildingController bCntrl)
        {
            FloorNumber = floorNumber;
            AHUNumber = ahuNumber;
            bController = bCntrl;
            // The device ID is the decimal concatenation of buildingID, "04", floor+1, "0" and
            // AHU+1, parsed as uint. For buildingID 1, floorNumber 2 and ahuNumber 3 the text is
            // "104304", giving 104304. A floor or AHU number of 9 or more adds a digit, and text
            // above uint.MaxValue makes uint.Parse throw OverflowException.
            DeviceID = uint.Parse(buildingID.ToString() + "04" + (floorNumber + 1).ToString() + "0" + (ahuNumber + 1).ToString());
            // Must follow the DeviceID, FloorNumber and AHUNumber assignments, because
            // makeDeviceObject uses all three to create the device and its name.
            makeDeviceObject();

            // The last three arguments equal the defaults of obj_VWVPid_P, obj_VWVPid_I and
            // obj_VWVPid_D, so the gain comparison in UpdateManipulatedVariables finds no change
            // until a client writes new gains. The 0 to 1 output bounds set below are the range of
            // the valve lift this output becomes.
            vwvPID = new PIDController(timeStep, 15.0, false, false, 1.05, 1680.0, 0.0);
            vwvPID.MaxOutput = 1.0;
            vwvPID.MinOutput = 0.0;

            vavPIDs = new PIDController[6];
            for (int i = 0; i < vavPIDs.Length; ++i)
            {
                vavPIDs[i] = new PIDController(timeStep, 24.0, false, false, 1.225, 0.0, 0.0);
                vavPIDs[i].MaxOutput = 1.0;
                vavPIDs[i].MinOutput = MIN_VAV_OPENINGRATE;
            }
        }

        /// <summary>
        /// Each member's value is the BACnet instance number of an object and the key used to fetch
        /// it from dObject.ObjectsList. The loops add a zone index 0..5 to obj_zone1SP_C,
        /// obj_zone1VAV_P, obj_zone1VAV_I, obj_zone1VAV_D, obj_zone1TMP and obj_zone1VAV_Position.
        /// Each group of six zone members must therefore stay contiguous and in zone order.
        /// </summary>
        enum obj_Indices
        {
            obj_calendar1,              // Calendar number of schedule 1
            obj_calendar2,              // Calendar number of schedule 2
            obj_calendar3,              // Calendar number of schedule 3
            obj_calendar4,              // Calendar number of schedule 4
            obj_operationSchedule1,     // Schedule of operation 1 (0: OFF, 1:Ventilation, 2:Cooling, 3:Heating)
            obj_operationSchedule2,     // Schedule of operation 2 (0: OFF, 1:Ventilation, 2:Cooling, 3:Heating)
            obj_operationSchedule3,     // Schedule of operation 3 (0: OFF, 1:Ventilation, 2:Cooling, 3:Heating)
            obj_operationSchedule4,     // Schedule of operation 4 (0: OFF, 1:Ventilation, 2:Cooling, 3:Heating)
            obj_loadResetEnabled,       // Load reset control is enabled or not. 0: Disabled, 1:Enabled
            obj_OADamperOpeningRate,    // Opening rate of OA Damper [-]
            obj_OACutMinute,            // Outdoor air-cutting minutes during precooling or preheating.[min]
            obj_suplyTemperatureSetPoint1,    // Setpoint of Supply Air Drybulb Temperture[C] for season 1
            obj_suplyTemperatureSetPoint2,    // Setpoint of Supply Air Drybulb Temperture[C] for season 2
            obj_suplyTemperatureSetPoint3,    // Setpoint of Supply Air Drybulb Temperture[C] for season 3
            obj_suplyTemperatureSetPoint4,    // Setpoint of Supply Air Drybulb Temperture[C] for season 4
            obj_VWVPid_P,                           // Proportinal gain for supply air temperature control
            obj_VWVPid_I,                           // Integral time for supply air temperature control
            obj_VWVPid_D,                           // Derivative time for supply air temperature control
            obj_relativeHumitidySetPoint,           // SetPoint of Return Air Relative Humidity[%]
            obj_relativeHumitidySetPointDelta,      // On / Off band of Relative Humidity control[%]
            obj_zone1SP_1,              // Setpoint of Zone 1 Drybulb Temperature[C] for season 1
            obj_zone1SP_2,              // Setpoint of Zone 1 Drybulb Temperature[C] for season 2
            obj_zone1SP_3,              // Setpoint of Zone 1 Drybulb Temperature[C] for season 3
            obj_zone1SP_4,              // Setpoint of Zone 1 Drybulb Temperature[C] for season 4
            obj_zone2SP_1,              // Setpoint of Zone 2 Drybulb Temperature[C] for season 1
            obj_zone2SP_2,              // Setpoint of Zone 2 Drybulb Temperature[C] for season 2
            obj_zone2SP_3,              // Setpoint of Zone 2 Drybulb Temperature[C] for season 3
            obj_zone2SP_4,              // Setpoint of Zone 2 Drybulb Temperature[C] for season 4
            obj_zone3SP_1,              // Setpoint of Zone 3 Drybulb Temperature[C] for season 1
            obj_zone3SP_2,              // Setpoint of Zone 3 Drybulb Temperature[C] for season 2
            obj_zone3SP_3,              // Setpoint of Zone 3 Drybulb Temperature[C] for season 3
            obj_zone3SP_4,              // Setpoint of Zone 3 Drybulb Temperature[C] for season 4
            obj_zone4SP_1,              // Setpoint of Zone 4 Drybulb Temperature[C] for season 1
            obj_zone4SP_2,              // Setpoint of Zone 4 Drybulb Temperature[C] for season 2
            obj_zone4SP_3,              // Setpoint of Zone 4 Drybulb Temperature[C] for season 3
            obj_zone4SP_4,              // Setpoint of Zone 4 Drybulb Temperature[C] for season 4
            obj_zone5SP_1,              // Setpoint of Zone 5 Drybulb Temperature[C] for season 1
            obj_zone5SP_2,              // Setpoint of Zone 5 Drybulb Temperature[C] for season 2
            obj_zone5SP_3,              // Setpoint of Zone 5 Drybulb Temperature[C] for season 3
            obj_zone5SP_4,              // Setpoint of Zone 5 Drybulb Temperature[C] for season 4
            obj_zone6SP_1,              // Setpoint of Zone 6 Drybulb Temperature[C] for season 1
            obj_zone6SP_2,              // Setpoint of Zone 6 Drybulb Temperature[C] for season 2
            obj_zone6SP_3,              // Setpoint of Zone 6 Drybulb Temperature[C] for season 3
            obj_zone6SP_4,              // Setpoint of Zone 6 Drybulb Temperature[C] for season 4
            obj_zone1VAV_P,             // P value of zone 1 VAV PID Control
            obj_zone2VAV_P,             // P value of zone 2 VAV PID Control
            obj_zone3VAV_P,             // P value of zone 3 VAV PID Control
            obj_zone4VAV_P,             // P value of zone 4 VAV PID Control
            obj_zone5VAV_P,             // P value of zone 5 VAV PID Control
            obj_zone6VAV_P,             // P value of zone 6 VAV PID Control
            obj_zone1VAV_I,             // I value of zone 1 VAV PID Control
            obj_zone2VAV_I,             // I value of zone 2 VAV PID Control
            obj_zone3VAV_I,             // I value of zone 3 VAV PID Control
            obj_zone4VAV_I,             // I value of zone 4 VAV PID Control
            obj_zone5VAV_I,             // I value of zone 5 VAV PID Control
            obj_zone6VAV_I,             // I value of zone 6 VAV PID Control
            obj_zone1VAV_D,             // D value of zone 1 VAV PID Control
            obj_zone2VAV_D,             // D value of zone 2 VAV PID Control
            obj_zone3VAV_D,             // D value of zone 3 VAV PID Control
            obj_zone4VAV_D,             // D value of zone 4 VAV PID Control
            obj_zone5VAV_D,             // D value of zone 5 VAV PID Control
            obj_zone6VAV_D,             // D value of zone 6 VAV PID Control

            /// <summary>
            /// From here on, every member except obj_bypassHEX holds a live value. Inputs are
            /// filled by UpdateMeasuredVariables and outputs are written by
            /// UpdateManipulatedVariables, while the members above hold settings that only clients
            /// change.
            /// </summary>
            obj_zone1TMP,               // Measured Value of Zone 1 Drybulb Temperature[C]
            obj_zone2TMP,               // Measured Value of Zone 2 Drybulb Temperature[C]
            obj_zone3TMP,               // Measured Value of Zone 3 Drybulb Temperature[C]
            obj_zone4TMP,               // Measured Value of Zone 4 Drybulb Temperature[C]
            obj_zone5TMP,               // Measured Value of Zone 5 Drybulb Temperature[C]
            obj_zone6TMP,               // Measured Value of Zone 6 Drybulb Temperature[C]
            obj_zone1HMD,               // Measured Value of Zone 1 Relative Humidity[%]
            obj_zone2HMD,               // Measured Value of Zone 2 Relative Humidity[%]
            obj_zone3HMD,               // Measured Value of Zone 3 Relative Humidity[%]
            obj_zone4HMD,               // Measured Value of Zone 4 Relative Humidity[%]
            obj_zone5HMD,               // Measured Value of Zone 5 Relative Humidity[%]
            obj_zone6HMD,               // Measured Value of Zone 6 Relative Humidity[%]
            obj_zone1SP_C,              // Setpoint of Zone 1 Drybulb Temperature[C]
            obj_zone2SP_C,              // Setpoint of Zone 2 Drybulb Temperature[C]
            obj_zone3SP_C,              // Setpoint of Zone 3 Drybulb Temperature[C]
            obj_zone4SP_C,              // Setpoint of Zone 4 Drybulb Temperature[C]
            obj_zone5SP_C,              // Setpoint of Zone 5 Drybulb Temperature[C]
            obj_zone6SP_C,              // Setpoint of Zone 6 Drybulb Temperature[C]
            obj_fanRRate,               // Rotation ratio of Supply Fan[-]
            obj_rAirTMP,                // Return Air Drybulb Temperature[C]
            obj_rAirHMD,                // Return Air Relative Humidity[%]
            obj_sAirTMP,                // Supply Air Drybulb Temperature[C]
            obj_sAirHMD,                // Supply Air Relative Humidity[%]
            obj_suplyTemperatureSetPointC, // Setpoint of Supply Air Drybulb Temperature[C]
            obj_co2Lvl,                 // CO2 level [ppm]
            obj_vlvLift,                // Lift of VWV [-]
            obj_isOperating,            // Is AHU Operating or not.
            obj_zone1VAV_Position,      // Position of Zone 1 VAV
            obj_zone2VAV_Position,      // Position of Zone 2 VAV
            obj_zone3VAV_Position,      // Position of Zone 3 VAV
            obj_zone4VAV_Position,      // Position of Zone 4 VAV
            obj_zone5VAV_Position,      // Position of Zone 5 VAV
            obj_zone6VAV_Position,      // Position of Zone 6 VAV
            obj_zone1RADTMP,            // Radiative Temperature of Zone1
            obj_zone2RADTMP,            // Radiative Temperature of Zone2
            obj_zone3RADTMP,            // Radiative Temperature of Zone3
            obj_zone4RADTMP,            // Radiative Temperature of Zone4
            obj_zone5RADTMP,            // Radiative Temperature of Zone5
            obj_zone6RADTMP,            // Radiative Temperature of Zone6
            obj_bypassHEX               // Whether bypass the total HEX of not
        }


        /// <summary>
        /// Creates dObject with one BACnet object per obj_Indices member, each using its enum value
        /// as instance number and added in enum order. Elsewhere each object is read back by that
        /// value and cast to the exact type made here (AnalogOutput&lt;int&gt;,
        /// AnalogOutput&lt;double&gt;, AnalogInput&lt;double&gt;, BinaryOutput, BinaryInput or
        /// Schedule). Changing a type here therefore means changing every cast of it.
        /// </summary>
        void makeDeviceObject()
        {
            // Selects the season 1 supply air setpoint below: 28.5 °C for even AHU numbers and
            // 22.5 °C for odd ones.
            bool isEvenAHUIndex = AHUNumber % 2 == 0;

            // Create AHU controller
            string nameAndDescription = "Controller of AHU" + (FloorNumber + 1) + "-" + (AHUNumber + 1) + " (" + (FloorNumber + 1) + "F ";
            // For example, floor 0 and AHU 2 give "Controller of AHU1-3 (1F South)". AHU numbers 4
            // and above are all labelled Entrance Hall. The same text serves as both name and
            // description.
            if (AHUNumber == 0 || AHUNumber == 1)
                nameAndDescription += "North)";
            else if (AHUNumber == 2 || AHUNumber == 3)
                nameAndDescription += "South)";
            else
                nameAndDescription += "Entrance Hall)";

            dObject = new DeviceObject(DeviceID, nameAndDescription,
                                                 nameAndDescription, true);
            // Default calendar numbers are 2, 3, 4 and 5. UpdateManipulatedVariables passes the
            // present values to bController.GetCalendar and tries slot 1 first, so when several
            // calendars fit a date, the lowest slot decides the season.
            dObject.AddBacnetObject(new AnalogOutput<int>((uint)obj_Indices.obj_calendar1, "Calendar number of schedule 1", "Calendar number of schedule 1",
                                                          2, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>((uint)obj_Indices.obj_calendar2, "Calendar number of schedule 2", "Calendar number of schedule 2",
                                                          3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>((uint)obj_Indices.obj_calendar3, "Calendar number of schedule 3", "Calendar number of schedule 3",
                                                          4, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>((uint)obj_Indices.obj_calendar4, "Calendar number of schedule 4", "Calendar number of schedule 4",
                                                          5, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // Day indices 0 to 4 are Monday to Friday and 5, 6 are Saturday and Sunday, matching
            // the weekday index computed in UpdateManipulatedVariables. Only each entry's time of
            // day is compared later, so the 1999 date is never used. Weekdays get mode 0 at 0:00,
            // heating (3) at 8:00 and 0 at 22:00; weekends stay at 0 all day.
            Schedule sch = new Schedule((uint)obj_Indices.obj_operationSchedule1, "Operation Schedule 1", "Operation Schedule 1(0:Shutoff; 1:Ventilation; 2:Cooling; 3:Heating)");
            for (int d = 0; d < 5; d++)
            {
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
                if (isEvenAHUIndex)
                    sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 8, 0, 0), 3);
                else
                    sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 8, 0, 0), 3);
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 22, 0, 0), 0);
            }
            for (int d = 5; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
            dObject.AddBacnetObject(sch);

            // Schedules 2 and 3 run cooling (2) from 8:00 to 22:00 on weekdays and stay off at
            // weekends.
            sch = new Schedule((uint)obj_Indices.obj_operationSchedule2, "Operation Schedule 2", "Operation Schedule 2(0:Shutoff; 1:Ventilation; 2:Cooling; 3:Heating)");
            for (int d = 0; d < 5; d++)
            {
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 8, 0, 0), 2);
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 22, 0, 0), 0);
            }
            for (int d = 5; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
            dObject.AddBacnetObject(sch);

            sch = new Schedule((uint)obj_Indices.obj_operationSchedule3, "Operation Schedule 3", "Operation Schedule 3(0:Shutoff; 1:Ventilation; 2:Cooling; 3:Heating)");
            for (int d = 0; d < 5; d++)
            {
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 8, 0, 0), 2);
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 22, 0, 0), 0);
            }
            for (int d = 5; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
            dObject.AddBacnetObject(sch);

            // Schedule 4 keeps the unit off all day, every day.
            sch = new Schedule((uint)obj_Indices.obj_operationSchedule4, "Operation Schedule 4", "Operation Schedule 4(0:Shutoff; 1:Ventilation; 2:Cooling; 3:Heating)");
            for (int d = 0; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 0);
            dObject.AddBacnetObject(sch);

            // Load reset is enabled by default. The supply air setpoint is then moved by
            // getNewSupplyTemperatureSetpoint instead of following its schedule, and entering a
            // coil mode writes a starting setpoint of 14 or 35 °C.
            dObject.AddBacnetObject(new BinaryOutput((uint)obj_Indices.obj_loadResetEnabled, "Load reset control is enabled or not", "Load reset control is enabled or not",
                                                     true)); // Load reset control is enabled in default.
            // Opening rate applied whenever no outdoor air cut is active; the default is fully
            // open.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_OADamperOpeningRate, "Opening rate of OA Damper [-]", "Opening rate of OA Damper [-]",
                                                          1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            // The default is 30 minutes, so starting from ShutOff at 8:00 keeps the outdoor air
            // damper shut until 8:30.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_OACutMinute, "Outdoor air-cutting minutes during precooling or preheating [min]", "Outdoor air-cutting minutes during precooling or preheating [min]",
                                                              30.0, IO.BACnet.BacnetUnitsId.UNITS_MINUTES));

            double heatingSP; // Setpoint of supply air temperature at heating
            if (isEvenAHUIndex)
                heatingSP = 28.5;
            else
                heatingSP = 22.5;
            // Supply air setpoint schedules per season, each holding one value for the whole day.
            // Season 1 uses the parity-based value, seasons 2 and 3 use 16.5 °C and season 4 uses
            // 26.5 °C. The single entry is at 0:00:00, and it is applied only on a step landing
            // exactly on that time while the unit is cooling or heating with load reset off.
            sch = new Schedule((uint)obj_Indices.obj_suplyTemperatureSetPoint1, "Setpoint of Supply Air Drybulb Temperature[C] for season 1", "Setpoint of Supply Air Drybulb Temperature[C] for season 1");
            for (int d = 0; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), heatingSP);
            dObject.AddBacnetObject(sch);

            sch = new Schedule((uint)obj_Indices.obj_suplyTemperatureSetPoint2, "Setpoint of Supply Air Drybulb Temperature[C] for season 2", "Setpoint of Supply Air Drybulb Temperature[C] for season 2");
            for (int d = 0; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 16.5);
            dObject.AddBacnetObject(sch);

            sch = new Schedule((uint)obj_Indices.obj_suplyTemperatureSetPoint3, "Setpoint of Supply Air Drybulb Temperature[C] for season 3", "Setpoint of Supply Air Drybulb Temperature[C] for season 3");
            for (int d = 0; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 16.5);
            dObject.AddBacnetObject(sch);

            sch = new Schedule((uint)obj_Indices.obj_suplyTemperatureSetPoint4, "Setpoint of Supply Air Drybulb Temperature[C] for season 4", "Setpoint of Supply Air Drybulb Temperature[C] for season 4");
            for (int d = 0; d < 7; d++)
                sch.AddSchedule(d, new System.DateTime(1999, 1, 1, 0, 0, 0), 26.5);
            dObject.AddBacnetObject(sch);

            // Default gains for the supply-air PID, identical to the numbers given to its
            // constructor. When a client writes any of the three, the next step updates the gains
            // and reinitializes the PID.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_VWVPid_P, "Proportinal gain for supply air temperature control", "Proportinal gain for supply air temperature control",
                                                              1.05, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_VWVPid_I, "Integral time for supply air temperature control", "Integral time for supply air temperature control",
                                                              1680.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_VWVPid_D, "Derivative time for supply air temperature control", "Derivative time for supply air temperature control",
                                                              0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // With the defaults of 40 % and 10 %, humidification during heating switches on below
            // 30 % return air RH and off above 50 %.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_relativeHumitidySetPoint, "SetPoint of Return Air Relative Humidity[%]", "SetPoint of Return Air Relative Humidity[%]",
                                                          40.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_relativeHumitidySetPointDelta, "On/Off band of Relative Humidity control[%]", "On/Off band of Relative Humidity control[%]",
                                                             10.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));

            // The season 1 zone setpoint is 23.0 °C for every AHU and all six zones. Seasons 2, 3
            // and 4 use 25.0, 24.0 and 24.0 °C.
            double heatingSP1; // Setpoint of Zone Air Temperature at heating
            if (isEvenAHUIndex)
                heatingSP1 = 23.0;
            else
                heatingSP1 = 23.0;
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1SP_1, "Setpoint of Zone 1 Drybulb Temperature[C] for season 1", "Setpoint of Zone 1 Drybulb Temperature[C] for season 1",
                                                              heatingSP1, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1SP_2, "Setpoint of Zone 1 Drybulb Temperature[C] for season 2", "Setpoint of Zone 1 Drybulb Temperature[C] for season 2",
                                                              25.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1SP_3, "Setpoint of Zone 1 Drybulb Temperature[C] for season 3", "Setpoint of Zone 1 Drybulb Temperature[C] for season 3",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1SP_4, "Setpoint of Zone 1 Drybulb Temperature[C] for season 4", "Setpoint of Zone 1 Drybulb Temperature[C] for season 4",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2SP_1, "Setpoint of Zone 2 Drybulb Temperature[C] for season 1", "Setpoint of Zone 2 Drybulb Temperature[C] for season 1",
                                                              heatingSP1, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2SP_2, "Setpoint of Zone 2 Drybulb Temperature[C] for season 2", "Setpoint of Zone 2 Drybulb Temperature[C] for season 2",
                                                              25.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2SP_3, "Setpoint of Zone 2 Drybulb Temperature[C] for season 3", "Setpoint of Zone 2 Drybulb Temperature[C] for season 3",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2SP_4, "Setpoint of Zone 2 Drybulb Temperature[C] for season 4", "Setpoint of Zone 2 Drybulb Temperature[C] for season 4",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3SP_1, "Setpoint of Zone 3 Drybulb Temperature[C] for season 1", "Setpoint of Zone 3 Drybulb Temperature[C] for season 1",
                                                              heatingSP1, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3SP_2, "Setpoint of Zone 3 Drybulb Temperature[C] for season 2", "Setpoint of Zone 3 Drybulb Temperature[C] for season 2",
                                                              25.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3SP_3, "Setpoint of Zone 3 Drybulb Temperature[C] for season 3", "Setpoint of Zone 3 Drybulb Temperature[C] for season 3",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3SP_4, "Setpoint of Zone 3 Drybulb Temperature[C] for season 4", "Setpoint of Zone 3 Drybulb Temperature[C] for season 4",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4SP_1, "Setpoint of Zone 4 Drybulb Temperature[C] for season 1", "Setpoint of Zone 4 Drybulb Temperature[C] for season 1",
                                                              heatingSP1, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4SP_2, "Setpoint of Zone 4 Drybulb Temperature[C] for season 2", "Setpoint of Zone 4 Drybulb Temperature[C] for season 2",
                                                              25.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4SP_3, "Setpoint of Zone 4 Drybulb Temperature[C] for season 3", "Setpoint of Zone 4 Drybulb Temperature[C] for season 3",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4SP_4, "Setpoint of Zone 4 Drybulb Temperature[C] for season 4", "Setpoint of Zone 4 Drybulb Temperature[C] for season 4",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5SP_1, "Setpoint of Zone 5 Drybulb Temperature[C] for season 1", "Setpoint of Zone 5 Drybulb Temperature[C] for season 1",
                                                              heatingSP1, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5SP_2, "Setpoint of Zone 5 Drybulb Temperature[C] for season 2", "Setpoint of Zone 5 Drybulb Temperature[C] for season 2",
                                                              25.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5SP_3, "Setpoint of Zone 5 Drybulb Temperature[C] for season 3", "Setpoint of Zone 5 Drybulb Temperature[C] for season 3",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5SP_4, "Setpoint of Zone 5 Drybulb Temperature[C] for season 4", "Setpoint of Zone 5 Drybulb Temperature[C] for season 4",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6SP_1, "Setpoint of Zone 6 Drybulb Temperature[C] for season 1", "Setpoint of Zone 6 Drybulb Temperature[C] for season 1",
                                                              heatingSP1, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6SP_2, "Setpoint of Zone 6 Drybulb Temperature[C] for season 2", "Setpoint of Zone 6 Drybulb Temperature[C] for season 2",
                                                              25.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6SP_3, "Setpoint of Zone 6 Drybulb Temperature[C] for season 3", "Setpoint of Zone 6 Drybulb Temperature[C] for season 3",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6SP_4, "Setpoint of Zone 6 Drybulb Temperature[C] for season 4", "Setpoint of Zone 6 Drybulb Temperature[C] for season 4",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // VAV PID defaults for all zones are P 0.3, I 4140 and D 0. These values, not the
            // constructor's arguments, are what the zone PIDs run with once an update reaches the
            // VAV loop.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1VAV_P, "P value of Zone 1 VAV PID Control", "P value of Zone 1 VAV PID Control",
                                                             0.3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2VAV_P, "P value of Zone 2 VAV PID Control", "P value of Zone 2 VAV PID Control",
                                                             0.3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3VAV_P, "P value of Zone 3 VAV PID Control", "P value of Zone 3 VAV PID Control",
                                                             0.3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4VAV_P, "P value of Zone 4 VAV PID Control", "P value of Zone 4 VAV PID Control",
                                                             0.3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5VAV_P, "P value of Zone 5 VAV PID Control", "P value of Zone 5 VAV PID Control",
                                                             0.3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6VAV_P, "P value of Zone 6 VAV PID Control", "P value of Zone 6 VAV PID Control",
                                                             0.3, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1VAV_I, "I value of Zone 1 VAV PID Control", "I value of Zone 1 VAV PID Control",
                                                             4140.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2VAV_I, "I value of Zone 2 VAV PID Control", "I value of Zone 2 VAV PID Control",
                                                             4140.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3VAV_I, "I value of Zone 3 VAV PID Control", "I value of Zone 3 VAV PID Control",
                                                             4140.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4VAV_I, "I value of Zone 4 VAV PID Control", "I value of Zone 4 VAV PID Control",
                                                             4140.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5VAV_I, "I value of Zone 5 VAV PID Control", "I value of Zone 5 VAV PID Control",
                                                             4140.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6VAV_I, "I value of Zone 6 VAV PID Control", "I value of Zone 6 VAV PID Control",
                                                             4140.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1VAV_D, "D Value of Zone 1 VAV PID Control", "D Value of Zone 1 VAV PID Control",
                                                             0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2VAV_D, "D Value of Zone 2 VAV PID Control", "D Value of Zone 2 VAV PID Control",
                                                             0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3VAV_D, "D Value of Zone 3 VAV PID Control", "D Value of Zone 3 VAV PID Control",
                                                             0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4VAV_D, "D Value of Zone 4 VAV PID Control", "D Value of Zone 4 VAV PID Control",
                                                             0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5VAV_D, "D Value of Zone 5 VAV PID Control", "D Value of Zone 5 VAV PID Control",
                                                             0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6VAV_D, "D Value of Zone 6 VAV PID Control", "D Value of Zone 6 VAV PID Control",
                                                             0.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // Input objects start at 24 °C and 50 % and keep these values until
            // UpdateMeasuredVariables overwrites them. Zones beyond the AHU's VAVNumber are never
            // overwritten.
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone1TMP, "Zone 1 Drybulb Temperature[C]", "Zone 1 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone2TMP, "Zone 2 Drybulb Temperature[C]", "Zone 2 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone3TMP, "Zone 3 Drybulb Temperature[C]", "Zone 3 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone4TMP, "Zone 4 Drybulb Temperature[C]", "Zone 4 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone5TMP, "Zone 5 Drybulb Temperature[C]", "Zone 5 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone6TMP, "Zone 6 Drybulb Temperature[C]", "Zone 6 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone1HMD, "Zone 1 Relative Humidity[%]", "Zone 1 Relative Humidity[%]",
                                                              50.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone2HMD, "Zone 2 Relative Humidity[%]", "Zone 2 Relative Humidity[%]",
                                                              50.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone3HMD, "Zone 3 Relative Humidity[%]", "Zone 3 Relative Humidity[%]",
                                                              50.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone4HMD, "Zone 4 Relative Humidity[%]", "Zone 4 Relative Humidity[%]",
                                                              50.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone5HMD, "Zone 5 Relative Humidity[%]", "Zone 5 Relative Humidity[%]",
                                                              50.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone6HMD, "Zone 6 Relative Humidity[%]", "Zone 6 Relative Humidity[%]",
                                                              50.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));

            // Current zone setpoints. Each step copies the selected season's setpoint into these
            // at priority 8, and the zone PID uses the resulting present value.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1SP_C, "Setpoint of Zone 1 Drybulb Temperature[C]", "Setpoint of Zone 1 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2SP_C, "Setpoint of Zone 2 Drybulb Temperature[C]", "Setpoint of Zone 2 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3SP_C, "Setpoint of Zone 3 Drybulb Temperature[C]", "Setpoint of Zone 3 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4SP_C, "Setpoint of Zone 4 Drybulb Temperature[C]", "Setpoint of Zone 4 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5SP_C, "Setpoint of Zone 5 Drybulb Temperature[C]", "Setpoint of Zone 5 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6SP_C, "Setpoint of Zone 6 Drybulb Temperature[C]", "Setpoint of Zone 6 Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // Written from the supply fan's rotation ratio on each measurement step; the 0.5 here
            // only lasts until the first such step.
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_fanRRate, "Rotation ratio of Supply and Return Fan[-]", "Rotation ratio of Supply and Return Fan[-]",
                                                            0.5, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // Return and supply air readings for clients. The supply-air PID reads the AHU's
            // thermometer directly, not the obj_sAirTMP object.
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_rAirTMP, "Return Air Drybulb Temperature[C]", "Return Air Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_rAirHMD, "Return Air Relative Humidity[%]", "Return Air Relative Humidity[%]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_sAirTMP, "Supply Air Drybulb Temperature[C]", "Supply Air Drybulb Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_sAirHMD, "Supply Air Relative Humidity[%]", "Supply Air Relative Humidity[%]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_PERCENT_RELATIVE_HUMIDITY));
            // Current supply air setpoint, written at priority 8. Its value comes from the
            // schedule, from the load-reset result, or from 14 °C or 35 °C on entering cooling or
            // heating with load reset on. It is read back as the supply PID's setpoint and as the
            // base for the next load-reset step.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_suplyTemperatureSetPointC, "Supply Air Drybulb Temperature Setpoint[C]", "Supply Air Drybulb Temperature Setpoint[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_co2Lvl, "CO2 level [ppm]", "CO2 level [ppm]",
                                                              400.0, IO.BACnet.BacnetUnitsId.UNITS_PARTS_PER_MILLION));
            // Valve lift holds a copy of the supply PID output. Its resulting present value is
            // what goes to the chilled or hot water regulator.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_vlvLift, "Valve lift[-]", "Valve lift[-]",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // Set to 1 while the AHU model reports IsOperating, otherwise 0.
            dObject.AddBacnetObject(new BinaryInput((uint)obj_Indices.obj_isOperating, "Is AHU Operating or not.", "Is AHU Operating or not.",
                                                    false));

            // VAV opening rates written from the zone PIDs. Their present values are what reach
            // the building's VAV network.
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone1VAV_Position, "Opening rate of Zone 1 VAV", "Opening rate of Zone 1 VAV",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone2VAV_Position, "Opening rate of Zone 2 VAV", "Opening rate of Zone 2 VAV",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone3VAV_Position, "Opening rate of Zone 3 VAV", "Opening rate of Zone 3 VAV",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone4VAV_Position, "Opening rate of Zone 4 VAV", "Opening rate of Zone 4 VAV",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone5VAV_Position, "Opening rate of Zone 5 VAV", "Opening rate of Zone 5 VAV",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>((uint)obj_Indices.obj_zone6VAV_Position, "Opening rate of Zone 6 VAV", "Opening rate of Zone 6 VAV",
                                                              1.0, IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // Mean radiant temperatures copied from the zone meters for clients; no control step
            // in this class reads them.
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone1RADTMP, "Zone 1 Radiative Temperature[C]", "Zone 1 Radiative Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone2RADTMP, "Zone 2 Radiative Temperature[C]", "Zone 2 Radiative Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone3RADTMP, "Zone 3 Radiative Temperature[C]", "Zone 3 Radiative Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone4RADTMP, "Zone 4 Radiative Temperature[C]", "Zone 4 Radiative Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone5RADTMP, "Zone 5 Radiative Temperature[C]", "Zone 5 Radiative Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>((uint)obj_Indices.obj_zone6RADTMP, "Zone 6 Radiative Temperature[C]", "Zone 6 Radiative Temperature[C]",
                                                              24.0, IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // Off by default, so heat recovery is requested on every update unless a client sets
            // this to 1.
            dObject.AddBacnetObject(new BinaryOutput((uint)obj_Indices.obj_bypassHEX, "Bypass total heat exchanger or not.", "Bypass total heat exchanger or not.",
                                                     false)); // Do not bypass in default.
        }

        /// <summary>
        /// オブジェクトを初期化します．
        /// </summary>
        /// <param name="building">建物</param>
        public override void Initialize(Building building)
        {
            // Resets the base object first, then restarts each PID at its own current setpoint and
            // direction, keeping the gains it already has.
            base.Initialize(building);
            vwvPID.Initialize(vwvPID.SetPoint, vwvPID.IsPositiveMode);
            for (int i = 0; i < vavPIDs.Length; ++i)
                vavPIDs[i].Initialize(vavPIDs[i].SetPoint, vavPIDs[i].IsPositiveMode);
            // All three timers start at the current time. The first load-reset adjustment
            // therefore waits a full SupplyAirTemperatureControlInterval and the first fan update
            // a full AirFlowRateControlInterval. Because building.Now is not earlier than
            // oaCutTime, the outdoor air damper is not cut at start-up.
            oaCutTime = lstSATCtrlTime = lstAFRCtrlTime = building.Now;
        }

        /// <summary>
        /// マニピュレート変数を更細します．
        /// </summary>
        /// <param name="building">建物</param>
        public override void UpdateManipulatedVariables(Building building)
        {
            base.UpdateManipulatedVariables(building);
            // The lock covers every read and write of dObject's objects during this step.
            // UpdateMeasuredVariables takes the same lock, so measurement copying and control
            // never interleave.
            lock (dObject)
            {
                // The building-side AHU model for this controller; its VAVNumber bounds the zone
                // loop and its humidity reading drives the humidifier hysteresis.
                var ahu = building.AirConditioningSystem.AHUs[FloorNumber][AHUNumber];
                // Converts DayOfWeek (Sunday = 0) to a Monday-first index. Monday (1) gives
                // (1+6)%7 = 0, Saturday (6) gives 5 and Sunday (0) gives 6, matching the day
                // indices used when the schedules were filled.
                int weekDayPresent = (((int)building.Now.DayOfWeek) + 6) % 7;

                // Read Schedules.
                List<DaySchedule> modeSchs, vwvSchs;
                double[] zoneSPs = new double[6];
                // All four calendar slots are read and resolved up front, so GetCalendar is called
                // for every slot even when slot 1 already fits today.
                int calIndex1 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar1]).m_PROP_PRESENT_VALUE,
                    calIndex2 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar2]).m_PROP_PRESENT_VALUE,
                    calIndex3 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar3]).m_PROP_PRESENT_VALUE,
                    calIndex4 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar4]).m_PROP_PRESENT_VALUE;
                Calendar cal1 = bController.GetCalendar(calIndex1),
                    cal2 = bController.GetCalendar(calIndex2),
                    cal3 = bController.GetCalendar(calIndex3),
                    cal4 = bController.GetCalendar(calIndex4);
                // Seasons are tried in slot order 1 to 4. The first calendar whose entries fit
                // today selects the operation schedule, the supply setpoint schedule and the six
                // zone setpoints. If none fits, the method returns at once, and nothing below is
                // sent to the building this step: no mode change, PID step, VAV, fan, damper,
                // humidifier or heat recovery command.
                if (isAFittingDate(cal1.CalenarEntry, building.Now))
                {
                    modeSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule1]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    vwvSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPoint1]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    zoneSPs[0] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1SP_1]).m_PROP_PRESENT_VALUE;
                    zoneSPs[1] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2SP_1]).m_PROP_PRESENT_VALUE;
                    zoneSPs[2] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3SP_1]).m_PROP_PRESENT_VALUE;
                    zoneSPs[3] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4SP_1]).m_PROP_PRESENT_VALUE;
                    zoneSPs[4] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5SP_1]).m_PROP_PRESENT_VALUE;
                    zoneSPs[5] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6SP_1]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal2.CalenarEntry, building.Now))
                {
                    modeSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule2]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    vwvSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPoint2]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    zoneSPs[0] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1SP_2]).m_PROP_PRESENT_VALUE;
                    zoneSPs[1] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2SP_2]).m_PROP_PRESENT_VALUE;
                    zoneSPs[2] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3SP_2]).m_PROP_PRESENT_VALUE;
                    zoneSPs[3] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4SP_2]).m_PROP_PRESENT_VALUE;
                    zoneSPs[4] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5SP_2]).m_PROP_PRESENT_VALUE;
                    zoneSPs[5] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6SP_2]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal3.CalenarEntry, building.Now))
                {
                    modeSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule3]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    vwvSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPoint3]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    zoneSPs[0] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1SP_3]).m_PROP_PRESENT_VALUE;
                    zoneSPs[1] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2SP_3]).m_PROP_PRESENT_VALUE;
                    zoneSPs[2] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3SP_3]).m_PROP_PRESENT_VALUE;
                    zoneSPs[3] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4SP_3]).m_PROP_PRESENT_VALUE;
                    zoneSPs[4] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5SP_3]).m_PROP_PRESENT_VALUE;
                    zoneSPs[5] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6SP_3]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal4.CalenarEntry, building.Now))
                {
                    modeSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule4]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    vwvSchs = ((Schedule)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPoint4]).m_PROP_WEEKLY_SCHEDULE.days[weekDayPresent];
                    zoneSPs[0] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1SP_4]).m_PROP_PRESENT_VALUE;
                    zoneSPs[1] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2SP_4]).m_PROP_PRESENT_VALUE;
                    zoneSPs[2] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3SP_4]).m_PROP_PRESENT_VALUE;
                    zoneSPs[3] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4SP_4]).m_PROP_PRESENT_VALUE;
                    zoneSPs[4] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5SP_4]).m_PROP_PRESENT_VALUE;
                    zoneSPs[5] = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6SP_4]).m_PROP_PRESENT_VALUE;
                }
                else return;

                // Starts from the PID's present setpoint and is replaced only by a schedule entry
                // whose time matches the current time to the second. If several entries match, the
                // last one wins.
                double satSetPoint = vwvPID.SetPoint;
                foreach (DaySchedule ds in vwvSchs)
                    if (ds.dt.Hour == building.Now.Hour &&
                        ds.dt.Minute == building.Now.Minute &&
                        ds.dt.Second == building.Now.Second)
                        satSetPoint = (double)ds.Value;
                bool modeChanged = false;
                // Only an entry at the exact current hour, minute and second can change the mode;
                // if the simulation time steps past that second, the mode stays as it was. The
                // first matching entry ends the search.
                foreach (DaySchedule ds in modeSchs)
                    if (ds.dt.Hour == building.Now.Hour &&
                        ds.dt.Minute == building.Now.Minute &&
                        ds.dt.Second == building.Now.Second)
                    {
                        OperatingMode nm = (OperatingMode)ds.Value;
                        // Repeating the current mode does nothing; a different mode restarts
                        // control in that mode.
                        if (nm != Mode)
                        {
                            modeChanged = true;
                            // Checked before Mode is reassigned, so leaving ShutOff for any mode
                            // starts an outdoor air cut. For example, a start at 8:00 with the
                            // default 30 minutes sets oaCutTime to 8:30.
                            if (Mode == OperatingMode.ShutOff)
                            {
                                double oaCutMinute = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_OACutMinute]).m_PROP_PRESENT_VALUE;
                                oaCutTime = building.Now.AddMinutes(oaCutMinute);
                            }
                            Mode = nm;
                            // Restarting both timers makes the next load-reset adjustment and the
                            // next fan update each wait a full interval after the mode change.
                            lstSATCtrlTime = lstAFRCtrlTime = building.Now;
                            // The second argument fills the IsPositiveMode position used in
                            // Initialize, so the supply PID is set positive only for heating; its
                            // setpoint is kept.
                            vwvPID.Initialize(vwvPID.SetPoint, Mode == OperatingMode.Heating);

                            // The flag is true only for cooling; heating, ventilating and shut-off
                            // all pass false.
                            building.AirConditioningSystem.SetOperatingMode(FloorNumber, AHUNumber, Mode == OperatingMode.Cooling);
                            // With no coil duty, both regulators close. ShutOff then stops the
                            // AHU, while Ventilating keeps it moving.
                            if (Mode == OperatingMode.ShutOff || Mode == OperatingMode.Ventilating)
                            {
                                building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, 0.0);
                                building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, 0.0);

                                if (Mode == OperatingMode.ShutOff)
                                    building.AirConditioningSystem.ShutOffAHU(FloorNumber, AHUNumber);
                                else
                                    building.AirConditioningSystem.MoveAHU(FloorNumber, AHUNumber);
                            }
                            else
                            {
                                // The load reset flag is read here directly. The
                                // OptimizeSupplyAirTemperatureSetPoint property is refreshed only
                                // in the steady cooling/heating branch below.
                                bool isLoadReset = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_loadResetEnabled]).PROP_PRESENT_VALUE == 1;
                                var ao = (AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPointC];
                                if (Mode == OperatingMode.Cooling)
                                {
                                    // Entering cooling opens the chilled water regulator to 0.5
                                    // and closes the hot water one. With load reset on, the
                                    // setpoint starts at MIN_SP_COOLING + 6 = 14 °C.
                                    building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, 0.5);
                                    building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, 0.0);
                                    if (isLoadReset)
                                        WriteValueWithPriority8(MIN_SP_COOLING + 6.0, ao);
                                }
                                else
                                {
                                    // Entering heating mirrors cooling: hot water at 0.5 and
                                    // chilled water closed. With load reset on, the setpoint
                                    // starts at MIN_SP_HEATING + 15 = 35 °C.
                                    building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, 0.5);
                                    building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, 0.0);
                                    if (isLoadReset)
                                        WriteValueWithPriority8(MIN_SP_HEATING + 15.0, ao);
                                }
                                // Both coil modes run the AHU.
                                building.AirConditioningSystem.MoveAHU(FloorNumber, AHUNumber);
                            }
                        }
                        // Leaves the loop after the first entry for this second, whether or not it
                        // changed the mode.
                        break;
                    }

                // Supply PID gains are read from their BACnet objects. The variables nP, nI and nD
                // are reused for each zone below.
                double nP = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_VWVPid_P]).m_PROP_PRESENT_VALUE,
                       nI = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_VWVPid_I]).m_PROP_PRESENT_VALUE,
                       nD = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_VWVPid_D]).m_PROP_PRESENT_VALUE;
                // Gains are copied and the PID reinitialized only when one of them differs, so
                // rewriting the same values does not restart the controller. Reinitialization
                // keeps the setpoint and makes heating the positive direction.
                if (nP != vwvPID.ProportionalGain ||
                    nI != vwvPID.IntegralTime ||
                    nD != vwvPID.DerivativeTime)
                {
                    vwvPID.ProportionalGain = nP;
                    vwvPID.IntegralTime = nI;
                    vwvPID.DerivativeTime = nD;
                    vwvPID.Initialize(vwvPID.SetPoint, Mode == OperatingMode.Heating);
                }

                // The supply loop runs only in a coil mode and is skipped on the step of a mode
                // change. On that step the regulators keep the 0.5 or 0.0 lifts just set.
                if ((Mode == OperatingMode.Cooling || Mode == OperatingMode.Heating) &&
                    !modeChanged)
                {
                    // Refreshes the public flag from obj_loadResetEnabled on each steady coil
                    // step. When the flag is set, the scheduled value is discarded in favour of
                    // the load-reset result.
                    OptimizeSupplyAirTemperatureSetPoint = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_loadResetEnabled]).PROP_PRESENT_VALUE == 1;
                    if (OptimizeSupplyAirTemperatureSetPoint)
                    {
                        satSetPoint = getNewSupplyTemperatureSetpoint(building);
                    }
                    var ao = (AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPointC];
                    // Writes at priority 8, then takes the object's resulting present value as the
                    // PID setpoint. The PID thus follows whatever the object presents after the
                    // write, which need not be satSetPoint.
                    WriteValueWithPriority8(satSetPoint, ao);
                    vwvPID.SetPoint = ao.m_PROP_PRESENT_VALUE;
                    // The PID is fed the AHU's supply air thermometer reading directly, not the
                    // obj_sAirTMP copy.
                    vwvPID.Update(building.AirConditioningSystem.AHUs[FloorNumber][AHUNumber].SAThermoMeter.Value);
                    ao = (AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_vlvLift];
                    // The PID output (0 to 1) goes through the valve lift object, and its present
                    // value drives the active coil's regulator. The other regulator keeps the zero
                    // set at the mode change.
                    WriteValueWithPriority8(vwvPID.Output, ao);
                    if (Mode == OperatingMode.Cooling)
                        building.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, ao.m_PROP_PRESENT_VALUE);
                    else
                        building.HeatSourceSystem.HotWaterNetwork.SetRegulatorLift(FloorNumber, AHUNumber, ao.m_PROP_PRESENT_VALUE);
                }

                // Runs in every mode that passed the calendar check, including ShutOff and
                // Ventilating. VAVNumber must not exceed six, which is the length of zoneSPs and
                // vavPIDs and the number of zone objects.
                for (int vavIndex = 0; vavIndex < ahu.VAVNumber; ++vavIndex)
                {
                    // Adding vavIndex to obj_zone1SP_C relies on the six current-setpoint members
                    // being consecutive; for example, vavIndex 2 selects obj_zone3SP_C.
                    var ao = (AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1SP_C + vavIndex];
                    WriteValueWithPriority8(zoneSPs[vavIndex], ao);
                    vavPIDs[vavIndex].SetPoint = ao.m_PROP_PRESENT_VALUE;

                    nP = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1VAV_P + vavIndex]).m_PROP_PRESENT_VALUE;
                    nI = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1VAV_I + vavIndex]).m_PROP_PRESENT_VALUE;
                    nD = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1VAV_D + vavIndex]).m_PROP_PRESENT_VALUE;
                    // The zone temperature comes from the input object, which holds the value
                    // copied by the most recent UpdateMeasuredVariables call, not a fresh meter
                    // reading.
                    double zoneTemperature = ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1TMP + vavIndex]).m_PROP_PRESENT_VALUE;
                    // A mode change always reinitializes the zone PID, so its direction follows
                    // the new mode (positive only in heating). Otherwise only a gain change
                    // triggers reinitialization.
                    if (modeChanged ||
                        vavPIDs[vavIndex].ProportionalGain != nP ||
                        vavPIDs[vavIndex].IntegralTime != nI ||
                        vavPIDs[vavIndex].DerivativeTime != nD)
                    {
                        vavPIDs[vavIndex].ProportionalGain = nP;
                        vavPIDs[vavIndex].IntegralTime = nI;
                        vavPIDs[vavIndex].DerivativeTime = nD;

                        vavPIDs[vavIndex].Initialize(vavPIDs[vavIndex].SetPoint, Mode == OperatingMode.Heating);
                    }
                    // The output stays between 0.4 and 1.0 because of the bounds set in the
                    // constructor. It passes through the position object, and that object's
                    // present value is sent to the VAV network.
                    vavPIDs[vavIndex].Update(zoneTemperature);
                    ao = (AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1VAV_Position + vavIndex];
                    WriteValueWithPriority8(vavPIDs[vavIndex].Output, ao);
                    building.AirConditioningSystem.SetVAVOpeningRate(FloorNumber,
                                                                     AHUNumber,
                                                                     vavIndex,
                                                                     ao.m_PROP_PRESENT_VALUE);
                }

                // In ShutOff only the fan correction is cleared; fan, damper and humidifier get no
                // new command on this step.
                if (Mode == OperatingMode.ShutOff)
                    fanDeltaR = 0.0;
                else
                {
                    // Ventilating fixes the rotation ratio at 0.4, while coil modes let
                    // updateRotationRatio adjust it at most once per AirFlowRateControlInterval.
                    if (Mode == OperatingMode.Ventilating)
                        building.AirConditioningSystem.SetRotationRatio(FloorNumber, AHUNumber, MIN_VAV_OPENINGRATE);
                    else
                        updateRotationRatio(building);

                    // During the outdoor air cut period the damper is shut. Afterwards it takes
                    // obj_OADamperOpeningRate, which is re-sent on every step so a client change
                    // applies on the next update.
                    if (building.Now < oaCutTime)
                        building.AirConditioningSystem.SetOADamperOpeningRate(FloorNumber, AHUNumber, 0.0);
                    else
                    {
                        double oaOpeningRate = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_OADamperOpeningRate]).m_PROP_PRESENT_VALUE;
                        building.AirConditioningSystem.SetOADamperOpeningRate(FloorNumber, AHUNumber, oaOpeningRate);
                    }

                    // Humidification runs only in heating; ventilating and cooling switch it off
                    // on every step.
                    if (Mode == OperatingMode.Heating)
                    {
                        double rSP = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_relativeHumitidySetPoint]).m_PROP_PRESENT_VALUE,
                               rSPDelta = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_relativeHumitidySetPointDelta]).m_PROP_PRESENT_VALUE;
                        // On/off hysteresis around rSP with half-width rSPDelta. With 40 % and 10
                        // %, a running humidifier stops once return air RH exceeds 50 % and a
                        // stopped one starts once RH drops below 30 %. Between those limits it
                        // keeps its state.
                        if (ahu.Humidify && rSP + rSPDelta < ahu.RAHumidityMeter.Value)
                            building.AirConditioningSystem.Humidify(FloorNumber, AHUNumber, false);
                        else if (!ahu.Humidify && ahu.RAHumidityMeter.Value < rSP - rSPDelta)
                            building.AirConditioningSystem.Humidify(FloorNumber, AHUNumber, true);
                    }
                    else
                        building.AirConditioningSystem.Humidify(FloorNumber, AHUNumber, false);
                }
                // Sent on every step that passed the calendar check, in every mode: heat recovery
                // is requested unless obj_bypassHEX equals 1.
                building.AirConditioningSystem.RecoverHeat(FloorNumber, AHUNumber, ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_bypassHEX]).PROP_PRESENT_VALUE != 1);
            }
        }

        /// <summary>
        /// Computes the next load-reset supply air setpoint from the present value of
        /// obj_suplyTemperatureSetPointC, acting at most once per
        /// SupplyAirTemperatureControlInterval. Between adjustments it returns that present value
        /// unchanged. It is called only in cooling or heating, so the else branch below is heating.
        /// </summary>
        double getNewSupplyTemperatureSetpoint(Building building)
        {
            var ao = (AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_suplyTemperatureSetPointC];
            double nV = ao.m_PROP_PRESENT_VALUE;
            // Within the interval (default 300 s) after the last adjustment, the present value is
            // returned. Otherwise this step is stamped as the adjustment time, whether or not the
            // value changes.
            if ((building.Now - lstSATCtrlTime).TotalSeconds < SupplyAirTemperatureControlInterval)
                return nV;
            else
                lstSATCtrlTime = building.Now;

            bool low = false;
            bool oper = false;
            var ahu = building.AirConditioningSystem.AHUs[FloorNumber][AHUNumber];
            // Opening rates come from the AHU's VAV network, which receives the positions set in
            // the zone loop. With VAVNumber 0 neither flag can be set, and the present value comes
            // back unchanged.
            for (int i = 0; i < ahu.VAVNumber; ++i)
            {
                // oper is true if any VAV is fully open, low if any VAV is at its minimum.
                oper |= 1.0 <= ahu.VAVNetwork.GetVAVOpeningRate(i);
                low |= ahu.VAVNetwork.GetVAVOpeningRate(i) <= MIN_VAV_OPENINGRATE;
            }
            // A fully open VAV takes precedence over one at minimum: whenever any VAV is fully
            // open, the setpoint moves toward more capacity even if another VAV sits at 0.4.
            if (Mode == OperatingMode.Cooling)
            {
                // In cooling, more capacity means colder supply air. For example, 14.0 with a
                // fully open VAV gives 13.5, and 8.2 gives max(8.0, 7.7) = 8.0. With no VAV fully
                // open but one at 0.4, 14.0 gives 14.5, capped at 20.0.
                if (oper)
                    return System.Math.Max(MIN_SP_COOLING, nV - SupplyAirTemperatureSetPointVariationRange);
                else if (low)
                    return System.Math.Min(MAX_SP_COOLING, nV + SupplyAirTemperatureSetPointVariationRange);
            }
            else
            {
                // Heating mirrors cooling, with warmer air meaning more capacity. For example,
                // 35.0 with a fully open VAV gives 35.5 (capped at 50.0), and with one at 0.4 it
                // gives 34.5 (floored at 20.0).
                if (oper)
                    return System.Math.Min(MAX_SP_HEATING, nV + SupplyAirTemperatureSetPointVariationRange);
                else if (low)
                    return System.Math.Max(MIN_SP_HEATING, nV - SupplyAirTemperatureSetPointVariationRange);
            }
            // Reached when every VAV lies strictly between 0.4 and 1.0.
            return nV;
        }

        /// <summary>
        /// Adjusts the supply fan rotation ratio in coil modes, at most once per
        /// AirFlowRateControlInterval; no ratio is sent on the steps in between.
        /// </summary>
        void updateRotationRatio(Building building)
        {
            if ((building.Now - lstAFRCtrlTime).TotalSeconds < AirFlowRateControlInterval)
                return;
            else
                lstAFRCtrlTime = building.Now;

            // sSP sums the VAV setpoint flow rates and mdO takes the largest VAV opening, both
            // starting from zero.
            double mdO = 0.0;
            double sSP = 0.0;
            var ahu = building.AirConditioningSystem.AHUs[FloorNumber][AHUNumber];
            for (int i = 0; i < ahu.VAVNumber; ++i)
            {
                sSP += ahu.VAVSetPointFlowRates[i];
                mdO = System.Math.Max(mdO, ahu.VAVNetwork.GetVAVOpeningRate(i));
            }
            // A VAV at or above full opening raises the correction by 0.01, up to a cap of 1.0. A
            // largest opening below 0.9 lowers it by 0.01, down to a floor of -0.6. From 0.9 up to
            // but not including 1.0, the correction is left unchanged.
            if (mdO >= 1.0)
                fanDeltaR = System.Math.Min(1.0, fanDeltaR + FAN_ROTATION_RATIO_DELTA);
            else if (mdO < 0.9)
                fanDeltaR = System.Math.Max(-0.6, fanDeltaR - FAN_ROTATION_RATIO_DELTA);
            // The ratio is the fraction of design flow requested plus the correction, clamped to
            // 0.4..1.0. For example, setpoints summing to 3000 with a design flow rate of 5000
            // give 0.6. With fanDeltaR 0.05 the ratio is 0.65; with fanDeltaR -0.3 it is 0.3,
            // raised to 0.4.
            double rR = System.Math.Max(MIN_VAV_OPENINGRATE, System.Math.Min(1.0, sSP / ahu.SupplyFan.DesignFlowRate + fanDeltaR));
            building.AirConditioningSystem.SetRotationRatio(FloorNumber, AHUNumber, rR);
        }

        /// <summary>
        /// フィジカル変数を更新します．
        /// </summary>
        /// <param name="building">建物</param>
        public override void UpdateMeasuredVariables(Building building)
        {
            base.UpdateMeasuredVariables(building);
            // Same lock as UpdateManipulatedVariables, so control never reads a half-updated set
            // of measurements.
            lock (dObject)
            {
                // Zone 1 is copied unconditionally, so the AHU model must provide at least one
                // zone thermometer, humidity meter and radiant temperature meter.
                var ahu = building.AirConditioningSystem.AHUs[FloorNumber][AHUNumber];
                // Write zone temperatures and relative humidities.
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1TMP]).m_PROP_PRESENT_VALUE = ahu.ZoneThermoMeters[0].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1HMD]).m_PROP_PRESENT_VALUE = ahu.ZoneHumidityMeters[0].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone1RADTMP]).m_PROP_PRESENT_VALUE = ahu.ZoneMeanRadiantTemperatureMeters[0].Value;
                // Each further zone is copied only if VAVNumber reaches it. Because of the
                // nesting, zone n is written only when zones 1 to n-1 are, and objects for zones
                // beyond VAVNumber keep their defaults.
                if (2 <= ahu.VAVNumber)
                {
                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2TMP]).m_PROP_PRESENT_VALUE = ahu.ZoneThermoMeters[1].Value;
                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2HMD]).m_PROP_PRESENT_VALUE = ahu.ZoneHumidityMeters[1].Value;
                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone2RADTMP]).m_PROP_PRESENT_VALUE = ahu.ZoneMeanRadiantTemperatureMeters[1].Value;
                    if (3 <= ahu.VAVNumber)
                    {
                        ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3TMP]).m_PROP_PRESENT_VALUE = ahu.ZoneThermoMeters[2].Value;
                        ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3HMD]).m_PROP_PRESENT_VALUE = ahu.ZoneHumidityMeters[2].Value;
                        ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone3RADTMP]).m_PROP_PRESENT_VALUE = ahu.ZoneMeanRadiantTemperatureMeters[2].Value;
                        if (4 <= ahu.VAVNumber)
                        {
                            ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4TMP]).m_PROP_PRESENT_VALUE = ahu.ZoneThermoMeters[3].Value;
                            ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4HMD]).m_PROP_PRESENT_VALUE = ahu.ZoneHumidityMeters[3].Value;
                            ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone4RADTMP]).m_PROP_PRESENT_VALUE = ahu.ZoneMeanRadiantTemperatureMeters[3].Value;
                            if (5 <= ahu.VAVNumber)
                            {
                                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5TMP]).m_PROP_PRESENT_VALUE = ahu.ZoneThermoMeters[4].Value;
                                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5HMD]).m_PROP_PRESENT_VALUE = ahu.ZoneHumidityMeters[4].Value;
                                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone5RADTMP]).m_PROP_PRESENT_VALUE = ahu.ZoneMeanRadiantTemperatureMeters[4].Value;
                                if (6 <= ahu.VAVNumber)
                                {
                                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6TMP]).m_PROP_PRESENT_VALUE = ahu.ZoneThermoMeters[5].Value;
                                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6HMD]).m_PROP_PRESENT_VALUE = ahu.ZoneHumidityMeters[5].Value;
                                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_zone6RADTMP]).m_PROP_PRESENT_VALUE = ahu.ZoneMeanRadiantTemperatureMeters[5].Value;
                                }
                            }
                        }
                    }
                }
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_fanRRate]).m_PROP_PRESENT_VALUE = ahu.SupplyFan.RotationRatio;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_rAirTMP]).m_PROP_PRESENT_VALUE = ahu.RAThermoMeter.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_rAirHMD]).m_PROP_PRESENT_VALUE = ahu.RAHumidityMeter.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_sAirTMP]).m_PROP_PRESENT_VALUE = ahu.SAThermoMeter.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_sAirHMD]).m_PROP_PRESENT_VALUE = ahu.SAHumidityMeter.Value;
                // AHU numbers 0 and 1, the ones named North in makeDeviceObject, read the floor's
                // first CO2 meter; every other AHU reads the second.
                if (AHUNumber == 0 || AHUNumber == 1)
                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_co2Lvl]).m_PROP_PRESENT_VALUE = building.AirConditioningSystem.CO2Meters[FloorNumber][0].Value;
                else
                    ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_co2Lvl]).m_PROP_PRESENT_VALUE = building.AirConditioningSystem.CO2Meters[FloorNumber][1].Value;
                ((BinaryInput)dObject.ObjectsList[(int)obj_Indices.obj_isOperating]).m_PROP_PRESENT_VALUE = ahu.IsOperating ? (uint)1 : 0;
            }
        }
    }
}
