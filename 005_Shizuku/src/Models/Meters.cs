using System;

namespace Shizuku.Models
{
    /// <summary>A sensor's reading.</summary>
    public interface ImmutableSensor
    {
        double Value { get; }
    }

    /// <summary>A PID loop seen from outside; no member is read through it.</summary>
    public interface ImmutablePIDController
    {
    }

    public interface ImmutableCalorimeter
    {
        /// <summary>Follows the first temperature of Update.</summary>
        ImmutableSensor ThermoMeter1 { get; }
        /// <summary>Follows the second temperature of Update.</summary>
        ImmutableSensor ThermoMeter2 { get; }
        /// <summary>[L/min]</summary>
        double FlowRate { get; }
        /// <summary>Heat flow [kW] = specific heat × flow / 60 × (t1 − t2).</summary>
        double InstantaneousValue { get; }
    }

    /// <summary>A water heat meter: a flow meter and two lagging thermometers.</summary>
    [Serializable]
    public class Calorimeter : ImmutableCalorimeter
    {
        private Sensor thermo1, thermo2;
        private double specificHeat;

        public ImmutableSensor ThermoMeter1 { get { return thermo1; } }
        public ImmutableSensor ThermoMeter2 { get { return thermo2; } }
        public double FlowRate { get; private set; }
        public double InstantaneousValue { get; private set; }

        /// <param name="timeConstant">The thermometers' time constant [s].</param>
        /// <param name="precision">Decimals of the thermometers' readings.</param>
        /// <param name="initialValue">The thermometers' first reading [°C].</param>
        /// <param name="specificHeat">[kJ/(kg K)]</param>
        public Calorimeter(double timeConstant, int precision, double initialValue, double specificHeat)
        {
            thermo1 = new Sensor(timeConstant, precision, initialValue);
            thermo2 = new Sensor(timeConstant, precision, initialValue);
            this.specificHeat = specificHeat;
        }

        /// <param name="flowRate">[L/min]</param>
        public void Update(double timeStep, double flowRate, double t1, double t2)
        {
            thermo1.Update(timeStep, t1);
            thermo2.Update(timeStep, t2);
            FlowRate = flowRate;
            InstantaneousValue = specificHeat * flowRate / 60 * (t1 - t2);
        }
    }

    public interface ImmutableAccumulator
    {
        /// <summary>The latest value [kW].</summary>
        double InstantaneousValue { get; }
        /// <summary>The sum since the start [kWh].</summary>
        double IntegratedValue { get; }
    }

    /// <summary>An energy meter: the latest power and its sum over time.</summary>
    [Serializable]
    public class Accumulator : ImmutableAccumulator
    {
        private double secondsPerUnit, multiplier;
        private int precision;
        private double value, sum;

        public double InstantaneousValue { get { return Math.Round(value, precision); } }
        public double IntegratedValue { get { return Math.Round(sum, precision); } }

        /// <param name="secondsPerUnit">3600: kW summed into kWh.</param>
        /// <param name="precision">Decimals of the readings.</param>
        /// <param name="multiplier">Scales what is summed.</param>
        public Accumulator(double secondsPerUnit, int precision, double multiplier)
        {
            this.secondsPerUnit = secondsPerUnit;
            this.precision = precision;
            this.multiplier = multiplier;
        }

        public void Update(double timeStep, double value)
        {
            this.value = value;
            sum += value * timeStep / secondsPerUnit * multiplier;
        }
    }
}
