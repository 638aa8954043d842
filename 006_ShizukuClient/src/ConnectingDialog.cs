/*
 * Gathers the network's BACnet devices: a Who-Is goes out once, and each I-Am reply adds its
 * device ID and address to adList until maxDVnum distinct devices are known, which then enables
 * Accept. The progress bar, count label and text list follow each addition. The caller reads
 * AddressList once the dialog is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.IO.BACnet;

namespace ShizukuClient {
    public partial class ConnectingDialog : Form {
        /// <summary>
        /// AddressList hands out this same dictionary, not a copy.
        /// </summary>
        Dictionary<uint, BacnetAddress> adList = new Dictionary<uint, BacnetAddress>();
        public Dictionary<uint, BacnetAddress> AddressList {
            get { return adList; }
        }

        /// <summary>
        /// maxDVnum sets both the progress bar's range and how many devices are taken. With 93,
        /// Accept is enabled on the 93rd distinct ID.
        /// </summary>
        public ConnectingDialog(int maxDVnum) {
            InitializeComponent();
            pBar_dvNumber.Maximum = maxDVnum;
            lbl_maxNum.Text = "/" + maxDVnum.ToString();

            //Udp
            BacnetIpUdpProtocolTransport transport = new BacnetIpUdpProtocolTransport(0xBAC0, false);
            BacnetClient Comm = new BacnetClient(transport);
            Comm.OnIam += new BacnetClient.IamHandler(
                (BacnetClient Sender, BacnetAddress adr, uint device_id, uint max_apdu, BacnetSegmentations segmentation, ushort vendor_id) =>
                {
                    // Repeated I-Ams from a known device are ignored, so the count is of distinct
                    // IDs.
                    if (!adList.ContainsKey(device_id)) {
                        if (!(maxDVnum > adList.Keys.Count)) return;
                        // The I-Am handler runs outside the UI thread, so the Add and the control
                        // updates go through Invoke.
                        this.Invoke(new Action(() =>
                        {
                            adList.Add(device_id, adr);
                            lbl_dvNumber.Text = adList.Keys.Count.ToString();
                            pBar_dvNumber.Value = adList.Keys.Count;
                            tbx_DeviceList.Text += device_id + " : " + adr.ToString() + System.Environment.NewLine;
                            if (adList.Keys.Count == maxDVnum) {
                                lbl_receiving.Text += " Done";
                                btnAccept.Enabled = true;
                                btnAccept.Focus();
                            }
                        }));
                    }
                });

            Comm.Start();    // go
            // A single Who-Is is sent and none follows, so a device that misses it stays
            // uncounted.
            Comm.WhoIs();
            // Once the dialog is closed, no answer is taken any more.
            FormClosed += (sender, e) => Comm.Dispose();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            Close();
        }
    }
}
