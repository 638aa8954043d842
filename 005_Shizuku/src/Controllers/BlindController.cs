using System;

namespace Shizuku.Controllers
{
    /// <summary>
    /// A blind device of one floor: it has no objects and drives no model, it is only served.
    /// </summary>
    [Serializable]
    public class BlindController : AbstractShizukuController, ImmutableBlindController
    {
        public BlindController(int floorNumber, bool flag, uint buildingID)
        {
            // For example, building 1, floor 0 gives 106101 (flag true) and 106102.
            DeviceID = (uint)(buildingID * 100000 + 6000 + (floorNumber + 1) * 100 + (flag ? 1 : 2));
            dObject = new BaCSharp.DeviceObject(DeviceID, "Blind Controller-" + (floorNumber + 1) + "F", "Blind Controller-" + (floorNumber + 1) + "F", true);
        }
    }
}
