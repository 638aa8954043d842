/*
 * Tool window that sets an acceleration rate on a BACnet device and shows two live counts read
 * from it. The constructor maps the incoming rate and speed flag onto the track bar through
 * ShizukuGeneralFncs, creates and starts its own BacnetClient, and begins polling when the form is
 * shown. Polling runs on a background task that reads analog inputs 1 and 2 each second and pushes
 * the counts and their percentage onto the labels through Invoke. Moving the slider enables Apply,
 * which writes the chosen rate and a speed flag, then disables Apply again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.IO.BACnet;

namespace ShizukuClient
{
    public class SecretForm : Form
    {
        /// <summary>
        /// This form owns the client: it is created in the constructor and disposed by the Disposed
        /// handler that updateOccInfo registers.
        /// </summary>
        private BacnetClient client;
        private BacnetAddress bacAddress;

        private TrackBar trackBar;
        private Label label1;
        private Label label2;
        private Label lblOcs;
        private Label label4;
        private Label label8;
        private Label lblDsRate;
        private Label label10;
        private Button btnAply;
        private Label label11;
        private Label lbl_rate;
        private Label label5;
        private Label lblDss;
        private Label label7;
        private System.ComponentModel.IContainer components = null;

        public SecretForm(uint accRate, bool ctrlSpd, BacnetAddress address)
        {
            InitializeComponent();
            this.bacAddress = address;
            trackBar.Value = ShizukuGeneralFncs.RatePosition(trackBar, accRate, ctrlSpd);
            lbl_rate.Text = ShizukuGeneralFncs.RateText(trackBar);

            // The Retries and Timeout settings that follow replace the constructor arguments, so
            // the client runs with no retries and a 5000 ms timeout.
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0), 1000, 3);
            client.Retries = 0;
            client.Timeout = 5000;
            client.Start();
            // Polling starts once the form has a window handle, which its Invoke calls need.
            Shown += (sender, e) => updateOccInfo();
        }

        /// <summary>
        /// Only user scrolling raises Scroll; setting Value in the constructor does not, so Apply
        /// starts out disabled.
        /// </summary>
        private void trackBar_Scroll(object sender, EventArgs e)
        {
            lbl_rate.Text = ShizukuGeneralFncs.RateText(trackBar);
            btnAply.Enabled = true;
        }



        /// <summary>
        /// It is async void so the Shown handler can start it without awaiting; any exception from
        /// the task surfaces at the await, lands in the empty catch and ends polling.
        /// </summary>
        private async void updateOccInfo()
        {
            CancellationTokenSource ctSource = new CancellationTokenSource();
            // Closing the form ends the loop at its next pass and releases the client.
            this.Disposed += (sender, e) =>
            {
                if (ctSource != null)
                    ctSource.Cancel();
                client.Dispose();
            };
            try
            {
                // The token given to StartNew only stops a task that has not yet started; the loop
                // checks cancellation once per pass, so after closing it can still finish one read
                // and one sleep.
                await Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (ctSource.IsCancellationRequested)
                        {
                            return;
                        }
                        BacnetPropertyReference[] propertyReference = { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue) };
                        BacnetReadAccessSpecification[] accessSpecification = { new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 1), propertyReference),
                                                                            new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 2), propertyReference)};


                        IList<BacnetReadAccessResult> result;
                        if (client.ReadPropertyMultipleRequest(bacAddress, accessSpecification, out result))
                        {
                            // Unboxing to uint needs the device to report these inputs as unsigned
                            // values.
                            var ocs = (uint)result[0].values[0].value[0].Value;
                            var dss = (uint)result[1].values[0].value[0].Value;
                            // Skips the label updates once the form is gone, since Invoke on a
                            // disposed form throws.
                            if (this.IsDisposed) return;
                            this.Invoke(new Action(() => { if (!lblOcs.IsDisposed) lblOcs.Text = ocs.ToString(); }));
                            this.Invoke(new Action(() => { if (!lblOcs.IsDisposed) lblDss.Text = dss.ToString(); }));
                            // The rate is dissatisfied divided by occupants times 100, shown with
                            // one decimal: dss 44 with ocs 800 gives 5.5. A zero occupant count
                            // shows 0.0 in place of the NaN or infinity that double division by
                            // zero would produce.
                            if (ocs == 0) this.Invoke(new Action(() => { lblDsRate.Text = "0.0"; }));
                            else this.Invoke(new Action(() => { if (!lblDsRate.IsDisposed) lblDsRate.Text = ((double)dss / (double)ocs * 100d).ToString("F1"); }));
                        }
                        // Sleeping blocks a pool thread, not the UI, and sets the polling interval
                        // at about one second plus the read time.
                        Thread.Sleep(1000);
                    }
                }, ctSource.Token);
            }
            catch
            {
                //Do Nothing
            }
        }



        /// <summary>
        /// Positions 1 to 16 become seconds as position times 60, so position 10 gives 600;
        /// position 0 sends 1 instead of 0. The value goes to analog output 0 as an unsigned int.
        /// </summary>
        private void btnAply_Click(object sender, EventArgs e)
        {
            List<BacnetValue> value;
            uint accTime;
            if (trackBar.Value == 0) accTime = 1;
            else accTime = (uint)(trackBar.Value * 60);
            value = new List<BacnetValue>();
            value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, accTime));
            client.WritePropertyRequest(bacAddress, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, value);

            // The flag is 0 only at the maximum position (16) and 1 at every other position, and
            // it is written to binary output 3.
            var ctrlSpd = !(trackBar.Value == trackBar.Maximum);
            value = new List<BacnetValue>();
            value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)(ctrlSpd ? 1 : 0)));
            client.WritePropertyRequest(bacAddress, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 3), BacnetPropertyIds.PROP_PRESENT_VALUE, value);
            // Apply stays disabled until the slider moves again.
            btnAply.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            trackBar = new TrackBar();
            label1 = new Label();
            label2 = new Label();
            lblOcs = new Label();
            label4 = new Label();
            label8 = new Label();
            lblDsRate = new Label();
            label10 = new Label();
            btnAply = new Button();
            label11 = new Label();
            lbl_rate = new Label();
            label5 = new Label();
            lblDss = new Label();
            label7 = new Label();
            ((System.ComponentModel.ISupportInitialize)trackBar).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar
            // 
            trackBar.LargeChange = 2;
            trackBar.Location = new Point(12, 33);
            trackBar.Maximum = 16;
            trackBar.Name = "trackBar";
            trackBar.Size = new Size(330, 45);
            trackBar.TabIndex = 0;
            trackBar.Value = 1;
            trackBar.Scroll += new EventHandler(trackBar_Scroll);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Size = new Size(99, 12);
            label1.TabIndex = 1;
            label1.Text = "Acceleration Rate:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 87);
            label2.Name = "label2";
            label2.Size = new Size(96, 12);
            label2.TabIndex = 2;
            label2.Text = "Occupant number:";
            // 
            // lblOcs
            // 
            lblOcs.Location = new Point(117, 87);
            lblOcs.Name = "lblOcs";
            lblOcs.Size = new Size(36, 12);
            lblOcs.TabIndex = 3;
            lblOcs.Text = "800";
            lblOcs.TextAlign = ContentAlignment.TopRight;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(159, 87);
            label4.Name = "label4";
            label4.Size = new Size(45, 12);
            label4.TabIndex = 4;
            label4.Text = "workers";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(159, 135);
            label8.Name = "label8";
            label8.Size = new Size(11, 12);
            label8.TabIndex = 10;
            label8.Text = "%";
            // 
            // lblDsRate
            // 
            lblDsRate.Location = new Point(117, 135);
            lblDsRate.Name = "lblDsRate";
            lblDsRate.Size = new Size(36, 12);
            lblDsRate.TabIndex = 9;
            lblDsRate.Text = "5.5";
            lblDsRate.TextAlign = ContentAlignment.TopRight;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(12, 135);
            label10.Name = "label10";
            label10.Size = new Size(92, 12);
            label10.TabIndex = 8;
            label10.Text = "Dissatisfied rate:";
            // 
            // btnAply
            // 
            btnAply.Enabled = false;
            btnAply.Location = new Point(258, 87);
            btnAply.Name = "btnAply";
            btnAply.Size = new Size(75, 23);
            btnAply.TabIndex = 11;
            btnAply.Text = "Apply";
            btnAply.UseVisualStyleBackColor = true;
            btnAply.Click += new EventHandler(btnAply_Click);
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(159, 9);
            label11.Name = "label11";
            label11.Size = new Size(55, 12);
            label11.TabIndex = 12;
            label11.Text = "[sec/sec]";
            // 
            // lbl_rate
            // 
            lbl_rate.Location = new Point(117, 9);
            lbl_rate.Name = "lbl_rate";
            lbl_rate.Size = new Size(36, 12);
            lbl_rate.TabIndex = 13;
            lbl_rate.Text = "600";
            lbl_rate.TextAlign = ContentAlignment.TopRight;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(159, 111);
            label5.Name = "label5";
            label5.Size = new Size(45, 12);
            label5.TabIndex = 16;
            label5.Text = "workers";
            // 
            // lblDss
            // 
            lblDss.Location = new Point(117, 111);
            lblDss.Name = "lblDss";
            lblDss.Size = new Size(36, 12);
            lblDss.TabIndex = 15;
            lblDss.Text = "800";
            lblDss.TextAlign = ContentAlignment.TopRight;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(12, 111);
            label7.Name = "label7";
            label7.Size = new Size(68, 12);
            label7.TabIndex = 14;
            label7.Text = "Dissatisfied:";
            // 
            // SecretForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(354, 163);
            this.Controls.Add(label5);
            this.Controls.Add(lblDss);
            this.Controls.Add(label7);
            this.Controls.Add(lbl_rate);
            this.Controls.Add(label11);
            this.Controls.Add(btnAply);
            this.Controls.Add(label8);
            this.Controls.Add(lblDsRate);
            this.Controls.Add(label10);
            this.Controls.Add(label4);
            this.Controls.Add(lblOcs);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(trackBar);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SecretForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SecretForm";
            ((System.ComponentModel.ISupportInitialize)trackBar).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
