using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.BACnet;

namespace ShizukuClient
{
    public class PIDEditor : Form
    {
        /// <summary>
        /// The caller supplies the client and device address, which serve both the initial read and
        /// the later writes; this form never starts or disposes the client.
        /// </summary>
        private BacnetClient comm;
        private BacnetAddress adr;
        private BacnetObjectId id_P;
        private BacnetObjectId id_I;
        private BacnetObjectId id_D;

        private TextBox tbx_D_cValue;
        private TextBox tbx_I_cValue;
        private TextBox tbx_P_cValue;
        private Button btn_Cancel;
        private Button btn_Accept;
        private TextBox tbx_D_nValue;
        private TextBox tbx_I_nValue;
        private TextBox tbx_P_nValue;
        private Label label3;
        private Label label2;
        private Label label10;
        private Label label5;
        private Label label1;
        private System.ComponentModel.IContainer components = null;

        public PIDEditor(BacnetClient comm, BacnetAddress adr, BacnetObjectId id_P, BacnetObjectId id_I, BacnetObjectId id_D)
        {
            InitializeComponent();
            this.comm = comm;
            this.adr = adr;
            this.id_P = id_P;
            this.id_I = id_I;
            this.id_D = id_D;

            // An array index of uint.MaxValue asks for the whole property rather than a single
            // array element.
            BacnetPropertyReference[] propertyReference = { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue) };
            BacnetReadAccessSpecification[] accessSpecification = { new BacnetReadAccessSpecification(id_P, propertyReference),
                                                                    new BacnetReadAccessSpecification(id_I, propertyReference),
                                                                    new BacnetReadAccessSpecification(id_D, propertyReference)};
            Cursor.Current = Cursors.WaitCursor;

            IList<BacnetReadAccessResult> result;
            // The read runs synchronously on the UI thread, covered by the wait cursor; on failure
            // the text boxes keep their empty text and the window title reports the failure
            // instead.
            if (comm.ReadPropertyMultipleRequest(adr, accessSpecification, out result))
            {
                // Takes the first value of the first property in each result and shows it through
                // ToString, so the text format follows whatever value type the device returns.
                tbx_P_nValue.Text = tbx_P_cValue.Text = result[0].values[0].value[0].Value.ToString();
                tbx_I_nValue.Text = tbx_I_cValue.Text = result[1].values[0].value[0].Value.ToString();
                tbx_D_nValue.Text = tbx_D_cValue.Text = result[2].values[0].value[0].Value.ToString();
            }
            else this.Text = "Connection Failed";

            Cursor.Current = Cursors.Default;
            tbx_P_nValue.Focus();
        }

        private void btn_Accept_Click(object sender, EventArgs e)
        {
            double P, I, D;
            // Fields are checked in P, I, D order and checking stops at the first one that fails,
            // so only one message appears and nothing is written.
            if (!double.TryParse(tbx_P_nValue.Text, out P))
            {
                MessageBox.Show("Invalid value (Proportinal Gain)");
            }
            else if (!double.TryParse(tbx_I_nValue.Text, out I))
            {
                MessageBox.Show("Invalid value (Integral Time)");
            }
            else if (!double.TryParse(tbx_D_nValue.Text, out D))
            {
                MessageBox.Show("Invalid value (Derivative Time)");
            }
            else
            {
                // Each value is sent as a BACnet double in its own fresh list, and the dialog
                // closes right after the three requests whatever they return.
                List<BacnetValue> value = new List<BacnetValue>();
                value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, P));
                comm.WritePropertyRequest(adr, id_P, BacnetPropertyIds.PROP_PRESENT_VALUE, value);

