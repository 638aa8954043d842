/*
 * A base user control for panels that poll over BACnet. startBACnetConnection stores the building
 * number, interval and address list, starts the shared client and calls initDraw once. It then
 * calls reDraw on a background task every interval until the control is disposed or the main form
 * raises ConnectionClosedEvent. Both hooks are empty here, and reDraw runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ShizukuClient.Panels
{
    public partial class EmmulatorCommunicator : UserControl
    {
        // BACnet variables
        protected uint buildingNumber ;
        private int reload_millSec = 1000;

        /// <summary>
        /// Static, so all instances share one client, and each call to startBACnetConnection
        /// replaces it.
        /// </summary>
        protected static BacnetClient client;

        protected Dictionary<uint, BacnetAddress> adList = new Dictionary<uint, BacnetAddress>();

        // Connection close event
        public event EventHandler ConnectionClosedEvent;

        /// <summary>
        /// Lets derived classes raise the event, since C# allows an event to be invoked only inside
        /// its declaring class.
        /// </summary>
        protected void callConnectionClosedEvent()
        {
            if (this.ConnectionClosedEvent != null)
            {
                ConnectionClosedEvent(this, EventArgs.Empty);
            }
        }
        // Communication setting
        public bool CommunicationEnabled { get; set; } = false;

        public EmmulatorCommunicator()
        {
            InitializeComponent();
        }

        internal async void startBACnetConnection(uint buildingNumber, int reload_millSec, Dictionary<uint, BacnetAddress> adList, MainForm mForm)
        {
            this.buildingNumber = buildingNumber;
            this.reload_millSec = reload_millSec;
            this.adList = adList;

            client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false), 1000, 3);
            client.WritePriority = 8;
            client.Retries = 0;
            client.Timeout = 1000;
            client.Start();

            CancellationTokenSource ctSource = new CancellationTokenSource();
            // A disposed communicator no longer listens to the main form.
            EventHandler connectionClosed = (object sender, EventArgs e) => { ctSource.Cancel(); };
            this.Disposed += (object sender, EventArgs e) => { ctSource.Cancel(); mForm.ConnectionClosedEvent -= connectionClosed; };
            mForm.ConnectionClosedEvent += connectionClosed;

            // Runs on the calling thread, before the loop starts.
            initDraw();
            await Task.Factory.StartNew(() =>
            {
                while (true)
                {

                    if (ctSource.IsCancellationRequested) return;
                    // 前回の制御ステップからの時間割
                    Thread.Sleep(reload_millSec);

                    reDraw();
                }
            },ctSource.Token);
        }

        /// <summary>
        /// Called on a thread-pool thread, so overrides must marshal any control access to the UI
        /// thread.
        /// </summary>
        protected virtual void reDraw()
        {

        }
        protected virtual void initDraw()
        {

        }

    }
}
