using System.Collections.Generic;
using Shizuku.Models;

namespace Shizuku.Controllers
{
    /// <summary>
    /// Shizuku controller interface
    /// </summary>
    interface IShizukuController
    {
        /// <summary>
        /// Start service
        /// </summary>
        /// <param name="building">Building</param>
        /// <param name="portList">Port variable list</param>
        void StartService(Building building, ref Dictionary<uint, int> portList);
        /// <summary>
        /// Update Manipulated Variables
        /// </summary>
        /// <param name="building">Building</param>
        void UpdateManipulatedVariables(Building building);
        /// <summary>
        /// Update Measured Variables
        /// </summary>
        /// <param name="building">Building</param>
        void UpdateMeasuredVariables(Building building);
    }
}
