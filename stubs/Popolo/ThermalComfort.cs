// Stand-in for the Popolo library (no registry serves it): Fanger's PMV (ISO 7730) and its inverse.
using System;

namespace Popolo.HumanBody
{
    public static class ThermalComfort
    {
        /// <summary>
        /// Fanger's predicted mean vote (ISO 7730): air and mean radiant temperature [°C], relative
        /// humidity [%], air velocity [m/s], clothing [clo], metabolic rate [met], no external work.
        /// </summary>
        public static double GetPMV(double drybulbTemperature, double meanRadiantTemperature, double relativeHumidity, double airVelocity, double clothing, double metabolicRate)
        {
            double ta = drybulbTemperature, tr = meanRadiantTemperature;
            double pa = relativeHumidity * 10 * Math.Exp(16.6536 - 4030.183 / (ta + 235));   // water vapour pressure [Pa]
            double icl = 0.155 * clothing;                     // [m² K/W]
            double m = metabolicRate * 58.15;                  // [W/m²]
            double fcl = icl <= 0.078 ? 1 + 1.29 * icl : 1.05 + 0.645 * icl;
            double hcf = 12.1 * Math.Sqrt(airVelocity);
            double taa = ta + 273, tra = tr + 273;

            // Clothing surface temperature, by iteration.
            double p1 = icl * fcl, p2 = p1 * 3.96, p3 = p1 * 100, p4 = p1 * taa;
            double p5 = 308.7 - 0.028 * m + p2 * Math.Pow(tra / 100, 4);
            double xn = (taa + (35.5 - ta) / (3.5 * icl + 0.1)) / 100, xf = xn, hc = hcf;
            for (int i = 0; i < 150; i++)
            {
                xf = (xf + xn) / 2;
                hc = Math.Max(hcf, 2.38 * Math.Pow(Math.Abs(100 * xf - taa), 0.25));
                xn = (p5 + p4 * hc - p2 * Math.Pow(xf, 4)) / (100 + p3 * hc);
                if (Math.Abs(xn - xf) <= 0.00015) break;
            }
            double tcl = 100 * xn - 273;

            double hl1 = 3.05e-3 * (5733 - 6.99 * m - pa);                 // skin diffusion
            double hl2 = m > 58.15 ? 0.42 * (m - 58.15) : 0;                // sweating
            double hl3 = 1.7e-5 * m * (5867 - pa);                          // latent respiration
            double hl4 = 0.0014 * m * (34 - ta);                            // dry respiration
            double hl5 = 3.96 * fcl * (Math.Pow(xn, 4) - Math.Pow(tra / 100, 4));   // radiation
            double hl6 = fcl * hc * (tcl - ta);                             // convection
            double ts = 0.303 * Math.Exp(-0.036 * m) + 0.028;
            return ts * (m - hl1 - hl2 - hl3 - hl4 - hl5 - hl6);
        }

        /// <summary>
        /// The air temperature [°C] at which the PMV equals 'pmv' (PMV rises with the air temperature),
        /// found by bisection between -20 and 60 °C; NaN when none lies there.
        /// </summary>
        public static double GetDrybulbTemperature(double pmv, double meanRadiantTemperature, double relativeHumidity, double airVelocity, double clothing, double metabolicRate)
        {
            double low = -20, high = 60;
            Func<double, double> f = t => GetPMV(t, meanRadiantTemperature, relativeHumidity, airVelocity, clothing, metabolicRate) - pmv;
            if (!(f(low) <= 0 && 0 <= f(high))) return double.NaN;
            for (int i = 0; i < 60; i++)
            {
                double mid = (low + high) / 2;
                if (f(mid) < 0) low = mid;
                else high = mid;
            }
            return (low + high) / 2;
        }
    }
}