                value = new List<BacnetValue>();
                value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, I));
                comm.WritePropertyRequest(adr, id_I, BacnetPropertyIds.PROP_PRESENT_VALUE, value);

                value = new List<BacnetValue>();
                value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, D));
                comm.WritePropertyRequest(adr, id_D, BacnetPropertyIds.PROP_PRESENT_VALUE, value);
                Close();
            }
        }

        /// <summary>
        /// Also reached through the Esc key, since this button is the form's CancelButton.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            Close();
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
            tbx_D_cValue = new TextBox();
            tbx_I_cValue = new TextBox();
            tbx_P_cValue = new TextBox();
            btn_Cancel = new Button();
            btn_Accept = new Button();
            tbx_D_nValue = new TextBox();
            tbx_I_nValue = new TextBox();
            tbx_P_nValue = new TextBox();
            label3 = new Label();
            label2 = new Label();
            label10 = new Label();
            label5 = new Label();
            label1 = new Label();
            this.SuspendLayout();
            // 
            // tbx_D_cValue
            // 
            tbx_D_cValue.Location = new Point(122, 94);
            tbx_D_cValue.Name = "tbx_D_cValue";
            tbx_D_cValue.ReadOnly = true;
            tbx_D_cValue.Size = new Size(87, 19);
            tbx_D_cValue.TabIndex = 21;
            tbx_D_cValue.TextAlign = HorizontalAlignment.Center;
            // 
            // tbx_I_cValue
            // 
            tbx_I_cValue.Location = new Point(122, 66);
            tbx_I_cValue.Name = "tbx_I_cValue";
            tbx_I_cValue.ReadOnly = true;
            tbx_I_cValue.Size = new Size(87, 19);
            tbx_I_cValue.TabIndex = 20;
            tbx_I_cValue.TextAlign = HorizontalAlignment.Center;
            // 
            // tbx_P_cValue
            // 
            tbx_P_cValue.Location = new Point(122, 36);
            tbx_P_cValue.Name = "tbx_P_cValue";
            tbx_P_cValue.ReadOnly = true;
            tbx_P_cValue.Size = new Size(87, 19);
            tbx_P_cValue.TabIndex = 19;
            tbx_P_cValue.TextAlign = HorizontalAlignment.Center;
            // 
            // btn_Cancel
            // 
            btn_Cancel.DialogResult = DialogResult.Cancel;
            btn_Cancel.Location = new Point(234, 132);
            btn_Cancel.Name = "btn_Cancel";
            btn_Cancel.Size = new Size(83, 27);
            btn_Cancel.TabIndex = 17;
            btn_Cancel.Text = "Cancel";
            btn_Cancel.UseVisualStyleBackColor = true;
            btn_Cancel.Click += new EventHandler(btn_Cancel_Click);
            // 
            // btn_Accept
            // 
            btn_Accept.Location = new Point(141, 132);
            btn_Accept.Name = "btn_Accept";
            btn_Accept.Size = new Size(83, 27);
            btn_Accept.TabIndex = 18;
            btn_Accept.Text = "Set";
            btn_Accept.UseVisualStyleBackColor = true;
            btn_Accept.Click += new EventHandler(btn_Accept_Click);
            // 
            // tbx_D_nValue
            // 
            tbx_D_nValue.Location = new Point(225, 96);
            tbx_D_nValue.Name = "tbx_D_nValue";
            tbx_D_nValue.Size = new Size(87, 19);
            tbx_D_nValue.TabIndex = 14;
            tbx_D_nValue.TextAlign = HorizontalAlignment.Center;
            // 
            // tbx_I_nValue
            // 
            tbx_I_nValue.Location = new Point(225, 66);
            tbx_I_nValue.Name = "tbx_I_nValue";
            tbx_I_nValue.Size = new Size(87, 19);
            tbx_I_nValue.TabIndex = 15;
            tbx_I_nValue.TextAlign = HorizontalAlignment.Center;
            // 
            // tbx_P_nValue
            // 
            tbx_P_nValue.Location = new Point(225, 36);
            tbx_P_nValue.Name = "tbx_P_nValue";
            tbx_P_nValue.Size = new Size(87, 19);
            tbx_P_nValue.TabIndex = 16;
            tbx_P_nValue.TextAlign = HorizontalAlignment.Center;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(14, 99);
            label3.Name = "label3";
            label3.Size = new Size(86, 12);
            label3.TabIndex = 8;
            label3.Text = "Derivative Time";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(14, 69);
            label2.Name = "label2";
            label2.Size = new Size(72, 12);
            label2.TabIndex = 9;
            label2.Text = "Integral Time";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(236, 13);
            label10.Name = "label10";
            label10.Size = new Size(60, 12);
            label10.TabIndex = 10;
            label10.Text = "New Value";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(126, 13);
            label5.Name = "label5";
            label5.Size = new Size(76, 12);
            label5.TabIndex = 11;
            label5.Text = "Current Value";
            label5.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(14, 39);
            label1.Name = "label1";
            label1.Size = new Size(93, 12);
            label1.TabIndex = 12;
            label1.Text = "Proportional Gain";
            // 
            // PIDEditor
            // 
            this.AcceptButton = btn_Accept;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btn_Cancel;
            this.ClientSize = new Size(332, 173);
            this.Controls.Add(tbx_D_cValue);
            this.Controls.Add(tbx_I_cValue);
            this.Controls.Add(tbx_P_cValue);
            this.Controls.Add(btn_Cancel);
            this.Controls.Add(btn_Accept);
            this.Controls.Add(tbx_D_nValue);
            this.Controls.Add(tbx_I_nValue);
            this.Controls.Add(tbx_P_nValue);
            this.Controls.Add(label3);
            this.Controls.Add(label2);
            this.Controls.Add(label10);
            this.Controls.Add(label5);
            this.Controls.Add(label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PIDEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
