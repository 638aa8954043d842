using System;

namespace Shizuku.Models
{
    /// <summary>
    /// Implements a PID controller based on velocity-type algorithm.
    /// The output is calculated by sum of amount of operation at previous (DC), proportional term (P), integral term (I) and derivative term (D).
    /// </summary>
    [Serializable]
    public class PIDController : ImmutablePIDController
    {
        /// <summary>
        /// Gets the sampling time.
        /// </summary>
        public double TimeStep { get; private set; }

        /// <summary>
        /// Gets the proportional gain.
        /// </summary>
        public double ProportionalGain { get; set; }

        /// <summary>
        /// Gets the integral time.
        /// </summary>
        /// <remarks>Defaults to 0. (No integral.)</remarks>
        public double IntegralTime { get; set; }

        /// <summary>
        /// Gets the derivative time.
        /// </summary>
        /// <remarks>Defaults to 0. (No derivative.)</remarks>
        public double DerivativeTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether to increase output value as the measured value increases in terms of other PID parameter.
        /// </summary>
        public bool IsPositiveMode { get; private set; }

        /// <summary>
        /// Gets or sets the set point.
        /// </summary>
        public double SetPoint { get; set; }

        /// <summary>
        /// Gets the measured value.
        /// </summary>
        public double MeasuredValue { get; private set; }

        /// <summary>
        /// Gets the output.
        /// </summary>
        /// <remarks>Clamped between Math.Max(MinOutput, Math.Min(MaxOutput, value))</remarks>
        public double Output => Math.Max(MinOutput, Math.Min(MaxOutput, oValue));

        /// <summary>
        /// Gets a value indicating whether kick preventive (PI-D type controlling) is enabled.
        /// </summary>
        public bool PreventKick { get; private set; } = false;

        /// <summary>
        /// Gets or sets maximum output value.
        /// </summary>
        /// <remarks>Defaults to Infinity.</remarks>
        public double MaxOutput { get; set; } = double.PositiveInfinity;

        /// <summary>
        /// Gets or sets minimum output value.
        /// </summary>
        /// <remarks>Defaults to -Infinity.</remarks>
        public double MinOutput { get; set; } = double.NegativeInfinity;

        /// <summary>
        /// Initializes a new instance of the <see cref="PIDController"/> class.
        /// </summary>
        /// <param name="timeStep">The sampling time.</param>
        /// <param name="setPoint">The set point.</param>
        /// <param name="preventKick">if set to <c>true</c> [prevent kick].</param>
        /// <param name="isPositiveMode">if set to <c>true</c>, increase output value as the measured value increases in terms of other PID parameter.</param>
        /// <param name="proportionalGain">The proportional gain.</param>
        /// <param name="integralTime">The integral time.</param>
        /// <param name="derivativeTime">The derivative time.</param>
        public PIDController(double timeStep, double setPoint, bool preventKick, bool isPositiveMode = true, double proportionalGain = 1.0, double integralTime = 0, double derivativeTime = 0)
        {
            this.TimeStep = timeStep;
            this.SetPoint = setPoint;
            this.PreventKick = preventKick;

            this.ProportionalGain = proportionalGain;
            this.IntegralTime = integralTime;
            this.DerivativeTime = derivativeTime;

            this.Initialize(setPoint, isPositiveMode);
        }

        /// <summary>
        /// Initializes the specified set point.
        /// </summary>
        /// <param name="setPoint">The set point.</param>
        /// <param name="isPositiveMode">if set to <c>true</c>, increase output value as the measured value increases in terms of other PID parameter.</param>
        public void Initialize(double setPoint, bool isPositiveMode)
        {
            this.IsPositiveMode = isPositiveMode;
            this.SetPoint       = setPoint;

            // oValue is the unclamped running sum; Output clamps only what is read.
            this.oValue = 0.0;
            // Seeding y1 and y2 with the set point makes the first kick-free step treat the set
            // point as the previous measurement.
            this.y2     = this.y1 = setPoint;
            this.e2     = this.e1 = 0.0;
        }

        /// <summary>
        /// Updates the output by specified measured value.
        /// </summary>
        /// <param name="measuredValue">The measured value.</param>
        public void Update(double measuredValue)
        {
            double p, i, d;

            this.MeasuredValue = measuredValue;

            if (this.PreventKick)
            {
                // The proportional and derivative terms use only measured values, so a set-point
                // change moves the output through the integral term alone. With a fixed set point,
                // p equals error - e1 as in the other branch.
                p = this.y1 - measuredValue;
                // Trapezoidal integral of the errors (SetPoint - measuredValue) and (SetPoint -
                // y1). For example, TimeStep 60, IntegralTime 600, SetPoint 26, y1 28, measured 27
                // give 0.1 * 0.5 * (52 - 55) = -0.15. A non-positive IntegralTime gives no
                // integral and avoids dividing by zero.
                i = (0.0 < this.IntegralTime) ? this.TimeStep / this.IntegralTime * 0.5 * (2.0 * this.SetPoint - measuredValue - this.y1) : 0.0;
                // The derivative term divides by TimeStep, so TimeStep must be non-zero whenever
                // DerivativeTime is positive.
                d = (0.0 < this.DerivativeTime) ? this.DerivativeTime / this.TimeStep * (2.0 * this.y1 - measuredValue - this.y2) : 0.0;

                // The increment is added when IsPositiveMode is true, so a measured value below
                // the set point raises the output; false reverses the sign.
                if (this.IsPositiveMode) this.oValue += this.ProportionalGain * (p + i + d);
                else this.oValue -= this.ProportionalGain * (p + i + d);

                // History shifts only after the terms above have read y1 and y2.
                this.y2 = this.y1;
                this.y1 = measuredValue;
            }
            else
            {
                var error = this.SetPoint - measuredValue;
                p = error - this.e1;
                i = (0.0 < this.IntegralTime) ? this.TimeStep / this.IntegralTime * 0.5 * (error + this.e1) : 0.0;
                d = (0.0 < this.DerivativeTime) ? this.DerivativeTime / this.TimeStep * (error - 2.0 * this.e1 + this.e2) : 0.0;

                if (this.IsPositiveMode) this.oValue += this.ProportionalGain * (p + i + d);
                else this.oValue -= this.ProportionalGain * (p + i + d);

                this.e2 = this.e1;
                this.e1 = error;
            }
        }

        /// <summary>
        /// These fields are not serialized, so a deserialized instance holds zeros here until
        /// Initialize is called.
        /// </summary>
        [NonSerialized] private double y1;
        [NonSerialized] private double y2;
        [NonSerialized] private double e1;
        [NonSerialized] private double e2;
        [NonSerialized] private double oValue;
    }
}
