/*
 * Models the air side step by step. Each air handling unit averages its zones' air, mixes in
 * outdoor air, passes the mix through a cooling and a heating water coil fed from the heat source
 * networks, humidifies it and adds fan heat, then splits the flow among its zones by VAV opening.
 * A fan coil unit does the same for one zone with one coil. AirConditioningSystem takes setpoints
 * through its setters and, on Update, runs each floor's AHUs, then its two FCUs, then its CO₂
 * meters. It writes the zones' supply fields directly for their next update.
 */
using System;

namespace Shizuku.Models
{
    /// <summary>A water coil: counter-flow effectiveness from its conductance; air below saturation condenses.</summary>
    [Serializable]
    public class WaterCoil
    {
        private const double WATER_HEAT_CAPACITY = 4186;    // [kJ/(m³ K)]
        private const double SATURATION_LIMIT = 95;         // [%] the air leaving a wet coil
        private double conductance;                         // [kW/K]

        /// <summary>
        /// Starts at 20 °C; on steps with no air or no water it equals the inlet temperature.
        /// </summary>
        public double OutletWaterTemperature { get; private set; } = 20;

        public WaterCoil(double conductance) { this.conductance = conductance; }

        /// <summary>Passes 'airFlow' [kg/s] through the coil fed 'waterFlow' [m³/s] at 'waterTemperature'.</summary>
        public void Update(ref double airTemperature, ref double humidityRatio, double airFlow, double waterTemperature, double waterFlow)
        {
            // These are the capacity rates of the air and the water stream; all exchange below is
            // scaled by the smaller one.
            double ca = airFlow * Psychrometrics.AIR_SPECIFIC_HEAT, cw = waterFlow * WATER_HEAT_CAPACITY;
            // With no air or no water nothing is exchanged: the air keeps its state and the outlet
            // water equals the inlet water.
            if (ca <= 0 || cw <= 0)
            {
                OutletWaterTemperature = waterTemperature;
                return;
            }
            // For example, conductance 1.8 with ca 2.0 and cw 4.186 gives cMin 2.0, cr ≈ 0.478 and
            // ntu 0.9.
            double cMin = Math.Min(ca, cw), cr = cMin / Math.Max(ca, cw), ntu = conductance / cMin;
            // When the two rates are equal, the general counter-flow formula becomes 0/0, so the
            // balanced limit ntu/(1+ntu) is used instead; for the numbers above the general
            // formula gives about 0.535.
            double effectiveness = cr > 1 - 1e-9 ? ntu / (1 + ntu) : (1 - Math.Exp(-ntu * (1 - cr))) / (1 - cr * Math.Exp(-ntu * (1 - cr)));
            // Positive when the air is warmer than the water, as on a cooling coil, and negative
            // on a heating coil; the sign decides condensation and whether the water warms or
            // cools.
            double heat = effectiveness * cMin * (airTemperature - waterTemperature);   // taken from the air [kW]
            airTemperature -= heat / ca;
            // The humidity ratio at 95 % relative humidity at the new air temperature caps the air
            // leaving a cooling coil.
            double saturated = Psychrometrics.HumidityRatio(airTemperature, SATURATION_LIMIT);
            // Condensation happens only while the coil takes heat from the air, so a heating coil
            // never dries the air.
            if (heat > 0 && humidityRatio > saturated)
            {
                // The latent heat of the condensed water goes into the water's heat, while the air
                // temperature was already set from the sensible part alone.
                heat += airFlow * (humidityRatio - saturated) * Psychrometrics.LATENT_HEAT;
                humidityRatio = saturated;
            }
            // The water changes by the total heat over its capacity rate, so a heating coil's
            // outlet is cooler than its inlet.
            OutletWaterTemperature = waterTemperature + heat / cw;
        }
    }

