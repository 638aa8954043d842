using System;

namespace Shizuku.Models
{
    /// <summary>
    /// A heat source that brings the water its pumps pass toward its outlet setpoint, within the
    /// capacity of what runs. Heat is positive when it warms the water.
    /// </summary>
    [Serializable]
    public abstract class WaterHeatSource
    {
        protected const double WATER_HEAT_CAPACITY = 4186;     // [kJ/(m³ K)]

        public bool IsOperating { get; set; }
        public bool IsCoolingMode { get; set; }
        public double OutletWaterSetpointTemperature { protected get; set; } = 7;
        public abstract double NominalCoolingCapacity { get; }
        public abstract double NominalHeatingCapacity { get; }

        /// <summary>Heat given to the water this step [kW] and the outlet [°C] for inlet 'inlet' at 'flow' [m³/s], within 'capacity' [kW].</summary>
        protected double heat(double inlet, double flow, double capacity, out double outlet)
        {
            double c = WATER_HEAT_CAPACITY * flow;
            double q = c * (OutletWaterSetpointTemperature - inlet);
            q = IsCoolingMode ? Math.Max(-capacity, Math.Min(0, q)) : Math.Min(capacity, Math.Max(0, q));
            outlet = c > 0 ? inlet + q / c : inlet;
            return q;
        }
    }

    /// <summary>
    /// Air-source modular heat pumps (five modules): each running module adds its capacity; the
    /// electricity follows from a coefficient of performance. They serve the network of their mode, or
    /// the storage exchanger in heat-storage mode.
    /// </summary>
    [Serializable]
    public class AirHeatSourceModularChillersSystem : WaterHeatSource
    {
        private const int MODULES = 5;
        private const double MODULE_COOLING = 75, MODULE_HEATING = 80;     // [kW]
        private const double COOLING_COP = 3.5, HEATING_COP = 3.0;

        private Calorimeter calMeter = new Calorimeter(50, 1, 20, 4.19);
        private Accumulator elecMeter = new Accumulator(3600, 1, 1);

        public int OperatingNumber { get; set; }
        public override double NominalCoolingCapacity { get { return MODULES * MODULE_COOLING; } }
        public override double NominalHeatingCapacity { get { return MODULES * MODULE_HEATING; } }
        public double OutletWaterTemperature { get; private set; } = 20;
        public ImmutableCalorimeter CalMeter { get { return calMeter; } }
        public ImmutableAccumulator ElectricityMeter { get { return elecMeter; } }

        internal void Update(Building building)
        {
            HeatSourceSystem hss = building.HeatSourceSystem;
            WaterFlowNetwork network = IsCoolingMode ? hss.ChilledWaterNetwork : hss.HotWaterNetwork;
            double flow = 0, inlet = network.ReturnHeaderTemperature;
            if (hss.IsHeatStorageMode)
            {
                // The modules' water comes back from the storage exchanger, less the heat it gave the tank.
                flow = OperatingNumber * network.GetPump(WaterFlowNetwork.Pump.AirSourceHeatPump_1).VolumetricFlowRate;
                if (flow > 0) inlet = OutletWaterTemperature - hss.HeatStorageSystem.StorageHEXCalorimeter.InstantaneousValue / (WATER_HEAT_CAPACITY * flow);
            }
            else if (IsOperating)
                for (WaterFlowNetwork.Pump p = WaterFlowNetwork.Pump.AirSourceHeatPump_1; p <= WaterFlowNetwork.Pump.AirSourceHeatPump_5; p++)
                    flow += network.GetPump(p).VolumetricFlowRate;

            int running = flow > 0 ? Math.Min(MODULES, OperatingNumber) : 0;
            double outlet, q = heat(inlet, flow, running * (IsCoolingMode ? MODULE_COOLING : MODULE_HEATING), out outlet);
            OutletWaterTemperature = outlet;
            calMeter.Update(building.TimeStep, flow * 60000, outlet, inlet);
            elecMeter.Update(building.TimeStep, Math.Abs(q) / (IsCoolingMode ? COOLING_COP : HEATING_COP));
        }
    }

    /// <summary>The absorption chiller's cooling tower: a fan that cools the water towards the wet bulb.</summary>
    [Serializable]
    public class CoolingTower
    {
        private const double FAN_POWER = 3.7;                   // [kW]
        private const double FAN_ON_EFFECTIVENESS = 0.6, FAN_OFF_EFFECTIVENESS = 0.15;
        private const double BASIN_TIME_CONSTANT = 600;         // [s]

        private Sensor thermo = new Sensor(50, 1, 25);
        private Accumulator fanMeter = new Accumulator(3600, 1, 1);

        public bool IsFanOperating { get; internal set; }
        /// <summary>The cooling water going back to the chiller [°C].</summary>
        public double CoolingWaterTemperature { get; private set; } = 25;
        public ImmutableSensor CoolingWaterThermoMeter { get { return thermo; } }
        public ImmutableAccumulator FanElectricMeter { get { return fanMeter; } }

        internal void Update(double timeStep, double returnTemperature, bool flowing, double outdoorTemperature, double outdoorHumidityRatio)
        {
            double rh = Psychrometrics.RelativeHumidity(outdoorTemperature, outdoorHumidityRatio);
            // Stull's wet-bulb temperature from the dry bulb and the relative humidity.
            double wetBulb = outdoorTemperature * Math.Atan(0.151977 * Math.Sqrt(rh + 8.313659)) + Math.Atan(outdoorTemperature + rh)
                - Math.Atan(rh - 1.676331) + 0.00391838 * Math.Pow(rh, 1.5) * Math.Atan(0.023101 * rh) - 4.686035;
            double target = flowing
                ? returnTemperature - (IsFanOperating ? FAN_ON_EFFECTIVENESS : FAN_OFF_EFFECTIVENESS) * (returnTemperature - wetBulb)
                : outdoorTemperature;
            CoolingWaterTemperature = target + (CoolingWaterTemperature - target) * Math.Exp(-timeStep / BASIN_TIME_CONSTANT);
            thermo.Update(timeStep, CoolingWaterTemperature);
            fanMeter.Update(timeStep, IsFanOperating ? FAN_POWER : 0);
        }
    }

