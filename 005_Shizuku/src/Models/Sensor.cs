using System;

namespace Shizuku.Models
{
    /// <summary>
    /// The class to represent the sensor.
    /// </summary>
    [Serializable]
    public class Sensor : ImmutableSensor
    {
        /// <summary>
        /// Get the time constant.
        /// </summary>
        // 時定数
        public double TimeConstant { get; private set; }

        /// <summary>
        /// Get the current sensed value.
        /// </summary>
        // 測定値
        public double Value
        { get { return Math.Round(val, Precision); } }

        /// <summary>
        /// Get the accuracy of the senosr.
        /// </summary>
        // 測定値の丸め方
        public int Precision { get; private set; }

        /// <summary>
        /// Get the name of the sensor.
        /// </summary>
        public string Name { get; private set; }

        // The current sensed value.
        private double val = 0.0;

        /// <summary>
        /// Create a new instance of the 'sensor'.
        /// </summary>
        /// <param name="tConstant">The time constant.</param>
        /// <param name="precision">The accuracy of the sensed value.</param>
        /// <param name="currentValue">The current value.</param>
        public Sensor(double tConstant, int precision, double currentValue)
        {
            TimeConstant = tConstant;
            // The unrounded value is kept and rounded to Precision only when Value is read, so
            // repeated updates do not build up rounding error.
            val = currentValue;
            Precision = precision;
        }

        /// <summary>
        /// Only this constructor sets Name; the other one leaves it null.
        /// </summary>
        public Sensor(string name, double tConstant, int precision, double currentValue)
        {
            Name = name;
            TimeConstant = tConstant;
            val = currentValue;
            Precision = precision;
        }

        /// <summary>
        /// Update sensor status.
        /// </summary>
        /// <param name="timeStep">The delta t of the calculation.</param>
        /// <param name="input">The object to sense.</param>
        public void Update(double timeStep, double input)
        {
            // Exact first-order lag toward an input held over the step. With time constant 50,
            // step 50, reading 20 and input 30, the value becomes 30 − 10·e⁻¹ ≈ 26.3.
            val = input - (input - val) * Math.Exp(-timeStep / TimeConstant);
        }

        /// <summary>
        /// Update sensor status with specific condition equation.
        /// </summary>
        /// <param name="timeStep">The delta t of the calculation.</param>
        /// <param name="a">The coefficient a of condition equation.</param>
        /// <param name="b">The coefficient b of condition equation.</param>
        /// <param name="t0">Initial temperature.</param>
        public void Update(double timeStep, double a, double b, double t0)
        {
            // Exact lag response to an input that decays from t0 toward a at rate b.
            // TimeConstant·b must not equal 1 or the division fails.
            double res = (Math.Exp((1.0 / TimeConstant - b) * timeStep) - 1.0)
                / (1.0 - TimeConstant * b) * (t0 - a);
            res += a * (Math.Exp(timeStep / TimeConstant) - 1.0) + val;
            val = res * Math.Exp(-timeStep / TimeConstant);
        }

    }
}
