using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Windows.Forms;
using ShizukuClient.Panels;

namespace ShizukuClient
{
    /// <summary>Device instance blocks of a building; the system device is its block 999.</summary>
    public enum Device_instances { system = 999 }

    /// <summary>Device indices within the system block.</summary>
    public enum Device_Indices_system { device = 99 }

    /// <summary>
    /// The client's main window: it gathers the emulator's devices with ConnectingDialog, then opens
    /// the system control form and the E2R2 viewer and hosts the chart panel. Its tool bar opens the
    /// speed settings and the editors on the device and objects typed in.
    /// </summary>
    public class MainForm : Form
    {
        private const int DEVICE_NUMBER = 93;      // devices the emulator serves
        private const uint BUILDING_NUMBER = 1;
        private const int RELOAD_MILLISEC = 1000;

        /// <summary>Raised when this window closes; the forms it opened stop polling.</summary>
        public event EventHandler ConnectionClosedEvent;

        private Dictionary<uint, BacnetAddress> adList;
        private BacnetClient client;   // shared by the editors
        private ChartPanel chartPanel = new ChartPanel();
        private TextBox tbxDevice = new TextBox(), tbxObjects = new TextBox();

        public MainForm()
        {
            Text = "Shizuku Client";
            Width = 1280;
            Height = 900;
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            bar.Controls.Add(new Label { Text = "Device", AutoSize = true, Anchor = AnchorStyles.Left });
            tbxDevice.Width = 80;
            bar.Controls.Add(tbxDevice);
            bar.Controls.Add(new Label { Text = "Analog outputs", AutoSize = true, Anchor = AnchorStyles.Left });
            tbxObjects.Width = 240;
            bar.Controls.Add(tbxObjects);
            addButton(bar, "Analog Output", 1, ids => new AnalogOutputEditor(client, adList[device()], ids[0], device()));
            addButton(bar, "4 Seasons", 8, ids => new AnalogOutputEditor4Seasons(client, adList[device()], ids[0], ids[1], ids[2], ids[3], ids[4], ids[5], ids[6], ids[7],
                ShizukuGeneralFncs.LoadCalendarNames(client, adList[BUILDING_NUMBER * 100000])));
            addButton(bar, "PID", 3, ids => new PIDEditor(client, adList[device()], ids[0], ids[1], ids[2]));
            Button speed = new Button { Text = "Speed Settings", AutoSize = true };
            speed.Click += (s, e) => openSecretForm();
            bar.Controls.Add(speed);
            chartPanel.Dock = DockStyle.Fill;
            Controls.Add(chartPanel);
            Controls.Add(bar);

            Shown += (s, e) => connect();
            FormClosed += (s, e) => { if (ConnectionClosedEvent != null) ConnectionClosedEvent(this, EventArgs.Empty); };
        }

        private uint device() { return uint.Parse(tbxDevice.Text.Trim()); }

        /// <summary>A button that opens an editor on the device and the analog outputs typed in ("instance, instance, ...").</summary>
        private void addButton(FlowLayoutPanel bar, string text, int objects, Func<BacnetObjectId[], Form> editor)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) =>
            {
                try
                {
                    string[] parts = tbxObjects.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != objects || !adList.ContainsKey(device())) throw new FormatException();
                    BacnetObjectId[] ids = Array.ConvertAll(parts, p => new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, uint.Parse(p)));
                    using (Form f = editor(ids)) f.ShowDialog(this);
                }
                catch (FormatException)
                {
                    MessageBox.Show(this, "Type a device ID and " + objects + " analog output instance(s), separated by commas.", text);
                }
            };
            bar.Controls.Add(b);
        }

        private void connect()
        {
            using (ConnectingDialog dialog = new ConnectingDialog(DEVICE_NUMBER))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    Close();
                    return;
                }
                adList = dialog.AddressList;
            }
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false));
            // Like the operator tools, the editors write at priority 7, above the controllers' 8.
            client.WritePriority = 7;
            client.Start();

            SystemControlForm systemControl = new SystemControlForm();
            systemControl.Show(this);
            systemControl.StartBACnetConnction(BUILDING_NUMBER, RELOAD_MILLISEC, adList, this);
            E2R2Viewer viewer = new E2R2Viewer();
            viewer.Show(this);
            viewer.startBACnetConnection(adList[systemDevice], this);
            chartPanel.startBACnetConnection(BUILDING_NUMBER, RELOAD_MILLISEC, adList);
        }

        private uint systemDevice { get { return BUILDING_NUMBER * 100000 + (uint)Device_instances.system * 100 + (uint)Device_Indices_system.device; } }

        /// <summary>The speed settings, opened on the system device's present acceleration rate (AO 0) and speed control (BO 3).</summary>
        private void openSecretForm()
        {
            if (adList == null) return;
            IList<BacnetValue> rate, control;
            BacnetAddress address = adList[systemDevice];
            if (!client.ReadPropertyRequest(address, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, out rate)
                || !client.ReadPropertyRequest(address, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 3), BacnetPropertyIds.PROP_PRESENT_VALUE, out control))
                return;
            using (SecretForm f = new SecretForm((uint)rate[0].Value, (uint)control[0].Value == 1, address)) f.ShowDialog(this);
        }
    }
}
