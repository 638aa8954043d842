/*
 * Exposes a simulated water heat storage system as a BACnet device and runs its pump control loop
 * on each simulation step. The constructor builds 48 objects in a fixed order, which the
 * obj_Indices enum mirrors by position. It also creates two PID loops, one for charging the tank
 * and one for supplying from it. UpdateManipulatedVariables picks the first of four calendar
 * seasons that matches the current time and combines it with the user-setting objects through
 * WriteValueWithPriority8. It then refreshes the PID gains and sets the primary pump rotation
 * ratio for storing, supplying or idling. UpdateMeasuredVariables copies sensor readings into the
 * input objects and derives the stored heat and charge flags using the ChargingTemperature left by
 * the last manipulated update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BaCSharp;

using Shizuku.Models;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Controller whose BACnet object list is both the operator interface and the store for every
    /// schedule, setpoint and gain; the simulation state it reads and drives is reached through the
    /// Building passed to each update method.
    /// </summary>
    [Serializable]
    public class WaterHeatStorageSystemController : AbstractShizukuController, ImmutableWaterHeatStorageSystemController
    {
        #region constructor
        /// <summary>
        /// Each member's numeric value must equal the position of the matching object in
        /// dObject.ObjectsList, which is the order in which makeDeviceObject adds them (instance
        /// numbers 0 to 47). Inserting or reordering an object without changing this enum the same
        /// way makes the casts in the update methods read the wrong object or throw.
        /// </summary>
        private enum obj_Indices
        {
            /// <summary>
            /// Indices 0 to 3 hold calendar IDs that are passed to bController.GetCalendar; the
            /// season whose calendar matches first is chosen.
            /// </summary>
            obj_calendar1,
            obj_calendar2,
            obj_calendar3,
            obj_calendar4,
            /// <summary>
            /// Indices 4 to 15 are the per-season mode and setpoints; season n uses isCoolingMode
            /// n, tSPSply n and tSPStrg n together.
            /// </summary>
            obj_isCoolingMode1,
            obj_isCoolingMode2,
            obj_isCoolingMode3,
            obj_isCoolingMode4,
            obj_tSPSply1,
            obj_tSPSply2,
            obj_tSPSply3,
            obj_tSPSply4,
            obj_tSPStrg1,
            obj_tSPStrg2,
            obj_tSPStrg3,
            obj_tSPStrg4,

            /// <summary>
            /// Indices 16 to 18 feed the gains of splyPID, and 19 to 21 feed the gains of strgPID.
            /// </summary>
            obj_splyPID_P,
            obj_splyPID_I,
            obj_splyPID_D,
            obj_strgPID_P,
            obj_strgPID_I,
            obj_strgPID_D,

            /// <summary>
            /// Indices 22 to 30 receive WaterTankThermoMeters[0] to [8] in order.
            /// </summary>
            obj_wtTmp1,
            obj_wtTmp2,
            obj_wtTmp3,
            obj_wtTmp4,
            obj_wtTmp5,
            obj_wtTmp6,
            obj_wtTmp7,
            obj_wtTmp8,
            obj_wtTmp9,
            /// <summary>
            /// The storage inlet object is filled from StorageHEXCalorimeter.ThermoMeter2 and the
            /// outlet from ThermoMeter1, while the supply side uses the opposite pairing.
            /// </summary>
            obj_tmpSTHexIn,
            obj_tmpSTHexOut,
            obj_tmpSPHexIn,

            obj_tmpSPHexOut,
            obj_flowSTHex,
            obj_flowSPHex,
            obj_hFlowSTHex,
            obj_hFlowSPHex,
            obj_splyTmp,

            /// <summary>
            /// The supply temperature, flow and heat flow objects come from Supply2HEXCalorimeter,
            /// not from SupplyHEXCalorimeter.
            /// </summary>
            obj_splyFlow,
            obj_splyHFlow,
            /// <summary>
            /// Holds the HeatStorage value computed in UpdateMeasuredVariables.
            /// </summary>
            obj_hCharge,
            obj_ppElec,
            /// <summary>
            /// Holds the sum of the HEX primary pump meters of the chilled and hot water networks.
            /// </summary>
            obj_spElec,
            /// <summary>
            /// Indices 45 to 47 are the user-setting objects that are passed to
            /// WriteValueWithPriority8 together with the season values.
            /// </summary>
            obj_isCoolingMode_C,

            obj_tSPSply_C,
            obj_tSPStrg_C
        }

        /// <summary>
        /// Derives a device ID from the building number: for example, building 3 gives 3 × 100000 +
        /// 2000 = 302000. The object list must exist before any update runs, and both PID loops are
        /// created here with identical construction arguments.
        /// </summary>
        public WaterHeatStorageSystemController(uint buildingID, double timeStep, BuildingController bCntrl)
        {
            DeviceID = buildingID * 100000 + 2000;
            this.bController = bCntrl;
            makeDeviceObject();

            splyPID = new PIDController(timeStep, 7, false, true, 1, 0, 0);
            strgPID = new PIDController(timeStep, 7, false, true, 1, 0, 0);
            // Limits both loop outputs to the range 0.4 to 1.0, because the output is written
            // directly as the primary pump rotation ratio.
            splyPID.MaxOutput = strgPID.MaxOutput = 1.0;
            splyPID.MinOutput = strgPID.MinOutput = 0.4;
        }
        #endregion

        /// <summary>
        /// Adds the objects in the exact order that obj_Indices assumes. The instance number passed
        /// to each constructor matches its enum position, so a new object must take the next number
        /// and get a new enum member at the end.
        /// </summary>
        private void makeDeviceObject()
        {
            // Creates the device object under DeviceID; every AddBacnetObject call below attaches
            // to this instance.
            dObject = new DeviceObject(DeviceID, "Water Heat Storage Controller", "Water Heat Storage Controller", true);

            // manipulated variables
            // cooling mode schedule
            dObject.AddBacnetObject(new AnalogOutput<int>(0,
                "Calendar number of schedule 1",
                "Calendar number of schedule 1",
                2, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            // The four seasons point to calendars 2, 3, 4 and 5 by default; an operator can
            // rewrite these IDs at run time.
            dObject.AddBacnetObject(new AnalogOutput<int>(1,
                "Calendar number of schedule 2",
                "Calendar number of schedule 2",
                3, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(2,
                "Calendar number of schedule 3",
                "Calendar number of schedule 3",
                4, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(3,
                "Calendar number of schedule 4",
                "Calendar number of schedule 4",
                5, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // heating / cooling mode
            dObject.AddBacnetObject(new BinaryOutput(4,
                "Is cooling mode or not.",
                "Is cooling mode or not. (season 1)",
                false));
            // By default season 1 is heating, and seasons 2 to 4 are cooling; the setpoint
            // defaults below follow the same split (44/45 °C for heating, 7/6 °C for cooling).
            dObject.AddBacnetObject(new BinaryOutput(5,
                "Is cooling mode or not.",
                "Is cooling mode or not. (season 2)",
                true));
            dObject.AddBacnetObject(new BinaryOutput(6,
                "Is cooling mode or not.",
                "Is cooling mode or not. (season 3)",
                true));
            dObject.AddBacnetObject(new BinaryOutput(7,
                "Is cooling mode or not.",
                "Is cooling mode or not. (season 4)",
                true));

            // temperature setpoint
            dObject.AddBacnetObject(new AnalogOutput<double>(8,
                "Supply hex outlet water setpoint temperature [C]",
                "Supply hex outlet water setpoint temperature for season 1 [C]",
                44.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(9,
                "Supply hex outlet water setpoint temperature [C]",
                "Supply hex outlet water setpoint temperature for season 2 [C]",
                7.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(10,
                "Supply hex outlet water setpoint temperature [C]",
                "Supply hex outlet water setpoint temperature for season 3 [C]",
                7.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(11,
                "Supply hex outlet water setpoint temperature [C]",
                "Supply hex outlet water setpoint temperature for season 4 [C]",
                7.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // The tank setpoint of the active season becomes ChargingTemperature, which is both
            // the strgPID setpoint and the reference for the ±8 K band used in charging and
            // stored-heat calculations.
            dObject.AddBacnetObject(new AnalogOutput<double>(12,
                "Water tank setpoint temperature [C]",
                "Water tank setpoint temperature for season 1 [C]",
                45.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(13,
                "Water tank setpoint temperature [C]",
                "Water tank setpoint temperature for season 2 [C]",
                6.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(14,
                "Water tank setpoint temperature [C]",
                "Water tank setpoint temperature for season 3 [C]",
                6.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(15,
                "Water tank setpoint temperature [C]",
                "Water tank setpoint temperature for season 4 [C]",
                6.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // PID parameters
            dObject.AddBacnetObject(new AnalogOutput<double>(16,
                "Proporional gain of supply temperature control PID",
                "Proporional gain of supply temperature control PID",
                0.5, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            // The integral and derivative times are copied to the PID loops in seconds on every
            // manipulated update.
            dObject.AddBacnetObject(new AnalogOutput<double>(17,
                "Integral time of supply temperature control PID [sec]",
                "Integral time of supply temperature control PID [sec]",
                600.0, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>(18,
                "Derivative time of supply temperature control PID [sec]",
                "Derivative time of supply temperature control PID [sec]",
                0.0, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            // Instances 19 to 21 are read as the strgPID gains (obj_strgPID_P, _I and _D),
            // although their names repeat the supply wording.
            dObject.AddBacnetObject(new AnalogOutput<double>(19,
                "Proporional gain of supply temperature control PID",
                "Proporional gain of supply temperature control PID",
                0.5, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>(20,
                "Integral time of supply temperature control PID [sec]",
                "Integral time of supply temperature control PID [sec]",
                600.0, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<double>(21,
                "Derivative time of supply temperature control PID [sec]",
                "Derivative time of supply temperature control PID [sec]",
                0.0, System.IO.BACnet.BacnetUnitsId.UNITS_NO_UNITS));

            // measured variables
            // thermo couple
            dObject.AddBacnetObject(new AnalogInput<double>(22,
               "Water tank temperature 1 [C]",
               "Water tank temperature 1 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // All nine tank temperatures start at 20 °C until the first measured update overwrites
            // them.
            dObject.AddBacnetObject(new AnalogInput<double>(23,
               "Water tank temperature 2 [C]",
               "Water tank temperature 2 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(24,
               "Water tank temperature 3 [C]",
               "Water tank temperature 3 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(25,
               "Water tank temperature 4 [C]",
               "Water tank temperature 4 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(26,
               "Water tank temperature 5 [C]",
               "Water tank temperature 5 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(27,
               "Water tank temperature 6 [C]",
               "Water tank temperature 6 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(28,
               "Water tank temperature 7 [C]",
               "Water tank temperature 7 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(29,
               "Water tank temperature 8 [C]",
               "Water tank temperature 8 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(30,
               "Water tank temperature 9 [C]",
               "Water tank temperature 9 [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // The heat charging and heat supply HEX temperatures start at 20 °C and are refreshed
            // on each measured update.
            dObject.AddBacnetObject(new AnalogInput<double>(31,
               "Heat charging HEX inlet temperature [C]",
               "Heat charging HEX inlet temperature [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(32,
               "Heat charging HEX outlet temperature [C]",
               "Heat charging HEX outlet temperature [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(33,
               "Heat supply HEX inlet temperature [C]",
               "Heat supply HEX inlet temperature [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(34,
               "Heat supply HEX outlet temperature [C]",
               "Heat supply HEX outlet temperature [C]",
               20.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // flow meter
            dObject.AddBacnetObject(new AnalogInput<double>(35,
               "Heat charging HEX water flow rate [L/min]",
               "Heat charging HEX water flow rate [L/min]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            // Flow readings are published in litres per minute as read from the calorimeters'
            // FlowRate.
            dObject.AddBacnetObject(new AnalogInput<double>(36,
               "Heat supply HEX water flow rate [L/min]",
               "Heat supply HEX water flow rate [L/min]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));

            // heat meter
            dObject.AddBacnetObject(new AnalogInput<double>(37,
               "Heat charging HEX heat flow [kw]",
               "Heat charging HEX heat flow [kw]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));
            // Heat flow values come from each calorimeter's InstantaneousValue.
            dObject.AddBacnetObject(new AnalogInput<double>(38,
               "Heat supply HEX heat flow [kw]",
               "Heat supply HEX heat flow [kw]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));

            // supply side meters
            dObject.AddBacnetObject(new AnalogInput<double>(39,
               "Supply temperature [C]",
               "Supply temperature [C]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // The supply-side meters start at zero and are all refreshed from
            // Supply2HEXCalorimeter.
            dObject.AddBacnetObject(new AnalogInput<double>(40,
               "Supply water flow rate [L/min]",
               "Supply water flow rate [L/min]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            dObject.AddBacnetObject(new AnalogInput<double>(41,
               "Supply water heat flow [kW]",
               "Supply water heat flow [kW]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));

            // storage amount
            dObject.AddBacnetObject(new AnalogInput<double>(42,
               "Heat charged in water tank [MJ]",
               "Heat charged in water tank [MJ]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_MEGAJOULES));

            // electric meter of pump
            dObject.AddBacnetObject(new AnalogInput<double>(43,
               "Electricity of primary pump [kW]",
               "Electricity of primary pump [kW]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));

            // Only the secondary pump object aggregates two meters, one from each water network;
            // the primary pump object reads PumpElectricityMeter alone.
            dObject.AddBacnetObject(new AnalogInput<double>(44,
               "Electricity of secondary pump [kW]",
               "Electricity of secondary pump [kW]",
               0.0,
               System.IO.BACnet.BacnetUnitsId.UNITS_KILOWATTS));

            // user setting
            dObject.AddBacnetObject(new BinaryOutput(45,
            "Is cooling mode or not.",
            "Is cooling mode or not.",
            false));
            // Defaults of the user-setting objects match the season 1 defaults: heating, 44 °C
            // supply and 45 °C tank.
            dObject.AddBacnetObject(new AnalogOutput<double>(46,
                "Supply hex outlet water setpoint temperature [C]",
                "Supply hex outlet water setpoint temperature [C]",
                44.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // The last object added (instance 47) matches obj_tSPStrg_C, the last enum member.
            dObject.AddBacnetObject(new AnalogOutput<double>(47,
                "Water tank setpoint temperature [C]",
                "Water tank setpoint temperature [C]",
                45.0, System.IO.BACnet.BacnetUnitsId.UNITS_DEGREES_CELSIUS));
        }


        #region Variables
        /// <summary>
        /// Stored heat, recomputed on each measured update from the tank temperatures relative to
        /// ChargingTemperature.
        /// </summary>
        public double HeatStorage { get; private set; }

        /// <summary>
        /// True once the stored heat exceeds an hour of nominal capacity and the relevant tank end
        /// is within 2 K of the charging setpoint; see UpdateMeasuredVariables.
        /// </summary>
        public bool IsCharged { get; private set; }

        /// <summary>
        /// A stricter flag than IsCharged: the far end of the tank must reach ChargingTemperature
        /// and stored heat must exceed 90% of the full 8 K band.
        /// </summary>
        public bool IsFullyCharged { get; private set; }

        /// <summary>
        /// The tank setpoint of the active season. It is set only when a season matches, so after
        /// an early return it keeps its previous value, and it starts at 0.
        /// </summary>
        public double ChargingTemperature { get; private set; }
        #endregion

        #region private variables
        /// <summary>
        /// These two flags record which loop ran on the previous step. Leaving a mode clears them,
        /// so re-entering a mode re-initialises its PID loop.
        /// </summary>
        private bool wasOperating;
        private bool wasCharging;

        private BuildingController bController;

        /// <summary>
        /// Drives the pump while supplying and tracks the supply temperature.
        /// </summary>
        private PIDController splyPID;
        /// <summary>
        /// Drives the pump while charging and tracks the storage HEX outlet temperature. Its
        /// SetPoint also serves as the reference for IsCharged.
        /// </summary>
        private PIDController strgPID;
        #endregion

        #region Update Methods
        /// <summary>
        /// Re-runs Initialize on both loops with their current setpoint and mode, after the base
        /// initialisation.
        /// </summary>
        public override void Initialize(Building building)
        {
            base.Initialize(building);

            splyPID.Initialize(splyPID.SetPoint, splyPID.IsPositiveMode);
            strgPID.Initialize(strgPID.SetPoint, strgPID.IsPositiveMode);
        }

        /// <summary>
        /// Re-initialises both loops before handing over to the base service start.
        /// </summary>
        public override void StartService(Building building, ref Dictionary<uint, int> portList)
        {
            splyPID.Initialize(splyPID.SetPoint, splyPID.IsPositiveMode);
            strgPID.Initialize(strgPID.SetPoint, strgPID.IsPositiveMode);

            base.StartService(building, ref portList);
        }

        /// <summary>
        /// Runs once per step. It chooses the season, resolves the mode and setpoints, loads the
        /// gains, and then sets PrimaryPumpRotationRatio according to plant state. All reads of the
        /// object list happen inside the lock. The pump is commanded after the lock is released,
        /// using only local copies.
        /// </summary>
        public override void UpdateManipulatedVariables(Building building)
        {
            base.UpdateManipulatedVariables(building);
            
            bool isCoolingMode;
            bool isStrgPIDChanged;
            bool isSplyPIDChanged;
            double sp; double st;

            // UpdateMeasuredVariables takes the same lock, so object reads here never interleave
            // with its writes.
            lock (dObject)
            {
                int dow = ((int)building.Now.DayOfWeek + 6) % 7;
                int id1 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar1]).m_PROP_PRESENT_VALUE;
                int id2 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar2]).m_PROP_PRESENT_VALUE;
                int id3 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar3]).m_PROP_PRESENT_VALUE;
                int id4 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar4]).m_PROP_PRESENT_VALUE;
                // The calendar IDs come straight from the object values; whatever GetCalendar
                // returns for an ID is dereferenced below without a check.
                Calendar c1 = bController.GetCalendar(id1);
                Calendar c2 = bController.GetCalendar(id2);
                Calendar c3 = bController.GetCalendar(id3);
                Calendar c4 = bController.GetCalendar(id4);

                // The seasons are tested in order 1 to 4, and the first calendar that fits
                // building.Now wins, so overlapping calendars resolve to the lower season number.
                if (isAFittingDate(c1.CalenarEntry, building.Now))
                {
                    // A BinaryOutput present value of 1 means cooling, and any other value means
                    // heating.
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode1]).m_PROP_PRESENT_VALUE == 1;
                    sp = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPSply1]).m_PROP_PRESENT_VALUE;
                    st = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPStrg1]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(c2.CalenarEntry, building.Now))
                {
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode2]).m_PROP_PRESENT_VALUE == 1;
                    sp = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPSply2]).m_PROP_PRESENT_VALUE;
                    st = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPStrg2]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(c3.CalenarEntry, building.Now))
                {
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode3]).m_PROP_PRESENT_VALUE == 1;
                    sp = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPSply3]).m_PROP_PRESENT_VALUE;
                    st = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPStrg3]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(c4.CalenarEntry, building.Now))
                {
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode4]).m_PROP_PRESENT_VALUE == 1;
                    sp = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPSply4]).m_PROP_PRESENT_VALUE;
                    st = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPStrg4]).m_PROP_PRESENT_VALUE;
                }
                else
                    return;

                // The season values are passed to WriteValueWithPriority8 together with the
                // user-setting objects 45 to 47, and the returned values replace the season values
                // from here on.
                BinaryOutput bo = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode_C]);
                isCoolingMode = WriteValueWithPriority8(isCoolingMode, bo);

                AnalogOutput<double> ao = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPSply_C]);
                sp = WriteValueWithPriority8(sp, ao);
                ao = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPStrg_C]);
                st = WriteValueWithPriority8(st, ao);

                double proportionalGain = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_strgPID_P]).m_PROP_PRESENT_VALUE;
                double integralTime = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_strgPID_I]).m_PROP_PRESENT_VALUE;
                double derivativeTime = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_strgPID_D]).m_PROP_PRESENT_VALUE;
                isStrgPIDChanged = !(this.strgPID.ProportionalGain == proportionalGain && this.strgPID.IntegralTime == integralTime) || this.strgPID.DerivativeTime != derivativeTime;
                // Gains are overwritten every step. The change flag computed just before is what
                // later forces a re-initialise, because setting the gains alone does not.
                strgPID.ProportionalGain = proportionalGain; strgPID.IntegralTime = integralTime; strgPID.DerivativeTime = derivativeTime;
                proportionalGain = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_splyPID_P]).m_PROP_PRESENT_VALUE;
                integralTime = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_splyPID_I]).m_PROP_PRESENT_VALUE;
                derivativeTime = ((AnalogOutput<double>)dObject.ObjectsList[(int)obj_Indices.obj_splyPID_D]).m_PROP_PRESENT_VALUE;
                isSplyPIDChanged = !(this.splyPID.ProportionalGain == proportionalGain && this.splyPID.IntegralTime == integralTime) || this.splyPID.DerivativeTime != derivativeTime;
                splyPID.ProportionalGain = proportionalGain; splyPID.IntegralTime = integralTime; splyPID.DerivativeTime = derivativeTime;
            }

            // From here on the code uses only locals and simulation objects, and writes nothing to
            // the BACnet objects.
            WaterHeatStorageSystem o = building.HeatSourceSystem.HeatStorageSystem;
            o.IsCoolingMode = isCoolingMode;
            ChargingTemperature = st;

            // Storage mode takes precedence over supply: while charging, the supply loop is not
            // updated even if the system is operating.
            if (building.HeatSourceSystem.IsHeatStorageMode)
            {
                // The charging loop is re-initialised when charging starts, when the tank setpoint
                // has changed, or when its gains have changed; otherwise it keeps its running
                // state between steps.
                if ((!wasCharging || strgPID.SetPoint != ChargingTemperature) || isStrgPIDChanged)
                    strgPID.Initialize(ChargingTemperature, isCoolingMode);
                wasCharging = true;
                wasOperating = false;

                // Runs the pump at full speed while the storage HEX inlet (ThermoMeter2) is more
                // than 8 K on the wrong side of the charging setpoint. For example, in cooling
                // with a setpoint of 6 °C and an inlet at 15 °C, 14 < 15 gives full speed. In
                // heating with a setpoint of 45 °C and an inlet at 36 °C, 37 > 36 also gives full
                // speed.
                if ((o.IsCoolingMode && (ChargingTemperature + 8 < o.StorageHEXCalorimeter.ThermoMeter2.Value))
                 || (!o.IsCoolingMode && (ChargingTemperature - 8 > o.StorageHEXCalorimeter.ThermoMeter2.Value)))
                {
                    o.PrimaryPumpRotationRatio = 1.0;
                }
                else
                {
                    // Inside the band, the PID adjusts on the HEX outlet temperature
                    // (ThermoMeter1). At full speed the loop is not updated, so its state is held
                    // until the inlet returns to the band.
                    strgPID.Update(o.StorageHEXCalorimeter.ThermoMeter1.Value);
                    o.PrimaryPumpRotationRatio = strgPID.Output;
                }
            }
            else if (o.IsOperating)
            {
                if ((!wasOperating || splyPID.SetPoint != sp) || isSplyPIDChanged)
                    splyPID.Initialize(sp, !isCoolingMode);
                wasOperating = true;
                wasCharging = false;

                // The supply loop tracks Supply2HEXCalorimeter.ThermoMeter1, the same value
                // published as the supply temperature.
                splyPID.Update(o.Supply2HEXCalorimeter.ThermoMeter1.Value);
                o.PrimaryPumpRotationRatio = splyPID.Output;
            }
            else
            {
                // When idle, no pump command is issued, and clearing both flags forces a
                // re-initialise on the next start of either mode.
                wasOperating = false;
                wasCharging = false;
            }
        }

        /// <summary>
        /// Copies the simulation readings into the input objects, then derives HeatStorage,
        /// IsCharged and IsFullyCharged. Indices 0 and 8 are read directly, so
        /// WaterTankThermoMeters must have at least nine entries.
        /// </summary>
        public override void UpdateMeasuredVariables(Building building)
        {
            base.UpdateMeasuredVariables(building);
            // Holds the lock during every write, so the published values of one step are never
            // mixed with those of another.
            lock (dObject)
            {
                WaterHeatStorageSystem o = building.HeatSourceSystem.HeatStorageSystem;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp1]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[0].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp2]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[1].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp3]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[2].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp4]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[3].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp5]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[4].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp6]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[5].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp7]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[6].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp8]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[7].Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_wtTmp9]).m_PROP_PRESENT_VALUE = o.WaterTankThermoMeters[8].Value;

                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tmpSTHexIn]).m_PROP_PRESENT_VALUE = o.StorageHEXCalorimeter.ThermoMeter2.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tmpSTHexOut]).m_PROP_PRESENT_VALUE = o.StorageHEXCalorimeter.ThermoMeter1.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tmpSPHexIn]).m_PROP_PRESENT_VALUE = o.SupplyHEXCalorimeter.ThermoMeter1.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_tmpSPHexOut]).m_PROP_PRESENT_VALUE = o.SupplyHEXCalorimeter.ThermoMeter2.Value;

                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_flowSTHex]).m_PROP_PRESENT_VALUE = o.StorageHEXCalorimeter.FlowRate;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_flowSPHex]).m_PROP_PRESENT_VALUE = o.SupplyHEXCalorimeter.FlowRate;

                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_hFlowSTHex]).m_PROP_PRESENT_VALUE = o.StorageHEXCalorimeter.InstantaneousValue;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_hFlowSPHex]).m_PROP_PRESENT_VALUE = o.SupplyHEXCalorimeter.InstantaneousValue;

                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_splyTmp]).m_PROP_PRESENT_VALUE = o.Supply2HEXCalorimeter.ThermoMeter1.Value;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_splyFlow]).m_PROP_PRESENT_VALUE = o.Supply2HEXCalorimeter.FlowRate;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_splyHFlow]).m_PROP_PRESENT_VALUE = o.Supply2HEXCalorimeter.InstantaneousValue;

                // Averages, over all tank sensors, how far each sensor lies inside the 8 K band
                // from the reference; sensors outside the band contribute zero. In cooling the
                // reference is ChargingTemperature + 8. For example, with a setpoint of 6 °C and
                // every sensor at 8 °C, each sensor contributes 14 − 8 = 6, so ave = 6.
                double ave = 0;
                for (int i = 0; i < o.WaterTankThermoMeters.Length; i++)
                {
                    if (o.IsCoolingMode)
                        ave += Math.Max(0.0, (ChargingTemperature + 8) - o.WaterTankThermoMeters[i].Value);
                    else
                        ave += Math.Max(0.0, o.WaterTankThermoMeters[i].Value - (ChargingTemperature - 8));

                }
                // Divides by the sensor count; the code applies no guard for zero sensors.
                ave /= o.WaterTankThermoMeters.Length;
                // Multiplies the average by the tank volume and 4.186, which the line labels as
                // MJ. For example, a volume of 100 and ave = 6 give 100 × 6 × 4.186 = 2511.6.
                HeatStorage = o.WaterTank.WaterVolume * (ave) * 4.186; // MJ
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_hCharge]).m_PROP_PRESENT_VALUE = HeatStorage;

                // Charged means the stored heat exceeds the nominal capacity multiplied by 3.6
                // (one hour of capacity in MJ when capacity is in kW), and the chosen end sensor
                // is within 2 K of strgPID.SetPoint. That setpoint changes only when the charging
                // loop is re-initialised.
                if (o.IsCoolingMode)
                    IsCharged = o.NominalCoolingCapacity * 3.6 < HeatStorage && o.WaterTankThermoMeters[8].Value < strgPID.SetPoint + 2.0;
                else
                    IsCharged = o.NominalHeatingCapacity * 3.6 < HeatStorage && strgPID.SetPoint - 2.0 < o.WaterTankThermoMeters[0].Value;

                // Full charge also requires the end of the tank opposite to the one checked for
                // IsCharged to reach ChargingTemperature: sensor 0 in cooling, sensor 8 in
                // heating.
                bool isFC1;
                if (o.IsCoolingMode)
                    isFC1 = o.WaterTankThermoMeters[0].Value <= ChargingTemperature;
                else
                    isFC1 = ChargingTemperature <= o.WaterTankThermoMeters[8].Value;

                // The heat threshold is 90% of a uniform 8 K band across the whole tank, which is
                // an average of 7.2 K. For example, a volume of 100 gives 100 × 8 × 4.186 × 0.9 =
                // 3013.92.
                IsFullyCharged = isFC1 && (o.WaterTank.WaterVolume) * 8 * 4.186 * 0.9 < HeatStorage;

                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_ppElec]).m_PROP_PRESENT_VALUE = o.PumpElectricityMeter.InstantaneousValue;
                ((AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_spElec]).m_PROP_PRESENT_VALUE = building.HeatSourceSystem.ChilledWaterNetwork.PrimaryPumpElectricMeter_HEX.InstantaneousValue + building.HeatSourceSystem.HotWaterNetwork.PrimaryPumpElectricMeter_HEX.InstantaneousValue;
            }
        }
        #endregion
    }
}
