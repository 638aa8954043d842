/*
 * Shows three line charts, each plotting the present value of one BACnet analog input or output
 * object, polled over BACnet/IP. startBACnetConnection starts a shared client, reads each known
 * device's name to fill the three device combo boxes, then starts one polling loop per chart.
 * Choosing a device reads its object list and fills that chart's instance combo box; choosing an
 * instance sets the chart's target field, which its loop reads on the UI thread through Invoke.
 * Each pass appends a timestamped row to the chart's DataTable and moves the two-day X window once
 * the time passes its end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO.BACnet;
using System.Threading.Tasks;
using System.Threading;

namespace ShizukuClient.Panels
{
    public class ChartPanel : UserControl
    {
        /// <summary>
        /// Multiplied by 100000 to form the adList key of the device whose clock timestamps every
        /// sample; for example 3 gives key 300000.
        /// </summary>
        private uint buildingNumber;
        /// <summary>
        /// Maps device instance ID to BACnet address; startBACnetConnection replaces this empty
        /// default.
        /// </summary>
        private Dictionary<uint, BacnetAddress> adList = new Dictionary<uint, BacnetAddress>();
        /// <summary>
        /// Static, so every ChartPanel shares one client and each startBACnetConnection call
        /// replaces it for all of them.
        /// </summary>
        private static BacnetClient client;
        private int reload_millSec = 1000;
        /// <summary>
        /// Devices that answered the name read, sorted by ID; entry i matches device combo item
        /// i+1, because item 0 is the header text.
        /// </summary>
        private bacnetDeviceInfos[] devInfos = new bacnetDeviceInfos[0];
        /// <summary>
        /// Analog objects of the device chosen for each chart; entry i matches instance combo item
        /// i+1.
        /// </summary>
        private bacnetDeviceInfos[] devInfosChrt1 = new bacnetDeviceInfos[0];
        private bacnetDeviceInfos[] devInfosChrt2 = new bacnetDeviceInfos[0];
        private bacnetDeviceInfos[] devInfosChrt3 = new bacnetDeviceInfos[0];
        /// <summary>
        /// Object each chart's loop polls; null makes the loop clear its chart and skip reading.
        /// </summary>
        private bacnetDeviceInfos bdvInfoCht1 = null;
        private bacnetDeviceInfos bdvInfoCht2 = null;
        private bacnetDeviceInfos bdvInfoCht3 = null;

        private Chart chart1;
        private Chart chart2;
        private GroupBox groupBox3;
        private ComboBox cbx_chart3_instIDs;
        private ComboBox cbx_chart3_dvList;
        private GroupBox groupBox2;
        private ComboBox cbx_chart2_instIDs;
        private ComboBox cbx_chart2_dvList;
        private GroupBox groupBox1;
        private ComboBox cbx_chart1_dvList;
        private ComboBox cbx_chart1_instIDs;
        private Panel panel1;
        private Chart chart3;
        private IContainer components = null;

        /// <summary>
        /// Holds either a device (type left at its default) or an object, in which case deviceID
        /// holds the object instance. Equals is not overridden, so the polling loop compares
        /// instances by reference.
        /// </summary>
        private class bacnetDeviceInfos
        {
            public uint deviceID;
            public BacnetAddress address;
            public string name;
            public BacnetObjectTypes type;

            /// <summary>
            /// BACnet Device情報
            /// </summary>
            /// <param name="deviceID">DeviceのInstance ID.</param>
            /// <param name="address">BACnet IP address（adList.Valueから引用）</param>
            /// <param name="name">Deviceのオブジェクトネーム.</param>
            public bacnetDeviceInfos(uint deviceID, BacnetAddress address, string name)
            {
                this.deviceID = deviceID;
                this.address = address;
                this.name = name;
            }

            /// <summary>
            /// BACnetオブジェクト情報
            /// </summary>
            /// <param name="deviceID">オブジェクトのInstance ID</param>
            /// <param name="address">オーナーDeviceのBACnet IP address（adList.Valueから引用）</param>
            /// <param name="name">オブジェクトの名前</param>
            /// <param name="type">オブジェクトタイプ</param>
            public bacnetDeviceInfos(uint deviceID, BacnetAddress address, string name, BacnetObjectTypes type)
            {
                this.deviceID = deviceID;
                this.address = address;
                this.name = name;
                this.type = type;
            }
        }
        /// <summary>
        /// Setting SelectedIndex to 0 raises the change handlers, which return at once for the
        /// header item.
        /// </summary>
        public ChartPanel()
        {
            InitializeComponent();        

            initChart(chart1);
            initChart(chart2);
            initChart(chart3);

            cbx_chart1_instIDs.SelectedIndex = cbx_chart1_dvList.SelectedIndex = 0;
            cbx_chart2_instIDs.SelectedIndex = cbx_chart2_dvList.SelectedIndex = 0;
            cbx_chart3_instIDs.SelectedIndex = cbx_chart3_dvList.SelectedIndex = 0;
        }

        /// <summary>
        /// initChartCombobox calls Invoke, so the control's handle must exist before this is
        /// called; the client must start before the device names are read and the loops need it
        /// too.
        /// </summary>
        internal void startBACnetConnection(uint buildingNumber, int reload_millSec, Dictionary<uint, BacnetAddress> adList)
        {
            this.buildingNumber = buildingNumber;
            this.reload_millSec = reload_millSec;
            this.adList = adList;

            // UDP port 0xBAC0 is the standard BACnet/IP port. With 0 retries and a 1000 ms
            // timeout, each unanswered read costs about one second.
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""), 1000, 3);
            client.Retries = 0;
            client.Timeout = 1000;
            client.Start();
            initChartCombobox();
            startChartDrawing(0);
            startChartDrawing(1);
            startChartDrawing(2);
        }
        #region init
        /// <summary>
        /// Replaces the designer series with a "Value" line series bound to a fresh DataTable,
        /// which the polling loop later fills.
        /// </summary>
        private static void initChart(Chart chart)
        {
            chart.Titles.Clear();
            chart.Series.Clear();
            DataTable dt = new DataTable();

            // Column 0 is the time and column 1 the value; startChartDrawing writes rows by these
            // indexes.
            dt.Columns.Add("DateTime", Type.GetType("System.DateTime"));
            dt.Columns.Add("Value", Type.GetType("System.Double"));

            chart.DataSource = dt;
            chart.Series.Add("Value");

            chart.Series["Value"].ChartType = SeriesChartType.Line;
            chart.Series["Value"].XValueMember = "DateTime";
            chart.Series["Value"].YValueMembers = "Value";
            chart.Series["Value"].BorderWidth = 3;
            chart.Series["Value"].IsVisibleInLegend = false;

            ChartArea ct = chart.ChartAreas[0];

            ct.BackColor = Color.DarkGray;
            ct.BorderColor = Color.White;
            ct.BorderWidth = 2;
            ct.AxisX.MajorGrid.LineColor = ct.AxisY.MajorGrid.LineColor = Color.Gray;
            ct.AxisX.LabelStyle.ForeColor = ct.AxisY.LabelStyle.ForeColor = Color.White;
            
            ct.AxisX.IntervalType = DateTimeIntervalType.Hours;
            ct.AxisX.LabelStyle.Format = "HH:mm";
            ct.AxisX.Interval = 1;
            ct.AxisX.TextOrientation = TextOrientation.Rotated270;

            // Starting two-day window; the first sample timed after its end makes
            // startChartDrawing move the window around that sample.
            DateTime minDT = new DateTime(1980, 6, 14, 0, 0, 0);
            DateTime maxDT = minDT.AddDays(2);
            ct.AxisX.Minimum = minDT.ToOADate();
            ct.AxisX.Maximum = maxDT.ToOADate();

            chart.DataBind();
        }
        /// <summary>
        /// Array.Sort with two arrays reorders addresses along with the sorted IDs, keeping each
        /// pair aligned.
        /// </summary>
        private void initChartCombobox()
        {
            uint[] ids = new uint[adList.Keys.Count];
            BacnetAddress[] addresses = new BacnetAddress[adList.Keys.Count];
            adList.Keys.CopyTo(ids, 0);
            adList.Values.CopyTo(addresses, 0);
            Array.Sort(ids, addresses);
            IList<BacnetValue> bv;
            List<bacnetDeviceInfos> devList = new List<bacnetDeviceInfos>();

            for (int i = 0; i < ids.Length; i++)
            {
                // Devices that fail to answer are left out, so devInfos can be shorter than
                // adList.
                bool bacnetRequested = client.ReadPropertyRequest(addresses[i],
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, ids[i]),
                    BacnetPropertyIds.PROP_OBJECT_NAME, out bv);
                if (bacnetRequested)
                    devList.Add(new bacnetDeviceInfos(ids[i],addresses[i],bv[0].Value.ToString()));
            }
            devInfos = devList.ToArray();

            ComboBox[] cbxs = { cbx_chart1_dvList, cbx_chart2_dvList, cbx_chart3_dvList };
            for (int i = 0; i < cbxs.Length; i++)
            {
                // Invoke runs the delegate synchronously, so the captured loop variable i still
                // holds the current index when it executes.
                this.Invoke(new Action(() => {
                    cbxs[i].Items.Clear();
                    cbxs[i].Items.Add("BACnet Devices");
                    for (int j = 0; j < devInfos.Length; j++)
                        cbxs[i].Items.Add(
                            devInfos[j].deviceID + "  :  " + devInfos[j].name);
                    cbxs[i].SelectedIndex = 0;
                }));
            }
        }
        #endregion

        #region updateValue
        /// <summary>
        /// Runs an endless loop on a pool thread; each pass sleeps, checks for cancellation, then
        /// does all chart work and BACnet reads inside Invoke on the UI thread. chartNumber 0 picks
        /// chart1, 1 picks chart2, any other value chart3.
        /// </summary>
        private async void startChartDrawing(int chartNumber)
        {
            Chart cht;
            CancellationTokenSource cts = new CancellationTokenSource();
            if (chartNumber == 0) cht = chart1;
            else if (chartNumber == 1) cht = chart2;
            else cht = chart3;
            // Disposing the panel ends the loop at its next pass.
            this.Disposed += (object sender, EventArgs e) =>
            {
                if (cts != null) cts.Cancel();
            };

            await Task.Factory.StartNew(() =>
            {
                // Last object polled by this loop; a new target reference triggers a reset of the
                // chart.
                bacnetDeviceInfos lstInf = null;
                while (true)
                {//reload_millSec間隔で更新
                    Thread.Sleep(reload_millSec);
                    // Cancellation is checked only after the sleep, so the loop can outlive
                    // disposal by up to reload_millSec.
                    if (cts.IsCancellationRequested) return;
                    this.Invoke(new Action(() =>
                    {
                        DataTable dt = (DataTable)cht.DataSource;
                        bacnetDeviceInfos tgtInf;
                        if (chartNumber == 0) tgtInf = bdvInfoCht1;
                        else if (chartNumber == 1) tgtInf = bdvInfoCht2;
                        else tgtInf = bdvInfoCht3;

                        if (tgtInf == null)
                        {
                            if (dt.Rows.Count != 0) dt.Clear();
                            return;
                        }
                        // New target: old rows are dropped and one of four colors is picked at
                        // random, e.g. 0.6 falls in the third range and gives Yellow.
                        if (!tgtInf.Equals(lstInf))
                        {//tgtInfが空でない＆前回値と異なればDataTableをクリアー
                            dt.Clear();
                            double rndmDbl = new Random().NextDouble();
                            if (rndmDbl < 0.25) cht.Series["Value"].Color = Color.Aqua;
                            else if (rndmDbl < 0.5) cht.Series["Value"].Color = Color.Lime;
                            else if (rndmDbl < 0.75) cht.Series["Value"].Color = Color.Yellow;
                            else cht.Series["Value"].Color = Color.Magenta;
                            lstInf = tgtInf;
                        }

                        IList<BacnetValue> value;
                        // Uses the stored object type and instance; a failed read ends the pass
                        // without adding a row.
                        bool bacnetRequested = client.ReadPropertyRequest(lstInf.address,
                            new BacnetObjectId(lstInf.type, lstInf.deviceID),
                            BacnetPropertyIds.PROP_PRESENT_VALUE, out value);
                        if (!bacnetRequested) return;


                        // Time comes from the device at key buildingNumber * 100000, which must be
                        // present in adList.
                        DateTime dtVal = ShizukuGeneralFncs.LoadDateTime(client, adList[buildingNumber * 100000]);
                        DataRow dr = dt.NewRow();
                        dr[0] = dtVal;
                        dr[1] = value[0].Value;
                        dt.Rows.Add(dr);

                        //日付修正
                        ChartArea ct = cht.ChartAreas[0];
                        // Worked case: a sample at 09:30 on day D, past the window end, sets the
                        // minimum to midnight starting day D-1 and the maximum two days later,
                        // midnight ending day D+1.
                        DateTime maxDT = DateTime.FromOADate(ct.AxisX.Maximum);
                        DateTime minDT = DateTime.FromOADate(ct.AxisX.Minimum);
                        if (maxDT < dtVal)
                        {
                            minDT = dtVal.AddDays(-1);
                            minDT = new DateTime(minDT.Year, minDT.Month, minDT.Day, 0, 0, 0);
                            maxDT = minDT.AddDays(2);
                            ct.AxisX.Minimum = minDT.ToOADate();
                            ct.AxisX.Maximum = maxDT.ToOADate();
                            // Rows are added in time order, so the oldest is at index 0. Nothing
                            // calls AcceptChanges, so Delete removes each Added row outright and
                            // the next one moves up. The row just added is later than minDT, so
                            // the loop stops before the table empties.
                            while (Convert.ToDateTime(dt.Rows[0][0]) < minDT)
                                dt.Rows[0].Delete();
                        }


                        // Rebinding copies the DataTable into the series, since rows added to the
                        // table are not drawn until then.
                        cht.DataBind();
                        cht.Invalidate();
                    }));
                }
            }, cts.Token);
        }
        #endregion

        #region Comboboxes_SelectedIndexChanged

        /// <summary>
        /// Index 0 is the header, so item n maps to devInfos[n - 1]. On success this rebuilds the
        /// matching instance combo and clears that chart's target.
        /// </summary>
        private void cbx_chart_dvList_SelectedIndexChanged(object sender, EventArgs e)
        {//デバイス選択コンボボックス変更時イベント
            int selIdx = ((ComboBox)sender).SelectedIndex;
            if (selIdx <= 0) return;

            bacnetDeviceInfos bdvInfo = devInfos[selIdx - 1];
            if (!adList.ContainsKey(bdvInfo.deviceID)) return;

            IList<BacnetValue> ObjList;
            bool bacnetRequested = client.ReadPropertyRequest(adList[bdvInfo.deviceID], new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                bdvInfo.deviceID), BacnetPropertyIds.PROP_OBJECT_LIST, out ObjList);
            if (!bacnetRequested) return;
            this.Cursor = Cursors.WaitCursor;

            List<bacnetDeviceInfos> bdvInfoList = new List<bacnetDeviceInfos>();
            // Array index uint.MaxValue asks for the whole property, not one array element.
            BacnetPropertyReference[] prt = new BacnetPropertyReference[] {
                new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_OBJECT_NAME, uint.MaxValue)};
            List<BacnetReadAccessSpecification> objListLst = new List<BacnetReadAccessSpecification> { };

            //先頭インデックスは電算の場合は電算を意味するDevice_INS（0から4194303）オブジェクトであるので無視
            for (int i = 0; i < ObjList.Count; i++)
            {
                BacnetObjectId t = (BacnetObjectId)ObjList[i].Value;
                if (t.Type == BacnetObjectTypes.OBJECT_ANALOG_INPUT ||
                    t.Type == BacnetObjectTypes.OBJECT_ANALOG_OUTPUT)
                    objListLst.Add(new BacnetReadAccessSpecification(
                            new BacnetObjectId(t.type, t.Instance), prt));

                // A batch is sent once it holds more than 20 specifications or the last list entry
                // is reached; 50 analog objects go out as 21, 21 and 8. Results are paired with
                // specifications by position, and a failed batch is dropped.
                if (20 < objListLst.Count || i == ObjList.Count - 1)
                {
                    IList<BacnetReadAccessResult> Values;

                    if (client.ReadPropertyMultipleRequest(adList[bdvInfo.deviceID], objListLst, out Values))
                    {
                        for (int j = 0; j < Values.Count; j++)
                            bdvInfoList.Add(new bacnetDeviceInfos(objListLst[j].objectIdentifier.Instance,
                                bdvInfo.address, Values[j].values[0].value[0].Value.ToString(), objListLst[j].objectIdentifier.type));
                    }
                    objListLst.Clear();
                }

            }
            (sender.Equals(cbx_chart1_dvList) ? cbx_chart1_instIDs :
                sender.Equals(cbx_chart2_dvList) ? cbx_chart2_instIDs : cbx_chart3_instIDs).Items.Clear();

            (sender.Equals(cbx_chart1_dvList) ? cbx_chart1_instIDs :
                sender.Equals(cbx_chart2_dvList) ? cbx_chart2_instIDs : cbx_chart3_instIDs).Items.Add("BACnet Device Instances");

            // Setting SelectedIndex to 0 afterwards raises the instance handler, which ignores the
            // header.
            for (int i = 0; i < bdvInfoList.Count; i++)
            {
                (sender.Equals(cbx_chart1_dvList) ? cbx_chart1_instIDs :
                sender.Equals(cbx_chart2_dvList) ? cbx_chart2_instIDs : cbx_chart3_instIDs).Items.Add(bdvInfoList[i].deviceID + "  :  " + bdvInfoList[i].name);
            }
            (sender.Equals(cbx_chart1_dvList) ? cbx_chart1_instIDs :
               sender.Equals(cbx_chart2_dvList) ? cbx_chart2_instIDs : cbx_chart3_instIDs).SelectedIndex = 0;

            // Clearing the target makes that chart's loop empty its table until an instance is
            // chosen from the new list.
            if (sender.Equals(cbx_chart1_dvList))
            {
                devInfosChrt1 = bdvInfoList.ToArray();
                if (bdvInfoCht1 != null) lock (bdvInfoCht1) bdvInfoCht1 = null;
            }
            else if (sender.Equals(cbx_chart2_dvList))
            {
                devInfosChrt2 = bdvInfoList.ToArray();
                if (bdvInfoCht2 != null) lock (bdvInfoCht2) bdvInfoCht2 = null;
            }
            else
            {
                devInfosChrt3 = bdvInfoList.ToArray();
                if (bdvInfoCht3 != null) lock (bdvInfoCht3) bdvInfoCht3 = null;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Item n of the instance combo maps to entry n - 1 of the list stored for the same chart;
        /// the assignment becomes the loop's new target on its next pass.
        /// </summary>
        private void cbx_chart_instIDs_SelectedIndexChanged(object sender, EventArgs e)
        {//インスタンスID選択コンボボックス変更時イベント
            int selIdx = ((ComboBox)sender).SelectedIndex;
            if (selIdx <= 0) return;

            if (sender.Equals(cbx_chart1_instIDs))
            {
                if (bdvInfoCht1 != null) lock (bdvInfoCht1) bdvInfoCht1 = devInfosChrt1[selIdx - 1];
                else bdvInfoCht1 = devInfosChrt1[selIdx - 1];
            }
            else if (sender.Equals(cbx_chart2_instIDs))
            {
                if (bdvInfoCht2 != null) lock (bdvInfoCht2) bdvInfoCht2 = devInfosChrt2[selIdx - 1];
                else bdvInfoCht2 = devInfosChrt2[selIdx - 1];
            }
            else
            {
                if (bdvInfoCht3 != null) lock (bdvInfoCht3) bdvInfoCht3 = devInfosChrt3[selIdx - 1];
                else bdvInfoCht3 = devInfosChrt3[selIdx - 1];
            }
        }

        #endregion

        /// <summary>
        /// base.Dispose raises the Disposed event, which cancels the polling loops started in
        /// startChartDrawing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel and the first two charts dock to the top and chart3 fills the rest; docking
        /// applies in reverse order of Controls.Add, so the panel ends up uppermost.
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            ChartArea chartArea2 = new ChartArea();
            Legend legend2 = new Legend();
            Series series2 = new Series();
            ChartArea chartArea3 = new ChartArea();
            Legend legend3 = new Legend();
            Series series3 = new Series();
            this.chart1 = new Chart();
            this.chart2 = new Chart();
            this.groupBox3 = new GroupBox();
            this.cbx_chart3_instIDs = new ComboBox();
            this.cbx_chart3_dvList = new ComboBox();
            this.groupBox2 = new GroupBox();
            this.cbx_chart2_instIDs = new ComboBox();
            this.cbx_chart2_dvList = new ComboBox();
            this.groupBox1 = new GroupBox();
            this.cbx_chart1_dvList = new ComboBox();
            this.cbx_chart1_instIDs = new ComboBox();
            this.panel1 = new Panel();
            this.chart3 = new Chart();
            ((ISupportInitialize)(this.chart1)).BeginInit();
            ((ISupportInitialize)(this.chart2)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.chart3)).BeginInit();
            this.SuspendLayout();
            // 
            // chart1
            // 
            this.chart1.BackColor = Color.Black;
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            this.chart1.Dock = DockStyle.Top;
            legend1.Name = "Legend1";
            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new Point(0, 85);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart1.Series.Add(series1);
            this.chart1.Size = new Size(1900, 300);
            this.chart1.TabIndex = 137;
            this.chart1.Text = "chart3";
            // 
            // chart2
            // 
            this.chart2.BackColor = Color.Black;
            chartArea2.Name = "ChartArea1";
            this.chart2.ChartAreas.Add(chartArea2);
            this.chart2.Dock = DockStyle.Top;
            legend2.Name = "Legend1";
            this.chart2.Legends.Add(legend2);
            this.chart2.Location = new Point(0, 385);
            this.chart2.Name = "chart2";
            series2.ChartArea = "ChartArea1";
            series2.Legend = "Legend1";
            series2.Name = "Series1";
            this.chart2.Series.Add(series2);
            this.chart2.Size = new Size(1900, 300);
            this.chart2.TabIndex = 136;
            this.chart2.Text = "chart2";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cbx_chart3_instIDs);
            this.groupBox3.Controls.Add(this.cbx_chart3_dvList);
            this.groupBox3.Location = new Point(1243, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(600, 76);
            this.groupBox3.TabIndex = 133;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Chart 3";
            // 
            // cbx_chart3_instIDs
            // 
            this.cbx_chart3_instIDs.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_chart3_instIDs.FormattingEnabled = true;
            this.cbx_chart3_instIDs.Items.AddRange(new object[] { "BACnet Device Instances" });
            this.cbx_chart3_instIDs.Location = new Point(6, 44);
            this.cbx_chart3_instIDs.Name = "cbx_chart3_instIDs";
            this.cbx_chart3_instIDs.Size = new Size(588, 20);
            this.cbx_chart3_instIDs.TabIndex = 130;
            this.cbx_chart3_instIDs.SelectedIndexChanged += new EventHandler(this.cbx_chart_instIDs_SelectedIndexChanged);
            // 
            // cbx_chart3_dvList
            // 
            this.cbx_chart3_dvList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_chart3_dvList.FormattingEnabled = true;
            this.cbx_chart3_dvList.Items.AddRange(new object[] { "BACnet Devices" });
            this.cbx_chart3_dvList.Location = new Point(6, 18);
            this.cbx_chart3_dvList.Name = "cbx_chart3_dvList";
            this.cbx_chart3_dvList.Size = new Size(346, 20);
            this.cbx_chart3_dvList.TabIndex = 130;
            this.cbx_chart3_dvList.SelectedIndexChanged += new EventHandler(this.cbx_chart_dvList_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cbx_chart2_instIDs);
            this.groupBox2.Controls.Add(this.cbx_chart2_dvList);
            this.groupBox2.Location = new Point(623, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(600, 76);
            this.groupBox2.TabIndex = 134;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Chart 2";
            // 
            // cbx_chart2_instIDs
            // 
            this.cbx_chart2_instIDs.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_chart2_instIDs.FormattingEnabled = true;
            this.cbx_chart2_instIDs.Items.AddRange(new object[] { "BACnet Device Instances" });
            this.cbx_chart2_instIDs.Location = new Point(6, 44);
            this.cbx_chart2_instIDs.Name = "cbx_chart2_instIDs";
            this.cbx_chart2_instIDs.Size = new Size(588, 20);
            this.cbx_chart2_instIDs.TabIndex = 129;
            this.cbx_chart2_instIDs.SelectedIndexChanged += new EventHandler(this.cbx_chart_instIDs_SelectedIndexChanged);
            // 
            // cbx_chart2_dvList
            // 
            this.cbx_chart2_dvList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_chart2_dvList.FormattingEnabled = true;
            this.cbx_chart2_dvList.Items.AddRange(new object[] { "BACnet Devices" });
            this.cbx_chart2_dvList.Location = new Point(6, 18);
            this.cbx_chart2_dvList.Name = "cbx_chart2_dvList";
            this.cbx_chart2_dvList.Size = new Size(346, 20);
            this.cbx_chart2_dvList.TabIndex = 129;
            this.cbx_chart2_dvList.SelectedIndexChanged += new EventHandler(this.cbx_chart_dvList_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbx_chart1_dvList);
            this.groupBox1.Controls.Add(this.cbx_chart1_instIDs);
            this.groupBox1.Location = new Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(600, 76);
            this.groupBox1.TabIndex = 135;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Chart 1";
            // 
            // cbx_chart1_dvList
            // 
            this.cbx_chart1_dvList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_chart1_dvList.FormattingEnabled = true;
            this.cbx_chart1_dvList.Items.AddRange(new object[] { "BACnet Devices" });
            this.cbx_chart1_dvList.Location = new Point(6, 18);
            this.cbx_chart1_dvList.Name = "cbx_chart1_dvList";
            this.cbx_chart1_dvList.Size = new Size(346, 20);
            this.cbx_chart1_dvList.TabIndex = 127;
            this.cbx_chart1_dvList.SelectedIndexChanged += new EventHandler(this.cbx_chart_dvList_SelectedIndexChanged);
            // 
            // cbx_chart1_instIDs
            // 
            this.cbx_chart1_instIDs.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_chart1_instIDs.FormattingEnabled = true;
            this.cbx_chart1_instIDs.Items.AddRange(new object[] { "BACnet Device Instances" });
            this.cbx_chart1_instIDs.Location = new Point(6, 44);
            this.cbx_chart1_instIDs.Name = "cbx_chart1_instIDs";
            this.cbx_chart1_instIDs.Size = new Size(588, 20);
            this.cbx_chart1_instIDs.TabIndex = 128;
            this.cbx_chart1_instIDs.SelectedIndexChanged += new EventHandler(this.cbx_chart_instIDs_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.groupBox3);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(1900, 85);
            this.panel1.TabIndex = 138;
            // 
            // chart3
            // 
            this.chart3.BackColor = Color.Black;
            chartArea3.Name = "ChartArea1";
            this.chart3.ChartAreas.Add(chartArea3);
            this.chart3.Dock = DockStyle.Fill;
            legend3.Name = "Legend1";
            this.chart3.Legends.Add(legend3);
            this.chart3.Location = new Point(0, 685);
            this.chart3.Name = "chart3";
            series3.ChartArea = "ChartArea1";
            series3.Legend = "Legend1";
            series3.Name = "Series1";
            this.chart3.Series.Add(series3);
            this.chart3.Size = new Size(1900, 315);
            this.chart3.TabIndex = 139;
            this.chart3.Text = "chart1";
            // 
            // ChartPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chart3);
            this.Controls.Add(this.chart2);
            this.Controls.Add(this.chart1);
            this.Controls.Add(this.panel1);
            this.Name = "ChartPanel";
            this.Size = new Size(1900, 1000);
            ((ISupportInitialize)(this.chart1)).EndInit();
            ((ISupportInitialize)(this.chart2)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.chart3)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
