/*
 * Shows and sets the system acceleration rate of one building's emulator device over BACnet, and
 * asks that device to make backup data. Every BACnet call first finds the device address in adList
 * under a key built from buildingNumber and the system device indices. initDraw reads the current
 * rate and speed flag into the track bar. Moving the bar only updates the label and enables Apply,
 * and Apply writes both values back.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Windows.Forms;

namespace ShizukuClient.Panels
{
    public partial class SystemControlPanel : EmmulatorCommunicator
    {
        /// <summary>
        /// BACnet object instance numbers on the system device; this panel uses only obj_accRate,
        /// obj_ctrlSpd and obj_makeBackup.
        /// </summary>
        enum obj_Indices_system : int
        {
            obj_accRate = 0,
            obj_styOccs = 1,
            obj_dssOccs = 2,
            obj_ctrlSpd = 3,
            obj_e2r2 = 4,
            obj_err = 5,
            obj_drr = 6,
            obj_makeBackup = 7
        }


        /// <summary>
        /// SystemControlPanel.csの初期化を行います。
        /// </summary>
        public SystemControlPanel() : base()
        {
            InitializeComponent();
        }

        protected override void initDraw()
        {
            // The key packs building, device instance and device index into one number, e.g.
            // building 3 gives 300000 plus instance times 100 plus index.
            uint key = (uint)(buildingNumber * 100000 + (int)Device_instances.system * 100 + (int)Device_Indices_system.device);
            if (adList.ContainsKey(key))
            {
                // uint.MaxValue as array index asks for the whole present value, and the same
                // reference serves both read specifications.
                BacnetPropertyReference[] propRef =
                {
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue)
                };
                BacnetReadAccessSpecification[] readAccessSpec =
                {
                    new BacnetReadAccessSpecification
                    (
                        new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)obj_Indices_system.obj_accRate),
                        propRef
                    ),
                    new BacnetReadAccessSpecification
                    (
                        new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)obj_Indices_system.obj_ctrlSpd),
                        propRef
                    )
                };
                IList<BacnetReadAccessResult> valueList;
                // Results follow the order of readAccessSpec, so index 0 is the rate and index 1
                // the speed flag; on a failed request the bar and label keep their values.
                if (client.ReadPropertyMultipleRequest(adList[key], readAccessSpec, out valueList, 0))
                {
                    uint accRate = (uint)(valueList[0].values[0].value[0].Value);
                    // The flag counts as on only when the read value is exactly 1.
                    bool ctrlSpd = (uint)(valueList[1].values[0].value[0].Value) == 1;

                    // Invoke runs the update on the thread that owns the controls, so initDraw may
                    // be called from another thread.
                    this.Invoke(new Action(() =>
                    {
                        trackBar.Value = ShizukuGeneralFncs.RatePosition(trackBar, accRate, ctrlSpd);
                        lbl_rate.Text = ShizukuGeneralFncs.RateText(trackBar);
                    }));
                }
            }
            else
                callConnectionClosedEvent();
        }

        protected override void reDraw()
        {
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // Scrolling sends nothing; values go to the device only when Apply is clicked.
            lbl_rate.Text = ShizukuGeneralFncs.RateText(trackBar);
            btnAply.Enabled = true;
        }

        private void btnAply_Click(object sender, EventArgs e)
        {
            uint key = (uint)(buildingNumber * 100000 + (int)Device_instances.system * 100 + (int)Device_Indices_system.device);
            if (!adList.ContainsKey(key))
                return;

            BacnetAddress adr = adList[key];
            IList<BacnetValue> values = new List<BacnetValue>();

            // Position 0 maps to a rate of 1 and every other position to 60 per step, e.g. 5 gives
            // 300 and the maximum 16 gives 960.
            uint aRate;
            if (trackBar.Value == 0)
                aRate = 1;
            else
                aRate = (uint)(trackBar.Value * 60);
            values.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, aRate));

            client.WritePropertyRequest(adr, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)obj_Indices_system.obj_accRate), BacnetPropertyIds.PROP_PRESENT_VALUE, values);

            // At the top position the speed flag is written as 0, elsewhere as 1; rate and flag go
            // out as two separate requests, rate first.
            bool ctrlSpd = trackBar.Value != trackBar.Maximum;
            values = new List<BacnetValue>();
            values.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)(ctrlSpd ? 1 : 0)));
            client.WritePropertyRequest(
                adr,
                new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)obj_Indices_system.obj_ctrlSpd),
                BacnetPropertyIds.PROP_PRESENT_VALUE, values);


            btnAply.Enabled = false;
        }

        private void btnSaveBuild_Click(object sender, EventArgs e)
        {
            uint key = (uint)(buildingNumber * 100000 + (int)Device_instances.system * 100 + (int)Device_Indices_system.device);
            if (!adList.ContainsKey(key))
                return;
            // Writing 1 to this binary output is the whole action; nothing is read back or shown.
            BacnetObjectId makeBackupId = new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)obj_Indices_system.obj_makeBackup);

            IList<BacnetValue> values = new List<BacnetValue>();
            values.Add(new BacnetValue(1u));

            client.WritePropertyRequest(adList[key], makeBackupId, BacnetPropertyIds.PROP_PRESENT_VALUE, values);
        }
    }
}
