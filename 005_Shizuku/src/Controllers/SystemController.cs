/*
 * Publishes simulator-wide settings and results as a BACnet device with ten objects, numbered 0 to
 * 9 by the constructor in the same order as obj_Indices. UpdateManipulatedVariables copies the
 * client-writable acceleration rate and speed-control flag from the device into properties.
 * UpdateMeasuredVariables pushes occupant counts and reduction rates from properties into input
 * objects. Both hold a lock on the device object while touching its list. MakeBackup has no
 * backing field and reads or writes its binary output directly.
 */
using System;
using System.IO.BACnet;
using Shizuku.Models;

namespace Shizuku.Controllers
{
    [Serializable]
    public class SystemController : AbstractShizukuController
    {
        /// <summary>
        /// Each value, cast to int, indexes ObjectsList, and its position matches the instance
        /// number the constructor gives that object; reordering either side makes the casts read
        /// the wrong object or fail.
        /// </summary>
        private enum obj_Indices
        {
            obj_accRate,
            obj_styOccs,
            obj_dssOccs,
            obj_ctrlSpd,
            obj_e2r2,
            obj_err,
            obj_drr,
            obj_makeBackup,
            obj_err_inst,
            obj_drr_inst
        }

        /// <summary>
        /// Accerleratiion rate.
        /// </summary>
        public uint AccerarationRate { get; private set; }

        /// <summary>
        /// Number of stay occupants.
        /// </summary>
        public uint StayNumber { get; set; }

        /// <summary>
        /// Number of dissatisfied occupants.
        /// </summary>
        public uint DissatisfiedNumber { get; set; }

        /// <summary>
        /// Control the calculation speed.
        /// </summary>
        public bool ControlCalcSpeed { get; private set; }

        /// <summary>
        /// Effective energy-reduction rate
        /// </summary>
        public double EffectiveEnergyReductionRate
        {
            get
            {
                // Nonzero only when both averaged rates share a sign, and it carries the
                // dissatisfied rate's sign: 0.5 and 0.2 give 1 × 0.1 = 0.1, -0.5 and 0.2 give -1 ×
                // max(0, -0.1) = 0, -0.5 and -0.2 give -1 × 0.1 = -0.1.
                return Math.Sign(DissatisfiedOccupantReductionRate) * Math.Max(0, this.DissatisfiedOccupantReductionRate * EnergyReductionRate);
            }
        }

        /// <summary>
        /// Energy-reduction rate avaraged over time.
        /// </summary>
        public double EnergyReductionRate { get; set; }

        /// <summary>
        /// Dissatisfied occupant-reduction rate averaged over time.
        /// </summary>
        public double DissatisfiedOccupantReductionRate { get; set; }

        /// <summary>
        /// Energy-reduction rate (instantaneous value).
        /// </summary>
        public double EnergyReductionRate_Instantaneous { get; set; }

        /// <summary>
        /// Dissatisfied occupant-reduction rate (instantaneous value).
        /// </summary>
        public double DissatisfiedOccupantReductionRate_Instantaneous { get; set; }

        /// <summary>
        /// Backed by binary output 7: a present value of 1 reads as true and any other value as
        /// false, and setting writes 1 or 0.
        /// </summary>
        public bool MakeBackup
        {
            get
            {
                return ((BaCSharp.BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_makeBackup]).m_PROP_PRESENT_VALUE == 1;
            }

            set
            {
                ((BaCSharp.BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_makeBackup]).m_PROP_PRESENT_VALUE = value ? (uint)1 : 0;
            }
        }

