using System;

namespace Shizuku.Models
{
    /// <summary>
    /// One room air node: conduction to outdoor, sunlight through its façade, lights and equipment in
    /// office hours, occupants, and the air its VAV or fan coil supplies; a moisture and a CO₂
    /// balance; a mean radiant temperature that lags between the air and outdoor.
    /// </summary>
    [Serializable]
    public class Zone
    {
        private const double CAPACITY_PER_AREA = 26;            // air and furnishings [kJ/(K m²)]
        private const double MOISTURE_BUFFER = 5;               // furnishings' moisture, as times the air's
        private const double CEILING_HEIGHT = 2.7;              // [m]
        private const double INFILTRATION = 0.2;                // air changes an hour
        private const double WINDOW_SOLAR_GAIN = 0.4;           // share of the sunlight on the glass let in
        private const double OFFICE_HEAT = 15e-3, STANDBY_HEAT = 2e-3;   // lights and equipment [kW/m²]
        private const int OFFICE_START = 8, OFFICE_END = 19;    // weekday hours of the office
        private const double OUTDOOR_CO2 = 400;                 // [ppm]
        private const double RADIANT_TIME_CONSTANT = 3600;      // [s]
        private const double RADIANT_OUTDOOR_SHARE = 0.2;       // of the outdoor temperature in the surfaces'

        private double volume, conductance, windowArea, azimuth;

        /// <summary>Floor area [m²].</summary>
        public double Area { get; private set; }

        public double Temperature { get; private set; } = 24;
        public double HumidityRatio { get; private set; } = 0.009;
        public double MeanRadiantTemperature { get; private set; } = 24;
        public double CO2Concentration { get; private set; } = OUTDOOR_CO2;
        public double RelativeHumidity { get { return Psychrometrics.RelativeHumidity(Temperature, HumidityRatio); } }

        /// <summary>Air supplied to the zone this step [kg/s], with its state; OutdoorAirFlow the fresh part of it.</summary>
        public double SupplyAirFlow, SupplyAirTemperature, SupplyAirHumidityRatio, OutdoorAirFlow;
        /// <summary>What the occupants present give off: sensible heat [kW], moisture [kg/s], CO₂ [m³/s].</summary>
        public double OccupantHeat, OccupantMoisture, OccupantCO2;

        /// <param name="area">Floor area [m²].</param>
        /// <param name="conductance">To outdoor, walls and glass [kW/K].</param>
        /// <param name="windowArea">[m²]</param>
        /// <param name="azimuth">Where the façade faces, 0 south, π north [rad].</param>
        public Zone(double area, double conductance, double windowArea, double azimuth)
        {
            Area = area;
            volume = area * CEILING_HEIGHT;
            this.conductance = conductance;
            this.windowArea = windowArea;
            this.azimuth = azimuth;
        }

        public void Update(double timeStep, DateTime now, double outdoorTemperature, double outdoorHumidityRatio, Sun sun)
        {
            bool office = now.DayOfWeek != DayOfWeek.Saturday && now.DayOfWeek != DayOfWeek.Sunday && OFFICE_START <= now.Hour && now.Hour < OFFICE_END;
            double infiltration = Psychrometrics.AIR_DENSITY * volume * INFILTRATION / 3600;   // [kg/s]
            double ua = conductance + infiltration * Psychrometrics.AIR_SPECIFIC_HEAT;
            double heat = (office ? OFFICE_HEAT : STANDBY_HEAT) * Area + OccupantHeat
                + WINDOW_SOLAR_GAIN * windowArea * sun.VerticalIrradiance(azimuth) / 1000;
            double supply = SupplyAirFlow * Psychrometrics.AIR_SPECIFIC_HEAT;
            double capacity = CAPACITY_PER_AREA * Area / timeStep;
            Temperature = (capacity * Temperature + ua * outdoorTemperature + heat + supply * SupplyAirTemperature) / (capacity + ua + supply);

            double mass = MOISTURE_BUFFER * Psychrometrics.AIR_DENSITY * volume / timeStep;
            HumidityRatio = (mass * HumidityRatio + infiltration * outdoorHumidityRatio + SupplyAirFlow * SupplyAirHumidityRatio + OccupantMoisture)
                / (mass + infiltration + SupplyAirFlow);

            double fresh = (OutdoorAirFlow + infiltration) / Psychrometrics.AIR_DENSITY;      // [m³/s]
            CO2Concentration = (volume / timeStep * CO2Concentration + fresh * OUTDOOR_CO2 + OccupantCO2 * 1e6) / (volume / timeStep + fresh);

            double radiant = Temperature + RADIANT_OUTDOOR_SHARE * (outdoorTemperature - Temperature);
            MeanRadiantTemperature = radiant + (MeanRadiantTemperature - radiant) * Math.Exp(-timeStep / RADIANT_TIME_CONSTANT);
        }
    }

    /// <summary>The sun and the zones: AHUZones[floor][ahu][vav] and FCUZones[floor][0 EV hall, 1 WC].</summary>
    [Serializable]
    public class HeatLoadSystem
    {
        private const double OFFICE_ZONE_AREA = 50, HALL_AREA = 150, FCU_ZONE_AREA = 20;    // [m²]
        private const double OFFICE_ZONE_CONDUCTANCE = 0.035, HALL_CONDUCTANCE = 0.1, FCU_ZONE_CONDUCTANCE = 0.005;  // [kW/K]
        private const double OFFICE_ZONE_WINDOW = 10, HALL_WINDOW = 30;                      // [m²]
        public const int OFFICE_VAV_NUMBER = 4;

        public Sun Sun { get; private set; }
        public Zone[][][] AHUZones { get; private set; }
        public Zone[][] FCUZones { get; private set; }

        public HeatLoadSystem()
        {
            Sun = new Sun();
            AHUZones = new Zone[7][][];
            FCUZones = new Zone[7][];
            for (int f = 0; f < 7; f++)
            {
                // AHUs 0-1 serve the north side, 2-3 the south side, floor 0's AHU 4 the entrance hall.
                AHUZones[f] = new Zone[f == 0 ? 5 : 4][];
                for (int a = 0; a < AHUZones[f].Length; a++)
                {
                    AHUZones[f][a] = new Zone[a == 4 ? 1 : OFFICE_VAV_NUMBER];
                    for (int v = 0; v < AHUZones[f][a].Length; v++)
                        AHUZones[f][a][v] = a == 4 ? new Zone(HALL_AREA, HALL_CONDUCTANCE, HALL_WINDOW, 0)
                            : new Zone(OFFICE_ZONE_AREA, OFFICE_ZONE_CONDUCTANCE, OFFICE_ZONE_WINDOW, a < 2 ? Math.PI : 0);
                }
                FCUZones[f] = new[] { new Zone(FCU_ZONE_AREA, FCU_ZONE_CONDUCTANCE, 0, 0), new Zone(FCU_ZONE_AREA, FCU_ZONE_CONDUCTANCE, 0, 0) };
            }
        }

        public void Update(Building building)
        {
            Sun.Update(building.Now);
            foreach (Zone[][] floor in AHUZones)
                foreach (Zone[] zones in floor)
                    foreach (Zone z in zones) z.Update(building.TimeStep, building.Now, building.OutdoorTemperature, building.OutdoorHumidityRatio, Sun);
            foreach (Zone[] zones in FCUZones)
                foreach (Zone z in zones) z.Update(building.TimeStep, building.Now, building.OutdoorTemperature, building.OutdoorHumidityRatio, Sun);
        }
    }
}
