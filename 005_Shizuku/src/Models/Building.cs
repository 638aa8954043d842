using System;

namespace Shizuku.Models
{
    /// <summary>The simulated building: its clock, the outdoor air, the zones, the air side and the plant.</summary>
    [Serializable]
    public class Building
    {
        private Sensor oaThermo, oaHumid;

        /// <summary>Building number; its devices are ID * 100000 + block.</summary>
        public uint ID { get; private set; }

        /// <summary>Simulated seconds of one step.</summary>
        public double TimeStep { get; private set; }

        /// <summary>The simulated clock.</summary>
        public DateTime Now { get; private set; }

        /// <summary>[°C]</summary>
        public double OutdoorTemperature { get; private set; }

        /// <summary>[kg/kg]</summary>
        public double OutdoorHumidityRatio { get; private set; }

        /// <summary>Outdoor temperature [°C].</summary>
        public ImmutableSensor OAThermoMeter { get { return oaThermo; } }

        /// <summary>Outdoor relative humidity [%].</summary>
        public ImmutableSensor OAHumidityMeter { get { return oaHumid; } }

        public HeatLoadSystem HeatLoadSystem { get; private set; }
        public AirConditioningSystem AirConditioningSystem { get; private set; }
        public HeatSourceSystem HeatSourceSystem { get; private set; }
        public TenantList Tenants { get; private set; }

        public Building(uint id, double timeStep, DateTime start)
        {
            ID = id;
            TimeStep = timeStep;
            Now = start;
            updateOutdoor();
            oaThermo = new Sensor(50, 1, OutdoorTemperature);
            oaHumid = new Sensor(50, 1, Psychrometrics.RelativeHumidity(OutdoorTemperature, OutdoorHumidityRatio));
            HeatLoadSystem = new HeatLoadSystem();
            HeatLoadSystem.Sun.Update(Now);
            AirConditioningSystem = new AirConditioningSystem(HeatLoadSystem);
            HeatSourceSystem = new HeatSourceSystem(timeStep);
            Tenants = new TenantList(this);
        }

        private void updateOutdoor()
        {
            OutdoorTemperature = Weather.Temperature(Now);
            OutdoorHumidityRatio = Weather.HumidityRatio(Now);
        }

        /// <summary>
        /// Energy used now [kW]: every electricity meter (fans, pumps, heat pumps, the chiller's
        /// auxiliaries and cooling tower) and the absorption chiller's fuel.
        /// </summary>
        public double PowerConsumption
        {
            get
            {
                HeatSourceSystem hss = HeatSourceSystem;
                double power = hss.HeatStorageSystem.PumpElectricityMeter.InstantaneousValue
                    + hss.ModuleHeatPumpSystem.ElectricityMeter.InstantaneousValue
                    + hss.AbsorptionChillerSystem.ElectricityMeter.InstantaneousValue
                    + hss.AbsorptionChillerSystem.FuelMeter.InstantaneousValue
                    + hss.AbsorptionChillerSystem.CoolingTower.FanElectricMeter.InstantaneousValue;
                foreach (WaterFlowNetwork n in new[] { hss.ChilledWaterNetwork, hss.HotWaterNetwork })
                    power += n.SecondaryPumpElectricMeter.InstantaneousValue + n.PrimaryPumpElectricMeter_AR.InstantaneousValue
                        + n.PrimaryPumpElectricMeter_AHP.InstantaneousValue + n.PrimaryPumpElectricMeter_HEX.InstantaneousValue;
                foreach (ImmutableAirHandlingUnit[] floor in AirConditioningSystem.AHUs)
                    foreach (ImmutableAirHandlingUnit ahu in floor) power += ahu.FanElectricMeter.InstantaneousValue;
                foreach (ImmutableFanCoilUnit[] floor in AirConditioningSystem.FCUs)
                    foreach (ImmutableFanCoilUnit fcu in floor) power += fcu.FanElectricMeter.InstantaneousValue;
                return power;
            }
        }

        /// <summary>One step: the clock, the outdoor air and the sun, the zones, the occupants, the air side, the plant, the outdoor meters.</summary>
        public void Update()
        {
            Now = Now.AddSeconds(TimeStep);
            updateOutdoor();
            HeatLoadSystem.Update(this);
            Tenants.Update(this);
            AirConditioningSystem.Update(this);
            HeatSourceSystem.Update(this);
            oaThermo.Update(TimeStep, OutdoorTemperature);
            oaHumid.Update(TimeStep, Psychrometrics.RelativeHumidity(OutdoorTemperature, OutdoorHumidityRatio));
        }
    }
}
