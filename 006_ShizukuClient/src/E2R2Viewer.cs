/*
 * A borderless black window that polls one BACnet device for five analog-input present values and
 * shows them on LED-style labels: one large value and two rows, each holding a value and a second
 * value under "CV". The constructor loads an embedded font, puts it on every label and sizes the
 * form to the widest row. startBACnetConnection polls once a second on a background task and posts
 * each label update to the UI thread with Invoke. Polling stops when the viewer is disposed or the
 * main form raises its ConnectionClosedEvent. The panel and the large label forward left-button
 * drags to move the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO.BACnet;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ShizukuClient
{
    public partial class E2R2Viewer : Form
    {
        /// <summary>
        /// Raised from the polling task's thread, not the UI thread, so a handler that touches
        /// controls has to marshal the call itself.
        /// </summary>
        public event EventHandler ConnectionClosedEvent;

        /// <summary>
        /// Cursor position, in the pressed control's coordinates, at the last left-button press;
        /// the drag handler measures every move from it.
        /// </summary>
        private Point mousePoint;

        /// <summary>
        /// Holds the family loaded from the font resource; it is disposed with the form, before the
        /// memory behind it is freed.
        /// </summary>
        PrivateFontCollection pfc = new PrivateFontCollection();

        public E2R2Viewer()
        {
            // Must run first, because the code below reads and replaces the fonts of labels that
            // it creates.
            InitializeComponent();

            // font loading
            byte[] font_data = ShizukuClient.Properties.Resources.digital_7;
            // The memory font needs unmanaged memory, so the resource bytes are copied into a
            // CoTaskMem block first. The block must outlive the fonts made from it, so it is freed
            // with the form.
            IntPtr data = Marshal.AllocCoTaskMem(font_data.Length);
            Marshal.Copy(font_data, 0, data, font_data.Length);
            pfc.AddMemoryFont(data, font_data.Length);
            Disposed += (sender, e) => { pfc.Dispose(); Marshal.FreeCoTaskMem(data); };

            // LED font setup
            lbl_e2r2.UseCompatibleTextRendering     =
            lbl_errValue.UseCompatibleTextRendering =
            lbl_errTxt.UseCompatibleTextRendering   =
            lbl_errValue_cv.UseCompatibleTextRendering =
            lbl_errTxt_cv.UseCompatibleTextRendering   =
            lbl_drrValue.UseCompatibleTextRendering =
            lbl_drrTxt.UseCompatibleTextRendering   =
            lbl_drrValue_cv.UseCompatibleTextRendering =
            lbl_drrTxt_cv.UseCompatibleTextRendering   = true;
            // Families[0] is the only family loaded from the embedded font, so every label uses
            // it. Mono's libgdiplus can neither make nor measure a font of a private family; there
            // the installed family of the same name (fonts-dseg) stands in.
            FontFamily family = pfc.Families[0];
            // Making and measuring one throwaway font is the probe: an ArgumentException from
            // either step marks a platform that cannot use the private family.
            try { using (Font font = new Font(family, 18)) font.GetHeight(); }
            catch (ArgumentException) { family = new FontFamily(family.Name); }
            // Only the large value is underlined; the sizes 60 and 18 match the point sizes the
            // designer gave each label.
            lbl_e2r2.Font = new Font(family, 60, FontStyle.Underline);
            lbl_errTxt.Font = new Font(family, 18);
            lbl_errValue.Font = new Font(family, 18);
            lbl_errTxt_cv.Font = new Font(family, 18);
            lbl_errValue_cv.Font = new Font(family, 18);
            lbl_drrTxt.Font = new Font(family, 18);
            lbl_drrValue.Font = new Font(family, 18);
            lbl_drrTxt_cv.Font = new Font(family, 18);
            lbl_drrValue_cv.Font = new Font(family, 18);

            // form width adjustment
            this.Width  = Math.Max(Math.Max(lbl_e2r2.Width, lbl_errTxt.Width + lbl_errValue.Width + lbl_errTxt_cv.Width + lbl_errValue_cv.Width), lbl_drrTxt.Width + lbl_drrValue.Width + lbl_drrTxt_cv.Width + lbl_drrValue_cv.Width);
            // The labels are AutoSize, so their sizes follow the new fonts. The width set just
            // above is the widest of the large label and each row's four labels summed; with the
            // designer sizes that is max(290, 61+87+41+87=276, 63+87+41+87=278) = 290, and the
            // height is 80+24+24 = 128.
            this.Height = lbl_e2r2.Height + lbl_errTxt.Height + lbl_drrTxt.Height;
        }
        /// <summary>
        /// async void, so the caller cannot await it; it returns at the first await while the loop
        /// keeps running. Each viewer owns its client and disposes it when the loop ends.
        /// </summary>
        internal async void startBACnetConnection(BacnetAddress bacAddress, MainForm mForm)
        {
            BacnetClient client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false), 1000, 3);
            client.WritePriority = 8;
            // No retries, so a device that does not answer within the 1000 ms timeout gives one
            // failed read per pass.
            client.Retries = 0;
            client.Timeout = 1000;
            client.Start();

            CancellationTokenSource ctSource = new CancellationTokenSource();
            // Either closing this viewer or the main form's connection loss stops the loop at its
            // next pass. A closed viewer no longer listens to the main form.
            EventHandler connectionClosed = (object sender, EventArgs e) => { ctSource.Cancel(); };
            this.Disposed        += (object sender, EventArgs e) => { ctSource.Cancel(); mForm.ConnectionClosedEvent -= connectionClosed; };
            mForm.ConnectionClosedEvent += connectionClosed;

            try
            {
                // The token only stops the task from starting if it is already cancelled; once
                // running, the loop has to check the token itself.
                await Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        // Checked once per pass, so a cancel that arrives during a read or the
                        // sleep takes effect only at the start of the next pass.
                        if (ctSource.IsCancellationRequested) return;

                        // property type
                        BacnetPropertyReference[] propertyReference = {
                            new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue) };
                        // read properties
                        BacnetReadAccessSpecification[] property_read = {
                            new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)obj_Indices.obj_e2r2), propertyReference),
                            new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)obj_Indices.obj_err), propertyReference) ,
                            new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)obj_Indices.obj_drr), propertyReference),
                            new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)obj_Indices.obj_err_inst), propertyReference),
                            new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)obj_Indices.obj_drr_inst), propertyReference)
                        };
                        // All five objects go out in one ReadPropertyMultiple request.
                        // uint.MaxValue as the array index asks for the whole property rather than
                        // one element.
                        IList<BacnetReadAccessResult> read;

                        if (client.ReadPropertyMultipleRequest(bacAddress, property_read, out read))
                        {
                            // Results are taken by position, so indices 0 to 4 have to stay in the
                            // order of property_read: e2r2, err, drr, err_inst, drr_inst.
                            double e2r2 = (double)read[0].values[0].value[0].Value;
                            double err = (double)read[1].values[0].value[0].Value;
                            double drr = (double)read[2].values[0].value[0].Value;
                            double err_inst = (double)read[3].values[0].value[0].Value;
                            double drr_inst = (double)read[4].values[0].value[0].Value;

                            // Stops before any Invoke once the labels are gone.
                            if (this.IsDisposed) return;
                            lbl_e2r2.Invoke(new System.Action(() =>
                            {
                                // Scales by 10000 and drops the sign, for example 0.012345 becomes
                                // 123.45 and shows as "0123.45".
                                // Rounded to the two decimals shown first, so that a fraction
                                // such as .999 carries into the whole part.
                                double val = Math.Round(10000 * Math.Abs(e2r2), 2);
                                // Another trace: 0.00075 gives 7.50, so "0007" plus "0.50" with
                                // its leading zero trimmed, which is "0007.50". A whole part of
                                // more than four digits prints in full.
                                string format = ((int)val).ToString("0000");
                                format += (val - (int)val).ToString("F2").TrimStart(new[] { '0' });
                                lbl_e2r2.Text = format;
                                // The text has no sign, so colour carries it and is taken from the
                                // raw value: zero white, negative red, positive lime.
                                if (e2r2 == 0)
                                    lbl_e2r2.ForeColor = System.Drawing.Color.White;
                                else if (e2r2 < 0)
                                    lbl_e2r2.ForeColor = System.Drawing.Color.Red;
                                else
                                    lbl_e2r2.ForeColor = System.Drawing.Color.Lime;
                            }));

                            // The four smaller values show the absolute value to five decimals;
                            // only red marks a negative, and zero stays lime. Each Invoke blocks
                            // the poll thread until the UI thread has run it.
                            lbl_errValue.Invoke(new System.Action(() =>
                            {
                                lbl_errValue.Text = Math.Abs(err).ToString("F5");
                                if (err < 0) lbl_errValue.ForeColor = System.Drawing.Color.Red;
                                else lbl_errValue.ForeColor = System.Drawing.Color.Lime;
                            }));

                            lbl_drrValue.Invoke(new System.Action(() =>
                            {
                                lbl_drrValue.Text = Math.Abs(drr).ToString("F5");
                                if (drr < 0) lbl_drrValue.ForeColor = System.Drawing.Color.Red;
                                else lbl_drrValue.ForeColor = System.Drawing.Color.Lime;
                            }));

                            lbl_errValue_cv.Invoke(new System.Action(() =>
                            {
                                lbl_errValue_cv.Text = Math.Abs(err_inst).ToString("F5");
                                if (err_inst < 0) lbl_errValue_cv.ForeColor = System.Drawing.Color.Red;
                                else lbl_errValue_cv.ForeColor = System.Drawing.Color.Lime;
                            }));

                            lbl_drrValue_cv.Invoke(new System.Action(() =>
                            {
                                lbl_drrValue_cv.Text = Math.Abs(drr_inst).ToString("F5");
                                if (drr_inst < 0) lbl_drrValue_cv.ForeColor = System.Drawing.Color.Red;
                                else lbl_drrValue_cv.ForeColor = System.Drawing.Color.Lime;
                            }));
                        }
                        else
                        {
                            // Raised on every failed read; polling goes on.
                            if (ConnectionClosedEvent != null) ConnectionClosedEvent(this, EventArgs.Empty);
                        }
                        // The pause follows every pass, whether or not the read succeeded.
                        Thread.Sleep(1000);
                    }
                },ctSource.Token);
            }
            catch { }
            // The empty catch ends polling quietly on any exception from the task, cancellation
            // included, and the client is disposed either way.
            client.Dispose();
        }

        /// <summary>
        /// Used as analog-input instance numbers on the device; this viewer reads five of them.
        /// </summary>
        enum obj_Indices
        {
            obj_accRate = 0,
            obj_styOccs = 1,
            obj_dssOccs = 2,
            obj_ctrlSpd = 3,
            obj_e2r2 = 4,
            obj_err = 5,
            obj_drr = 6,
            obj_makeBackup = 7,
            obj_err_inst = 8,
            obj_drr_inst = 9,

        };

        // --------------------------- drag behaior setting
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left-button press sets the anchor; any other button leaves the last one in
            // place.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                this.mousePoint = new Point(e.X, e.Y);
        }
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // The pressed control captures the mouse, so down and move come from the same
                // control and the difference is a true offset; moving the form by it keeps the
                // cursor over the anchor.
                this.Left += e.X - this.mousePoint.X;
                this.Top += e.Y - this.mousePoint.Y;
            }
        }
    }
}
