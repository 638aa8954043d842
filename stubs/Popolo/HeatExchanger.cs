// Stand-in for the Popolo library (no registry serves it): a counter-flow plate heat exchanger.
using System;

namespace Popolo.HVAC.HeatExchanger
{
    public interface ImmutablePlateHeatExchanger
    {
        double SupplyTemperature { get; }
    }

    /// <summary>
    /// A counter-flow plate heat exchanger whose conductance UA comes from one rated point; each
    /// update gives the heat from the effectiveness–NTU relation. Temperatures in °C, flows in kg/s.
    /// </summary>
    [Serializable]
    public class PlateHeatExchanger : ImmutablePlateHeatExchanger
    {
        const double SPECIFIC_HEAT = 4.186;   // [kJ/(kg K)]

        readonly double heatTransferCoefficient;  // UA [kW/K]

        public double HeatSourceInletTemperature { get; private set; }
        public double HeatSourceOutletTemperature { get; private set; }
        /// <summary>Load-side inlet.</summary>
        public double ReturnTemperature { get; private set; }
        /// <summary>Load-side outlet.</summary>
        public double SupplyTemperature { get; private set; }

        /// <summary>
        /// The rated point: heat [kW], heat-source inlet [°C] and flow [kg/s], load-side outlet
        /// (supply) [°C] and flow [kg/s].
        /// </summary>
        public PlateHeatExchanger(double heatTransfer, double heatSourceInletTemperature, double heatSourceFlowRate,
            double supplyTemperature, double supplyFlowRate)
        {
            double direction = supplyTemperature > heatSourceInletTemperature ? 1 : -1;   // 1: the load is cooled
            HeatSourceInletTemperature = heatSourceInletTemperature;
            HeatSourceOutletTemperature = heatSourceInletTemperature + direction * heatTransfer / (SPECIFIC_HEAT * heatSourceFlowRate);
            SupplyTemperature = supplyTemperature;
            ReturnTemperature = supplyTemperature + direction * heatTransfer / (SPECIFIC_HEAT * supplyFlowRate);

            double dt1 = Math.Abs(ReturnTemperature - HeatSourceOutletTemperature);
            double dt2 = Math.Abs(SupplyTemperature - HeatSourceInletTemperature);
            double lmtd = Math.Abs(dt1 - dt2) < 1e-9 ? dt1 : (dt1 - dt2) / Math.Log(dt1 / dt2);
            heatTransferCoefficient = heatTransfer / lmtd;
        }

        public void Update(double heatSourceInletTemperature, double loadInletTemperature, double heatSourceFlowRate, double loadFlowRate)
        {
            HeatSourceInletTemperature = heatSourceInletTemperature;
            ReturnTemperature = loadInletTemperature;
            double cs = SPECIFIC_HEAT * heatSourceFlowRate, cl = SPECIFIC_HEAT * loadFlowRate;
            double heat = 0;
            if (cs > 0 && cl > 0)
            {
                double cMin = Math.Min(cs, cl), cr = cMin / Math.Max(cs, cl), ntu = heatTransferCoefficient / cMin;
                double effectiveness = cr > 1 - 1e-9 ? ntu / (1 + ntu)
                    : (1 - Math.Exp(-ntu * (1 - cr))) / (1 - cr * Math.Exp(-ntu * (1 - cr)));
                heat = effectiveness * cMin * (heatSourceInletTemperature - loadInletTemperature);
            }
            HeatSourceOutletTemperature = cs > 0 ? heatSourceInletTemperature - heat / cs : heatSourceInletTemperature;
            SupplyTemperature = cl > 0 ? loadInletTemperature + heat / cl : loadInletTemperature;
        }
    }
}
