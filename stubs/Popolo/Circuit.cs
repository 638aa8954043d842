// Stand-in for the Popolo library (no registry serves it): a water circuit of nodes and branches —
// pipes, valves and centrifugal pumps — whose flows and pressures are solved so that every node balances.
using System;
using System.Collections.Generic;

namespace Popolo.HVAC.Circuit
{
    /// <summary>A junction of the circuit; its pressure [kPa] is set by the last solve.</summary>
    [Serializable]
    public class CircuitNode
    {
        public double Pressure { get; internal set; }
    }

    /// <summary>
    /// A branch between two nodes. Its flow [m³/s], positive from the first node to the second, is
    /// q = sign(y)·sqrt(|y| / R) with y = (pressure of the first node − of the second) + the head it
    /// adds, so that R·q² of pressure is lost along it.
    /// </summary>
    [Serializable]
    public abstract class CircuitBranch
    {
        public double VolumetricFlowRate { get; internal set; }

        /// <summary>The resistance R [kPa/(m³/s)²].</summary>
        internal abstract double FlowResistance { get; }

        /// <summary>The pressure the branch adds from the first node to the second [kPa].</summary>
        internal virtual double Head { get { return 0; } }

        /// <summary>False for a branch that carries nothing now (a stopped pump).</summary>
        internal virtual bool IsOpen { get { return true; } }
    }

    /// <summary>A pipe of fixed resistance: the given flow [m³/s] loses the given pressure [kPa].</summary>
    [Serializable]
    public class SimpleCircuitBranch : CircuitBranch
    {
        public double Resistance { get; set; }

        public SimpleCircuitBranch(double flowRate, double pressureDrop)
        {
            Resistance = pressureDrop / (flowRate * flowRate);
        }

        internal override double FlowResistance { get { return Resistance; } }
    }

    /// <summary>
    /// A valve: fully open, the given flow [m³/s] loses the given pressure [kPa]. As the lift closes,
    /// its flow coefficient falls along a blend of a linear and an equal-percentage characteristic
    /// (linearWeight the linear share; the range-ability is the ratio of the largest to the smallest
    /// controllable coefficient), and the resistance rises with its inverse square.
    /// </summary>
    [Serializable]
    public class Regulator : CircuitBranch
    {
        readonly double fullOpenResistance, rangeAbility, linearWeight;

        /// <summary>Opening, 0 (closed) to 1 (open); it starts closed.</summary>
        public double Lift { get; set; }

        /// <summary>True: at zero lift the valve shuts completely (infinite resistance).</summary>
        public bool IsTotallyClosable { get; set; }

        public Regulator(double flowRate, double pressureDrop, double rangeAbility, double linearWeight)
        {
            fullOpenResistance = pressureDrop / (flowRate * flowRate);
            this.rangeAbility = rangeAbility;
            this.linearWeight = linearWeight;
        }

        public double GetResistance()
        {
            if (IsTotallyClosable && Lift <= 0) return double.PositiveInfinity;
            double lift = Math.Max(0, Math.Min(1, Lift));
            if (double.IsNaN(Lift)) lift = Lift;
            double coefficient = linearWeight * lift + (1 - linearWeight) * Math.Pow(rangeAbility, lift - 1);
            return fullOpenResistance / (coefficient * coefficient);
        }

        internal override double FlowResistance { get { return GetResistance(); } }
    }

    public interface ImmutableCentrifugalPump
    {
        double VolumetricFlowRate { get; }
        bool IsShutOff { get; }
    }

    /// <summary>
    /// A centrifugal pump. Its head curve at full speed runs from the shut-off head (the first head)
    /// down to the design head at the design flow, H = h0 − (h0 − hd)·(q/qd)², and scales with the
    /// square of the rotation ratio. Electricity [kW] = flow [m³/s] × head [kPa] / efficiency.
    /// </summary>
    [Serializable]
    public class CentrifugalPump : CircuitBranch, ImmutableCentrifugalPump
    {
        public enum ControlMethod { Constant, ByRotationSpeed }

        const double EFFICIENCY = 0.65;

        readonly double shutOffHead, designHead, curveResistance;
        readonly ControlMethod controlMethod;
        double head;    // [kPa], at the last operating point

        public double DesignFlowRate { get; private set; }
        public double MinimumRotationRatio { get; set; }
        public double RotationRatio { get; set; }
        public bool IsShutOff { get; set; }

