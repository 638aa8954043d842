namespace ShizukuClient
{
    partial class E2R2Viewer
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbl_e2r2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbl_errValue = new System.Windows.Forms.Label();
            this.lbl_errTxt = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lbl_drrValue = new System.Windows.Forms.Label();
            this.lbl_drrTxt = new System.Windows.Forms.Label();
            this.lbl_errValue_cv = new System.Windows.Forms.Label();
            this.lbl_errTxt_cv = new System.Windows.Forms.Label();
            this.lbl_drrValue_cv = new System.Windows.Forms.Label();
            this.lbl_drrTxt_cv = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.lbl_e2r2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(545, 268);
            this.panel1.TabIndex = 5;
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            // 
            // lbl_e2r2
            // 
            this.lbl_e2r2.AutoSize = true;
            this.lbl_e2r2.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbl_e2r2.Font = new System.Drawing.Font("MS UI Gothic", 60F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lbl_e2r2.ForeColor = System.Drawing.Color.Lime;
            this.lbl_e2r2.Location = new System.Drawing.Point(0, 0);
            this.lbl_e2r2.Name = "lbl_e2r2";
            this.lbl_e2r2.Size = new System.Drawing.Size(290, 80);
            this.lbl_e2r2.TabIndex = 5;
            this.lbl_e2r2.Text = "0.00000";
            this.lbl_e2r2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbl_e2r2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.lbl_e2r2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lbl_errValue_cv);
            this.panel2.Controls.Add(this.lbl_errTxt_cv);
            this.panel2.Controls.Add(this.lbl_errValue);
            this.panel2.Controls.Add(this.lbl_errTxt);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 80);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(541, 24);
            this.panel2.TabIndex = 11;
            // 
            // lbl_errValue
            // 
            this.lbl_errValue.AutoSize = true;
            this.lbl_errValue.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbl_errValue.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_errValue.ForeColor = System.Drawing.Color.Lime;
            this.lbl_errValue.Location = new System.Drawing.Point(61, 0);
            this.lbl_errValue.Name = "lbl_errValue";
            this.lbl_errValue.Size = new System.Drawing.Size(87, 24);
            this.lbl_errValue.TabIndex = 11;
            this.lbl_errValue.Text = "0.00000";
            // 
            // lbl_errTxt
            // 
            this.lbl_errTxt.AutoSize = true;
            this.lbl_errTxt.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbl_errTxt.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_errTxt.ForeColor = System.Drawing.Color.White;
            this.lbl_errTxt.Location = new System.Drawing.Point(0, 0);
            this.lbl_errTxt.Name = "lbl_errTxt";
            this.lbl_errTxt.Size = new System.Drawing.Size(61, 24);
            this.lbl_errTxt.TabIndex = 10;
            this.lbl_errTxt.Text = " ERR";
            this.lbl_errTxt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lbl_drrValue_cv);
            this.panel3.Controls.Add(this.lbl_drrTxt_cv);
            this.panel3.Controls.Add(this.lbl_drrValue);
            this.panel3.Controls.Add(this.lbl_drrTxt);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 104);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(541, 24);
            this.panel3.TabIndex = 12;
            // 
            // lbl_drrValue
            // 
            this.lbl_drrValue.AutoSize = true;
            this.lbl_drrValue.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbl_drrValue.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_drrValue.ForeColor = System.Drawing.Color.Lime;
            this.lbl_drrValue.Location = new System.Drawing.Point(63, 0);
            this.lbl_drrValue.Name = "lbl_drrValue";
            this.lbl_drrValue.Size = new System.Drawing.Size(87, 24);
            this.lbl_drrValue.TabIndex = 15;
            this.lbl_drrValue.Text = "0.00000";
            // 
            // lbl_drrTxt
            // 
            this.lbl_drrTxt.AutoSize = true;
            this.lbl_drrTxt.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbl_drrTxt.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_drrTxt.ForeColor = System.Drawing.Color.White;
            this.lbl_drrTxt.Location = new System.Drawing.Point(0, 0);
            this.lbl_drrTxt.Name = "lbl_drrTxt";
            this.lbl_drrTxt.Size = new System.Drawing.Size(63, 24);
            this.lbl_drrTxt.TabIndex = 14;
            this.lbl_drrTxt.Text = " DRR";
            this.lbl_drrTxt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_errValue_cv
            // 
            this.lbl_errValue_cv.AutoSize = true;
            this.lbl_errValue_cv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_errValue_cv.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_errValue_cv.ForeColor = System.Drawing.Color.Lime;
            this.lbl_errValue_cv.Location = new System.Drawing.Point(189, 0);
            this.lbl_errValue_cv.Name = "lbl_errValue_cv";
            this.lbl_errValue_cv.Size = new System.Drawing.Size(87, 24);
            this.lbl_errValue_cv.TabIndex = 15;
            this.lbl_errValue_cv.Text = "0.00000";
            // 
            // lbl_errTxt_cv
            // 
            this.lbl_errTxt_cv.AutoSize = true;
            this.lbl_errTxt_cv.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbl_errTxt_cv.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_errTxt_cv.ForeColor = System.Drawing.Color.White;
            this.lbl_errTxt_cv.Location = new System.Drawing.Point(148, 0);
            this.lbl_errTxt_cv.Name = "lbl_errTxt_cv";
            this.lbl_errTxt_cv.Size = new System.Drawing.Size(41, 24);
            this.lbl_errTxt_cv.TabIndex = 14;
            this.lbl_errTxt_cv.Text = "CV";
            this.lbl_errTxt_cv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_drrValue_cv
            // 
            this.lbl_drrValue_cv.AutoSize = true;
            this.lbl_drrValue_cv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_drrValue_cv.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_drrValue_cv.ForeColor = System.Drawing.Color.Lime;
            this.lbl_drrValue_cv.Location = new System.Drawing.Point(191, 0);
            this.lbl_drrValue_cv.Name = "lbl_drrValue_cv";
            this.lbl_drrValue_cv.Size = new System.Drawing.Size(87, 24);
            this.lbl_drrValue_cv.TabIndex = 17;
            this.lbl_drrValue_cv.Text = "0.00000";
            // 
            // lbl_drrTxt_cv
            // 
            this.lbl_drrTxt_cv.AutoSize = true;
            this.lbl_drrTxt_cv.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbl_drrTxt_cv.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lbl_drrTxt_cv.ForeColor = System.Drawing.Color.White;
            this.lbl_drrTxt_cv.Location = new System.Drawing.Point(150, 0);
            this.lbl_drrTxt_cv.Name = "lbl_drrTxt_cv";
            this.lbl_drrTxt_cv.Size = new System.Drawing.Size(41, 24);
            this.lbl_drrTxt_cv.TabIndex = 16;
            this.lbl_drrTxt_cv.Text = "CV";
            this.lbl_drrTxt_cv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // E2R2Viewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(545, 268);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "E2R2Viewer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "E2R2";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbl_e2r2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lbl_errValue;
        private System.Windows.Forms.Label lbl_errTxt;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lbl_drrValue_cv;
        private System.Windows.Forms.Label lbl_drrTxt_cv;
        private System.Windows.Forms.Label lbl_drrValue;
        private System.Windows.Forms.Label lbl_drrTxt;
        private System.Windows.Forms.Label lbl_errValue_cv;
        private System.Windows.Forms.Label lbl_errTxt_cv;
    }
}
