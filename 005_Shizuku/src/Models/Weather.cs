using System;

namespace Shizuku.Models
{
    /// <summary>Moist air at sea-level pressure.</summary>
    public static class Psychrometrics
    {
        public const double ATMOSPHERIC_PRESSURE = 101.325;    // [kPa]
        public const double AIR_DENSITY = 1.2;                 // [kg/m³]
        public const double AIR_SPECIFIC_HEAT = 1.006;         // [kJ/(kg K)]
        public const double LATENT_HEAT = 2501;                // [kJ/kg]

        /// <summary>Saturation vapour pressure [kPa] (Tetens).</summary>
        public static double SaturationPressure(double temperature)
        {
            return 0.61078 * Math.Exp(17.27 * temperature / (temperature + 237.3));
        }

        /// <summary>Relative humidity [%] of air at 'temperature' holding 'humidityRatio' [kg/kg].</summary>
        public static double RelativeHumidity(double temperature, double humidityRatio)
        {
            double pv = humidityRatio * ATMOSPHERIC_PRESSURE / (0.622 + humidityRatio);
            return Math.Min(100, 100 * pv / SaturationPressure(temperature));
        }

        /// <summary>Humidity ratio [kg/kg] of air at 'temperature' and relative humidity [%].</summary>
        public static double HumidityRatio(double temperature, double relativeHumidity)
        {
            double pv = relativeHumidity / 100 * SaturationPressure(temperature);
            return 0.622 * pv / (ATMOSPHERIC_PRESSURE - pv);
        }
    }

    /// <summary>
    /// The outdoor air of one place from its monthly normals: the mean dry-bulb follows the day of the
    /// year between mid-month values and swings daily as a cosine peaking at 14:00; the humidity ratio
    /// follows the monthly mean.
    /// </summary>
    public static class Weather
    {
        private static readonly double[] MEAN_TEMPERATURE = { 5.4, 6.1, 9.4, 14.3, 18.8, 21.9, 25.7, 26.9, 23.3, 18.0, 12.5, 7.7 };   // [°C]
        private static readonly double[] DAILY_RANGE = { 8.5, 8.0, 8.0, 8.0, 7.5, 6.0, 6.5, 7.0, 6.0, 7.0, 8.0, 8.5 };              // [K]
        private static readonly double[] HUMIDITY_RATIO = { 2.6, 2.8, 3.9, 6.1, 9.0, 12.6, 15.8, 16.6, 13.5, 8.8, 5.8, 3.5 };       // [g/kg]
        private const double PEAK_HOUR = 14;

        /// <summary>A monthly table read at 'time', linear between the middles of the months.</summary>
        private static double monthly(double[] table, DateTime time)
        {
            double month = time.Month - 1 + (time.Day - 1 + time.TimeOfDay.TotalDays) / DateTime.DaysInMonth(time.Year, time.Month) - 0.5;
            int m0 = (int)Math.Floor(month);
            double f = month - m0;
            return table[(m0 + 12) % 12] * (1 - f) + table[(m0 + 13) % 12] * f;
        }

        public static double Temperature(DateTime time)
        {
            double hour = time.TimeOfDay.TotalHours;
            return monthly(MEAN_TEMPERATURE, time) + monthly(DAILY_RANGE, time) / 2 * Math.Cos(2 * Math.PI * (hour - PEAK_HOUR) / 24);
        }

        /// <summary>[kg/kg]</summary>
        public static double HumidityRatio(DateTime time)
        {
            return monthly(HUMIDITY_RATIO, time) / 1000;
        }
    }

    /// <summary>The sun's position seen from the building.</summary>
    [Serializable]
    public class Sun
    {
        private const double LATITUDE = 35.68;          // [°]
        private const double LONGITUDE = 139.77;        // [°]
        private const double STANDARD_MERIDIAN = 135;   // of the time zone [°]

        /// <summary>Altitude above the horizon [rad].</summary>
        public double Altitude { get; private set; }

        /// <summary>Azimuth [rad]: 0 south, positive toward the west.</summary>
        public double Orientation { get; private set; }

        public void Update(DateTime time)
        {
            double day = time.DayOfYear;
            double declination = 23.45 * Math.PI / 180 * Math.Sin(2 * Math.PI * (284 + day) / 365);
            double b = 2 * Math.PI * (day - 81) / 364;
            double equationOfTime = 9.87 * Math.Sin(2 * b) - 7.53 * Math.Cos(b) - 1.5 * Math.Sin(b);   // [min]
            double solarHour = time.TimeOfDay.TotalHours + (4 * (LONGITUDE - STANDARD_MERIDIAN) + equationOfTime) / 60;
            double hourAngle = Math.PI / 12 * (solarHour - 12);
            double phi = LATITUDE * Math.PI / 180;

            double sinH = Math.Sin(phi) * Math.Sin(declination) + Math.Cos(phi) * Math.Cos(declination) * Math.Cos(hourAngle);
            Altitude = Math.Asin(sinH);
            double cosH = Math.Cos(Altitude);
            Orientation = Math.Atan2(Math.Cos(declination) * Math.Sin(hourAngle) / cosH,
                (sinH * Math.Sin(phi) - Math.Sin(declination)) / (cosH * Math.Cos(phi)));
        }

        /// <summary>Sunlight on a vertical façade facing 'azimuth' (0 south) [W/m²]: direct from a clear sky, and diffuse.</summary>
        public double VerticalIrradiance(double azimuth)
        {
            if (Altitude <= 0) return 0;
            double sinH = Math.Sin(Altitude);
            double directNormal = 1000 * Math.Pow(0.7, Math.Pow(1 / sinH, 0.678));
            double direct = directNormal * Math.Max(0, Math.Cos(Altitude) * Math.Cos(Orientation - azimuth));
            return direct + 0.5 * 0.15 * directNormal * sinH;
        }
    }
}
