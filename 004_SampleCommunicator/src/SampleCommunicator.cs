/*
 * Every 300 seconds, for each of 28 BACnet devices, reads six pairs of analog inputs, turns each
 * pair into the dry-bulb temperature that gives a PMV of zero, and writes that temperature, held
 * within 16–30, back to the same device. The constructor opens and starts the BACnet client, and
 * Communicate passes the inherited address table and the current time to pmvControl. pmvControl
 * and pmvControl2 share the lastPMVControl timestamp, so a run of either one restarts the
 * 300-second wait for both. calculateTemperature holds the comfort calculation that both use.
 */
using Shizuku;
using System;
using System.Collections.Generic;
using Popolo.HumanBody;
using System.IO.BACnet;

namespace SampleCommunicator
{
    /// <summary>
    /// Holds one BACnet client for its whole lifetime, and every read and write below goes through
    /// it, one request at a time inside the nested loops.
    /// </summary>
    public class SampleCommunicator : AbstractShizukuBACnetCommunicator
    {
        const bool ENABLE_PMV_CONTROL = true;

        private BacnetClient client; // BACnetユーティリティクラス
        /// <summary>
        /// Starts far in the past, so the first pmvControl call always finds more than 300 seconds
        /// elapsed and runs at once.
        /// </summary>
        private DateTime lastPMVControl = new DateTime(1000, 1, 1, 0, 0, 0);

        public SampleCommunicator()
        {
            // Listens on UDP port 47808, the standard BACnet/IP port; the client must be started
            // before any request below is sent.
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(47808, false), 1000, 3);
            // In BACnet a lower number is a higher priority, so commands a device holds at
            // priorities 1–6 still override these setpoints.
            client.WritePriority = 7;
            client.Start();
        }

        /* 面倒なので初期化処理は何も書かない */
        public override void Communicate(DateTime dtNow) 
        {
            // 全サーモのPMV制御
            pmvControl(BacnetAddressList, dtNow);
        }

        public override void EndCommunication(DateTime dtNow)
        {
        }

