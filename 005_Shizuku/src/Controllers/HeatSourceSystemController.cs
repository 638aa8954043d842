/*
 * Drives a building's heat sources (a modular chiller system, a direct-fired absorption chiller
 * system and a water heat-storage heat exchanger) and publishes their water-side readings as
 * BACnet objects on one device. The constructor builds the device object and five child
 * controllers. On each call, UpdateManipulatedVariables picks a pattern by the first fitting
 * calendar and applies that pattern's schedule entries for the current time of day. It then runs
 * separate cooling and heating staging, which switch units on in the order set by their scheduled
 * stage numbers, with a delay timer per side. UpdateMeasuredVariables copies network temperatures,
 * flows, heat flows and running secondary pump counts into the input objects. The BACnet object
 * list is the shared state: schedules, limits and the current mode are read back from it on every
 * call, so values held there steer behavior.
 */
using Popolo.HVAC.Circuit;
using Shizuku.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Serializable, but the fields marked NonSerialized (stage counters and change timestamps) are
    /// left out. After binary deserialization those fields hold their defaults: zero stages and
    /// DateTime.MinValue timestamps. MinValue plus the delay is always in the past, so the delay
    /// gates are open until Initialize sets the timestamps.
    /// </summary>
    [Serializable]
    public class HeatSourceSystemController : AbstractShizukuController, ImmutableHeatSourceSystemController
    {
        /// <summary>
        /// These integers double as the values stored in the operation schedules and in the
        /// current-mode object, so they must not be renumbered. CoolingAndHeating runs both staging
        /// methods, because the cooling method skips only Heating and ShutOff and the heating
        /// method skips only Cooling and ShutOff.
        /// </summary>
        public enum OperatingMode
        {
            ShutOff = 0,
            Cooling = 1,
            Heating = 2,
            CoolingAndHeating = 3
        }

        /// <summary>
        /// Each value is both the BACnet instance number given when makeDeviceObject creates the
        /// object and the index used to fetch it from ObjectsList. Reads therefore rely on objects
        /// being added in exactly this order, so a new member must go in at the same position in
        /// both places. Groups of four belong to calendar patterns 1 to 4 and are selected
        /// together.
        /// </summary>
        private enum obj_Indices
        {
            obj_calendar1 = 0,                  // Calendar 1 [0]
            obj_calendar2,                      // Calendar 2 [1]
            obj_calendar3,                      // Calendar 3 [2]
            obj_calendar4,                      // Calendar 4 [3]
            obj_operationSchedule1,             // Schedule for operation Pattern 1 [4]
            obj_operationSchedule2,             // Schedule for operation Pattern 2 [5]
            obj_operationSchedule3,             // Schedule for operation Pattern 3 [6]
            obj_operationSchedule4,             // Schedule for operation Pattern 4 [7]
            obj_stageChangeDelay,               // Time to delay changing operating stage[min] [8]
            obj_stageChangeUpperLimit,          // Upper limit of stage change [-] [9]
            obj_stageChangeLowerLimit,          // Lower limit of stage change [-] [10]
            obj_supplyTemperatureLimitC1,       // Supply water temperature limit(Cooling) for Calendar1 [C] [11]
            obj_supplyTemperatureLimitC2,       // Supply water temperature limit(Cooling) for Calendar2 [C] [12]
            obj_supplyTemperatureLimitC3,       // Supply water temperature limit(Cooling) for Calendar3 [C] [13]
            obj_supplyTemperatureLimitC4,       // Supply water temperature limit(Cooling) for Calendar4 [C] [14]
            obj_supplyTemperatureLimitH1,       // Supply water temperature limit(Heating) for Calendar1 [C] [15]
            obj_supplyTemperatureLimitH2,       // Supply water temperature limit(Heating) for Calendar2 [C] [16]
            obj_supplyTemperatureLimitH3,       // Supply water temperature limit(Heating) for Calendar3 [C] [17]
            obj_supplyTemperatureLimitH4,       // Supply water temperature limit(Heating) for Calendar4 [C] [18]
            obj_ahpStageSchedule1,              // AHP Operation stage for operation Pattern 1 [19]
            obj_ahpStageSchedule2,              // AHP Operation stage for operation Pattern 2 [20]
            obj_ahpStageSchedule3,              // AHP Operation stage for operation Pattern 3 [21]
            obj_ahpStageSchedule4,              // AHP Operation stage for operation Pattern 4 [22]
            obj_arStageSchedule1,               // AR Operation stage for operation Pattern 1 [23]
            obj_arStageSchedule2,               // AR Operation stage for operation Pattern 2 [24]
            obj_arStageSchedule3,               // AR Operation stage for operation Pattern 3 [25]
            obj_arStageSchedule4,               // AR Operation stage for operation Pattern 4 [26]
            obj_hexStageSchedule1,              // Water Storage HEX Operation stage for operation Pattern 1 [27]
            obj_hexStageSchedule2,              // Water Storage HEX Operation stage for operation Pattern 2 [28]
            obj_hexStageSchedule3,              // Water Storage HEX Operation stage for operation Pattern 3 [29]
            obj_hexStageSchedule4,              // Water Storage HEX Operation stage for operation Pattern 4 [30]
            obj_heatStorageSchedule1,           // Heat storage schedule for operation Pattern 1 [31]
            obj_heatStorageSchedule2,           // Heat storage schedule for operation Pattern 2 [32]
            obj_heatStorageSchedule3,           // Heat storage schedule for operation Pattern 3 [33]
            obj_heatStorageSchedule4,           // Heat storage schedule for operation Pattern 4 [34]
            obj_supplyHeaderTemperatureC,       // Chilled water supply header temperature [C] [35]
            obj_returnHeaderTemperatureC,       // Chilled water return header temperature [C] [36]
            obj_returnWaterTemperatureC,        // Chilled water return temperature [C] [37]
            obj_supplyFlowRateC,                // Chilled water supply flow rate [L/min] [38]
            obj_supplyHeatFlowC,                // Chilled water supply heat flow [kW] [39]
            obj_supply_supplyBypassFlowRateC,   // Chilled water supply-supply header byapss flow rate [L/min] [40]
            obj_supply_returnBypassFlowRateC,   // Chilled water supply-return header byapss flow rate [L/min] [41]
            obj_supplyHeaderTemperatureH,       // Hot water supply header temperature [C] [42]
            obj_returnHeaderTemperatureH,       // Hot water return header temperature [C] [43]
            obj_returnWaterTemperatureH,        // Hot water return temperature [C] [44]
            obj_supplyFlowRateH,                // Hot water supply flow rate [L/min] [45]
            obj_supplyHeatFlowH,                // Hot water supply heat flow [kW] [46]
            obj_supply_supplyBypassFlowRateH,   // Hot water supply-supply header byapss flow rate [L/min] [47]
            obj_supply_returnBypassFlowRateH,   // Hot water supply-return header byapss flow rate [L/min] [48]
            obj_cPumpOpNumber,                  // Chilled water secondary pump operating number  [49]
            obj_hPumpOpNumber,                  // Hot water secondary pump operating number  [50]
            obj_operationModeC,                 // Current operating mode [51]
            obj_ahpOperating,                   // Boolean for AHP is operating or not. [52]
            obj_arOperating,                    // Boolean for AR is operating or not. [53]
            obj_hexOperating                    // Boolean for WHS HEX is operating or not. [54]
        }

        /// <summary>
        /// Supplies the Calendar objects looked up by the numbers held in the four calendar
        /// objects; it is also handed to every child controller.
        /// </summary>
        private BuildingController bController = null;

        /// <summary>
        /// Time of the last cooling stage step up or down. Cooling staging waits delayMin minutes
        /// after it. Set by Initialize and by controlChillingStage.
        /// </summary>
        [NonSerialized]
        private DateTime lstChangeDTime_C;

        /// <summary>
        /// Heating counterpart of lstChangeDTime_C, set by Initialize and by controlHeatingStage.
        /// </summary>
        [NonSerialized]
        private DateTime lstChangeDTime_H;

        /// <summary>
        /// Child controllers created in the constructor and exposed read-only below. Of these, the
        /// staging logic reads only whsController, for its IsCharged and IsFullyCharged flags.
        /// </summary>
        PumpSystemController pumpCtrl_C = null;
        PumpSystemController pumpCtrl_H = null;
        ModularChillerController ahpController = null;
        AbsorptionChillerController arsController = null;
        WaterHeatStorageSystemController whsController = null;
        /// <summary>
        /// Operation Modes
        /// </summary>
        public OperatingMode Mode
        { get; private set; }

        /// <summary>
        /// Read-only views of the child controllers, typed as their Immutable interfaces so callers
        /// cannot reach the mutable controllers.
        /// </summary>
        public ImmutableModularChillerController AHPController
        {
            get { return ahpController; }
        }

        public ImmutableAbsorptionChillerController ARSController
        {
            get { return arsController; }
        }

        public ImmutableWaterHeatStorageSystemController WHSController
        {
            get { return whsController; }
        }
        public ImmutablePumpSystemController PumpSystemCtrl_C
        {
            get { return pumpCtrl_C; }
        }

        public ImmutablePumpSystemController PumpSystemCtrl_H
        {
            get { return pumpCtrl_H; }
        }

        /// <summary>
        /// 運転ステージ
        /// </summary>
        [NonSerialized]
        private int opStageC = 0;

        /// <summary>
        /// The last commands of stage control, held while the stage-change delay runs.
        /// </summary>
        private bool ahpOp_C, arOp_C, hexOp_C, ahpOp_H, arOp_H, hexOp_H;

        /// <summary>
        /// 運転ステージ
        /// </summary>
        [NonSerialized]
        private int opStageH = 0;

        /// <summary>
        /// スケジュールされている熱源機運転ステージ
        /// </summary>
        int[] opStages = new int[3];


        /// <summary>
        /// makeDeviceObject runs before anything else, so the device object exists before the
        /// children are created. bCntrl is kept for calendar lookups and passed to every child.
        /// timeStep goes only to the water heat storage controller.
        /// </summary>
        public HeatSourceSystemController(uint buildingID, double timeStep, BuildingController bCntrl)
        {
            // The device ID is buildingID * 100000 + 1000; building 3 gives 301000. The arithmetic
            // is in uint, so a buildingID above 42949 exceeds the uint range and wraps in the
            // default unchecked context.
            this.DeviceID = (uint)(buildingID * 100000 + 1000);
            makeDeviceObject();

            this.bController = bCntrl;
            // The two pump controllers differ only by the flag: true for the one stored as
            // pumpCtrl_C, false for pumpCtrl_H.
            pumpCtrl_C = new PumpSystemController(buildingID,bCntrl,true);
            pumpCtrl_H = new PumpSystemController(buildingID,bCntrl,false);
            ahpController = new ModularChillerController(buildingID, bCntrl);
            arsController = new AbsorptionChillerController(buildingID, bCntrl);
            whsController = new WaterHeatStorageSystemController(buildingID, timeStep, bCntrl);

            this.childControllers.Add(pumpCtrl_C);
            this.childControllers.Add(pumpCtrl_H);
            this.childControllers.Add(ahpController);
            this.childControllers.Add(arsController);
            this.childControllers.Add(whsController);

        }

        /// <summary>
        /// Builds the device and its 55 objects in obj_Indices order with their default values.
        /// These defaults are what the first UpdateManipulatedVariables call reads unless something
        /// changes the objects first.
        /// </summary>
        private void makeDeviceObject()
        {
            this.dObject = new BaCSharp.DeviceObject(this.DeviceID, "Heat Source System Controller", "Heat Source System Controller", true);

            // Default present values 2, 3, 4 and 5 are calendar numbers that
            // UpdateManipulatedVariables passes to bController.GetCalendar. The calendar named by
            // the first object is tried first.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<int>((uint)obj_Indices.obj_calendar1,
                    "Calendar number of schedule 1","Calendar number of schedule 1",2, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<int>((uint)obj_Indices.obj_calendar2,
                    "Calendar number of schedule 2", "Calendar number of schedule 2", 3, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<int>((uint)obj_Indices.obj_calendar3,
                    "Calendar number of schedule 3", "Calendar number of schedule 3", 4, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<int>((uint)obj_Indices.obj_calendar4,
                    "Calendar number of schedule 4", "Calendar number of schedule 4", 5, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // 平日 7:00-22:00の間は暖房運転
            BaCSharp.Schedule opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_operationSchedule1,
                "Operation Schedule 1", "Operation Schedule 1(0:Shutoff; 1:Cooling; 2:Heating; 3:Cooling And Heating)");
            // Day indexes 0 to 4 match the weekday index computed in UpdateManipulatedVariables
            // for Monday to Friday, and 5 and 6 match Saturday and Sunday. Only the time of day of
            // each DateTime matters, because entries are matched on hour, minute and second; the
            // 1999-01-01 date is never compared.
            for (int i = 0; i < 5; i++)
            {
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0),(int)OperatingMode.ShutOff);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 7, 0, 0), (int)OperatingMode.Heating);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 22, 0, 0), (int)OperatingMode.ShutOff);
            }
            // Saturday and Sunday hold a single ShutOff entry at midnight.
            for (int i = 5; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), (int)OperatingMode.ShutOff);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // 平日 7:00-22:00の間は冷房運転
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_operationSchedule2,
                "Operation Schedule 2", "Operation Schedule 2(0:Shutoff; 1:Cooling; 2:Heating; 3:Cooling And Heating)");
            // Patterns 2 and 3 get the same default weekday cooling timetable; only the calendar
            // that selects them differs.
            for (int i = 0; i < 5; i++)
            {
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), (int)OperatingMode.ShutOff);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 7, 0, 0), (int)OperatingMode.Cooling);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 22, 0, 0), (int)OperatingMode.ShutOff);
            }
            for (int i = 5; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), (int)OperatingMode.ShutOff);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // 平日 7:00-22:00の間は冷房運転
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_operationSchedule3,
                "Operation Schedule 3", "Operation Schedule 3(0:Shutoff; 1:Cooling; 2:Heating; 3:Cooling And Heating)");
            for (int i = 0 ; i<5;i++)
            {
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), (int)OperatingMode.ShutOff);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 7, 0, 0), (int)OperatingMode.Cooling);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 22, 0, 0), (int)OperatingMode.ShutOff);
            }
            for(int i=5;i<7;i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), (int)OperatingMode.ShutOff);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // 常時停止
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_operationSchedule4,
                            "Operation Schedule 4", "Operation Schedule 4(0:Shutoff; 1:Cooling; 2:Heating; 3:Cooling And Heating)");
            // Pattern 4 keeps every day shut off, so with defaults a date matched only by the
            // fourth calendar commands no unit on.
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), (int)OperatingMode.ShutOff);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // The staging delay in minutes, read as delayMin. With the default 20, after a stage
            // step at 08:00 that side is next evaluated at the first call at or after 08:20.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<int>((uint)obj_Indices.obj_stageChangeDelay,
                    "Time to delay changing operating stage. [min]", "Time to delay changing operating stage. [min]", 20, System.IO.BACnet.BacnetUnitsId.UNITS_MINUTES));
            // The upper and lower limits are ratios applied to summed nominal capacities.
            // UpdateManipulatedVariables clamps them before use, so the stored defaults 0.8 and
            // 0.6 act as 0.8 and 0.7.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_stageChangeUpperLimit,
                    "Limit to increase operating stage.", "Limit to increase operating stage.", 0.8, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_stageChangeLowerLimit,
                    "Limit to decrease operating stage.", "Limit to decrease operating stage.", 0.6, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            
            // Cooling temperature limits, default 12, are compared with ThermoMeter2 of the
            // chilled-water secondary calorimeter. A step down happens only at or below the limit,
            // and an in-band step up happens above it.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitC1,
                    "Limit temperature to increase operating stage (Cooling) for schedule 1.", "Limit temperature to increase operating stage (Cooling) for schedule 1.", 12, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitC2,
                    "Limit temperature to increase operating stage (Cooling) for schedule 2.", "Limit temperature to increase operating stage (Cooling) for schedule 2.", 12, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitC3,
                    "Limit temperature to increase operating stage (Cooling) for schedule 3.", "Limit temperature to increase operating stage (Cooling) for schedule 3.", 12, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitC4,
                    "Limit temperature to increase operating stage (Cooling) for schedule 4.", "Limit temperature to increase operating stage (Cooling) for schedule 4.", 12, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // Heating temperature limits, default 35, work the other way round on ThermoMeter1 of
            // the hot-water calorimeter. A step down needs the reading at or above the limit, and
            // an in-band step up happens below it.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitH1,
                    "Limit temperature to increase operating stage (Heatling) for schedule 1.", "Limit temperature to increase operating stage (Heatling) for schedule 1.", 35, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitH2,
                    "Limit temperature to increase operating stage (Heatling) for schedule 2.", "Limit temperature to increase operating stage (Heatling) for schedule 2.", 35, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitH3,
                    "Limit temperature to increase operating stage (Heatling) for schedule 3.", "Limit temperature to increase operating stage (Heatling) for schedule 3.", 35, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<double>((uint)obj_Indices.obj_supplyTemperatureLimitH4,
                    "Limit temperature to increase operating stage (Heatling) for schedule 4.", "Limit temperature to increase operating stage (Heatling) for schedule 4.", 35, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // AHP Operation stage 
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_ahpStageSchedule1,
                            "AHP Operation Stage Schedule 1", "AHP Operation Stage Schedule 1(0~3)");
            // Stage schedules set the stage at which each unit joins. A unit runs once its side's
            // current stage reaches its number, and 0 keeps it out entirely. The defaults are
            // constant all day every day and bring in the heat exchanger at stage 1, the
            // absorption chiller at stage 2 and the modular chiller at stage 3.
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 3);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_ahpStageSchedule2,
                            "AHP Operation Stage Schedule 2", "AHP Operation Stage Schedule 2(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 3);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_ahpStageSchedule3,
                            "AHP Operation Stage Schedule 3", "AHP Operation Stage Schedule 3(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0),3);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_ahpStageSchedule4,
                            "AHP Operation Stage Schedule 4", "AHP Operation Stage Schedule 4(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 3);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // AR Operation stage
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_arStageSchedule1,
                            "AR Operation Stage Schedule 1", "AR Operation Stage Schedule 1(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0),2);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_arStageSchedule2,
                            "AR Operation Stage Schedule 2", "AR Operation Stage Schedule 2(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0),2);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_arStageSchedule3,
                            "AR Operation Stage Schedule 3", "AR Operation Stage Schedule 3(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 2);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_arStageSchedule4,
                            "AR Operation Stage Schedule 4", "AR Operation Stage Schedule 4(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 2);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // WHS HEX Operation stage
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_hexStageSchedule1,
                            "HEX Operation Stage Schedule 1", "HEX Operation Stage Schedule 1(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 1);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_hexStageSchedule2,
                            "HEX Operation Stage Schedule 2", "HEX Operation Stage Schedule 2(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 1);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_hexStageSchedule3,
                            "HEX Operation Stage Schedule 3", "HEX Operation Stage Schedule 3(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 1);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_hexStageSchedule4,
                            "HEX Operation Stage Schedule 4", "HEX Operation Stage Schedule 4(0~3)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 1);
            this.dObject.AddBacnetObject(opratingSheduleObj);

            // heat storage schedule
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_heatStorageSchedule1,
                            "Heat storage Schedule 1", "Heat storage Schedule 1(0:Shutoff; 1:Storage)");
            // A heat storage value of 1 turns storage mode on and 0 turns it off. In default
            // pattern 1, Monday to Thursday switch on at midnight, off at 08:00 and on again at
            // 22:00.
            for(int i=0;i<4;i++)
            {
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 1);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 8, 0, 0), 0);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 22, 0, 0), 1);
            }
            // Friday switches on at midnight and off at 08:00 with no evening entry. Saturday is
            // off all day, and Sunday switches on at 22:00, so storage stays off from Friday 08:00
            // until Sunday 22:00.
            opratingSheduleObj.AddSchedule(4, new DateTime(1999, 1, 1, 0, 0, 0), 1);
            opratingSheduleObj.AddSchedule(4, new DateTime(1999, 1, 1, 8, 0, 0), 0);
            opratingSheduleObj.AddSchedule(5, new DateTime(1999, 1, 1, 0, 0, 0), 0);
            opratingSheduleObj.AddSchedule(6, new DateTime(1999, 1, 1, 0, 0, 0), 0);
            opratingSheduleObj.AddSchedule(6, new DateTime(1999, 1, 1, 22, 0, 0), 1);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            // Storage pattern 2 repeats pattern 1 entry for entry.
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_heatStorageSchedule2,
                            "Heat storage Schedule 2", "Heat storage Schedule 2(0:Shutoff; 1:Storage)");
            for (int i = 0; i < 4; i++)
            {
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 1);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 8, 0, 0), 0);
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 22, 0, 0), 1);
            }
            opratingSheduleObj.AddSchedule(4, new DateTime(1999, 1, 1, 0, 0, 0), 1);
            opratingSheduleObj.AddSchedule(4, new DateTime(1999, 1, 1, 8, 0, 0), 0);
            opratingSheduleObj.AddSchedule(5, new DateTime(1999, 1, 1, 0, 0, 0), 0);
            opratingSheduleObj.AddSchedule(6, new DateTime(1999, 1, 1, 0, 0, 0), 0);
            opratingSheduleObj.AddSchedule(6, new DateTime(1999, 1, 1, 22, 0, 0), 1);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_heatStorageSchedule3,
                            "Heat storage Schedule 3", "Heat storage Schedule 3(0:Shutoff; 1:Storage)");
            // Storage patterns 3 and 4 hold 0 all day, so they never turn storage mode on.
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 0);
            this.dObject.AddBacnetObject(opratingSheduleObj);
            opratingSheduleObj = new BaCSharp.Schedule((uint)obj_Indices.obj_heatStorageSchedule4,
                            "Heat storage Schedule 4", "Heat storage Schedule 4(0:Shutoff; 1:Storage)");
            for (int i = 0; i < 7; i++)
                opratingSheduleObj.AddSchedule(i, new DateTime(1999, 1, 1, 0, 0, 0), 0);
            this.dObject.AddBacnetObject(opratingSheduleObj);


            // Measured inputs start at these values, and UpdateMeasuredVariables overwrites them;
            // the temperature default of 7 shows until its first call.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supplyHeaderTemperatureC,
                    "Chilled water supply header temperature [C]", "Chilled water supply header temperature [C]", 7, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_returnHeaderTemperatureC,
                    "Chilled water return header temperature [C]", "Chilled water return header temperature [C]", 7, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_returnWaterTemperatureC,
                    "Chilled water return temperature [C]", "Chilled water return temperature [C]", 7, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supplyFlowRateC,
                    "Chilled water supply flow rate [L/min]", "Chilled water supply flow rate [L/min]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supplyHeatFlowC,
                    "Chilled water supply heat flow [kW]", "Chilled water supply heat flow [kW]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supply_supplyBypassFlowRateC,
                    "Chilled water supply-supply header byapss flow rate [L/min]", "Chilled water supply-supply header byapss flow rate [L/min]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supply_returnBypassFlowRateC,
                    "Chilled water supply-return header byapss flow rate [L/min]", "Chilled water supply-return header byapss flow rate [L/min]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supplyHeaderTemperatureH,
                    "Hot water supply header temperature [C]", "Hot water supply header temperature [C]", 7, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_returnHeaderTemperatureH,
                    "Hot water return header temperature [C]", "Hot water return header temperature [C]", 7, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_returnWaterTemperatureH,
                    "Hot water return temperature [C]", "Hot water return temperature [C]", 7, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supplyFlowRateH,
                    "Hot water supply flow rate [L/min]", "Hot water supply flow rate [L/min]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supplyHeatFlowH,
                    "Hot water supply heat flow [kW]", "Hot water supply heat flow [kW]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supply_supplyBypassFlowRateH,
                    "Hot water supply-supply header byapss flow rate [L/min]", "Hot water supply-supply header byapss flow rate [L/min]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<double>((uint)obj_Indices.obj_supply_returnBypassFlowRateH,
                    "Hot water supply-return header byapss flow rate [L/min]", "Hot water supply-return header byapss flow rate [L/min]", 0, System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            // Secondary pump counts, 0 to 3, filled by UpdateMeasuredVariables from the three
            // secondary pumps of each network.
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<int>((uint)obj_Indices.obj_cPumpOpNumber,
                    "Chilled water secondary pump operating number", "Chilled water secondary pump operating number", 0, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogInput<int>((uint)obj_Indices.obj_hPumpOpNumber,
                    "Hot water secondary pump operating number", "Hot water secondary pump operating number", 0, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            //  current Operation modes
            this.dObject.AddBacnetObject(
                new BaCSharp.AnalogOutput<int>((uint)obj_Indices.obj_operationModeC,
                    "Current operating mode", "Current operating mode (0:Shutoff; 1:Cooling; 2:Heating; 3:Cooling And Heating)", (int)OperatingMode.ShutOff, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));                    
            
            // Run-state outputs receive each unit's combined cooling-or-heating command through
            // WriteValueWithPriority8 in UpdateManipulatedVariables. The call's return value is
            // then assigned to the unit's IsOperating.
            this.dObject.AddBacnetObject(        
                new BaCSharp.BinaryOutput((uint)obj_Indices.obj_ahpOperating,
                    "Is AHP operating or not.", "Is AHP operating or not. (false: Off; true: Operating)", false));
            this.dObject.AddBacnetObject(
                new BaCSharp.BinaryOutput((uint)obj_Indices.obj_arOperating,
                    "Is AR operating or not.", "Is AR operating or not. (false: Off; true: Operating)", false));
            this.dObject.AddBacnetObject(
                new BaCSharp.BinaryOutput((uint)obj_Indices.obj_hexOperating,
                    "Is water storage tank HEX operating or not.", "Is water storage tank HEX operating or not. (false: Off; true: Operating)", false));

        }

        /// <summary>
        /// Sets both change timestamps to the building clock, so the first staging run on each side
        /// comes delayMin minutes later. Also clears all scheduled stages.
        /// </summary>
        public override void Initialize(Models.Building building)
        {
            base.Initialize(building);
            lstChangeDTime_C = lstChangeDTime_H = building.Now;
            // With every entry 0, no unit can run until a stage schedule entry fires. The default
            // stage entries sit at 00:00:00, so with defaults all units stay excluded until a call
            // lands exactly on midnight.
            opStages[2] = opStages[1] = opStages[0] = 0;
        }

        /// <summary>
        /// Applies the schedules of the first calendar pattern that fits the current date and
        /// updates Mode. It then runs the gated cooling and heating staging and merges the two
        /// sides' commands into unit run states and pump commands. Schedule entries apply only when
        /// the building clock equals an entry's time to the second. Their effects (mode object,
        /// opStages, storage mode) persist between calls until the next matching entry.
        /// </summary>
        public override void UpdateManipulatedVariables(Models.Building building)
        {
            base.UpdateManipulatedVariables(building);
            // All reads of limits and schedules and all writes of mode and run states in this call
            // happen under a lock on dObject. Other code that takes the same lock cannot
            // interleave with them.
            lock (this.dObject)
            {
                // 曜日
                int dow = ((int)building.Now.DayOfWeek + 6) % 7;

                // 元の運転計画
                List<BaCSharp.DaySchedule> currentPlan =null;
                // dow maps DayOfWeek (Sunday is 0) so that Monday becomes 0 and Sunday 6. Sunday
                // gives (0+6)%7 = 6 and Wednesday gives (3+6)%7 = 2, matching the day indexes used
                // when the schedules were built.
                List<BaCSharp.DaySchedule> pln_AHP = null;
                List<BaCSharp.DaySchedule> pln_AR = null;
                List<BaCSharp.DaySchedule> pln_HEX = null;
                List<BaCSharp.DaySchedule> pln_Storage = null;

                // Calendar numbers are read afresh on every call. Changing a calendar object
                // switches which calendar is consulted for that pattern from the next call on.
                int calNum1 = ((BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar1]).m_PROP_PRESENT_VALUE;
                int calNum2= ((BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar2]).m_PROP_PRESENT_VALUE;
                int calNum3 = ((BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar3]).m_PROP_PRESENT_VALUE;
                int calNum4 = ((BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar4]).m_PROP_PRESENT_VALUE;
                BaCSharp.Calendar cal1 = bController.GetCalendar(calNum1);
                BaCSharp.Calendar cal2 = bController.GetCalendar(calNum2);
                BaCSharp.Calendar cal3 = bController.GetCalendar(calNum3);
                BaCSharp.Calendar cal4 = bController.GetCalendar(calNum4);

                double supplyTempLimitC;
                double supplyTempLimitH;

                // Patterns are tried in order 1 to 4, and the first fitting calendar wins. Each
                // branch takes that pattern's operation, stage and storage day schedules for dow,
                // together with its two supply temperature limits. If no calendar fits, the method
                // returns before any staging, so mode, stages, run states and pumps keep whatever
                // they were last set to.
                if (isAFittingDate(cal1.CalenarEntry, building.Now))
                {
                    // 運転計画の抽出
                    currentPlan = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule1]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AHP = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_ahpStageSchedule1]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AR = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_arStageSchedule1]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_HEX = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_hexStageSchedule1]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_Storage = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_heatStorageSchedule1]).m_PROP_WEEKLY_SCHEDULE.days[dow];

                    supplyTempLimitC = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitC1]).m_PROP_PRESENT_VALUE;
                    supplyTempLimitH = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitH1]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal2.CalenarEntry, building.Now))
                {
                    // 運転計画の抽出
                    currentPlan = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule2]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AHP = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_ahpStageSchedule2]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AR = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_arStageSchedule2]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_HEX = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_hexStageSchedule2]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_Storage = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_heatStorageSchedule2]).m_PROP_WEEKLY_SCHEDULE.days[dow];

                    supplyTempLimitC = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitC2]).m_PROP_PRESENT_VALUE;
                    supplyTempLimitH = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitH2]).m_PROP_PRESENT_VALUE;

                }
                else if (isAFittingDate(cal3.CalenarEntry, building.Now))
                {
                    // 運転計画の抽出
                    currentPlan = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule3]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AHP = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_ahpStageSchedule3]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AR = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_arStageSchedule3]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_HEX = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_hexStageSchedule3]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_Storage = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_heatStorageSchedule3]).m_PROP_WEEKLY_SCHEDULE.days[dow];

                    supplyTempLimitC = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitC3]).m_PROP_PRESENT_VALUE;
                    supplyTempLimitH = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitH3]).m_PROP_PRESENT_VALUE;

                }
                else if (isAFittingDate(cal4.CalenarEntry, building.Now))
                {
                    // 運転計画の抽出
                    currentPlan = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule4]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AHP = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_ahpStageSchedule4]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_AR = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_arStageSchedule4]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_HEX = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_hexStageSchedule4]).m_PROP_WEEKLY_SCHEDULE.days[dow];
                    pln_Storage = ((BaCSharp.Schedule)this.dObject.ObjectsList[(int)obj_Indices.obj_heatStorageSchedule4]).m_PROP_WEEKLY_SCHEDULE.days[dow];

                    supplyTempLimitC = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitC4]).m_PROP_PRESENT_VALUE;
                    supplyTempLimitH = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyTemperatureLimitH4]).m_PROP_PRESENT_VALUE;
                }
                else
                    return;

                // 運転計画を確認し，その時刻に該当する単位スケジュールを取得
                foreach (var sch in currentPlan)
                {
                    // Only an entry whose time equals the clock to the second is applied, and the
                    // loop stops at the first such entry. A call whose time skips past an entry
                    // leaves the mode object unchanged until a later matching entry.
                    if ( sch.dt.Hour == building.Now.Hour && sch.dt.Minute == building.Now.Minute &&sch.dt.Second == building.Now.Second)
                    {
                        // The scheduled mode goes into the current-mode object, not straight into
                        // Mode; Mode is read back from this object further down.
                        var mov = (BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_operationModeC];
                            WriteValueWithPriority8((int)sch.Value, mov);
                        break;
                    }
                }
                // Stage and storage schedules use the same exact-time match but do not break out
                // of the loop, so if two entries share a time the later one in the list wins.
                // opStages index 0 is the modular chiller, 1 the absorption chiller and 2 the
                // storage heat exchanger.
                foreach (var sch in pln_AHP)
                {
                    if (sch.dt.Hour == building.Now.Hour && sch.dt.Minute == building.Now.Minute && sch.dt.Second == building.Now.Second)
                        opStages[0] =(int)sch.Value;
                }
                foreach (var sch in pln_AR)
                {
                    if (sch.dt.Hour == building.Now.Hour && sch.dt.Minute == building.Now.Minute && sch.dt.Second == building.Now.Second)
                        opStages[1] = (int)sch.Value;
                }
                foreach (var sch in pln_HEX)
                {
                    if (sch.dt.Hour == building.Now.Hour && sch.dt.Minute == building.Now.Minute && sch.dt.Second == building.Now.Second)
                        opStages[2] = (int)sch.Value;
                }
                // The schedule value becomes the storage mode flag through convertToBool. While
                // storage mode is on, both staging methods leave the modular chiller and the heat
                // exchanger out of their capacity sums.
                foreach (var sch in pln_Storage)
                {
                    if (sch.dt.Hour == building.Now.Hour && sch.dt.Minute == building.Now.Minute && sch.dt.Second == building.Now.Second)
                        building.HeatSourceSystem.IsHeatStorageMode =convertToBool( sch.Value);
                }

                // Mode takes whatever value the current-mode object holds at this point, whether
                // or not a schedule entry set it on this call.
                this.Mode = (OperatingMode)((BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_operationModeC]).m_PROP_PRESENT_VALUE;


                // 熱源機の運転または停止

                // 時間変数の読み込み
                int delayMin = ((BaCSharp.AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_stageChangeDelay]).m_PROP_PRESENT_VALUE;
                // Both limits are fractions of summed nominal capacities, used as the step-up and
                // step-down thresholds in the staging methods.
                double upperLimit = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_stageChangeUpperLimit]).m_PROP_PRESENT_VALUE;
                double lowerLimit = ((BaCSharp.AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_stageChangeLowerLimit]).m_PROP_PRESENT_VALUE;
                // lowerLimit is held within 0.7 to 1.2, and then upperLimit within lowerLimit to
                // 1.2, so the step-up threshold is never below the step-down one. Defaults 0.8 and
                // 0.6 become 0.8 and 0.7. An upper limit of 0.5 would be raised to 0.7, and a
                // lower limit of 1.5 would be cut to 1.2, which forces the upper limit to 1.2 as
                // well.
                lowerLimit = Math.Max(0.7 , Math.Min(lowerLimit, 1.2));
                upperLimit = Math.Max(lowerLimit, Math.Min(upperLimit, 1.2));

                // HEXを止める
                if (building.HeatSourceSystem.IsHeatStorageMode && whsController.IsFullyCharged)
                    building.HeatSourceSystem.IsHeatStorageMode = false;

                // The delay gate lets stage control run only once delayMin minutes have passed since
                // the last stage change; until then the units keep their last commands.
                if (this.lstChangeDTime_C.AddMinutes(delayMin) <= building.Now)
                    controlChillingStage(building, upperLimit, lowerLimit,supplyTempLimitC, out ahpOp_C, out arOp_C, out hexOp_C);
                // The heating side has its own timestamp, so a cooling step does not delay heating
                // staging. Storage mode has just been cleared above when the store reports fully
                // charged, so both staging calls on this call already see it off.
                if (this.lstChangeDTime_H.AddMinutes(delayMin) <= building.Now)
                    controlHeatingStage(building, upperLimit, lowerLimit, supplyTempLimitH, out ahpOp_H, out arOp_H, out hexOp_H);

                // 機器への指令
                WaterFlowNetwork chw = building.HeatSourceSystem.ChilledWaterNetwork;
                // Pumps are commanded only for units switched on by a side. A unit commanded off
                // on both sides leaves its pumps as they were.
                WaterFlowNetwork hw = building.HeatSourceSystem.HotWaterNetwork;

                // AHPの起動停止
                BaCSharp.BinaryOutput opState;
                // One BinaryOutput variable is reused for each unit's run-state object.
                opState = (BaCSharp.BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_ahpOperating];
                // A unit runs if either side commands it. When both sides command the modular
                // chiller, the heating block runs second, so the hot-water AHP pumps end up
                // running and the chilled-water ones end up shut off.
                building.HeatSourceSystem.ModuleHeatPumpSystem.IsOperating = WriteValueWithPriority8(
                    ahpOp_C || ahpOp_H,
                    opState);
                if (ahpOp_C)
                {
                    chw.MoveAHPPumps();
                    hw.ShutOffAHPPumps();
                }
                if (ahpOp_H)
                {
                    hw.MoveAHPPumps();
                    chw.ShutOffAHPPumps();
                }

                // Absorption chillerの起動停止
                opState = (BaCSharp.BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_arOperating];
                // The absorption chiller is merged the same way: it runs if either side commands
                // it, and the heating block's pump commands win when both do.
                building.HeatSourceSystem.AbsorptionChillerSystem.IsOperating = WriteValueWithPriority8(
                    arOp_C || arOp_H,
                    opState);
                if (arOp_C)
                {
                    chw.MovePump(WaterFlowNetwork.Pump.AbsorptionChiller);
                    hw.ShutOffPump(WaterFlowNetwork.Pump.AbsorptionChiller);
                }
                if (arOp_H)
                {
                    hw.MovePump(WaterFlowNetwork.Pump.AbsorptionChiller);
                    chw.ShutOffPump(WaterFlowNetwork.Pump.AbsorptionChiller);
                }

                // HEX storageの起動停止
                opState = (BaCSharp.BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_hexOperating];
                // The storage heat exchanger gets only a run state; this method commands no
                // network pump for it.
                building.HeatSourceSystem.HeatStorageSystem.IsOperating = WriteValueWithPriority8(
                    hexOp_C || hexOp_H,
                    opState);

            }
        }

        /// <summary>
        /// Copies chilled and then hot water network readings into the measured input objects and
        /// counts running secondary pumps. Unlike UpdateManipulatedVariables, it does not lock
        /// dObject.
        /// </summary>
        public override void UpdateMeasuredVariables(Models.Building building)
        {
            base.UpdateMeasuredVariables(building);

            // wfn points to the chilled network for the first block and to the hot network
            // afterwards. Bypass flows are scaled by 60000 and rounded to whole numbers, so 0.0015
            // becomes 90. The return temperature reads the secondary calorimeter's ThermoMeter1 on
            // the chilled side but ThermoMeter2 on the hot side.
            WaterFlowNetwork wfn;

            // Chilled Water Network
            wfn = building.HeatSourceSystem.ChilledWaterNetwork;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyHeaderTemperatureC]).m_PROP_PRESENT_VALUE =
                wfn.SupplyHeaderThermoMeter.Value;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_returnHeaderTemperatureC]).m_PROP_PRESENT_VALUE =
                wfn.ReturnHeaderThermoMeter.Value;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_returnWaterTemperatureC]).m_PROP_PRESENT_VALUE =
                wfn.Calorimeter_Second.ThermoMeter1.Value;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyFlowRateC]).m_PROP_PRESENT_VALUE =
                wfn.Calorimeter_Second.FlowRate;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyHeatFlowC]).m_PROP_PRESENT_VALUE =
                wfn.Calorimeter_Second.InstantaneousValue;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supply_supplyBypassFlowRateC]).m_PROP_PRESENT_VALUE =
                Math.Round(wfn.SupplyHeaderBypassFlowRate * 60000,0);
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supply_returnBypassFlowRateC]).m_PROP_PRESENT_VALUE =
                Math.Round(wfn.SupplyReturnHeaderBypassFlowRate * 60000,0);

            // Hot Water Network
            wfn = building.HeatSourceSystem.HotWaterNetwork;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyHeaderTemperatureH]).m_PROP_PRESENT_VALUE =
                wfn.SupplyHeaderThermoMeter.Value;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_returnHeaderTemperatureH]).m_PROP_PRESENT_VALUE =
                wfn.ReturnHeaderThermoMeter.Value;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_returnWaterTemperatureH]).m_PROP_PRESENT_VALUE =
                wfn.Calorimeter_Second.ThermoMeter2.Value;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyFlowRateH]).m_PROP_PRESENT_VALUE =
                wfn.Calorimeter_Second.FlowRate;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supplyHeatFlowH]).m_PROP_PRESENT_VALUE =
                wfn.Calorimeter_Second.InstantaneousValue;
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supply_supplyBypassFlowRateH]).m_PROP_PRESENT_VALUE =
                Math.Round(wfn.SupplyHeaderBypassFlowRate * 60000,0);
            ((BaCSharp.AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_supply_returnBypassFlowRateH]).m_PROP_PRESENT_VALUE =
                Math.Round(wfn.SupplyReturnHeaderBypassFlowRate * 60000,0);


            // 冷温水循環ポンプの台数確認
            int cnt = 0;
            // A pump counts as running when IsShutOff is false, so each count ranges from 0 to 3.
            if (!building.HeatSourceSystem.ChilledWaterNetwork.GetPump(WaterFlowNetwork.Pump.Second_1).IsShutOff) cnt++;
            if (!building.HeatSourceSystem.ChilledWaterNetwork.GetPump(WaterFlowNetwork.Pump.Second_2).IsShutOff) cnt++;
            if (!building.HeatSourceSystem.ChilledWaterNetwork.GetPump(WaterFlowNetwork.Pump.Second_3).IsShutOff) cnt++;
            ((BaCSharp.AnalogInput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_cPumpOpNumber]).m_PROP_PRESENT_VALUE = cnt;

            cnt = 0;
            // wfn still refers to the hot water network here; moving this count above the
            // hot-water block would count chilled pumps twice.
            if (!wfn.GetPump(WaterFlowNetwork.Pump.Second_1).IsShutOff) cnt++;
            if (!wfn.GetPump(WaterFlowNetwork.Pump.Second_2).IsShutOff) cnt++;
            if (!wfn.GetPump(WaterFlowNetwork.Pump.Second_3).IsShutOff) cnt++;
            ((BaCSharp.AnalogInput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_hPumpOpNumber]).m_PROP_PRESENT_VALUE = cnt;
        }


        /// <summary>
        /// Decides which units run for cooling. It builds two capacity sums from the units allowed
        /// to cool and turns the measured chilled-water heat flow into a wanted stage range. It
        /// then moves opStageC by at most one step and returns a run flag per unit. It is reached
        /// only when the cooling delay gate is open, and its outputs land in the _C fields.
        /// </summary>
        private void controlChillingStage(Building building, double upperLimit, double lowerLimit, double tempLimit,out bool ahpOp, out bool arOp, out bool hexOp)
        {
            // Under Heating or ShutOff every cooling command is off, and opStageC and the
            // timestamp stay untouched. The gate therefore stays open, and staging resumes from
            // the old opStageC when cooling returns.
            if (this.Mode == OperatingMode.Heating || this.Mode ==OperatingMode.ShutOff)
            {
                hexOp = arOp = ahpOp = false;
            }
            else
            {
                AirHeatSourceModularChillersSystem ahp = building.HeatSourceSystem.ModuleHeatPumpSystem;
                DirectFiredAbsorptionChillerSystem ars = building.HeatSourceSystem.AbsorptionChillerSystem;
                WaterHeatStorageSystem hex = building.HeatSourceSystem.HeatStorageSystem;

                // The secondary calorimeter's heat flow is the load compared against the nominal
                // capacity sums below.
                double chwHeatFlow = building.HeatSourceSystem.ChilledWaterNetwork.Calorimeter_Second.InstantaneousValue;
                // lowerChwHeatFlow sums the capacities of units scheduled at stage 1, and
                // upperChwHeatFlow those at stage 1 or 2; stage 3 units enter neither sum. With
                // default stages, if the exchanger's capacity were 100 and the absorption
                // chiller's 300, lower would be 100 and upper 400.
                double lowerChwHeatFlow = 0.0;
                double upperChwHeatFlow = 0.0;
                // Each unit counts only while in cooling mode. The modular chiller and the
                // exchanger are also left out while storage mode is on.
                if (!building.HeatSourceSystem.IsHeatStorageMode && ahp.IsCoolingMode)
                {
                    if (opStages[0] <= 1 && opStages[0] != 0)
                        lowerChwHeatFlow += ahp.NominalCoolingCapacity;
                    if (opStages[0] <= 2 && opStages[0] != 0)
                        upperChwHeatFlow += ahp.NominalCoolingCapacity;
                }
                // The absorption chiller is counted whenever it is in cooling mode, whatever the
                // storage mode.
                if (ars.IsCoolingMode)
                {
                    if (opStages[1] <= 1 && opStages[1] != 0)
                        lowerChwHeatFlow += ars.NominalCoolingCapacity;
                    if (opStages[1] <= 2 && opStages[1] != 0)
                        upperChwHeatFlow += ars.NominalCoolingCapacity;
                }
                // The exchanger also needs whsController.IsCharged, and the same test gates its
                // run flag below, so an uncharged store never runs for cooling.
                if (!building.HeatSourceSystem.IsHeatStorageMode && hex.IsCoolingMode && whsController.IsCharged)
                {
                    if (opStages[2] <= 1 && opStages[2] != 0)
                        lowerChwHeatFlow += hex.NominalCoolingCapacity;
                    if (opStages[2] <= 2 && opStages[2] != 0)
                        upperChwHeatFlow += hex.NominalCoolingCapacity;
                }
                // With lower 100, upper 400, limits 0.8 and 0.7 and a load of 250: 250 is not
                // below 80 but is below 320, so reqStageUp is 2. 250 is below 280 but not below
                // 70, so reqStageLow is 2. A current stage of 1 would step up, 3 would step down,
                // and 2 would stay. When lower is 0, a non-negative load gives at least 2 for
                // both.
                int reqStageUp;
                int reqStageLow;
                // Upper
                if (chwHeatFlow < lowerChwHeatFlow * upperLimit)
                    reqStageUp = 1;
                else if (chwHeatFlow < upperChwHeatFlow * upperLimit)
                    reqStageUp = 2;
                else
                    reqStageUp = 3;

                // Lower
                if (upperChwHeatFlow * lowerLimit <= chwHeatFlow)
                    reqStageLow = 3;
                else if (lowerChwHeatFlow * lowerLimit <= chwHeatFlow)
                    reqStageLow = 2;
                else
                    reqStageLow = 1;

                // Stepping up takes priority, moves one stage per gate opening and restarts the
                // timer. From the initial 0, the first run always goes to 1 because reqStageUp is
                // at least 1.
                if (opStageC < reqStageUp)
                {
                    opStageC += 1;
                    this.lstChangeDTime_C = building.Now;
                }
                else if (reqStageLow < opStageC)
                {
                    // A step down also needs the ThermoMeter2 reading at or below tempLimit. If
                    // the reading is warmer, the stage holds without restarting the timer, so the
                    // check repeats on the next call.
                    if (building.HeatSourceSystem.ChilledWaterNetwork.Calorimeter_Second.ThermoMeter2.Value <= tempLimit )
                    {
                        opStageC -= 1;
                        this.lstChangeDTime_C = building.Now;
                    }
                }
                else
                {
                    // Within the band, a ThermoMeter2 reading above tempLimit adds a stage, capped
                    // at 3, without restarting the timer, so the stage can climb again on the
                    // following call.
                    if (tempLimit < building.HeatSourceSystem.ChilledWaterNetwork.Calorimeter_Second.ThermoMeter2.Value)
                        opStageC = Math.Min(3, opStageC + 1);
                }

                // 起動OP
                ahpOp =ahp.IsCoolingMode&& opStages[0] <= opStageC&& opStages[0] != 0;
                // A unit runs when it is in cooling mode and its nonzero scheduled stage is at or
                // below opStageC. With default stages, opStageC 2 runs the exchanger (if charged)
                // and the absorption chiller but not the modular chiller.
                arOp = ars.IsCoolingMode&& opStages[1] <= opStageC&& opStages[1] != 0;
                hexOp = hex.IsCoolingMode&& opStages[2] <= opStageC&& opStages[2] != 0&& whsController.IsCharged;

            }
        }

        /// <summary>
        /// Heating mirror of controlChillingStage, feeding the _H fields and opStageH. Units count
        /// only when they are not in cooling mode, and the load is the hot-water secondary
        /// calorimeter heat flow. The temperature checks use ThermoMeter1 in the opposite
        /// direction.
        /// </summary>
        private void controlHeatingStage(Building building, double upperLimit, double lowerLimit, double tempLimit, out bool ahpOp, out bool arOp, out bool hexOp)
        {
            // Under Cooling or ShutOff every heating command is off, and opStageH and
            // lstChangeDTime_H stay as they were.
            if (Mode == OperatingMode.Cooling || Mode == OperatingMode.ShutOff)
            {
                hexOp = arOp = ahpOp = false;
            }
            else
            {
                AirHeatSourceModularChillersSystem ahp = building.HeatSourceSystem.ModuleHeatPumpSystem;
                DirectFiredAbsorptionChillerSystem ars = building.HeatSourceSystem.AbsorptionChillerSystem;
                WaterHeatStorageSystem hex = building.HeatSourceSystem.HeatStorageSystem;

                double hwHeatFlow = building.HeatSourceSystem.HotWaterNetwork.Calorimeter_Second.InstantaneousValue;
                double lowerHwHeatFlow = 0.0;
                double upperHwHeatFlow = 0.0;
                // Same inclusion rules as for cooling, using heating capacities. Storage mode
                // drops the modular chiller and the exchanger, and the exchanger also needs
                // charged storage.
                if (!building.HeatSourceSystem.IsHeatStorageMode && !ahp.IsCoolingMode)
                {
                    if (opStages[0] <= 1 && opStages[0] != 0)
                        lowerHwHeatFlow += ahp.NominalHeatingCapacity;
                    if (opStages[0] <= 2 && opStages[0] != 0)
                        upperHwHeatFlow += ahp.NominalHeatingCapacity;
                }
                if (!ars.IsCoolingMode)
                {
                    if (opStages[1] <= 1 && opStages[1] != 0)
                        lowerHwHeatFlow += ars.NominalHeatingCapacity;
                    if (opStages[1] <= 2 && opStages[1] != 0)
                        upperHwHeatFlow += ars.NominalHeatingCapacity;
                }
                if (!building.HeatSourceSystem.IsHeatStorageMode && !hex.IsCoolingMode && whsController.IsCharged)
                {
                    if (opStages[2] <= 1 && opStages[2] != 0)
                        lowerHwHeatFlow += hex.NominalHeatingCapacity;
                    if (opStages[2] <= 2 && opStages[2] != 0)
                        upperHwHeatFlow += hex.NominalHeatingCapacity;
                }
                // The step-down comparisons here are strict where cooling uses <=. A load exactly
                // equal to upper × lowerLimit, and above lower × lowerLimit, therefore gives
                // reqStageLow 2 on heating but 3 on cooling.
                int reqStageUp;
                int reqStageLow;
                // Upper
                if (hwHeatFlow < lowerHwHeatFlow * upperLimit)
                    reqStageUp = 1;
                else if (hwHeatFlow < upperHwHeatFlow * upperLimit)
                    reqStageUp = 2;
                else
                    reqStageUp = 3;

                // Lower
                if (upperHwHeatFlow * lowerLimit < hwHeatFlow)
                    reqStageLow = 3;
                else if (lowerHwHeatFlow * lowerLimit < hwHeatFlow)
                    reqStageLow = 2;
                else
                    reqStageLow = 1;

                // Steps up one stage per gate opening and restarts the heating timer.
                if (opStageH < reqStageUp)
                {
                    opStageH += 1;
                    this.lstChangeDTime_H = building.Now;
                }
                else if (reqStageLow < opStageH)
                {
                    // A step down needs the hot reading at or above tempLimit (default 35). Below
                    // the limit, the stage holds and the gate stays open for the next call.
                    if (tempLimit   <= building.HeatSourceSystem.HotWaterNetwork.Calorimeter_Second.ThermoMeter1.Value)
                    {
                        opStageH -= 1;
                        this.lstChangeDTime_H = building.Now;
                    }
                }
                else
                {
                    // In band, a reading below tempLimit adds a stage, up to 3, without restarting
                    // the timer.
                    if (building.HeatSourceSystem.HotWaterNetwork.Calorimeter_Second.ThermoMeter1.Value < tempLimit)
                        opStageH = Math.Min(3, opStageH + 1);
                }

                // 起動OP
                ahpOp = !ahp.IsCoolingMode && opStages[0] <= opStageH && opStages[0] != 0;
                // Same joining rule as for cooling, using opStageH and requiring the unit not to
                // be in cooling mode; the exchanger also needs charged storage.
                arOp = !ars.IsCoolingMode && opStages[1] <= opStageH && opStages[1] != 0;
                hexOp = !hex.IsCoolingMode && opStages[2] <= opStageH && opStages[2] != 0 && whsController.IsCharged;
            }
        }

    }
}