        /// <summary>
        /// (shut-off head [kPa], its flow, design head [kPa], design flow [m³/s], control, reserved):
        /// the first flow equals the design flow at every call and the last argument is 0; neither
        /// changes the curve.
        /// </summary>
        public CentrifugalPump(double maxHead, double maxHeadFlowRate, double designHead, double designFlowRate, ControlMethod controlMethod, double reserved)
        {
            shutOffHead = maxHead;
            this.designHead = designHead;
            DesignFlowRate = designFlowRate;
            curveResistance = (maxHead - designHead) / (designFlowRate * designFlowRate);
            this.controlMethod = controlMethod;
            RotationRatio = 1;
        }

        internal override double FlowResistance { get { return curveResistance; } }
        internal override double Head { get { return RotationRatio * RotationRatio * shutOffHead; } }
        internal override bool IsOpen { get { return !IsShutOff; } }

        /// <summary>Called by the network after a solve.</summary>
        internal void SetOperatingPoint(double flowRate)
        {
            VolumetricFlowRate = flowRate;
            head = Head - curveResistance * flowRate * Math.Abs(flowRate);
        }

        public void ShutOff()
        {
            IsShutOff = true;
            VolumetricFlowRate = 0;
            head = 0;
        }

        /// <summary>Runs the pump, outside any network, at the given flow [m³/s].</summary>
        public void UpdateState(double flowRate)
        {
            IsShutOff = false;
            SetOperatingPoint(flowRate);
        }

        /// <summary>
        /// Runs the pump, outside any network, at a speed ratio against the system its design point
        /// lies on: flow and head follow the affinity laws (flow ∝ ratio, head ∝ ratio²).
        /// </summary>
        public void UpdateStateWithRotationRatio(double rotationRatio)
        {
            IsShutOff = false;
            RotationRatio = rotationRatio;
            VolumetricFlowRate = DesignFlowRate * rotationRatio;
            head = designHead * rotationRatio * rotationRatio;
        }

        /// <summary>Electricity [kW]; 0 when shut off.</summary>
        public double GetElectricConsumption()
        {
            return IsShutOff ? 0 : Math.Max(0, VolumetricFlowRate * head) / EFFICIENCY;
        }
    }

    /// <summary>
    /// A circuit of nodes and branches. Solve finds the node pressures at which the flows into and out
    /// of every node balance, one node held at the base pressure (Newton's method with a backtracking
    /// line search).
    /// </summary>
    [Serializable]
    public class CircuitNetwork
    {
        const int MAX_ITERATIONS = 200;
        const double LINEAR_RANGE = 1e-6;   // [kPa] below which a branch's law is taken as linear

        readonly List<CircuitNode> nodes = new List<CircuitNode>();
        readonly List<CircuitBranch> branches = new List<CircuitBranch>();
        readonly List<CircuitNode> froms = new List<CircuitNode>(), tos = new List<CircuitNode>();
        CircuitNode baseNode;
        double basePressure;

        /// <summary>The largest flow imbalance [m³/s] a solved node may keep.</summary>
        public double ErrorTolerance { get; set; } = 1e-6;

        /// <summary>The largest pressure correction [kPa] of the last iteration of a solve.</summary>
        public double CollectionTolerance { get; set; } = 1e-6;

        public CircuitNode AddNode()
        {
            CircuitNode node = new CircuitNode();
            nodes.Add(node);
            return node;
        }

        public void SetBasePressure(CircuitNode node, double pressure)
        {
            baseNode = node;
            basePressure = pressure;
            foreach (CircuitNode n in nodes) n.Pressure = pressure;
        }

        public void ConnectNode(CircuitBranch branch, CircuitNode from, CircuitNode to)
        {
            branches.Add(branch);
            froms.Add(from);
            tos.Add(to);
        }

        public void ShutOff()
        {
            foreach (CircuitBranch b in branches) b.VolumetricFlowRate = 0;
        }

        /// <summary>Flow through a branch and its derivative by the pressure difference.</summary>
        static double flow(CircuitBranch b, double pressureDifference, out double derivative)
        {
            double y = pressureDifference + b.Head, r = b.FlowResistance;
            if (Math.Abs(y) < LINEAR_RANGE)
            {
                derivative = 1 / Math.Sqrt(r * LINEAR_RANGE);
                return y * derivative;
            }
            derivative = 0.5 / Math.Sqrt(r * Math.Abs(y));
            return Math.Sign(y) * Math.Sqrt(Math.Abs(y) / r);
        }