        private void pmvControl(Dictionary<uint, BacnetAddress> addList, DateTime dtNow)
        {
            // With the last run at 10:00:00, a call at 10:04:59 returns at once and a call at
            // 10:05:00 proceeds. The timestamp is set before any request is sent, so a pass in
            // which every read fails still waits the full 300 seconds.
            if ((dtNow - this.lastPMVControl).TotalSeconds < 300.0) return;
            this.lastPMVControl = dtNow;

            // f runs from 1 to 7 and thNo from 1 to 4, which gives 28 device ids.
            for (int f = 1; f < 8; f++)
            {
                for (int thNo = 1; thNo < 5; thNo++)
                {
                    // For example, f=3 and thNo=2 give 104302. Each id must be a key of addList,
                    // because the Dictionary indexer throws KeyNotFoundException for a missing key
                    // and that ends the whole pass.
                    uint devId = (uint)(104000 + f * 100 + thNo);

                    // share領域を読み込む
                    var propReferences = new BacnetPropertyReference[] { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue) };
                    // uint.MaxValue as the array index asks for the whole present value rather
                    // than one element. The results are read back by position below, so instances
                    // 68–73 must stay first and 95–100 last, with each group in the same order.
                    var readAccessSpecification = new BacnetReadAccessSpecification[]
                            {
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 68), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 69), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 70), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 71), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 72), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 73), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 95), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 96), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 97), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 98), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 99), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 100), propReferences)
                            };
                    IList<BacnetReadAccessResult> share;
                    // A failed read skips only this device, and nothing is written to it.
                    if (!this.client.ReadPropertyMultipleRequest(addList[devId], readAccessSpecification, out share))
                    {
                        continue;
                    }
                    for (int th = 0; th < 6; th++)
                    {
                        // Pairs share[th] with share[6+th], that is, input 68+th with input 95+th;
                        // th=2 uses 70 and 97. The first value is passed as relative humidity and
                        // the second as radiant temperature. The casts unbox, so each value must
                        // arrive as a boxed double.
                        double targetTemperature = calculateTemperature((double)share[th].values[0].value[0].Value, (double)share[6 + th].values[0].value[0].Value);

                        // 020目標温度書き込み
                        var present = new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(th + 74));
                        // Analog output 74+th receives the result, so th=0 writes instance 74 and
                        // th=5 writes instance 79.
                        IList<BacnetValue> presentValues = new List<BacnetValue>();
                        presentValues.Add(new BacnetValue(targetTemperature));
                        // The write result is not checked, so one failed write does not stop the
                        // remaining objects from being written.
                        this.client.WritePropertyRequest(addList[devId], present, BacnetPropertyIds.PROP_PRESENT_VALUE, presentValues);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same throttle, device loop and read as pmvControl, but computes all six targets
        /// first and then sends them to analog value objects 74–79 in one write-multiple request
        /// per device.
        /// </summary>
        private void pmvControl2(Dictionary<uint, BacnetAddress> addList, DateTime dtNow)
        {
            if ((dtNow - this.lastPMVControl).TotalSeconds < 300.0) return;
            this.lastPMVControl = dtNow;

            for (int f = 1; f < 8; f++)
            {
                for (int thNo = 1; thNo < 5; thNo++)
                {
                    uint devId = (uint)(104000 + f * 100 + thNo);

                    // share領域を読み込む
                    var propReferences = new BacnetPropertyReference[] { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue) };
                    var readAccessSpecification = new BacnetReadAccessSpecification[]
                            {
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 68), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 69), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 70), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 71), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 72), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 73), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 95), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 96), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 97), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 98), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 99), propReferences),
                                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 100), propReferences)
                            };
                    IList<BacnetReadAccessResult> share;
                    if (!this.client.ReadPropertyMultipleRequest(addList[devId], readAccessSpecification, out share))
                    {
                        continue;
                    }
                    // tg[th] holds the target for object instance 74+th.
                    double[] tg = new double[6];
                    for (uint th = 0; th < 6; th++)
                    {
                        tg[th] = calculateTemperature((double)share[(int)th].values[0].value[0].Value, (double)share[(int)(6 + th)].values[0].value[0].Value);
                    }

                    var tgReadAccessResult = new BacnetReadAccessResult[6];
                    // 020目標温度書き込み
                    for (uint th = 0; th < 6; th++)
                    {
                        var present1R = new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, th + 74);
                        IList<BacnetValue> presentValues1R = new List<BacnetValue>();
                        presentValues1R.Add(new BacnetValue(tg[th]));
                        tgReadAccessResult[th] = new BacnetReadAccessResult(present1R, new BacnetPropertyValue[] { new BacnetPropertyValue() { value = presentValues1R, property = new BacnetPropertyReference(th + 74, 0) } });
                    }
                    // Sends one request per device instead of six, and its result is not checked.
                    this.client.WritePropertyMultipleRequest(addList[devId], tgReadAccessResult);
                }
            }
        }

        /// <summary>
        /// Solves for the dry-bulb air temperature at which PMV equals targetPmv, given the
        /// measured radiant temperature and relative humidity. Zero is the thermally neutral PMV,
        /// and 0.1, 0.9 and 1.2 are fixed further inputs to that call.
        /// </summary>
        private static double calculateTemperature(double relHumid, double radTemp)
        {
            double targetPmv = 0;
            double temp = ThermalComfort.GetDrybulbTemperature(targetPmv, radTemp, relHumid, 0.1, 0.9, 1.2);

            // For example, 32.4 becomes 30, 14.0 becomes 16 and 22.5 is unchanged, so every
            // written setpoint stays within 16–30 whatever the readings.
            return Math.Max(16.0, Math.Min(30.0, temp));
        }

    }
}
