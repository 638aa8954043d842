namespace ShizukuClient.Panels
{
    partial class SystemControlPanel
    {
        private System.Windows.Forms.Label lbl_rate;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button btnAply;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar trackBar;
        private System.Windows.Forms.Button btnSaveBuild;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbl_rate = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.btnAply = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.trackBar = new System.Windows.Forms.TrackBar();
            this.btnSaveBuild = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // lbl_rate
            // 
            this.lbl_rate.Location = new System.Drawing.Point(114, 8);
            this.lbl_rate.Name = "lbl_rate";
            this.lbl_rate.Size = new System.Drawing.Size(36, 12);
            this.lbl_rate.TabIndex = 27;
            this.lbl_rate.Text = "600";
            this.lbl_rate.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(156, 8);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(55, 12);
            this.label11.TabIndex = 26;
            this.label11.Text = "[sec/sec]";
            // 
            // btnAply
            // 
            this.btnAply.Enabled = false;
            this.btnAply.Location = new System.Drawing.Point(264, 83);
            this.btnAply.Name = "btnAply";
            this.btnAply.Size = new System.Drawing.Size(75, 23);
            this.btnAply.TabIndex = 25;
            this.btnAply.Text = "Apply";
            this.btnAply.UseVisualStyleBackColor = true;
            this.btnAply.Click += new System.EventHandler(this.btnAply_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 12);
            this.label1.TabIndex = 18;
            this.label1.Text = "Acceleration Rate:";
            // 
            // trackBar
            // 
            this.trackBar.LargeChange = 2;
            this.trackBar.Location = new System.Drawing.Point(9, 32);
            this.trackBar.Maximum = 16;
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size(330, 45);
            this.trackBar.TabIndex = 17;
            this.trackBar.Value = 1;
            this.trackBar.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // btnSaveBuild
            // 
            this.btnSaveBuild.Location = new System.Drawing.Point(11, 83);
            this.btnSaveBuild.Name = "btnSaveBuild";
            this.btnSaveBuild.Size = new System.Drawing.Size(124, 23);
            this.btnSaveBuild.TabIndex = 28;
            this.btnSaveBuild.Text = "Make backup data";
            this.btnSaveBuild.UseVisualStyleBackColor = true;
            this.btnSaveBuild.Click += new System.EventHandler(this.btnSaveBuild_Click);
            // 
            // SystemControlPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnSaveBuild);
            this.Controls.Add(this.lbl_rate);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.btnAply);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.trackBar);
            this.Name = "SystemControlPanel";
            this.Size = new System.Drawing.Size(355, 120);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