    /// <summary>
    /// AirHandlingUnit.Update sets RotationRatio each step, and both air flow and fan power are
    /// derived from it.
    /// </summary>
    [Serializable]
    public class Fan
    {
        /// <summary>[m³/s]</summary>
        public double DesignFlowRate { get; private set; }
        /// <summary>Actual speed, 0 to 1.</summary>
        public double RotationRatio { get; internal set; }

        public Fan(double designFlowRate) { DesignFlowRate = designFlowRate; }
    }

    [Serializable]
    public class VAVNetwork
    {
        /// <summary>
        /// Holds one opening per VAV; AirHandlingUnit writes it through SetVAVOpeningRate and reads
        /// it to split the supply flow and to report set-point flows.
        /// </summary>
        internal double[] openings;

        public VAVNetwork(int number)
        {
            openings = new double[number];
            // Every VAV starts at MIN_VAV_OPENING; SetVAVOpeningRate later clamps only to 0-1.
            for (int i = 0; i < number; i++) openings[i] = AirHandlingUnit.MIN_VAV_OPENING;
        }

        public double GetVAVOpeningRate(int vav) { return openings[vav]; }
    }

    /// <summary>
    /// The read-only view of a unit that AirConditioningSystem.AHUs hands out; its setters stay
    /// internal to the model.
    /// </summary>
    public interface ImmutableAirHandlingUnit
    {
        int VAVNumber { get; }
        VAVNetwork VAVNetwork { get; }
        double[] VAVSetPointFlowRates { get; }
        Fan SupplyFan { get; }
        bool Humidify { get; }
        bool IsOperating { get; }
        ImmutableSensor RAThermoMeter { get; }
        ImmutableSensor RAHumidityMeter { get; }
        ImmutableSensor SAThermoMeter { get; }
        ImmutableSensor SAHumidityMeter { get; }
        ImmutableSensor[] ZoneThermoMeters { get; }
        ImmutableSensor[] ZoneHumidityMeters { get; }
        ImmutableSensor[] ZoneMeanRadiantTemperatureMeters { get; }
        WaterCoil CoolingCoil { get; }
        WaterCoil HeatingCoil { get; }
        ImmutableAccumulator FanElectricMeter { get; }
    }

    /// <summary>
    /// An air handling unit: return air mixed with outdoor air through its damper (through the total
    /// heat exchanger when recovering heat), the cooling and the heating coil, the humidifier and the
    /// supply fan, whose flow the VAVs share in proportion to their openings.
    /// </summary>
    [Serializable]
    public class AirHandlingUnit : ImmutableAirHandlingUnit
    {
        public const double MIN_VAV_OPENING = 0.4;
        private const double VAV_FLOW_PER_AREA = 0.008;         // design supply [m³/(s m²)]
        private const double FAN_POWER = 1.0;                   // at design flow [kW per m³/s]
        /// <summary>
        /// The outdoor share of the mixed air is damper times this, so a fully open damper gives 25
        /// % outdoor air.
        /// </summary>
        private const double OUTDOOR_AIR_RATIO = 0.25;          // of the supply, damper fully open
        private const double HEAT_RECOVERY = 0.6;               // effectiveness of the total heat exchanger
        private const double COOLING_COIL = 1.8, HEATING_COIL = 1.2;   // conductance [kW/K]
        /// <summary>
        /// Added as capacity divided by air mass flow, so a smaller flow is humidified more per
        /// kilogram until HUMIDIFIER_LIMIT caps it.
        /// </summary>
        private const double HUMIDIFIER_CAPACITY = 10.0 / 3600; // [kg/s]
        private const double HUMIDIFIER_LIMIT = 90;             // [%] of the supply air

        private Zone[] zones;
        private double[] vavDesignFlows;
        /// <summary>
        /// rotationTarget is the commanded speed and is applied, clamped to 0-1, only while the
        /// unit operates; damper is already kept within 0-1 by its setter.
        /// </summary>
        private double rotationTarget, damper;
        private bool recoverHeat;
        private Sensor raThermo = new Sensor(50, 1, 24), raHumid = new Sensor(50, 1, 50), saThermo = new Sensor(50, 1, 24), saHumid = new Sensor(50, 1, 50);
        private Sensor[] zoneThermo, zoneHumid, zoneRadiant;
        private Accumulator fanMeter = new Accumulator(3600, 1, 1);

