using System;

namespace Shizuku.Models
{
    /// <summary>The simulated building and its clock.</summary>
    [Serializable]
    public class Building
    {
        /// <summary>Building number; its devices are ID * 100000 + block.</summary>
        public uint ID { get; private set; }

        /// <summary>Simulated seconds of one step.</summary>
        public double TimeStep { get; private set; }

        /// <summary>The simulated clock.</summary>
        public DateTime Now { get; private set; }

        public Building(uint id, double timeStep, DateTime start)
        {
            ID = id;
            TimeStep = timeStep;
            Now = start;
        }

        /// <summary>Advances the building by one step.</summary>
        public void Update()
        {
            Now = Now.AddSeconds(TimeStep);
        }
    }
}