        /// <summary>
        /// Sets AccerarationRate directly from accRate, but the device objects hold the starting
        /// values for the acceleration rate and speed flag, and later updates reread those objects.
        /// </summary>
        public SystemController(uint buildingID, uint accRate, bool ctrlSpd)
        {
            AccerarationRate = accRate;

            // For example, buildingID 3 gives device ID 399999.
            DeviceID = buildingID * 100000 + 99999;
            dObject = new BaCSharp.DeviceObject(DeviceID, "Emulator System controller", "Emulator System controller", true);
            // Instance numbers 0 to 9 must follow the obj_Indices order, since the update methods
            // find objects by that index. Objects 0, 3 and 7 are outputs that clients may write,
            // and the rest are inputs.
            dObject.AddBacnetObject(new BaCSharp.AnalogOutput<uint>(0, "AccerarationRate", "AccerarationRate", accRate, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<uint>(1, "Stay Number", "Stay Number", 0, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<uint>(2, "Dissatisfied Number", "Dissatisfied Number", 0, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new BaCSharp.BinaryOutput(3, "Control calculation speed or not", "Control calculation speed or not", ctrlSpd));

            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(4, "Effective Energy Reduction Rate", "Effective Energy Reduction Rate", 0, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(5, "Energy Reduction Rate", "Energy Reduction Rate", 0, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(6, "Dissatisfied Occupant Reduction Rate", "Dissatisfied Occupant Reduction Rate", 0, BacnetUnitsId.UNITS_NO_UNITS));

            dObject.AddBacnetObject(new BaCSharp.BinaryOutput(7, "Flag of making backup data", "Flag of making backup data", false));

            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(8, "Energy Reduction Rate (instantaneous value)", "Energy Reduction Rate (instantaneous value)", 0, BacnetUnitsId.UNITS_NO_UNITS));
            dObject.AddBacnetObject(new BaCSharp.AnalogInput<double>(9, "Dissatisfied Occupant Reduction Rate (instantaneous value)", "Dissatisfied Occupant Reduction Rate (instantaneous value)", 0, BacnetUnitsId.UNITS_NO_UNITS));
        }

        /// <summary>
        /// Runs the base update first, then reads the client-set outputs back into the properties.
        /// </summary>
        public override void UpdateManipulatedVariables(Building building)
        {
            base.UpdateManipulatedVariables(building);

            lock (dObject)
            {
                // Clamps to at least 1, so a client writing 0 still gives an acceleration rate of
                // 1.
                this.AccerarationRate = Math.Max(1, ((BaCSharp.AnalogOutput<uint>)dObject.ObjectsList[(int)obj_Indices.obj_accRate]).m_PROP_PRESENT_VALUE);
                // Only a present value of exactly 1 turns speed control on.
                this.ControlCalcSpeed = ((BaCSharp.BinaryOutput)dObject.ObjectsList[(int)obj_Indices.obj_ctrlSpd]).m_PROP_PRESENT_VALUE == 1;
            }
        }

        /// <summary>
        /// Writes the current property values into the input objects so clients can read them,
        /// after the base update has run.
        /// </summary>
        public override void UpdateMeasuredVariables(Building building)
        {
            base.UpdateMeasuredVariables(building);

            // The effective rate is computed at this moment from the two averaged rates, so set
            // those before calling this method.
            lock (dObject)
            {
                ((BaCSharp.AnalogInput<UInt32>)dObject.ObjectsList[(int)obj_Indices.obj_styOccs]).m_PROP_PRESENT_VALUE = StayNumber;
                ((BaCSharp.AnalogInput<UInt32>)dObject.ObjectsList[(int)obj_Indices.obj_dssOccs]).m_PROP_PRESENT_VALUE = DissatisfiedNumber;

                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_e2r2]).m_PROP_PRESENT_VALUE = EffectiveEnergyReductionRate;
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_err]).m_PROP_PRESENT_VALUE = EnergyReductionRate;
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_drr]).m_PROP_PRESENT_VALUE = DissatisfiedOccupantReductionRate;

                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_err_inst]).m_PROP_PRESENT_VALUE = EnergyReductionRate_Instantaneous;
                ((BaCSharp.AnalogInput<double>)dObject.ObjectsList[(int)obj_Indices.obj_drr_inst]).m_PROP_PRESENT_VALUE = DissatisfiedOccupantReductionRate_Instantaneous;
            }
        }
    }
}
