namespace ShizukuClient {
    partial class ConnectingDialog {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.pBar_dvNumber = new System.Windows.Forms.ProgressBar();
            this.lbl_receiving = new System.Windows.Forms.Label();
            this.lbl_dvNumber = new System.Windows.Forms.Label();
            this.lbl_maxNum = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnAccept = new System.Windows.Forms.Button();
            this.tbx_DeviceList = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // pBar_dvNumber
            // 
            this.pBar_dvNumber.Location = new System.Drawing.Point(12, 28);
            this.pBar_dvNumber.Name = "pBar_dvNumber";
            this.pBar_dvNumber.Size = new System.Drawing.Size(293, 19);
            this.pBar_dvNumber.TabIndex = 0;
            // 
            // lbl_receiving
            // 
            this.lbl_receiving.AutoSize = true;
            this.lbl_receiving.Location = new System.Drawing.Point(12, 9);
            this.lbl_receiving.Name = "lbl_receiving";
            this.lbl_receiving.Size = new System.Drawing.Size(150, 12);
            this.lbl_receiving.TabIndex = 1;
            this.lbl_receiving.Text = "Receiving \"Iam\" Messages...";
            // 
            // lbl_dvNumber
            // 
            this.lbl_dvNumber.Location = new System.Drawing.Point(251, 9);
            this.lbl_dvNumber.Name = "lbl_dvNumber";
            this.lbl_dvNumber.Size = new System.Drawing.Size(25, 12);
            this.lbl_dvNumber.TabIndex = 6;
            this.lbl_dvNumber.Text = "0";
            this.lbl_dvNumber.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_maxNum
            // 
            this.lbl_maxNum.AutoSize = true;
            this.lbl_maxNum.Location = new System.Drawing.Point(282, 9);
            this.lbl_maxNum.Name = "lbl_maxNum";
            this.lbl_maxNum.Size = new System.Drawing.Size(23, 12);
            this.lbl_maxNum.TabIndex = 7;
            this.lbl_maxNum.Text = "/40";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(229, 268);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnAccept
            // 
            this.btnAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnAccept.Enabled = false;
            this.btnAccept.Location = new System.Drawing.Point(148, 268);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(75, 23);
            this.btnAccept.TabIndex = 9;
            this.btnAccept.Text = "Accept";
            this.btnAccept.UseVisualStyleBackColor = true;
            // 
            // tbx_DeviceList
            // 
            this.tbx_DeviceList.Location = new System.Drawing.Point(12, 53);
            this.tbx_DeviceList.Multiline = true;
            this.tbx_DeviceList.Name = "tbx_DeviceList";
            this.tbx_DeviceList.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbx_DeviceList.Size = new System.Drawing.Size(292, 209);
            this.tbx_DeviceList.TabIndex = 10;
            // 
            // ConnectingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 297);
            this.Controls.Add(this.tbx_DeviceList);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lbl_maxNum);
            this.Controls.Add(this.lbl_dvNumber);
            this.Controls.Add(this.lbl_receiving);
            this.Controls.Add(this.pBar_dvNumber);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectingDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Connecting to server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ProgressBar pBar_dvNumber;
        private System.Windows.Forms.Label lbl_receiving;
        private System.Windows.Forms.Label lbl_dvNumber;
        private System.Windows.Forms.Label lbl_maxNum;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.TextBox tbx_DeviceList;
    }
}
