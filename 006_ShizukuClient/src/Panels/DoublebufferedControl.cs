/*
 * A UserControl base with double buffering turned on, so it repaints without flicker.
 */
using System;
using System.Windows.Forms;

namespace ShizukuClient.Panels
{
    public partial class DoublebufferedControl : UserControl
    {
        public DoublebufferedControl()
        {
            InitializeComponent();
            
            // Double buffering option
            this.DoubleBuffered = true;
        }
    }
}