        /// <summary>
        /// There is one VAV per zone.
        /// </summary>
        public int VAVNumber { get { return zones.Length; } }
        public VAVNetwork VAVNetwork { get; private set; }
        public Fan SupplyFan { get; private set; }
        public bool Humidify { get; internal set; }
        public bool IsOperating { get; internal set; }
        public bool IsCoolingMode { get; internal set; }
        public ImmutableSensor RAThermoMeter { get { return raThermo; } }
        public ImmutableSensor RAHumidityMeter { get { return raHumid; } }
        public ImmutableSensor SAThermoMeter { get { return saThermo; } }
        public ImmutableSensor SAHumidityMeter { get { return saHumid; } }
        public ImmutableSensor[] ZoneThermoMeters { get { return zoneThermo; } }
        public ImmutableSensor[] ZoneHumidityMeters { get { return zoneHumid; } }
        public ImmutableSensor[] ZoneMeanRadiantTemperatureMeters { get { return zoneRadiant; } }
        public WaterCoil CoolingCoil { get; private set; }
        public WaterCoil HeatingCoil { get; private set; }
        public ImmutableAccumulator FanElectricMeter { get { return fanMeter; } }

        /// <summary>The flow each VAV asks for at its opening [m³/s].</summary>
        public double[] VAVSetPointFlowRates
        {
            get
            {
                double[] flows = new double[zones.Length];
                // Each opening times its design flow, e.g. 0.4 × (50 m² × 0.008 = 0.4 m³/s) = 0.16
                // m³/s; a new array is built on each read.
                for (int i = 0; i < flows.Length; i++) flows[i] = VAVNetwork.openings[i] * vavDesignFlows[i];
                return flows;
            }
        }

        public AirHandlingUnit(Zone[] zones)
        {
            this.zones = zones;
            vavDesignFlows = new double[zones.Length];
            zoneThermo = new Sensor[zones.Length];
            zoneHumid = new Sensor[zones.Length];
            zoneRadiant = new Sensor[zones.Length];
            double design = 0;
            for (int i = 0; i < zones.Length; i++)
            {
                // The fan's design flow is the sum of the VAV design flows, so four 50 m² zones
                // give 1.6 m³/s.
                design += vavDesignFlows[i] = zones[i].Area * VAV_FLOW_PER_AREA;
                // Zone sensors start at the zone's current values.
                zoneThermo[i] = new Sensor(50, 1, zones[i].Temperature);
                zoneHumid[i] = new Sensor(50, 1, zones[i].RelativeHumidity);
                zoneRadiant[i] = new Sensor(50, 1, zones[i].MeanRadiantTemperature);
            }
            SupplyFan = new Fan(design);
            VAVNetwork = new VAVNetwork(zones.Length);
            CoolingCoil = new WaterCoil(COOLING_COIL);
            HeatingCoil = new WaterCoil(HEATING_COIL);
        }

        /// <summary>
        /// Stored as given; Update clamps it to 0-1.
        /// </summary>
        internal void SetRotationRatio(double ratio) { rotationTarget = ratio; }
        internal void SetOADamperOpeningRate(double rate) { damper = Math.Max(0, Math.Min(1, rate)); }
        internal void RecoverHeat(bool recover) { recoverHeat = recover; }
        internal void SetVAVOpeningRate(int vav, double rate) { VAVNetwork.openings[vav] = Math.Max(0, Math.Min(1, rate)); }