        /// <summary>Each node's net inflow, and (if wanted) its derivatives by the node pressures.</summary>
        double[] imbalance(double[] p, double[,] jacobian)
        {
            double[] r = new double[nodes.Count];
            for (int k = 0; k < branches.Count; k++)
            {
                if (!branches[k].IsOpen) continue;
                int i = nodes.IndexOf(froms[k]), j = nodes.IndexOf(tos[k]);
                double g, q = flow(branches[k], p[i] - p[j], out g);
                r[i] -= q;
                r[j] += q;
                if (jacobian == null) continue;
                jacobian[i, i] -= g; jacobian[i, j] += g;
                jacobian[j, i] += g; jacobian[j, j] -= g;
            }
            return r;
        }

        static double norm(double[] r, int skip)
        {
            double n = 0;
            for (int i = 0; i < r.Length; i++) if (i != skip) n = Math.Max(n, Math.Abs(r[i]));
            return n;
        }

        /// <summary>
        /// Solves the circuit; 'relaxation' (0..1) shortens a Newton step that does not reduce the
        /// imbalance. False when it does not converge: flows and pressures then stay as they were.
        /// </summary>
        public bool Solve(double relaxation)
        {
            int n = nodes.Count, b = nodes.IndexOf(baseNode);
            double[] p = new double[n];
            for (int i = 0; i < n; i++) p[i] = nodes[i].Pressure;
            p[b] = basePressure;

            bool converged = false;
            for (int iteration = 0; iteration < MAX_ITERATIONS && !converged; iteration++)
            {
                double[,] jacobian = new double[n, n];
                double[] r = imbalance(p, jacobian);
                // The base node's pressure is fixed: its equation becomes dp = 0.
                for (int i = 0; i < n; i++) { jacobian[b, i] = jacobian[i, b] = 0; }
                jacobian[b, b] = 1;
                r[b] = 0;
                double[] dp = solveLinear(jacobian, r);
                if (dp == null) return false;

                double before = norm(r, b), step = 1;
                double[] trial = new double[n];
                while (true)
                {
                    for (int i = 0; i < n; i++) trial[i] = p[i] - step * dp[i];
                    if (norm(imbalance(trial, null), b) <= before || step < 1e-8) break;
                    step *= relaxation;
                }
                Array.Copy(trial, p, n);
                converged = norm(imbalance(p, null), b) < ErrorTolerance && step * norm(dp, -1) < CollectionTolerance;
            }
            if (!converged) return false;

            for (int i = 0; i < n; i++) nodes[i].Pressure = p[i];
            for (int k = 0; k < branches.Count; k++)
            {
                double g, q = branches[k].IsOpen ? flow(branches[k], p[nodes.IndexOf(froms[k])] - p[nodes.IndexOf(tos[k])], out g) : 0;
                CentrifugalPump pump = branches[k] as CentrifugalPump;
                if (pump != null && pump.IsOpen) pump.SetOperatingPoint(q);
                else branches[k].VolumetricFlowRate = q;
            }
            return true;
        }

        /// <summary>Solves a·x = r by Gaussian elimination with partial pivoting; null if singular.</summary>
        static double[] solveLinear(double[,] a, double[] r)
        {
            int n = r.Length;
            double[,] m = (double[,])a.Clone();
            double[] x = (double[])r.Clone();
            for (int c = 0; c < n; c++)
            {
                int pivot = c;
                for (int i = c + 1; i < n; i++) if (Math.Abs(m[i, c]) > Math.Abs(m[pivot, c])) pivot = i;
                if (m[pivot, c] == 0 || double.IsNaN(m[pivot, c])) return null;
                for (int j = 0; j < n; j++) { double t = m[c, j]; m[c, j] = m[pivot, j]; m[pivot, j] = t; }
                { double t = x[c]; x[c] = x[pivot]; x[pivot] = t; }
                for (int i = c + 1; i < n; i++)
                {
                    double f = m[i, c] / m[c, c];
                    for (int j = c; j < n; j++) m[i, j] -= f * m[c, j];
                    x[i] -= f * x[c];
                }
            }
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = i + 1; j < n; j++) x[i] -= m[i, j] * x[j];
                x[i] /= m[i, i];
            }
            return x;
        }
    }
}
