namespace ShizukuClient
{
    partial class SystemControlForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.systemControlPanel1 = new ShizukuClient.Panels.SystemControlPanel();
            this.SuspendLayout();
            // 
            // systemControlPanel1
            // 
            this.systemControlPanel1.CommunicationEnabled = false;
            this.systemControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.systemControlPanel1.Location = new System.Drawing.Point(0, 0);
            this.systemControlPanel1.Name = "systemControlPanel1";
            this.systemControlPanel1.Size = new System.Drawing.Size(361, 125);
            this.systemControlPanel1.TabIndex = 17;
            // 
            // SystemControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(361, 125);
            this.Controls.Add(this.systemControlPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemControlForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SystemController";
            this.ResumeLayout(false);

        }

        #endregion

        private ShizukuClient.Panels.SystemControlPanel systemControlPanel1;
    }
}