        /// <summary>One step of the air side, with the water its coils get from the two networks.</summary>
        internal void Update(Building building, int floor, int ahu)
        {
            // Return air is the plain mean over the zones, not weighted by area or flow.
            double returnT = 0, returnW = 0;
            foreach (Zone z in zones)
            {
                returnT += z.Temperature / zones.Length;
                returnW += z.HumidityRatio / zones.Length;
            }
            // A stopped unit has zero speed whatever its target, so it moves no air, exchanges
            // nothing in its coils and uses no fan power.
            SupplyFan.RotationRatio = IsOperating ? Math.Max(0, Math.Min(1, rotationTarget)) : 0;
            // Design volume flow times speed times AIR_DENSITY gives the mass flow that the coils
            // and zones use.
            double airFlow = SupplyFan.DesignFlowRate * SupplyFan.RotationRatio * Psychrometrics.AIR_DENSITY;  // [kg/s]

            double oaT = building.OutdoorTemperature, oaW = building.OutdoorHumidityRatio;
            if (recoverHeat)
            {
                // Heat recovery moves the outdoor temperature and humidity 60 % of the way toward
                // the return air, e.g. 0 °C outdoor and 22 °C return give 13.2 °C.
                oaT += HEAT_RECOVERY * (returnT - oaT);
                oaW += HEAT_RECOVERY * (returnW - oaW);
            }
            double oaShare = damper * OUTDOOR_AIR_RATIO;
            // Linear mixing by the outdoor share: with a full damper, 22 °C return and 13.2 °C
            // recovered outdoor air give 22 + 0.25 × (13.2 − 22) = 19.8 °C.
            double t = returnT + oaShare * (oaT - returnT), w = returnW + oaShare * (oaW - returnW);

            WaterFlowNetwork chw = building.HeatSourceSystem.ChilledWaterNetwork, hw = building.HeatSourceSystem.HotWaterNetwork;
            // The cooling coil acts first and the heating coil works on its outlet; each uses its
            // network's supply header temperature and the flow of slot (floor, ahu).
            CoolingCoil.Update(ref t, ref w, airFlow, chw.SupplyHeaderTemperature, chw.GetWaterFlow(floor, ahu));
            HeatingCoil.Update(ref t, ref w, airFlow, hw.SupplyHeaderTemperature, hw.GetWaterFlow(floor, ahu));
            if (Humidify && airFlow > 0)
                w = Math.Max(w, Math.Min(w + HUMIDIFIER_CAPACITY / airFlow, Psychrometrics.HumidityRatio(t, HUMIDIFIER_LIMIT)));
            // Fan power follows the cube of speed, e.g. 1.6 m³/s design at half speed gives 1.0 ×
            // 1.6 × 0.125 = 0.2 kW, and all of it then heats the supply air.
            double fanPower = IsOperating ? FAN_POWER * SupplyFan.DesignFlowRate * Math.Pow(SupplyFan.RotationRatio, 3) : 0;
            if (airFlow > 0) t += fanPower / (airFlow * Psychrometrics.AIR_SPECIFIC_HEAT);

            // VAVs split the fan's flow in proportion to their openings, so the fan speed sets the
            // total and the openings only share it out; if every opening is 0, no zone gets air.
            double openings = 0;
            foreach (double o in VAVNetwork.openings) openings += o;
            for (int i = 0; i < zones.Length; i++)
            {
                zones[i].SupplyAirFlow = openings > 0 ? airFlow * VAVNetwork.openings[i] / openings : 0;
                // Each zone's fresh air is the outdoor share of its own supply, which the zone's
                // CO₂ balance uses.
                zones[i].OutdoorAirFlow = zones[i].SupplyAirFlow * oaShare;
                zones[i].SupplyAirTemperature = t;
                zones[i].SupplyAirHumidityRatio = w;
            }

            double dt = building.TimeStep;
            fanMeter.Update(dt, fanPower);
            raThermo.Update(dt, returnT);
            raHumid.Update(dt, Psychrometrics.RelativeHumidity(returnT, returnW));
            // When the unit is stopped, the supply meters read return air.
            saThermo.Update(dt, IsOperating ? t : returnT);
            saHumid.Update(dt, Psychrometrics.RelativeHumidity(IsOperating ? t : returnT, IsOperating ? w : returnW));
            for (int i = 0; i < zones.Length; i++)
            {
                zoneThermo[i].Update(dt, zones[i].Temperature);
                zoneHumid[i].Update(dt, zones[i].RelativeHumidity);
                zoneRadiant[i].Update(dt, zones[i].MeanRadiantTemperature);
            }
        }
    }

