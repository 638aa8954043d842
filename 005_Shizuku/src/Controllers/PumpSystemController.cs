/*
 * Switches the three secondary pumps of one water network from BACnet objects the controller
 * serves: four analog outputs hold calendar numbers and four schedules hold weekly on/off times.
 * On each manipulated-variable update, the calendars are tried in order through the
 * BuildingController, and the first one that fits the simulated date selects its schedule. Only a
 * schedule entry whose time equals the clock to the second acts on the pumps; otherwise they keep
 * their last state.
 */
using System;
using System.IO.BACnet;
using Shizuku.Models;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Runs the secondary pumps of the chilled or the hot water network by the weekly on/off schedule
    /// of the first season whose calendar fits today.
    /// </summary>
    [Serializable]
    public class PumpSystemController : AbstractShizukuController, ImmutablePumpSystemController
    {
        /// <summary>AO 0-3 the calendar numbers of schedules 1-4, SCHEDULE 4-7 the weekly on/off (1/0) schedules.</summary>
        private enum obj_Indices
        {
            /// <summary>
            /// The update reads ObjectsList at these same numbers, which holds while the four AOs
            /// are added before the four schedules.
            /// </summary>
            obj_calendar1 = 0,
            obj_operationSchedule1 = 4,
        }

        private BuildingController bController;
        private bool isChilledWater;

        public PumpSystemController(uint buildingID, BuildingController bCntrl, bool isChilledWater)
        {
            // Building 1 gives 103000 (chilled water) and 103001 (hot water).
            DeviceID = (uint)(buildingID * 100000 + 3000 + (isChilledWater ? 0 : 1));
            bController = bCntrl;
            this.isChilledWater = isChilledWater;
            makeDeviceObject();
        }

        private void makeDeviceObject()
        {
            string name = isChilledWater ? "Chilled Water Pump System Controller" : "Hot Water Pump System Controller";
            dObject = new BaCSharp.DeviceObject(DeviceID, name, name, true);
            // Calendar AO i starts at 2 + i, so schedule 1 tests calendar 2 and schedule 4
            // calendar 5 until a client writes another number.
            for (int i = 0; i < 4; i++)
                dObject.AddBacnetObject(new BaCSharp.AnalogOutput<int>((uint)(obj_Indices.obj_calendar1 + i),
                    "Calendar number of schedule " + (i + 1), "Calendar number of schedule " + (i + 1), 2 + i, BacnetUnitsId.UNITS_NO_UNITS));
            for (int i = 0; i < 4; i++)
            {
                BaCSharp.Schedule schedule = new BaCSharp.Schedule((uint)(obj_Indices.obj_operationSchedule1 + i),
                    "Operation Schedule " + (i + 1), "Operation Schedule " + (i + 1) + "(0:Stop; 1:Run)");
                // Seasons 1-3: weekdays on from 7:00 to 22:00, weekends off; season 4 off all week.
                for (int d = 0; d < 7; d++)
                {
                    // Day index d uses the same Monday-first numbering as 'today' in the update,
                    // so d < 5 covers Monday to Friday.
                    schedule.AddSchedule(d, new DateTime(1999, 1, 1, 0, 0, 0), 0);
                    if (i < 3 && d < 5)
                    {
                        schedule.AddSchedule(d, new DateTime(1999, 1, 1, 7, 0, 0), 1);
                        schedule.AddSchedule(d, new DateTime(1999, 1, 1, 22, 0, 0), 0);
                    }
                }
                dObject.AddBacnetObject(schedule);
            }
        }

        public override void UpdateManipulatedVariables(Building building)
        {
            base.UpdateManipulatedVariables(building);
            lock (dObject)
            {
                // Maps DayOfWeek to a Monday-first index: Monday (1) gives 0, Sunday (0) gives 6.
                int today = ((int)building.Now.DayOfWeek + 6) % 7;
                for (int i = 0; i < 4; i++)
                {
                    // The calendar number is the AO's present value, so a client write changes
                    // which calendar season i is tested against.
                    int calNum = ((BaCSharp.AnalogOutput<int>)dObject.ObjectsList[(int)obj_Indices.obj_calendar1 + i]).m_PROP_PRESENT_VALUE;
                    if (!isAFittingDate(bController.GetCalendar(calNum).CalenarEntry, building.Now)) continue;

                    WaterFlowNetwork network = isChilledWater ? building.HeatSourceSystem.ChilledWaterNetwork : building.HeatSourceSystem.HotWaterNetwork;
                    foreach (BaCSharp.DaySchedule entry in ((BaCSharp.Schedule)dObject.ObjectsList[(int)obj_Indices.obj_operationSchedule1 + i]).m_PROP_WEEKLY_SCHEDULE.days[today])
                    {
                        // An entry acts only on a step whose clock shows its exact hour, minute
                        // and second.
                        if (entry.dt.Hour != building.Now.Hour || entry.dt.Minute != building.Now.Minute || entry.dt.Second != building.Now.Second) continue;
                        foreach (WaterFlowNetwork.Pump pump in new[] { WaterFlowNetwork.Pump.Second_1, WaterFlowNetwork.Pump.Second_2, WaterFlowNetwork.Pump.Second_3 })
                        {
                            // Each entry switches all three secondary pumps together; a non-zero
                            // value runs them.
                            if (convertToBool(entry.Value)) network.MovePump(pump);
                            else network.ShutOffPump(pump);
                        }
                        // At most one entry acts per step.
                        break;
                    }
                    // Later seasons are not tried once one calendar fits, even if that season had
                    // no entry at this second.
                    return;
                }
            }
        }
    }
}
