namespace ShizukuClient {
    partial class AnalogOutputEditor {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.lbl_deviceID = new System.Windows.Forms.Label();
            this.lbl_deviceID_val = new System.Windows.Forms.Label();
            this.btnAccept = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbl_cValue = new System.Windows.Forms.Label();
            this.lbl_cValue_val = new System.Windows.Forms.Label();
            this.tbx_cValue_val = new System.Windows.Forms.TextBox();
            this.lblNVal = new System.Windows.Forms.Label();
            this.lbl_propID_val = new System.Windows.Forms.Label();
            this.lbl_propID = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbl_deviceID
            // 
            this.lbl_deviceID.AutoSize = true;
            this.lbl_deviceID.Location = new System.Drawing.Point(12, 9);
            this.lbl_deviceID.Name = "lbl_deviceID";
            this.lbl_deviceID.Size = new System.Drawing.Size(57, 12);
            this.lbl_deviceID.TabIndex = 0;
            this.lbl_deviceID.Text = "Device ID:";
            // 
            // lbl_deviceID_val
            // 
            this.lbl_deviceID_val.AutoSize = true;
            this.lbl_deviceID_val.Location = new System.Drawing.Point(101, 9);
            this.lbl_deviceID_val.Name = "lbl_deviceID_val";
            this.lbl_deviceID_val.Size = new System.Drawing.Size(47, 12);
            this.lbl_deviceID_val.TabIndex = 1;
            this.lbl_deviceID_val.Text = "0000000";
            // 
            // btnAccept
            // 
            this.btnAccept.Location = new System.Drawing.Point(57, 82);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(58, 23);
            this.btnAccept.TabIndex = 2;
            this.btnAccept.Text = "Set";
            this.btnAccept.UseVisualStyleBackColor = true;
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(121, 82);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(58, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lbl_cValue
            // 
            this.lbl_cValue.AutoSize = true;
            this.lbl_cValue.Location = new System.Drawing.Point(12, 43);
            this.lbl_cValue.Name = "lbl_cValue";
            this.lbl_cValue.Size = new System.Drawing.Size(78, 12);
            this.lbl_cValue.TabIndex = 4;
            this.lbl_cValue.Text = "Current Value:";
            // 
            // lbl_cValue_val
            // 
            this.lbl_cValue_val.AutoSize = true;
            this.lbl_cValue_val.Location = new System.Drawing.Point(101, 43);
            this.lbl_cValue_val.Name = "lbl_cValue_val";
            this.lbl_cValue_val.Size = new System.Drawing.Size(25, 12);
            this.lbl_cValue_val.TabIndex = 5;
            this.lbl_cValue_val.Text = "26.0";
            // 
            // tbx_cValue_val
            // 
            this.tbx_cValue_val.Location = new System.Drawing.Point(103, 57);
            this.tbx_cValue_val.Name = "tbx_cValue_val";
            this.tbx_cValue_val.Size = new System.Drawing.Size(76, 19);
            this.tbx_cValue_val.TabIndex = 6;
            this.tbx_cValue_val.Text = "26.0";
            // 
            // lblNVal
            // 
            this.lblNVal.AutoSize = true;
            this.lblNVal.Location = new System.Drawing.Point(12, 60);
            this.lblNVal.Name = "lblNVal";
            this.lblNVal.Size = new System.Drawing.Size(62, 12);
            this.lblNVal.TabIndex = 7;
            this.lblNVal.Text = "New Value:";
            // 
            // lbl_propID_val
            // 
            this.lbl_propID_val.AutoSize = true;
            this.lbl_propID_val.Location = new System.Drawing.Point(101, 26);
            this.lbl_propID_val.Name = "lbl_propID_val";
            this.lbl_propID_val.Size = new System.Drawing.Size(47, 12);
            this.lbl_propID_val.TabIndex = 9;
            this.lbl_propID_val.Text = "0000000";
            // 
            // lbl_propID
            // 
            this.lbl_propID.AutoSize = true;
            this.lbl_propID.Location = new System.Drawing.Point(12, 26);
            this.lbl_propID.Name = "lbl_propID";
            this.lbl_propID.Size = new System.Drawing.Size(65, 12);
            this.lbl_propID.TabIndex = 8;
            this.lbl_propID.Text = "Property ID:";
            // 
            // AnalogOutputEditor
            // 
            this.AcceptButton = this.btnAccept;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(191, 113);
            this.Controls.Add(this.lbl_propID_val);
            this.Controls.Add(this.lbl_propID);
            this.Controls.Add(this.lblNVal);
            this.Controls.Add(this.tbx_cValue_val);
            this.Controls.Add(this.lbl_cValue_val);
            this.Controls.Add(this.lbl_cValue);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.lbl_deviceID_val);
            this.Controls.Add(this.lbl_deviceID);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AnalogOutputEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbl_deviceID;
        private System.Windows.Forms.Label lbl_deviceID_val;
        private System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lbl_cValue;
        private System.Windows.Forms.Label lbl_cValue_val;
        private System.Windows.Forms.TextBox tbx_cValue_val;
        private System.Windows.Forms.Label lblNVal;
        private System.Windows.Forms.Label lbl_propID_val;
        private System.Windows.Forms.Label lbl_propID;
    }
}
