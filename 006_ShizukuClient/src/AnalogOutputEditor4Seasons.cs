/*
 * A dialog that reads the present values of four analog output objects and four calendar objects
 * on one BACnet device, shows them, and writes edited output values back. The constructor issues
 * one ReadPropertyMultiple request and fills both a read-only current column and an editable new
 * column. It then labels each row from calList, using the calendar values as 1-based indexes.
 * Accept parses all four entries, then sends one WriteProperty per output object using the device
 * and object ids stored in the fields by the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.BACnet;
using System.Windows.Forms;

namespace ShizukuClient {
	public class AnalogOutputEditor4Seasons : Form {
		BacnetClient comm;
		BacnetAddress adr;
		BacnetObjectId id1;
		BacnetObjectId id2;
		BacnetObjectId id3;
		BacnetObjectId id4;

		private Label lblCal1;
		private Label lblCal2;
		private Label lblCal3;
		private Label lblCal4;
		private Label label5;
		private TextBox tbx_cal1_nValue;
		private Label label10;
		private TextBox tbx_cal2_nValue;
		private TextBox tbx_cal3_nValue;
		private TextBox tbx_cal4_nValue;
		private Button btn_Accept;
		private Button btn_Cancel;
		private TextBox tbx_cal1_cValue;
		private TextBox tbx_cal2_cValue;
		private TextBox tbx_cal3_cValue;
		private TextBox tbx_cal4_cValue;
		private IContainer components = null;

		/// <summary>
		/// calId1 to calId4 are only read here, to pick the row labels; only id1 to id4 are kept
		/// for writing.
		/// </summary>
		public AnalogOutputEditor4Seasons(BacnetClient comm, BacnetAddress adr, BacnetObjectId id1, BacnetObjectId id2, BacnetObjectId id3, BacnetObjectId id4, BacnetObjectId calId1, BacnetObjectId calId2, BacnetObjectId calId3, BacnetObjectId calId4, string[] calList) {
			InitializeComponent();
			this.comm = comm;
			this.adr = adr;
			this.id1 = id1;
			this.id2 = id2;
			this.id3 = id3;
			this.id4 = id4;

			// A single property reference, the whole present value, is shared by all eight read
			// specifications.
			BacnetPropertyReference[] props = new BacnetPropertyReference[1]{ new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, ASN1.BACNET_ARRAY_ALL) };
			BacnetReadAccessSpecification[] specs = new BacnetReadAccessSpecification[] {
					new BacnetReadAccessSpecification(id1, props),
					new BacnetReadAccessSpecification(id2, props),
					new BacnetReadAccessSpecification(id3, props),
					new BacnetReadAccessSpecification(id4, props),

					new BacnetReadAccessSpecification(calId1, props),
					new BacnetReadAccessSpecification(calId2, props),
					new BacnetReadAccessSpecification(calId3, props),
					new BacnetReadAccessSpecification(calId4, props)
			};


			Cursor.Current = Cursors.WaitCursor;

			IList<BacnetReadAccessResult> values;
			// Results come back in request order, so entries 0 to 3 are the output objects and 4
			// to 7 the calendars; reordering the specs shifts these indexes.
			if (comm.ReadPropertyMultipleRequest(adr, specs, out values)) {
				// Copying the read value into the editable box too means an untouched row writes
				// its current value back on Accept.
				tbx_cal1_cValue.Text = tbx_cal1_nValue.Text = values[0].values[0].value[0].Value.ToString();
				tbx_cal2_cValue.Text = tbx_cal2_nValue.Text = values[1].values[0].value[0].Value.ToString();
				tbx_cal3_cValue.Text = tbx_cal3_nValue.Text = values[2].values[0].value[0].Value.ToString();
				tbx_cal4_cValue.Text = tbx_cal4_nValue.Text = values[3].values[0].value[0].Value.ToString();

				// Calendar values are 1-based, so a calendar value of 2 labels this row with
				// calList[1].
				lblCal1.Text = calList[(int)values[4].values[0].value[0].Value - 1];
				lblCal2.Text = calList[(int)values[5].values[0].value[0].Value - 1];
				lblCal3.Text = calList[(int)values[6].values[0].value[0].Value - 1];
				lblCal4.Text = calList[(int)values[7].values[0].value[0].Value - 1];
			} else {
				// On a failed read the boxes stay empty, so Accept stops at the first parse and
				// writes nothing.
				this.Text = "Connection Failed";
			}

			Cursor.Current = Cursors.Default;
			tbx_cal1_nValue.Focus();
		}

		private void btn_Accept_Click(object sender, EventArgs e) {
			double OutVal1;
			// Every entry is parsed before any write, so one bad entry cancels the whole set
			// rather than sending a partial update.
			if (double.TryParse(tbx_cal1_nValue.Text, out OutVal1) == false) {
				MessageBox.Show("Invalid value (calendar 1)");
				return;
			}
			double OutVal2;
			if (double.TryParse(tbx_cal2_nValue.Text, out OutVal2) == false) {
				MessageBox.Show("Invalid value (calendar 2)");
				return;
			}
			double OutVal3;
			if (double.TryParse(tbx_cal3_nValue.Text, out OutVal3) == false) {
				MessageBox.Show("Invalid value (calendar 3)");
				return;
			}
			double OutVal4;
			if (double.TryParse(tbx_cal4_nValue.Text, out OutVal4) == false) {
				MessageBox.Show("Invalid value (else)");
				return;
			}

			List<BacnetValue> OutObj;

			//Calendar1用
			OutObj = new List<BacnetValue>();
			OutObj.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, OutVal1));
			// The result of each write is not checked, and the form closes after all four requests
			// regardless.
			comm.WritePropertyRequest(adr, id1, BacnetPropertyIds.PROP_PRESENT_VALUE, OutObj);

			//Calendar2用
			OutObj = new List<BacnetValue>();
			OutObj.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, OutVal2));
			comm.WritePropertyRequest(adr, id2, BacnetPropertyIds.PROP_PRESENT_VALUE, OutObj);

			//Calendar3用
			OutObj = new List<BacnetValue>();
			OutObj.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, OutVal3));
			comm.WritePropertyRequest(adr, id3, BacnetPropertyIds.PROP_PRESENT_VALUE, OutObj);

			//Else用
			OutObj = new List<BacnetValue>();
			OutObj.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE, OutVal4));
			comm.WritePropertyRequest(adr, id4, BacnetPropertyIds.PROP_PRESENT_VALUE, OutObj);

			this.Close();
		}

		private void btn_Cancel_Click(object sender, EventArgs e) {
			this.Close();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The designer sets AcceptButton and CancelButton, so Enter runs the Accept handler and
		/// Escape closes the dialog.
		/// </summary>
		private void InitializeComponent() {
			this.lblCal1 = new Label();
			this.lblCal2 = new Label();
			this.lblCal3 = new Label();
			this.lblCal4 = new Label();
			this.label5 = new Label();
			this.tbx_cal1_nValue = new TextBox();
			this.label10 = new Label();
			this.tbx_cal2_nValue = new TextBox();
			this.tbx_cal3_nValue = new TextBox();
			this.tbx_cal4_nValue = new TextBox();
			this.btn_Accept = new Button();
			this.btn_Cancel = new Button();
			this.tbx_cal1_cValue = new TextBox();
			this.tbx_cal2_cValue = new TextBox();
			this.tbx_cal3_cValue = new TextBox();
			this.tbx_cal4_cValue = new TextBox();
			this.SuspendLayout();
			// 
			// lblCal1
			// 
			this.lblCal1.AutoSize = true;
			this.lblCal1.Location = new Point(12, 35);
			this.lblCal1.Name = "lblCal1";
			this.lblCal1.Size = new Size(60, 12);
			this.lblCal1.TabIndex = 0;
			this.lblCal1.Text = "Calendar 1";
			// 
			// lblCal2
			// 
			this.lblCal2.AutoSize = true;
			this.lblCal2.Location = new Point(12, 65);
			this.lblCal2.Name = "lblCal2";
			this.lblCal2.Size = new Size(60, 12);
			this.lblCal2.TabIndex = 0;
			this.lblCal2.Text = "Calendar 2";
			// 
			// lblCal3
			// 
			this.lblCal3.AutoSize = true;
			this.lblCal3.Location = new Point(12, 95);
			this.lblCal3.Name = "lblCal3";
			this.lblCal3.Size = new Size(60, 12);
			this.lblCal3.TabIndex = 0;
			this.lblCal3.Text = "Calendar 3";
			// 
			// lblCal4
			// 
			this.lblCal4.AutoSize = true;
			this.lblCal4.Location = new Point(12, 125);
			this.lblCal4.Name = "lblCal4";
			this.lblCal4.Size = new Size(60, 12);
			this.lblCal4.TabIndex = 0;
			this.lblCal4.Text = "Calendar 4";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(108, 9);
			this.label5.Name = "label5";
			this.label5.Size = new Size(76, 12);
			this.label5.TabIndex = 0;
			this.label5.Text = "Current Value";
			this.label5.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// tbx_cal1_nValue
			// 
			this.tbx_cal1_nValue.Location = new Point(207, 32);
			this.tbx_cal1_nValue.Name = "tbx_cal1_nValue";
			this.tbx_cal1_nValue.Size = new Size(87, 19);
			this.tbx_cal1_nValue.TabIndex = 0;
			this.tbx_cal1_nValue.TextAlign = HorizontalAlignment.Center;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new Point(218, 9);
			this.label10.Name = "label10";
			this.label10.Size = new Size(60, 12);
			this.label10.TabIndex = 0;
			this.label10.Text = "New Value";
			// 
			// tbx_cal2_nValue
			// 
			this.tbx_cal2_nValue.Location = new Point(207, 62);
			this.tbx_cal2_nValue.Name = "tbx_cal2_nValue";
			this.tbx_cal2_nValue.Size = new Size(87, 19);
			this.tbx_cal2_nValue.TabIndex = 1;
			this.tbx_cal2_nValue.TextAlign = HorizontalAlignment.Center;
			// 
			// tbx_cal3_nValue
			// 
			this.tbx_cal3_nValue.Location = new Point(207, 92);
			this.tbx_cal3_nValue.Name = "tbx_cal3_nValue";
			this.tbx_cal3_nValue.Size = new Size(87, 19);
			this.tbx_cal3_nValue.TabIndex = 2;
			this.tbx_cal3_nValue.TextAlign = HorizontalAlignment.Center;
			// 
			// tbx_cal4_nValue
			// 
			this.tbx_cal4_nValue.Location = new Point(207, 122);
			this.tbx_cal4_nValue.Name = "tbx_cal4_nValue";
			this.tbx_cal4_nValue.Size = new Size(87, 19);
			this.tbx_cal4_nValue.TabIndex = 3;
			this.tbx_cal4_nValue.TextAlign = HorizontalAlignment.Center;
			// 
			// btn_Accept
			// 
			this.btn_Accept.Location = new Point(118, 158);
			this.btn_Accept.Name = "btn_Accept";
			this.btn_Accept.Size = new Size(83, 27);
			this.btn_Accept.TabIndex = 4;
			this.btn_Accept.Text = "Set";
			this.btn_Accept.UseVisualStyleBackColor = true;
			this.btn_Accept.Click += new EventHandler(this.btn_Accept_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.DialogResult = DialogResult.Cancel;
			this.btn_Cancel.Location = new Point(211, 158);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new Size(83, 27);
			this.btn_Cancel.TabIndex = 5;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new EventHandler(this.btn_Cancel_Click);
			// 
			// tbx_cal1_cValue
			// 
			this.tbx_cal1_cValue.Location = new Point(104, 32);
			this.tbx_cal1_cValue.Name = "tbx_cal1_cValue";
			this.tbx_cal1_cValue.ReadOnly = true;
			this.tbx_cal1_cValue.Size = new Size(87, 19);
			this.tbx_cal1_cValue.TabIndex = 3;
			this.tbx_cal1_cValue.TabStop = false;
			this.tbx_cal1_cValue.TextAlign = HorizontalAlignment.Center;
			// 
			// tbx_cal2_cValue
			// 
			this.tbx_cal2_cValue.Location = new Point(104, 62);
			this.tbx_cal2_cValue.Name = "tbx_cal2_cValue";
			this.tbx_cal2_cValue.ReadOnly = true;
			this.tbx_cal2_cValue.Size = new Size(87, 19);
			this.tbx_cal2_cValue.TabIndex = 4;
			this.tbx_cal2_cValue.TabStop = false;
			this.tbx_cal2_cValue.TextAlign = HorizontalAlignment.Center;
			// 
			// tbx_cal3_cValue
			// 
			this.tbx_cal3_cValue.Location = new Point(104, 90);
			this.tbx_cal3_cValue.Name = "tbx_cal3_cValue";
			this.tbx_cal3_cValue.ReadOnly = true;
			this.tbx_cal3_cValue.Size = new Size(87, 19);
			this.tbx_cal3_cValue.TabIndex = 5;
			this.tbx_cal3_cValue.TabStop = false;
			this.tbx_cal3_cValue.TextAlign = HorizontalAlignment.Center;
			// 
			// tbx_cal4_cValue
			// 
			this.tbx_cal4_cValue.Location = new Point(104, 122);
			this.tbx_cal4_cValue.Name = "tbx_cal4_cValue";
			this.tbx_cal4_cValue.ReadOnly = true;
			this.tbx_cal4_cValue.Size = new Size(87, 19);
			this.tbx_cal4_cValue.TabIndex = 6;
			this.tbx_cal4_cValue.TabStop = false;
			this.tbx_cal4_cValue.TextAlign = HorizontalAlignment.Center;
			// 
			// AnalogOutputEditor4Seasons
			// 
			this.AcceptButton = this.btn_Accept;
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new Size(315, 196);
			this.Controls.Add(this.tbx_cal4_cValue);
			this.Controls.Add(this.tbx_cal3_cValue);
			this.Controls.Add(this.tbx_cal2_cValue);
			this.Controls.Add(this.tbx_cal1_cValue);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Accept);
			this.Controls.Add(this.tbx_cal4_nValue);
			this.Controls.Add(this.tbx_cal3_nValue);
			this.Controls.Add(this.tbx_cal2_nValue);
			this.Controls.Add(this.tbx_cal1_nValue);
			this.Controls.Add(this.lblCal4);
			this.Controls.Add(this.lblCal3);
			this.Controls.Add(this.lblCal2);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.lblCal1);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AnalogOutputEditor4Seasons";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
