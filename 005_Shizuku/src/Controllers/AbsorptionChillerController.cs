/*
 * Exposes one absorption chiller plant of a simulated building as a BACnet device, turning
 * seasonal setpoints into plant commands and plant readings into input points. The constructor
 * builds the device and its 34 points. UpdateManipulatedVariables reads the schedule points under
 * a lock on the device object and picks the first of four calendars that matches the building's
 * current time. It passes the chosen values through the base class's WriteValueWithPriority8
 * against the current-state points, then sets the chiller mode and outlet setpoint and switches
 * the cooling tower fan. UpdateMeasuredVariables copies meter readings back into the analog
 * inputs.
 */
using BaCSharp;
using Shizuku.Models;
using System;
using System.IO.BACnet;

namespace Shizuku.Controllers
{
    /// <summary>
    /// 吸収式冷凍機制御クラス
    /// </summary>
    [Serializable]
    public class AbsorptionChillerController : AbstractShizukuController, ImmutableAbsorptionChillerController
    {

        /// <summary>
        /// 吸収式冷凍機オブジェクトインスタンスのIndex番号の定義
        /// </summary>
        private enum obj_Indices
        {
            /// <summary>
            /// Each member's integer value is used directly as the position in dObject.ObjectsList,
            /// so the order of this enum must match the order in which makeDeviceObject adds the
            /// points. Indices 0 to 3 hold calendar numbers, and the four schedule sets follow in
            /// groups of four.
            /// </summary>
            obj_calendar1,   // index 0
            obj_calendar2,   // index 1
            obj_calendar3,   // index 2
            obj_calendar4,   // index 3
            obj_isCoolingMode1,    // index 4
            obj_isCoolingMode2,    // index 5
            obj_isCoolingMode3,    // index 6
            obj_isCoolingMode4,    // index 7
            obj_tSP_C1,    // index 8
            obj_tSP_C2,    // index 9
            obj_tSP_C3,    // index 10
            obj_tSP_C4,    // index 11
            obj_tSP_H1,    // index 12
            obj_tSP_H2,    // index 13
            obj_tSP_H3,    // index 14
            obj_tSP_H4,    // index 15
            /// <summary>
            /// Seasonal cooling-water setpoints, one per schedule. The one chosen is later written
            /// to obj_tSPTcd_C and then used as the centre of the cooling tower fan band.
            /// </summary>
            obj_tSPTcd1,   // index 16
            obj_tSPTcd2,   // index 17
            obj_tSPTcd3,   // index 18
            obj_tSPTcd4,   // index 19
            /// <summary>
            /// Half-width of the cooling tower fan on/off band, applied on both sides of the
            /// cooling-water setpoint. In UpdateManipulatedVariables it is read into the local
            /// variable named tSPTcd_C, not into obj_tSPTcd_C.
            /// </summary>
            obj_ctFanDifferential,   // index 20
            obj_tSPTcd_C,   // index 21
            /// <summary>
            /// Indices 22 to 30 are analog inputs that only UpdateMeasuredVariables writes. The
            /// rest of the points are outputs read by UpdateManipulatedVariables.
            /// </summary>
            obj_tCD_i,     // index 22
            obj_tCD_o,     // index 23
            obj_tCD_flow,  // index 24
            obj_tCH_o,     // index 25
            obj_tCH_flow,  // index 26
            obj_tCH_hflow,     // index 27
            obj_elecAR,    // index 28
            obj_elecCT,     // index 29
            obj_elecPmp,    // index 30
            /// <summary>
            /// Indices 31 to 33, together with 21, are the current-mode points. Each one is paired
            /// with a scheduled value in a WriteValueWithPriority8 call.
            /// </summary>
            obj_isCoolingModeC,    // index 31
            obj_tSP_C_C,   // index 32
            obj_tSP_H_C,    // index 33
        }

