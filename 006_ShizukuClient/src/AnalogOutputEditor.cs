/*
 * Dialog that reads one BACnet object's present value when it is built, shows it with the device
 * and instance numbers, and lets the user write a new double back to the same property. The
 * client, address and object id are kept in fields, so the Set handler writes to the object that
 * was read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO.BACnet;

namespace ShizukuClient {
    public partial class AnalogOutputEditor : Form {
        BacnetClient comm;
        BacnetAddress adr;
        BacnetObjectId object_id;

        public AnalogOutputEditor(BacnetClient comm, BacnetAddress adr, BacnetObjectId object_id, uint deviceID) {
            InitializeComponent();
            this.comm = comm;
            this.adr = adr;
            this.object_id = object_id;
            Cursor.Current = Cursors.WaitCursor;

            IList<BacnetValue> result;
            // uint.MaxValue as the array index asks for the whole property rather than one array
            // element.
            if (comm.ReadPropertyRequest(adr, object_id, BacnetPropertyIds.PROP_PRESENT_VALUE, out result, 0, uint.MaxValue)) {
                lbl_deviceID_val.Text = deviceID.ToString();
                lbl_propID_val.Text = object_id.Instance.ToString();
                lbl_cValue_val.Text = tbx_cValue_val.Text = result[0].Value.ToString();
                tbx_cValue_val.Focus();
            } else {
                // A failed read puts a dash in every field and disables Set, so only Cancel
                // remains.
                Text = "Connection failed";
                lbl_deviceID_val.Text = lbl_propID_val.Text = lbl_cValue_val.Text = tbx_cValue_val.Text = "-";
                btnAccept.Enabled = false;
            }

            Cursor.Current = Cursors.Default;
        }

        private void btnAccept_Click(object sender, EventArgs e) {
            double val;
            // The text is parsed with the current culture. A valid number is sent as a
            // double-tagged value, and then the dialog closes.
            if (double.TryParse(tbx_cValue_val.Text, out val)) {
                List<BacnetValue> value = new List<BacnetValue>();
                value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, val));
                comm.WritePropertyRequest(adr, object_id, BacnetPropertyIds.PROP_PRESENT_VALUE, value);

                Close();
            } else MessageBox.Show("Invalid value");
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            Close();
        }
    }
}
