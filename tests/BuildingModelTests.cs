/*
 * Runs a Building simulation update by update and checks the outcomes of whole scenarios: the
 * chilled-water header reaching its setpoint, an AHU cooling its zones, the storage tank charging,
 * and occupants arriving, feeling heat and leaving. coolingBuilding is the setup that two of the
 * tests share; the other tests build their own Building.
 */
using System;
using System.Linq;
using Shizuku.Models;
using Xunit;

namespace Shizuku.Tests
{
    public class BuildingModelTests
    {
        /// <summary>
        /// A summer morning: the modules cool the chilled water (setpoint 7 °C) through a secondary pump,
        /// and floor 1's AHUs 0-2 run in cooling with their coil valves open; AHU 3 stays off.
        /// </summary>
        static Building coolingBuilding(int hours)
        {
            Building b = new Building(1, 60, new DateTime(2026, 7, 15, 8, 0, 0));
            AirHeatSourceModularChillersSystem ahp = b.HeatSourceSystem.ModuleHeatPumpSystem;
            // The chained assignment sets both flags to true.
            ahp.IsOperating = ahp.IsCoolingMode = true;
            ahp.OperatingNumber = 5;
            ahp.OutletWaterSetpointTemperature = 7;
            b.HeatSourceSystem.ChilledWaterNetwork.MovePump(WaterFlowNetwork.Pump.Second_1);
            AirConditioningSystem ac = b.AirConditioningSystem;
            // Only AHUs 0 to 2 are set up. AHU 3 keeps its defaults, and later tests rely on that
            // when they expect no coil flow and warmer zones for it.
            for (int a = 0; a < 3; a++)
            {
                ac.MoveAHU(1, a);
                ac.SetOperatingMode(1, a, true);
                ac.SetRotationRatio(1, a, 1);
                for (int v = 0; v < ac.AHUs[1][a].VAVNumber; v++) ac.SetVAVOpeningRate(1, a, v, 1);
                b.HeatSourceSystem.ChilledWaterNetwork.SetRegulatorLift(1, a, 1);
            }
            // Runs hours × 60 updates, so coolingBuilding(3) runs 180.
            for (int i = 0; i < hours * 60; i++) b.Update();
            return b;
        }

        [Fact]
        public void ModulesBringTheChilledSupplyHeaderToItsSetpoint()
        {
            WaterFlowNetwork chw = coolingBuilding(3).HeatSourceSystem.ChilledWaterNetwork;
            // Allows one degree on either side of the 7 °C setpoint.
            Assert.InRange(chw.SupplyHeaderTemperature, 6, 8);
            Assert.True(chw.TotalSupplyWaterFlowRate > 0);
            Assert.True(chw.GetWaterFlow(1, 0) > 0);
            // AHU 3 never had its regulator lift set, so its flow is expected to be exactly zero.
            Assert.Equal(0, chw.GetWaterFlow(1, 3));
        }

        [Fact]
        public void AnAHUWithItsCoilValveOpenCoolsItsZones()
        {
            ImmutableAirHandlingUnit[] floor = coolingBuilding(3).AirConditioningSystem.AHUs[1];
            // AHUs 2 and 3 serve the same south side; only 2 runs.
            Assert.True(floor[2].SAThermoMeter.Value < floor[2].RAThermoMeter.Value - 3);
            // Water that has taken heat from the air leaves the coil above the 7 °C supply.
            Assert.True(floor[2].CoolingCoil.OutletWaterTemperature > 7);
            // The warmest zone served by AHU 2 must be at least 2 °C below the coolest zone served
            // by AHU 3.
            Assert.True(floor[2].ZoneThermoMeters.Max(s => s.Value) < floor[3].ZoneThermoMeters.Min(s => s.Value) - 2);
        }

        [Fact]
        public void TheTankChargesInHeatStorageMode()
        {
            Building b = new Building(1, 60, new DateTime(2026, 7, 15, 0, 0, 0));
            HeatSourceSystem hss = b.HeatSourceSystem;
            hss.IsHeatStorageMode = true;
            hss.HeatStorageSystem.IsCoolingMode = true;
            hss.HeatStorageSystem.PrimaryPumpRotationRatio = 1;
            hss.ModuleHeatPumpSystem.IsCoolingMode = true;
            hss.ModuleHeatPumpSystem.OperatingNumber = 5;
            hss.ModuleHeatPumpSystem.OutletWaterSetpointTemperature = 5;
            // Runs 240 updates starting from midnight.
            for (int i = 0; i < 4 * 60; i++) b.Update();
            // Cold water enters at the bottom: the lowest sensor falls first, the top one keeps its 30 °C.
            ImmutableSensor[] tank = hss.HeatStorageSystem.WaterTankThermoMeters;
            Assert.True(tank[8].Value < 26);
            Assert.True(tank[0].Value > tank[8].Value + 3);
            // A negative reading below -100 shows heat leaving the tank water, that is, the tank
            // is charging with cold.
            Assert.True(hss.HeatStorageSystem.StorageHEXCalorimeter.InstantaneousValue < -100);
        }
    
        [Fact]
        public void OccupantsComeInOnWeekdaysAndAreDissatisfiedWhenFarTooWarm()
        {
            // A Wednesday in July with no air conditioning.
            Building b = new Building(1, 60, new DateTime(2026, 7, 15));
            ImmutableOccupant[] all = b.Tenants.Tenants.SelectMany(t => t.Occupants).ToArray();
            // Keeps updating until the clock's hour equals the target, so each call picks up from
            // where the previous one stopped.
            Action<int> runTo = hour => { while (b.Now.Hour != hour) b.Update(); };

            runTo(10);
            ImmutableOccupant[] present = all.Where(o => o.Worker.StayInOffice).ToArray();
            Assert.NotEmpty(present);
            Assert.All(present, o => Assert.True(o.DeskZone.Equals(o.CurrentZone) && o.StayZoneNumber > 0));

            runTo(15);
            // Absent occupants have a null zone, so the check skips them before reading a
            // temperature.
            ImmutableOccupant[] hot = all.Where(o => o.CurrentZone != null && o.CurrentZone.Temperature > 31).ToArray();
            Assert.NotEmpty(hot);
            Assert.All(hot, o => Assert.True(o.Dissatisfied && o.ThermalSensation > 1.5));

            runTo(23);
            // By 23:00 every occupant has left, with no zone and a stay count of zero.
            Assert.All(all, o => Assert.True(!o.Worker.StayInOffice && o.CurrentZone == null && o.StayZoneNumber == 0));
        }
    }
}