        /// <summary>
        /// 親Building操作用オブジェクト
        /// </summary>
        private BuildingController bController;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="buildingID">Building ID</param>
        /// <param name="bCntrl">親各BuildingController</param>
        public AbsorptionChillerController(uint buildingID, BuildingController bCntrl)
        {
            // Derives the device instance from the building ID. For example, building 3 gives 3 *
            // 100000 + 1200 = 301200, so the IDs stay distinct per building as long as other
            // controllers use other offsets below 100000.
            this.DeviceID = buildingID * 100000 + 1200;
            this.bController = bCntrl;
            // The device and its points must exist before either update method runs, because both
            // of them index dObject.ObjectsList without checking.
            makeDeviceObject();
        }

        /// <summary>
        /// 各空調BACnetDevice操作用オブジェクトの作成メソッド
        /// </summary>
        private void makeDeviceObject()
        {
            this.dObject = new DeviceObject(DeviceID, "Absorption Chiller Controller", "Absorption Chiller Controller", true);
            // Each point's instance number equals its obj_Indices value, and points are added in
            // that order. The default calendar numbers for schedules 1 to 4 are 2, 3, 4 and 5, and
            // each is passed to bController.GetCalendar.
            dObject.AddBacnetObject(new AnalogOutput<int>(0, "Calendar number of schedule 1", "Calendar number of schedule 1", 2, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(1, "Calendar number of schedule 2", "Calendar number of schedule 2", 3, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(2, "Calendar number of schedule 3", "Calendar number of schedule 3", 4, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new AnalogOutput<int>(3, "Calendar number of schedule 4", "Calendar number of schedule 4", 5, BacnetUnitsId.UNITS_NO_UNITS));
            // By default season 1 runs in heating mode (false) and seasons 2 to 4 run in cooling
            // mode.
            dObject.AddBacnetObject(new BinaryOutput(4, "Is cooling mode or not.", "Is cooling mode or not. (season 1)", false));
            dObject.AddBacnetObject(new BinaryOutput(5, "Is cooling mode or not.", "Is cooling mode or not. (season 2)", true));
            dObject.AddBacnetObject(new BinaryOutput(6, "Is cooling mode or not.", "Is cooling mode or not. (season 3)", true));
            dObject.AddBacnetObject(new BinaryOutput(7, "Is cooling mode or not.", "Is cooling mode or not. (season 4)", true));
            dObject.AddBacnetObject(new AnalogOutput<double>(8, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 1 [C]", 7.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(9, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 2 [C]", 7.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(10, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 3 [C]", 7.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(11, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature for season 4 [C]", 7.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(12, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 1 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(13, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 2 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(14, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 3 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(15, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature for season 4 [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(16, "Cooling water outlet setpoint temperature [C]", "Cooling water outlet setpoint temperature for season 1 [C]", 32, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(17, "Cooling water outlet setpoint temperature [C]", "Cooling water outlet setpoint temperature for season 2 [C]", 32, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(18, "Cooling water outlet setpoint temperature [C]", "Cooling water outlet setpoint temperature for season 3 [C]", 32, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(19, "Cooling water outlet setpoint temperature [C]", "Cooling water outlet setpoint temperature for season 4 [C]", 32, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // The fan band half-width defaults to 2 C. With the 32 C setpoint below, the band
            // therefore runs from 30 C to 34 C.
            dObject.AddBacnetObject(new AnalogOutput<double>(20, "Temperature difference of cooling tower On/Off control [C]",
                "Temperature difference of cooling tower On/Off control [C]", 2.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(21, "Current cooling water outlet setpoint temperature [C]",
                "Current cooling water outlet setpoint temperature [C]", 32.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            // Initial values such as 32 C and 37 C are only shown until the first
            // UpdateMeasuredVariables call overwrites them.
            dObject.AddBacnetObject(new AnalogInput<double>(22, "Cooling water inlet temperature [C]", "Cooling water inlet temperature [C]", 32.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(23, "Cooling water outlet temperature [C]", "Cooling water outlet temperature [C]", 37.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(24, "Cooling water flow rate [L/min]", "Cooling water flow rate [L/min]", 0.0, BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            dObject.AddBacnetObject(new AnalogInput<double>(25, "Chilled and hot water outlet temperature [C]", "Chilled and hot water outlet temperature [C]", 20.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogInput<double>(26, "Chilled and hot water flow rate [L/min]", "Chilled and hot water flow rate [L/min]", 0, BacnetUnitsId.UNITS_LITERS_PER_MINUTE));
            dObject.AddBacnetObject(new AnalogInput<double>(27, "Chilled and hot water heat flow [kW]", "Chilled and hot water heat flow [kW]", 0, BacnetUnitsId.UNITS_KILOWATTS));
            dObject.AddBacnetObject(new AnalogInput<double>(28, "Absorption chiller and cooling water pump electricity [kW]", "Absorption chiller and cooling water pump electricity [kW]", 0.0, BacnetUnitsId.UNITS_KILOWATTS));
            dObject.AddBacnetObject(new AnalogInput<double>(29, "Cooling tower and makeup pump electricity [kW]", "Cooling tower and makeup pump electricity [kW]", 0.0, BacnetUnitsId.UNITS_KILOWATTS));
            dObject.AddBacnetObject(new AnalogInput<double>(30, "Chilled and hot water pump electricity [kW]", "Chilled and hot water pump electricity [kW]", 0.0, BacnetUnitsId.UNITS_KILOWATTS));
            // The current-mode points start in cooling mode with a 7 C chilled-water setpoint and
            // a 44 C hot-water setpoint.
            dObject.AddBacnetObject(new BinaryOutput(31, "Is cooling mode or not.", "Is cooling mode or not.", true));
            dObject.AddBacnetObject(new AnalogOutput<double>(32, "Chilled water outlet setpoint temperature [C]", "Chilled water outlet setpoint temperature [C]", 7.0, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
            dObject.AddBacnetObject(new AnalogOutput<double>(33, "Hot water outlet setpoint temperature [C]", "Hot water outlet setpoint temperature [C]", 44, BacnetUnitsId.UNITS_DEGREES_CELSIUS));
        }

        /// <summary>
        /// 操作量更新メソッド
        /// </summary>
        /// <param name="building">参照用Buildingインスタンス</param>
        public override void UpdateManipulatedVariables(Building building)
        {
            // The base update runs first, before any points of this controller are read.
            base.UpdateManipulatedVariables(building);

            // Without a default, these locals are only assigned inside the calendar branches. That
            // is why the no-match branch has to leave the method.
            bool isCoolingMode;
            double outletTemperatureCSP, outletTemperatureHSP;
            double tSPTcd, tSPTcd_C;
            // The lock covers only the reads of the schedule points, so the calendar numbers and
            // their setpoints are read as one consistent set.
            lock (this.dObject)
            {
                // The present values are used as calendar numbers to look up in the parent
                // building controller.
                int idxCal1 = ((AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar1]).m_PROP_PRESENT_VALUE;
                int idxCal2 = ((AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar2]).m_PROP_PRESENT_VALUE;
                int idxCal3 = ((AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar3]).m_PROP_PRESENT_VALUE;
                int idxCal4 = ((AnalogOutput<int>)this.dObject.ObjectsList[(int)obj_Indices.obj_calendar4]).m_PROP_PRESENT_VALUE;
                var cal1 = bController.GetCalendar(idxCal1);
                var cal2 = bController.GetCalendar(idxCal2);
                var cal3 = bController.GetCalendar(idxCal3);
                var cal4 = bController.GetCalendar(idxCal4);
                // The calendars are tried in order 1 to 4, and the first one whose entry fits
                // building.Now wins. If two calendars overlap on a date, the lower-numbered
                // schedule takes effect.
                if (isAFittingDate(cal1.CalenarEntry, building.Now))
                {
                    //期間1の条件に当てはまるとき
                    isCoolingMode = ((BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode1]).PROP_PRESENT_VALUE == 1;
                    // Each branch takes the mode, the chilled and hot setpoints, and the
                    // cooling-water setpoint from the same schedule group.
                    outletTemperatureCSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_C1]).m_PROP_PRESENT_VALUE;
                    outletTemperatureHSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_H1]).m_PROP_PRESENT_VALUE;
                    tSPTcd = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSPTcd1]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal2.CalenarEntry, building.Now))
                {
                    //期間2の条件に当てはまるとき
                    isCoolingMode = ((BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode2]).PROP_PRESENT_VALUE == 1;
                    outletTemperatureCSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_C2]).m_PROP_PRESENT_VALUE;
                    outletTemperatureHSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_H2]).m_PROP_PRESENT_VALUE;
                    tSPTcd = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSPTcd2]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal3.CalenarEntry, building.Now))
                {
                    //期間3の条件に当てはまるとき
                    isCoolingMode = ((BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode3]).PROP_PRESENT_VALUE == 1;
                    outletTemperatureCSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_C3]).m_PROP_PRESENT_VALUE;
                    outletTemperatureHSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_H3]).m_PROP_PRESENT_VALUE;
                    tSPTcd = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSPTcd3]).m_PROP_PRESENT_VALUE;
                }
                else if (isAFittingDate(cal4.CalenarEntry, building.Now))
                {
                    //期間4の条件に当てはまるとき
                    isCoolingMode = ((BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_isCoolingMode4]).PROP_PRESENT_VALUE == 1;
                    outletTemperatureCSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_C4]).m_PROP_PRESENT_VALUE;
                    outletTemperatureHSP = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_H4]).m_PROP_PRESENT_VALUE;
                    // If none of the four calendars matches the current time, the method returns
                    // here, and the plant keeps whatever mode, setpoint and fan state it already
                    // had.
                    tSPTcd = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSPTcd4]).m_PROP_PRESENT_VALUE;
                }
                else
                    return;

                // The band width is shared across all schedules. It comes from
                // obj_ctFanDifferential, not from any seasonal group.
                tSPTcd_C = ((AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_ctFanDifferential]).m_PROP_PRESENT_VALUE;
            }

            //推奨機能の反映-------------------------------------------------
            //cooling modeの切り替え判定
            var bo = (BinaryOutput)this.dObject.ObjectsList[(int)obj_Indices.obj_isCoolingModeC];
            // The scheduled mode and the current-mode point go into WriteValueWithPriority8. Its
            // returned value, not the schedule value, is what the plant receives.
            isCoolingMode = WriteValueWithPriority8(isCoolingMode, bo);

            var ao = (AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_C_C];
            // The same pairing applies to the chilled-water setpoint, which is paired with point
            // 32.
            outletTemperatureCSP = WriteValueWithPriority8(outletTemperatureCSP, ao);

            ao = (AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSP_H_C];
            outletTemperatureHSP = WriteValueWithPriority8(outletTemperatureHSP, ao);

            ao = (AnalogOutput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tSPTcd_C];
            // The cooling-water setpoint is paired with point 21. The band width is not passed
            // through this step.
            tSPTcd = WriteValueWithPriority8(tSPTcd, ao);

            //設定値チェック
            if (double.IsNaN(outletTemperatureCSP) || double.IsInfinity(outletTemperatureCSP)) outletTemperatureCSP = 7;
            // Non-finite values are replaced with fallbacks: 7 C for chilled water, 45 C for hot
            // water, 32 C for cooling water and a 1 C band. This keeps NaN out of the plant
            // setpoint and out of the fan comparisons below.
            if (double.IsNaN(outletTemperatureHSP) || double.IsInfinity(outletTemperatureHSP)) outletTemperatureHSP = 45;
            if (double.IsNaN(tSPTcd) || double.IsInfinity(tSPTcd)) tSPTcd = 32;
            if (double.IsNaN(tSPTcd_C) || double.IsInfinity(tSPTcd_C)) tSPTcd_C = 1;

            //水系統の冷還変更
            var directFiredAbsorptionChillerSystem = building.HeatSourceSystem.AbsorptionChillerSystem;
            // The mode is set first, and only the setpoint for that mode is sent. In heating mode,
            // for example, OutletWaterSetpointTemperature becomes the hot-water value and the
            // chilled value is unused.
            directFiredAbsorptionChillerSystem.IsCoolingMode = isCoolingMode;
            if (isCoolingMode)
                directFiredAbsorptionChillerSystem.OutletWaterSetpointTemperature = outletTemperatureCSP;
            else
                directFiredAbsorptionChillerSystem.OutletWaterSetpointTemperature = outletTemperatureHSP;

            //冷却塔の温度設定も合わせて，冷却塔ファンを操作する
            if (directFiredAbsorptionChillerSystem.IsOperating)
            {
                // The cooling-water thermometer on the tower drives the fan. In cooling mode and
                // in heating mode alike, the fan is controlled only while the system is operating.
                double tCD = directFiredAbsorptionChillerSystem.CoolingTower.CoolingWaterThermoMeter.Value;
                // Hysteresis control: with a 32 C setpoint and a 2 C band, the fan stops below 30
                // C and starts above 34 C. Between those limits, including exactly 30 C or 34 C,
                // the fan is left in its current state.
                if (tCD < tSPTcd - tSPTcd_C)
                    directFiredAbsorptionChillerSystem.StopCoolingTowerFan();
                else if (tSPTcd + tSPTcd_C < tCD)
                    directFiredAbsorptionChillerSystem.MoveCoolingTowerFan();
            }
            else
            {
                // When the chiller system is not operating, the fan is always stopped, whatever
                // the water temperature.
                directFiredAbsorptionChillerSystem.StopCoolingTowerFan();
            }

        }

        /// <summary>
        /// 計測量更新メソッド
        /// </summary>
        /// <param name="building">この制御対象Buildingインスタンス</param>
        public override void UpdateMeasuredVariables(Building building)
        {
            // The base update runs before this controller's analog inputs are refreshed.
            base.UpdateMeasuredVariables(building);

            // The readings written below map to points as follows. On the cooling-water
            // calorimeter, ThermoMeter2 feeds the inlet point and ThermoMeter1 feeds the outlet
            // point. From the chilled/hot-water calorimeter, only ThermoMeter1, the flow and the
            // heat flow are published. The pump point is the sum of the primary-pump meters of the
            // chilled-water and hot-water networks, which are listed under the _AR name.
            DirectFiredAbsorptionChillerSystem directFiredAbsorptionChillerSystem = building.HeatSourceSystem.AbsorptionChillerSystem;

            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tCD_i]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.CoolingWaterCaloriMeter.ThermoMeter2.Value;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tCD_o]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.CoolingWaterCaloriMeter.ThermoMeter1.Value;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tCD_flow]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.CoolingWaterCaloriMeter.FlowRate;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tCH_o]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.ChilledAndHotWaterCaloriMeter.ThermoMeter1.Value;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tCH_flow]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.ChilledAndHotWaterCaloriMeter.FlowRate;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_tCH_hflow]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.ChilledAndHotWaterCaloriMeter.InstantaneousValue;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_elecAR]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.ElectricityMeter.InstantaneousValue;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_elecCT]).m_PROP_PRESENT_VALUE = directFiredAbsorptionChillerSystem.CoolingTower.FanElectricMeter.InstantaneousValue;
            ((AnalogInput<double>)this.dObject.ObjectsList[(int)obj_Indices.obj_elecPmp]).m_PROP_PRESENT_VALUE = building.HeatSourceSystem.ChilledWaterNetwork.PrimaryPumpElectricMeter_AR.InstantaneousValue + building.HeatSourceSystem.HotWaterNetwork.PrimaryPumpElectricMeter_AR.InstantaneousValue;
        }

    }
}
