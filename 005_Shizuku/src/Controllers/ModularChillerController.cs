/*
 * Exposes an air-source modular chiller system of a simulated building as a BACnet device and
 * exchanges values with it on each update. makeDeviceObject builds a fixed list of 34 objects:
 * four seasons, each with a calendar number, a cooling flag and four outlet setpoints, then five
 * measured inputs and five single override outputs. UpdateManipulatedVariables picks the first
 * season whose calendar matches the building clock, lets the override objects replace its values
 * through WriteValueWithPriority8, and writes the mode, setpoint and operating number into the
 * chiller model. UpdateMeasuredVariables copies meter readings back into the input objects. Both
 * methods address objects by obj_Indices values, which must match the order in which the objects
 * are added.
 */
using System.IO.BACnet;
using BaCSharp;
using System;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Fills the dObject field, which this class uses but does not declare, and reads season
    /// calendars through the building controller it is given.
    /// </summary>
    [Serializable()]
    public class ModularChillerController : AbstractShizukuController, ImmutableModularChillerController
    {
        /// <summary>
        /// Building controller that turns the calendar numbers stored in objects 0 to 3 into
        /// Calendar objects; it is kept for the controller's lifetime.
        /// </summary>
        BuildingController bController;
        /// <summary>
        /// Derives the device instance from the building number and builds the object list at once,
        /// so dObject is ready before either update method runs.
        /// </summary>
        public ModularChillerController(uint buildingID, BuildingController bCntrl)
        {
            // Each building gets its own block of 100000 device numbers, with 1100 marking this
            // controller inside it; building 3 gives 3 * 100000 + 1100 = 301100.
            DeviceID = buildingID * 100000 + 1100;
            this.bController = bCntrl;
            makeDeviceObject();
        }

        /// <summary>
        /// Adds every object in ascending instance order from 0 to 33; the instance numbers equal
        /// the obj_Indices values used to index ObjectsList, so a new object must be appended and
        /// given a matching enum entry.
        /// </summary>
        void makeDeviceObject()
        {
            dObject = new DeviceObject(DeviceID, "Modular Chiller Controller", "Modular Chiller Controller", true);
            // Calendar numbers for the four seasons, defaulting to 2, 3, 4 and 5;
            // UpdateManipulatedVariables passes these values to GetCalendar.
            dObject.AddBacnetObject(new AnalogOutput<int>(0, "Calendar number of schedule 1", "Calendar number of schedule 1", 2, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(1, "Calendar number of schedule 2", "Calendar number of schedule 2", 3, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(2, "Calendar number of schedule 3", "Calendar number of schedule 3", 4, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(3, "Calendar number of schedule 4", "Calendar number of schedule 4", 5, BacnetUnitsId.UNITS_NO_UNITS));

            // Per-season mode flags at instances 4 to 7: season 1 starts in heating (false) and
            // seasons 2 to 4 in cooling (true); a present value of 1 is read as cooling.
            dObject.AddBacnetObject(new BinaryOutput(0 + 4, "Is cooling mode or not.", "Is cooling mode or not. (season 1)", false));
            dObject.AddBacnetObject(new BinaryOutput(1 + 4, "Is cooling mode or not.", "Is cooling mode or not. (season 2)", true));
            dObject.AddBacnetObject(new BinaryOutput(2 + 4, "Is cooling mode or not.", "Is cooling mode or not. (season 3)", true));
            dObject.AddBacnetObject(new BinaryOutput(3 + 4, "Is cooling mode or not.", "Is cooling mode or not. (season 4)", true));

            // Normal chilled water setpoints per season at instances 8 to 11, default 7 C, used in
            // cooling mode when the heat source is not in heat storage mode.
            dObject.AddBacnetObject(new AnalogOutput<Double>(0 + 8, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 1 [C]", 7, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(1 + 8, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 2 [C]", 7, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(2 + 8, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 3 [C]", 7, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(3 + 8, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 4 [C]", 7, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // Normal hot water setpoints at instances 12 to 15, default 44 C, used in heating mode
            // outside heat storage mode.
            dObject.AddBacnetObject(new AnalogOutput<Double>(0 + 12, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 1 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(1 + 12, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 2 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(2 + 12, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 3 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(3 + 12, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 4 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // Chilled water setpoints used while heat storage mode is on, instances 16 to 19,
            // default 5 C.
            dObject.AddBacnetObject(new AnalogOutput<Double>(0 + 16, "Charging chilled water outlet setpoint temperature [C]", "Charging chilled water outlet setpoint temperature for season 1 [C]", 5, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(1 + 16, "Charging chilled water outlet setpoint temperature [C]", "Charging chilled water outlet setpoint temperature for season 2 [C]", 5, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(2 + 16, "Charging chilled water outlet setpoint temperature [C]", "Charging chilled water outlet setpoint temperature for season 3 [C]", 5, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(3 + 16, "Charging chilled water outlet setpoint temperature [C]", "Charging chilled water outlet setpoint temperature for season 4 [C]", 5, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // Hot water setpoints used while heat storage mode is on, instances 20 to 23, default
            // 46 C.
            dObject.AddBacnetObject(new AnalogOutput<Double>(0 + 20, "Charging hot water outlet setpoint temperature [C]", "Charging hot water outlet setpoint temperature for season 1 [C]", 46, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(1 + 20, "Charging hot water outlet setpoint temperature [C]", "Charging hot water outlet setpoint temperature for season 2 [C]", 46, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(2 + 20, "Charging hot water outlet setpoint temperature [C]", "Charging hot water outlet setpoint temperature for season 3 [C]", 46, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(3 + 20, "Charging hot water outlet setpoint temperature [C]", "Charging hot water outlet setpoint temperature for season 4 [C]", 46, BacnetUnitsId.UNITS_DEGREES_CELSIUS));

            // Inputs 24 to 28 are written only by this class: 24 from UpdateManipulatedVariables,
            // and 25 to 28 from UpdateMeasuredVariables.
            dObject.AddBacnetObject(new AnalogInput<int>(24, "Operating number", "Operating number", 0, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogInput<Double>(25, "Chilled and hot water outlet temperature [C]", "Chilled and hot water outlet temperature [C]", 20, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<Double>(26, "Chilled and hot water flow rate [L/min]", "Chilled and hot water flow rate [L/min]", 0, BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            dObject.AddBacnetObject(new AnalogInput<Double>(27, "Chilled and hot water heat flow [kW]", "Chilled and hot water heat flow [kW]", 0, BacnetUnitsId.UNITS_KILOWATTS));
            dObject.AddBacnetObject(new AnalogInput<Double>(28, "Chilled and hot water pump electricity [kW]", "Chilled and hot water pump electricity [kW]", 0, BacnetUnitsId.UNITS_KILOWATTS));

            // Instances 29 to 33 hold one value per quantity rather than one per season, with
            // defaults false, 7, 44, 5 and 46; each is handed to WriteValueWithPriority8 together
            // with the value chosen from the season schedule.
            dObject.AddBacnetObject(new BinaryOutput(29, "Is cooling mode or not.", "Is cooling mode or not.", false));
            dObject.AddBacnetObject(new AnalogOutput<Double>(30, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature [C]", 7, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(31, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(32, "Charging chilled water outlet setpoint temperature [C]", "Charging chilled water outlet setpoint temperature [C]", 5, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<Double>(33, "Charging hot water outlet setpoint temperature [C]", "Charging hot water outlet setpoint temperature [C]", 46, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
        }

        /// <summary>
        /// Names for object positions in ObjectsList; the values must stay equal to the instance
        /// numbers and the add order in makeDeviceObject, or the casts in the update methods will
        /// hit the wrong object type or read the wrong value.
        /// </summary>
        private enum obj_Indices
        {
            obj_calendar1 = 0,
            obj_calendar2 = 1,
            obj_calendar3 = 2,
            obj_calendar4 = 3,

            obj_isCoolingMode1 = 4,
            obj_isCoolingMode2 = 5,
            obj_isCoolingMode3 = 6,
            obj_isCoolingMode4 = 7,

            obj_tSP_C1 = 8,
            obj_tSP_C2 = 9,
            obj_tSP_C3 = 10,
            obj_tSP_C4 = 11,

            obj_tSP_H1 = 12,
            obj_tSP_H2 = 13,
            obj_tSP_H3 = 14,
            obj_tSP_H4 = 15,

            obj_tSPST_C1 = 16,
            obj_tSPST_C2 = 17,
            obj_tSPST_C3 = 18,
            obj_tSPST_C4 = 19,

            obj_tSPST_H1 = 20,
            obj_tSPST_H2 = 21,
            obj_tSPST_H3 = 22,
            obj_tSPST_H4 = 23,

            obj_operatingNumber = 24,
            obj_outletTemp = 25,
            obj_waterFlow = 26,
            obj_heatFlow = 27,
            obj_elecPmp = 28,

            obj_isCoolingMode_C = 29,
            obj_tSP_C_C = 30,
            obj_tSP_H_C = 31,
            obj_tSPST_C_C = 32,
            obj_tSPST_H_C = 33,
        };

        /// <summary>
        /// Runs the schedule-then-override chain and pushes the result into the chiller model.
        /// Season 1 is tested first, so when two calendars both match the current date, the
        /// lower-numbered season wins. If none match, the method returns after the base call and
        /// leaves the chiller's mode, setpoint and operating number unchanged, and object 24 keeps
        /// its last value.
        /// </summary>
        public override void UpdateManipulatedVariables(Models.Building building)
        {
            // The base update runs before any schedule check, so it happens even when no season
            // matches.
            base.UpdateManipulatedVariables(building);

            // Calculate schedule
            bool isCoolingMode;
            Double tSP_C, tSP_H, tSPST_C, tSPST_H;
            // Reads the calendar numbers and the chosen season's values while holding the lock on
            // dObject; the override step below runs after the lock is released.
            lock (dObject)
            {
                int cIndx1 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar1]).m_PROP_PRESENT_VALUE;
                int cIndx2 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar2]).m_PROP_PRESENT_VALUE;
                int cIndx3 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar3]).m_PROP_PRESENT_VALUE;
                int cIndx4 = ((AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar4]).m_PROP_PRESENT_VALUE;
                // Each calendar number is resolved before any calendar is tested, so all four
                // lookups happen even when season 1 matches.
                Calendar cal1 = bController.GetCalendar(cIndx1);
                Calendar cal2 = bController.GetCalendar(cIndx2);
                Calendar cal3 = bController.GetCalendar(cIndx3);
                Calendar cal4 = bController.GetCalendar(cIndx4);
                // isAFittingDate decides whether the building's current time fits a calendar's
                // entries; the first matching season supplies all five values together.
                if (isAFittingDate(cal1.CalenarEntry, building.Now))
                {
                    // The present value is compared with 1, so 1 means cooling and any other value
                    // means heating.
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode1]).PROP_PRESENT_VALUE == 1;
                    tSP_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_C1]).m_PROP_PRESENT_VALUE;
                    tSP_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_H1]).m_PROP_PRESENT_VALUE;
                    tSPST_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_C1]).m_PROP_PRESENT_VALUE;
                    tSPST_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_H1]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal2.CalenarEntry, building.Now))
                {
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode2]).PROP_PRESENT_VALUE == 1;
                    tSP_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_C2]).m_PROP_PRESENT_VALUE;
                    tSP_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_H2]).m_PROP_PRESENT_VALUE;
                    tSPST_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_C2]).m_PROP_PRESENT_VALUE;
                    tSPST_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_H2]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal3.CalenarEntry, building.Now))
                {
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode3]).PROP_PRESENT_VALUE == 1;
                    tSP_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_C3]).m_PROP_PRESENT_VALUE;
                    tSP_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_H3]).m_PROP_PRESENT_VALUE;
                    tSPST_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_C3]).m_PROP_PRESENT_VALUE;
                    tSPST_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_H3]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal4.CalenarEntry, building.Now))
                {
                    isCoolingMode = ((BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode4]).PROP_PRESENT_VALUE == 1;
                    tSP_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_C4]).m_PROP_PRESENT_VALUE;
                    tSP_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_H4]).m_PROP_PRESENT_VALUE;
                    tSPST_C = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_C4]).m_PROP_PRESENT_VALUE;
                    tSPST_H = ((AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_H4]).m_PROP_PRESENT_VALUE;
                }
                else return;
            }
            {
                // Consider if it has high priority.
                AnalogOutput<Double> ao;
                // Each WriteValueWithPriority8 call gets the season value and the matching single
                // override object, and its return value replaces the season value, so the helper's
                // result from objects 29 to 33 is what the chiller receives.
                BinaryOutput bo = (BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode_C];
                isCoolingMode = WriteValueWithPriority8(isCoolingMode, bo);

                ao = (AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_C_C];
                tSP_C = WriteValueWithPriority8(tSP_C, ao);

                ao = (AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSP_H_C];
                tSP_H = WriteValueWithPriority8(tSP_H, ao);

                ao = (AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_C_C];
                tSPST_C = WriteValueWithPriority8(tSPST_C, ao);

                ao = (AnalogOutput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_tSPST_H_C];
                tSPST_H = WriteValueWithPriority8(tSPST_H, ao);
            }

            // Sets the cooling flag first; the setpoint chosen below depends on both that flag and
            // heat storage mode.
            Models.AirHeatSourceModularChillersSystem ahp = building.HeatSourceSystem.ModuleHeatPumpSystem;
            ahp.IsCoolingMode = isCoolingMode;
            // Heat storage mode selects the storage setpoints. With default values left unchanged
            // by the overrides, a cooling season gives 5 C in storage mode and 7 C otherwise; a
            // heating season gives 46 C or 44 C.
            if (building.HeatSourceSystem.IsHeatStorageMode)
            {
                if (isCoolingMode)
                    ahp.OutletWaterSetpointTemperature = tSPST_C;
                else
                    ahp.OutletWaterSetpointTemperature = tSPST_H;
            }
            else
            {
                if (isCoolingMode)
                    ahp.OutletWaterSetpointTemperature = tSP_C;
                else
                    ahp.OutletWaterSetpointTemperature = tSP_H;
            }

            // The operating number is always 5 or 0. It is 5 when the chiller is already operating
            // or storage mode is on, so storage runs it even when IsOperating is false. The value
            // is then mirrored to input 24.
            if (ahp.IsOperating || building.HeatSourceSystem.IsHeatStorageMode)
                ahp.OperatingNumber = 5;
            else
                ahp.OperatingNumber = 0;

            ((AnalogInput<int>)dObject.ObjectsList[(int)obj_Indices.obj_operatingNumber]).m_PROP_PRESENT_VALUE = ahp.OperatingNumber;
        }

        /// <summary>
        /// Copies the chiller system's current meter readings into inputs 25 to 28 after the base
        /// update.
        /// </summary>
        public override void UpdateMeasuredVariables(Models.Building building)
        {
            base.UpdateMeasuredVariables(building);
            
            // The inputs read the chiller system's heat meter: its first thermometer as the outlet
            // temperature, plus the flow rate and the instantaneous heat flow. Pump electricity at
            // 28 is the sum of the chilled and hot water networks' AHP primary pump meters; for
            // example, 1.2 kW plus 0.8 kW gives 2.0 kW.
            Models.AirHeatSourceModularChillersSystem ahs = building.HeatSourceSystem.ModuleHeatPumpSystem;
            ((AnalogInput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_outletTemp]).m_PROP_PRESENT_VALUE = ahs.CalMeter.ThermoMeter1.Value;
            ((AnalogInput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_waterFlow]).m_PROP_PRESENT_VALUE = ahs.CalMeter.FlowRate;
            ((AnalogInput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_heatFlow]).m_PROP_PRESENT_VALUE = ahs.CalMeter.InstantaneousValue;
            ((AnalogInput<Double>)dObject.ObjectsList[(int)obj_Indices.obj_elecPmp]).m_PROP_PRESENT_VALUE = building.HeatSourceSystem.ChilledWaterNetwork.PrimaryPumpElectricMeter_AHP.InstantaneousValue + building.HeatSourceSystem.HotWaterNetwork.PrimaryPumpElectricMeter_AHP.InstantaneousValue;
        }
    }
}
