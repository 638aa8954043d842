/*
 * Publishes per-occupant data for one building floor as a BACnet device. Each instance covers one
 * Info kind. It builds a device with 200 input objects whose type matches that kind. On each
 * UpdateMeasuredVariables call it picks the floor's tenants from the building and writes one value
 * per occupant into consecutive objects. Both constructors build the device from the kind, floor
 * and ID, so serialization stores only those three values.
 */
using System;
using System.Runtime.Serialization;

using BaCSharp;
using System.IO.BACnet;
using Shizuku.Models;


namespace Shizuku.Controllers {

    [Serializable]
    public class OccupantsController : AbstractShizukuController, ImmutableOccupantsController, ISerializable {

        /// <summary>
        /// Numbering starts at 1, so the kind adds 1 to 5 as the last digit of the device ID.
        /// </summary>
        public enum Info {
            Clo = 1,
            Comfort,
            Stay,
            StayZone,
            Dissatisfied
        }
        
        public uint FloorNumber { get; private set; }

        /// <summary>
        /// Chooses the object type, the device name suffix and which occupant property gets
        /// published.
        /// </summary>
        private Info info;

        public OccupantsController(uint buildingID, BuildingController bCntrl, uint floorNumber, Info info) {
            this.FloorNumber = floorNumber;
            this.info = info;
            // For example, building 1, floor 0, Clo gives 100000 + 7000 + 100 + 1 = 107101. IDs
            // stay distinct while kinds stay below 100 and floors stay few enough not to reach
            // the next building's range.
            this.DeviceID = buildingID * 100000 + 7000 + (FloorNumber + 1) * 100 + (uint)(info);
            // The floor and kind must be set before this call, because the device name and the
            // object types are derived from them.
            this.makeDeviceObject();
        }

        private void makeDeviceObject() {
            string name;
            switch (info) {
                case Info.Clo:
                    name = "(Clo Value)";
                    break;
                case Info.Comfort:
                    name = "(Thermal Sensation)";
                    break;
                case Info.Stay:
                    name = "(Stay at Desk)";
                    break;
                case Info.StayZone:
                    name = "(Stay Zone Number)";
                    break;
                // Covers Dissatisfied and any other value of the enum.
                default:
                    name = "(Dissatisfied)";
                    break;
            }
            // The floor is shown one-based, so FloorNumber 0 appears as "1F".
            dObject = new DeviceObject(this.DeviceID, "Occupants Controller-" + (FloorNumber + 1) + "F " + name, "Occupants Controller-" + (FloorNumber + 1) + "F " + name, true);
            // Objects are numbered 1 to 200 whatever the floor's real occupant count, and every
            // object starts at 0 or false until the first update.
            for (int num = 1; num <= 200; num++) {
                // Both yes/no kinds share BinaryInput. StayZone uses int values, and Clo and
                // Comfort use double.
                if (info == Info.Stay || info == Info.Dissatisfied)
                    dObject.AddBacnetObject(new BinaryInput(num, "Occupancy " + num + " " + name, "Occupancy " + num + " " + name, false));
                else if (info == Info.StayZone)
                    dObject.AddBacnetObject(new AnalogInput<int>(num, "Occupancy " + num + " " + name, "Occupancy " + num + " " + name, 0, BacnetUnitsId.UNITS_NO_UNITS));
                else
                    dObject.AddBacnetObject(new AnalogInput<double>(num, "Occupancy " + num + " " + name, "Occupancy " + num + " " + name, 0.0, BacnetUnitsId.UNITS_NO_UNITS));
            }
        }

