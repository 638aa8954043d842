/*
 * A fixed tool window that fills with one SystemControlPanel and hands it the connection settings.
 */
using System.Collections.Generic;
using System.IO.BACnet;
using System.Windows.Forms;

namespace ShizukuClient
{
    public partial class SystemControlForm : Form
    {
        public SystemControlForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passes every argument through unchanged and in the same order; millisec becomes the
        /// panel's interval argument.
        /// </summary>
        public void StartBACnetConnction(uint buildingNumber, int millisec, Dictionary<uint, BacnetAddress> adList, MainForm mForm)
        {
            systemControlPanel1.startBACnetConnection(buildingNumber, millisec, adList, mForm);
        }
    }
}