    public interface ImmutableFanCoilUnit
    {
        FanCoilUnit.OperatingMode Mode { get; }
        ImmutableSensor ThermoMeter { get; }
        ImmutableSensor HumidityMeter { get; }
        WaterCoil Coil { get; }
        ImmutableAccumulator FanElectricMeter { get; }
    }

    /// <summary>A fan coil unit recirculating its room's air through one coil, fed by the network of its mode.</summary>
    [Serializable]
    public class FanCoilUnit : ImmutableFanCoilUnit
    {
        public enum OperatingMode { ShutOff, Blow, Cooling, Heating }

        private const double AIR_FLOW = 0.15;           // [m³/s]
        private const double FAN_POWER = 0.08;          // [kW]
        private const double COIL = 0.5;                // conductance [kW/K]

        private Zone zone;
        private Sensor thermo = new Sensor(50, 1, 24), humid = new Sensor(50, 1, 50);
        private Accumulator fanMeter = new Accumulator(3600, 1, 1);

        public OperatingMode Mode { get; internal set; }
        public ImmutableSensor ThermoMeter { get { return thermo; } }
        public ImmutableSensor HumidityMeter { get { return humid; } }
        public WaterCoil Coil { get; private set; }
        public ImmutableAccumulator FanElectricMeter { get { return fanMeter; } }

        public FanCoilUnit(Zone zone)
        {
            this.zone = zone;
            Coil = new WaterCoil(COIL);
        }

        /// <summary>One step, with the water of coil slot 'coil' of the network its mode uses.</summary>
        internal void Update(Building building, int floor, int coil)
        {
            // A running fan coil always moves its fixed flow; only ShutOff stops it.
            double airFlow = Mode == OperatingMode.ShutOff ? 0 : AIR_FLOW * Psychrometrics.AIR_DENSITY;
            double t = zone.Temperature, w = zone.HumidityRatio;
            // Only Heating draws hot water; Blow and ShutOff get no water flow, so the coil just
            // passes the room air through.
            WaterFlowNetwork network = Mode == OperatingMode.Heating ? building.HeatSourceSystem.HotWaterNetwork : building.HeatSourceSystem.ChilledWaterNetwork;
            bool water = Mode == OperatingMode.Cooling || Mode == OperatingMode.Heating;
            Coil.Update(ref t, ref w, airFlow, network.SupplyHeaderTemperature, water ? network.GetWaterFlow(floor, coil) : 0);
            double fanPower = airFlow > 0 ? FAN_POWER : 0;
            // The fan's heat warms the supplied air in every running mode, including Blow.
            if (airFlow > 0) t += fanPower / (airFlow * Psychrometrics.AIR_SPECIFIC_HEAT);
            // The zone receives recirculated air only; its OutdoorAirFlow is not touched here.
            zone.SupplyAirFlow = airFlow;
            zone.SupplyAirTemperature = t;
            zone.SupplyAirHumidityRatio = w;
            fanMeter.Update(building.TimeStep, fanPower);
            thermo.Update(building.TimeStep, zone.Temperature);
            humid.Update(building.TimeStep, zone.RelativeHumidity);
        }
    }

    /// <summary>The air side: AHUs[floor][unit] (5 on floor 0, 4 above), FCUs[floor][0 EV hall, 1 WC], CO₂ meters a floor.</summary>
    [Serializable]
    public class AirConditioningSystem
    {
        /// <summary>
        /// Seven floors; the inner lengths follow HeatLoadSystem.AHUZones, so each AHU owns one
        /// floor-and-unit zone array.
        /// </summary>
        private AirHandlingUnit[][] ahus = new AirHandlingUnit[7][];
        private FanCoilUnit[][] fcus = new FanCoilUnit[7][];
        private Sensor[][] co2Meters = new Sensor[7][];
        private HeatLoadSystem heatLoad;