        public override void UpdateMeasuredVariables(Building building) {
            base.UpdateMeasuredVariables(building);
            ImmutableTenant[] tenants;
            // Fixes which tenant slots belong to each floor: floors 0, 1 and 5 have two tenants,
            // floor 4 has three, and floors 2 and 3 have one each.
            switch (FloorNumber) {
                case 0:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[0], building.Tenants.Tenants[1] };
                    break;
                case 1:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[2], building.Tenants.Tenants[3] };
                    break;
                case 2:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[4] };
                    break;
                case 3:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[5] };
                    break;
                case 4:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[6], building.Tenants.Tenants[7], building.Tenants.Tenants[8] };
                    break;
                case 5:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[9], building.Tenants.Tenants[10] };
                    break;
                // Every floor number from 6 upward gets tenant 11.
                default:
                    tenants = new ImmutableTenant[] { building.Tenants.Tenants[11] };
                    break;
            }
            // This counter is shared across all tenants of the floor, so the second tenant's
            // occupants follow the first's. For example, if the first tenant has 3 occupants, the
            // next tenant starts at 4.
            int index = 1;

            // Each cast must match the type that makeDeviceObject created for the same kind.
            switch (info) {
                case Info.Clo:
                    for (int i = 0; i < tenants.Length; i++) {
                        for (int j = 0; j < tenants[i].Occupants.Length; j++) {
                            ImmutableOccupant oc = tenants[i].Occupants[j];
                            ((AnalogInput<double>)dObject.ObjectsList[index]).m_PROP_PRESENT_VALUE = oc.CloValue;
                            index++;
                        }
                    }
                    break;
                case Info.Comfort:
                    for (int i = 0; i < tenants.Length; i++) {
                        for (int j = 0; j < tenants[i].Occupants.Length; j++) {
                            ImmutableOccupant oc = tenants[i].Occupants[j];
                            ((AnalogInput<double>)dObject.ObjectsList[index]).m_PROP_PRESENT_VALUE = oc.ThermalSensation;
                            index++;
                        }
                    }
                    break;
                case Info.Stay:
                    for (int i = 0; i < tenants.Length; i++)
                    {
                        for (int j = 0; j < tenants[i].Occupants.Length; j++)
                        {
                            // Writes 1 when the occupant's current zone equals their desk zone,
                            // otherwise 0.
                            ImmutableOccupant oc = tenants[i].Occupants[j];
                            ((BinaryInput)dObject.ObjectsList[index]).m_PROP_PRESENT_VALUE = oc.DeskZone.Equals(oc.CurrentZone) ? 1u : 0u;
                            index++;
                        }
                    }
                    break;
                case Info.StayZone:
                    for (int i = 0; i < tenants.Length; i++)
                    {
                        for (int j = 0; j < tenants[i].Occupants.Length; j++)
                        {
                            ImmutableOccupant oc = tenants[i].Occupants[j];
                            ((AnalogInput<int>)dObject.ObjectsList[index]).m_PROP_PRESENT_VALUE = oc.StayZoneNumber;
                            index++;
                        }
                    }
                    break;
                default:
                    for (int i = 0; i < tenants.Length; i++) {
                        for (int j = 0; j < tenants[i].Occupants.Length; j++) {
                            // Writes 1 only when the occupant's worker is in the office and the
                            // occupant is dissatisfied. Absent dissatisfied occupants report 0.
                            ImmutableOccupant oc = tenants[i].Occupants[j];
                            ((BinaryInput)dObject.ObjectsList[index]).m_PROP_PRESENT_VALUE = (oc.Worker.StayInOffice && oc.Dissatisfied) ? 1u : 0u;
                            index++;
                        }
                    }
                    break;
            }
        }


        // シリアライズ化させるコンストラクタと、メソッド
        protected OccupantsController(SerializationInfo info, StreamingContext context) {
            // The parameter named info shadows the field, so the field is reached through
            // this.info.
            this.info = (Info)info.GetUInt32("info");
            this.DeviceID = info.GetUInt32("DeviceID");
            this.FloorNumber = info.GetUInt32("FloorNumber");
            // The device is rebuilt rather than restored, so present values stay at their defaults
            // until the next update.
            this.makeDeviceObject();
        }

        /// <summary>
        /// Only the kind, device ID and floor are written. The device object and its values are
        /// not.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("info", (int)this.info);
            info.AddValue("DeviceID", this.DeviceID);
            info.AddValue("FloorNumber", this.FloorNumber);
        }
    }
}
