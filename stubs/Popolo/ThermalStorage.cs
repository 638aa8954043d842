// Stand-in for the Popolo library (no registry serves it): a stratified water tank of fully mixed layers.
using System;

namespace Popolo.HVAC.ThermalStorage
{
    public interface ImmutableMultipleStratifiedWaterTank
    {
        double WaterVolume { get; }
    }

    /// <summary>
    /// A tank of stacked, fully mixed layers (layer 0 on top). The through-flow carries water from the
    /// inlet port to the outlet port layer by layer; a layer colder than the one below it sinks and
    /// mixes with it, so inlet water settles where its temperature belongs; heat conducts between
    /// layers and is lost through the walls to the ambient.
    /// </summary>
    [Serializable]
    public class MultipleStratifiedWaterTank : ImmutableMultipleStratifiedWaterTank
    {
        const double DENSITY = 1000;            // [kg/m³]
        const double SPECIFIC_HEAT = 4.186;     // [kJ/(kg K)]
        const double CONDUCTIVITY = 0.6e-3;     // water [kW/(m K)]

        readonly double[] temperatures;
        readonly double layerVolume, layerHeight, sectionArea, sideAreaOfLayer;

        public double WaterVolume { get; private set; }
        /// <summary>Wall heat loss [W/(m² K)].</summary>
        public double HeatLossCoefficient { get; set; }
        public double TimeStep { get; set; }
        public double AmbientTemperature { get; set; }

        public double LowerOutletTemperarture { get { return temperatures[temperatures.Length - 1]; } }
        public double UpperOutletTemperarture { get { return temperatures[0]; } }

        /// <summary>
        /// Water depth [m], section area [m²], the diameter [m] and height [m] of the inlet pipe (which
        /// this model does not need), and the number of layers.
        /// </summary>
        public MultipleStratifiedWaterTank(double waterDepth, double sectionalArea, double pipeDiameter, double pipeHeight, int layerNumber)
        {
            WaterVolume = waterDepth * sectionalArea;
            temperatures = new double[layerNumber];
            layerVolume = WaterVolume / layerNumber;
            layerHeight = waterDepth / layerNumber;
            sectionArea = sectionalArea;
            sideAreaOfLayer = 4 * Math.Sqrt(sectionalArea) * layerHeight;   // a square section
            TimeStep = 60;
        }

        public void InitializeTemperature(double temperature)
        {
            for (int i = 0; i < temperatures.Length; i++) temperatures[i] = temperature;
        }

        public double GetTemperature(int layer) { return temperatures[layer]; }

        /// <summary>
        /// One time step with water entering at the top and leaving at the bottom (isDownFlow), or the
        /// other way round; flow in m³/s.
        /// </summary>
        public void UpdateState(double inletTemperature, double flowRate, bool isDownFlow)
        {
            int n = temperatures.Length;
            // Advection, upwind, in sub-steps that move at most one layer's volume each.
            double moved = Math.Max(0, flowRate) * TimeStep / layerVolume;
            int steps = (int)Math.Ceiling(moved);
            for (int s = 0; s < steps; s++)
            {
                double f = moved / steps;
                double[] old = (double[])temperatures.Clone();
                for (int i = 0; i < n; i++)
                {
                    double upstream = isDownFlow ? (i == 0 ? inletTemperature : old[i - 1]) : (i == n - 1 ? inletTemperature : old[i + 1]);
                    temperatures[i] = old[i] + f * (upstream - old[i]);
                }
            }

            // Conduction between layers and loss through the walls (top and bottom included).
            double capacity = DENSITY * SPECIFIC_HEAT * layerVolume;    // [kJ/K]
            double between = CONDUCTIVITY * sectionArea / layerHeight;  // [kW/K]
            double[] t = (double[])temperatures.Clone();
            for (int i = 0; i < n; i++)
            {
                double area = sideAreaOfLayer + (i == 0 || i == n - 1 ? sectionArea : 0);
                double heat = -HeatLossCoefficient * 1e-3 * area * (t[i] - AmbientTemperature);
                if (0 < i) heat += between * (t[i - 1] - t[i]);
                if (i < n - 1) heat += between * (t[i + 1] - t[i]);
                temperatures[i] = t[i] + heat * TimeStep / capacity;
            }

            // Colder water above warmer water sinks: mix each unstable run of layers.
            for (bool mixed = true; mixed; )
            {
                mixed = false;
                for (int i = 0; i < n - 1; i++)
                {
                    if (temperatures[i] >= temperatures[i + 1] - 1e-9) continue;
                    int j = i + 1;
                    double sum = temperatures[i] + temperatures[j];
                    while (j + 1 < n && temperatures[j + 1] > sum / (j - i + 1)) sum += temperatures[++j];
                    for (int k = i; k <= j; k++) temperatures[k] = sum / (j - i + 1);
                    mixed = true;
                }
            }
        }
    }
}