        public ImmutableAirHandlingUnit[][] AHUs { get { return ahus; } }
        public ImmutableFanCoilUnit[][] FCUs { get { return fcus; } }
        /// <summary>[floor][0]: the north zones (AHUs 0-1), [floor][1]: the others [ppm].</summary>
        public ImmutableSensor[][] CO2Meters { get { return co2Meters; } }

        public AirConditioningSystem(HeatLoadSystem heatLoad)
        {
            this.heatLoad = heatLoad;
            for (int f = 0; f < 7; f++)
            {
                ahus[f] = new AirHandlingUnit[heatLoad.AHUZones[f].Length];
                for (int a = 0; a < ahus[f].Length; a++)
                    ahus[f][a] = new AirHandlingUnit(heatLoad.AHUZones[f][a]);
                fcus[f] = new[] { new FanCoilUnit(heatLoad.FCUZones[f][0]), new FanCoilUnit(heatLoad.FCUZones[f][1]) };
                // Both CO₂ meters start at 400 ppm.
                co2Meters[f] = new[] { new Sensor(50, 0, 400), new Sensor(50, 0, 400) };
            }
        }

        /// <summary>
        /// The setters index [floor][unit] directly, so an index out of range throws.
        /// </summary>
        public void SetRotationRatio(int floor, int ahu, double ratio) { ahus[floor][ahu].SetRotationRatio(ratio); }
        public void SetOADamperOpeningRate(int floor, int ahu, double rate) { ahus[floor][ahu].SetOADamperOpeningRate(rate); }
        public void Humidify(int floor, int ahu, bool on) { ahus[floor][ahu].Humidify = on; }
        public void RecoverHeat(int floor, int ahu, bool recover) { ahus[floor][ahu].RecoverHeat(recover); }
        public void SetOperatingMode(int floor, int ahu, bool isCooling) { ahus[floor][ahu].IsCoolingMode = isCooling; }
        public void ShutOffAHU(int floor, int ahu) { ahus[floor][ahu].IsOperating = false; }
        public void MoveAHU(int floor, int ahu) { ahus[floor][ahu].IsOperating = true; }
        public void SetVAVOpeningRate(int floor, int ahu, int vav, double rate) { ahus[floor][ahu].SetVAVOpeningRate(vav, rate); }
        public void SetFCUMode(int floor, int fcu, FanCoilUnit.OperatingMode mode) { fcus[floor][fcu].Mode = mode; }

        public void Update(Building building)
        {
            for (int f = 0; f < 7; f++)
            {
                for (int a = 0; a < ahus[f].Length; a++) ahus[f][a].Update(building, f, a);
                // The FCUs' coils are slots 5 and 6 of floor 0's network branch, 4 and 5 above.
                int slot = f == 0 ? 5 : 4;
                fcus[f][0].Update(building, f, slot);
                fcus[f][1].Update(building, f, slot + 1);

                double north = 0, others = 0;
                int nNorth = 0, nOthers = 0;
                // AHUs 0 and 1 feed the north meter, and the rest, including floor 0's hall unit,
                // feed the other; each meter reads the plain mean over its zones.
                for (int a = 0; a < heatLoad.AHUZones[f].Length; a++)
                    foreach (Zone z in heatLoad.AHUZones[f][a])
                    {
                        if (a < 2) { north += z.CO2Concentration; nNorth++; }
                        else { others += z.CO2Concentration; nOthers++; }
                    }
                co2Meters[f][0].Update(building.TimeStep, north / nNorth);
                co2Meters[f][1].Update(building.TimeStep, others / nOthers);
            }
        }
    }
}