    /// <summary>
    /// A direct-fired absorption chiller-heater: the fuel follows from a coefficient of performance;
    /// while cooling it rejects the heat taken and the fuel burnt through its cooling tower.
    /// </summary>
    [Serializable]
    public class DirectFiredAbsorptionChillerSystem : WaterHeatSource
    {
        private const double COOLING = 450, HEATING = 380;                 // [kW]
        private const double COOLING_COP = 1.2, HEATING_EFFICIENCY = 0.85; // on fuel
        private const double AUXILIARY_POWER = 2.5;                        // pumps and burner while running [kW]
        private const double COOLING_WATER_FLOW = 0.025;                   // [m³/s]

        private Calorimeter coolingWaterMeter = new Calorimeter(50, 1, 25, 4.19), waterMeter = new Calorimeter(50, 1, 20, 4.19);
        private Accumulator elecMeter = new Accumulator(3600, 1, 1), fuelMeter = new Accumulator(3600, 1, 1);

        public override double NominalCoolingCapacity { get { return COOLING; } }
        public override double NominalHeatingCapacity { get { return HEATING; } }
        public double SupplyWaterOutletTemperature { get; private set; } = 20;
        public CoolingTower CoolingTower { get; private set; } = new CoolingTower();
        public ImmutableCalorimeter CoolingWaterCaloriMeter { get { return coolingWaterMeter; } }
        public ImmutableCalorimeter ChilledAndHotWaterCaloriMeter { get { return waterMeter; } }
        public ImmutableAccumulator ElectricityMeter { get { return elecMeter; } }
        /// <summary>Fuel burnt [kW].</summary>
        public ImmutableAccumulator FuelMeter { get { return fuelMeter; } }

        public void StopCoolingTowerFan() { CoolingTower.IsFanOperating = false; }
        public void MoveCoolingTowerFan() { CoolingTower.IsFanOperating = true; }

        internal void Update(Building building)
        {
            WaterFlowNetwork network = IsCoolingMode ? building.HeatSourceSystem.ChilledWaterNetwork : building.HeatSourceSystem.HotWaterNetwork;
            double inlet = network.ReturnHeaderTemperature;
            double flow = IsOperating ? network.GetPump(WaterFlowNetwork.Pump.AbsorptionChiller).VolumetricFlowRate : 0;
            double outlet, q = heat(inlet, flow, IsCoolingMode ? COOLING : HEATING, out outlet);
            SupplyWaterOutletTemperature = outlet;
            double fuel = IsCoolingMode ? -q / COOLING_COP : q / HEATING_EFFICIENCY;
            double dt = building.TimeStep;
            waterMeter.Update(dt, flow * 60000, outlet, inlet);
            fuelMeter.Update(dt, fuel);
            elecMeter.Update(dt, flow > 0 ? AUXILIARY_POWER : 0);

            bool rejecting = IsCoolingMode && flow > 0;
            double cwIn = CoolingTower.CoolingWaterTemperature;
            double cwOut = rejecting ? cwIn + (fuel - q) / (WATER_HEAT_CAPACITY * COOLING_WATER_FLOW) : cwIn;
            CoolingTower.Update(dt, cwOut, rejecting, building.OutdoorTemperature, building.OutdoorHumidityRatio);
            coolingWaterMeter.Update(dt, rejecting ? COOLING_WATER_FLOW * 60000 : 0, cwOut, cwIn);
        }
    }

    /// <summary>The plant: the chilled and hot water networks, the heat sources and the water heat storage.</summary>
    [Serializable]
    public class HeatSourceSystem
    {
        public WaterFlowNetwork ChilledWaterNetwork { get; private set; }
        public WaterFlowNetwork HotWaterNetwork { get; private set; }
        public WaterHeatStorageSystem HeatStorageSystem { get; private set; }
        public AirHeatSourceModularChillersSystem ModuleHeatPumpSystem { get; private set; }
        public DirectFiredAbsorptionChillerSystem AbsorptionChillerSystem { get; private set; }
        public bool IsHeatStorageMode { get; set; }

        public HeatSourceSystem(double timeStep)
        {
            ChilledWaterNetwork = new WaterFlowNetwork(timeStep, true);
            HotWaterNetwork = new WaterFlowNetwork(timeStep, false);
            HeatStorageSystem = new WaterHeatStorageSystem(timeStep);
            ModuleHeatPumpSystem = new AirHeatSourceModularChillersSystem();
            AbsorptionChillerSystem = new DirectFiredAbsorptionChillerSystem();
        }

        /// <summary>The heat sources on last step's flows, then the networks and the storage (TransferVariables before Update).</summary>
        public void Update(Building building)
        {
            ModuleHeatPumpSystem.Update(building);
            AbsorptionChillerSystem.Update(building);
            ChilledWaterNetwork.TransferVariables(building);
            HotWaterNetwork.TransferVariables(building);
            HeatStorageSystem.TransferVariables(building);
            ChilledWaterNetwork.Update();
            HotWaterNetwork.Update();
            HeatStorageSystem.Update();
        }
    }
}
