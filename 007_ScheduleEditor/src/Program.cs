/*
 * Reads two CSV files beside the executable and sends calendar numbers and weekly schedules to
 * BACnet/IP controllers. Main first fills the static addList from ExclusivePort.csv, which maps a
 * controller number to an IP address. It then reads the first line of scheduleCommand.csv to pick
 * one mode: printing calendar names, or sending AHU, FCU or heat source schedules. Each schedule
 * method keeps reading the same StreamReader from where Main left it, so the CSV layout must match
 * the fixed line counts each method skips and reads. For each of four schedules it writes a
 * calendar number to an analog output, then hand-encodes a seven-day weekly schedule and sends it
 * as a raw confirmed WriteProperty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.BACnet;
using System.IO.BACnet.Storage;
using System.IO.BACnet.Serialize;
using System.Reflection;

namespace ScheduleEditor
{
    /// <summary>
    /// Holds the shared controller address table and one method per command. LoadCalendarNames and
    /// the three schedule methods each create their own BacnetClient, so only addList and the
    /// constants are shared between them.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Member positions give object numbers: obj_calendar1_name is 23 and obj_calendar20_name
        /// is 42, the same instance range LoadCalendarNames reads as CharacterString Value objects.
        /// </summary>
        internal enum obj_Indices_General { obj_dateTime, obj_outdoorTemp, obj_outdoorHumd, obj_calendar1, obj_calendar2, obj_calendar3, obj_calendar4, obj_calendar5, obj_calendar6, obj_calendar7, obj_calendar8, obj_calendar9, obj_calendar10, obj_calendar11, obj_calendar12, obj_calendar13, obj_calendar14, obj_calendar15, obj_calendar16, obj_calendar17, obj_calendar18, obj_calendar19, obj_calendar20, obj_calendar1_name, obj_calendar2_name, obj_calendar3_name, obj_calendar4_name, obj_calendar5_name, obj_calendar6_name, obj_calendar7_name, obj_calendar8_name, obj_calendar9_name, obj_calendar10_name, obj_calendar11_name, obj_calendar12_name, obj_calendar13_name, obj_calendar14_name, obj_calendar15_name, obj_calendar16_name, obj_calendar17_name, obj_calendar18_name, obj_calendar19_name, obj_calendar20_name, obj_sunAlt, obj_sunOri };
        /// <summary>
        /// Maps the controller number in the first column of ExclusivePort.csv to its BACnet/IP
        /// address. Main fills it once and every sending method reads it; a number that was never
        /// loaded makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<uint, BacnetAddress> addList = new Dictionary<uint, BacnetAddress>();
        /// <summary>
        /// Selects the central controller key in scheduleHeatSource: 100000 + 1 * 1000 = 101000.
        /// </summary>
        private const uint BUILDING_NUMBER = 1;

        /// <summary>
        /// Quote character stripped from CSV cells; String.Trim with this array removes every
        /// leading and trailing double quote, not only one pair.
        /// </summary>
        static private readonly char[] DBL_Q = new char[] { '"' };
        /// <summary>
        /// Stops with a message and waits for input when either CSV is missing; otherwise it
        /// dispatches on the first command line. Exceptions from parsing or from a missing addList
        /// key are not caught, so they end the program.
        /// </summary>
        static void Main(string[] args)
        {
            #region 通信先リスト読み込み
            // Assembly location is the full path of the executable; removing everything from the
            // last directory separator leaves its folder, where both CSV files are expected.
            string csvDir = Assembly.GetExecutingAssembly().Location;
            csvDir = csvDir.Remove(csvDir.LastIndexOf(Path.DirectorySeparatorChar));
            if (!File.Exists(csvDir + Path.DirectorySeparatorChar + "ExclusivePort.csv"))
            {
                Console.WriteLine();
                WriteMessage("Couldn't find \"ExclusivePort.csv\"");
                return;
            }
            using (StreamReader sReader = new StreamReader(csvDir + Path.DirectorySeparatorChar + "ExclusivePort.csv"))
            {
                // The first line is not a row of column names: its text becomes the host part of
                // every address, joined as first line + ":" + second column. Each following line
                // needs a controller number in column 0 that uint.Parse accepts, and a repeated
                // number makes Dictionary.Add throw ArgumentException.
                string headStr = sReader.ReadLine();
                string lineStr;
                while ((lineStr = sReader.ReadLine()) != null)
                {
                    string[] segStr = lineStr.Split(',');
                    addList.Add(uint.Parse(segStr[0]),
                                new BacnetAddress(BacnetAddressTypes.IP, headStr + ":" + segStr[1]));
                }
            }
            #endregion

            if (!File.Exists(csvDir + Path.DirectorySeparatorChar + "scheduleCommand.csv"))
            {
                WriteMessage("Couldn't find \"scheduleCommand.csv\"");
                return;
            }

            using (StreamReader sReader = new StreamReader(csvDir + Path.DirectorySeparatorChar + "scheduleCommand.csv"))
            {
                // The first line, with quotes trimmed, chooses the command. The reader is then
                // handed to the schedule method positioned on the second line. An empty file makes
                // ReadLine return null, and Trim then throws.
                switch(sReader.ReadLine().Trim(DBL_Q))
                {
                    case "CalendarNames":
                        // Reads names from the controller stored under key 100000; that key must
                        // appear in ExclusivePort.csv or the indexer throws.
                        var names = LoadCalendarNames(addList[100000]);
                        foreach (var item in names)
                        {
                            Console.WriteLine(item);
                        }
                        break;
                    case "ahu":
                        scheduleAHU(sReader);
                        break;
                    case "fcu":
                        scheduleFCU(sReader);
                        break;
                    case "heatsource":
                        scheduleHeatSource(sReader);
                        break;
                    default:
                        Console.WriteLine("Not supported.");
                        break;
                }
            }
        }
        /// <summary>
        /// Asks one device for the present values of CharacterString Value objects 23 to 42 in a
        /// single ReadPropertyMultiple request and returns them as strings in request order. If the
        /// request fails, it returns the placeholders "Calendar 1" to "Calendar 20" instead. On
        /// success the array length is vals.Count rather than a fixed 20.
        /// </summary>
        public static string[] LoadCalendarNames(BacnetAddress bAddress)
        {
            // 0xBAC0 is 47808, the standard BACnet/IP UDP port; each method opens its own client
            // on it.
            BacnetClient bClient = new BacnetClient(new BacnetIpUdpProtocolTransport(0xbac0));
            // Sets priority 7 for any write made through this client; this method only reads.
            bClient.WritePriority = 7;
            bClient.Start();

            // uint.MaxValue is the library's value for reading the whole property without an array
            // index.
            BacnetPropertyReference prop = new BacnetPropertyReference((uint)(BacnetPropertyIds.PROP_PRESENT_VALUE), uint.MaxValue);
            BacnetPropertyReference[] knownProps = new BacnetPropertyReference[] { prop };
            BacnetReadAccessSpecification[] rcList = new BacnetReadAccessSpecification[20];
            // Instance i + 23 makes the 20 specifications cover 23 to 42 in order, one per
            // calendar name.
            for (int i = 0; i < 20; i++)
                rcList[i] = new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, (uint)(i + 23)), knownProps);
            IList<BacnetReadAccessResult> vals;

            if (bClient.ReadPropertyMultipleRequest(bAddress, rcList, out vals, 0))
            {
                string[] result = new string[vals.Count];
                for (int i = 0; i < vals.Count; i++)
                    result[i] = (string)vals[i].values[0].value[0].Value;
                return result;
            }
            else
            {
                string[] returnValue = new string[20];
                for (int i = 0; i < returnValue.Length; i++)
                    returnValue[i] = "Calendar " + (i + 1);
                return returnValue;
            }
        }


        #region 空調機のスケジュール
        /// <summary>
        /// Reads the FCU section of scheduleCommand.csv. For each of four schedules, it writes the
        /// calendar number and one weekly operating-mode schedule to every enabled controller. It
        /// returns early, sending nothing, when no controller row is enabled.
        /// </summary>
        static private void scheduleFCU(StreamReader sReader)
        {

            BacnetClient bClient = new BacnetClient(new BacnetIpUdpProtocolTransport(0xbac0));
            bClient.WritePriority = 7;
            bClient.Start();

            List<uint> CONTROLLER_NUMBER = new List<uint>();
            List<string> CONTROLLER_NAME = new List<string>();

            // One line is skipped, then exactly seven controller rows follow. Column 0 is an
            // enable flag for bool.Parse ("True" or "False" in any case, otherwise
            // FormatException), column 1 is the display name and column 2 is the addList key. Both
            // lists are filled together, so index c names the same controller in each.
            sReader.ReadLine();
            for (int i = 0; i < 7; i++)
            {
                string[] segStr = sReader.ReadLine().Split(',');
                if (bool.Parse(segStr[0].Trim(DBL_Q)))
                {
                    CONTROLLER_NUMBER.Add(uint.Parse(segStr[2].Trim(DBL_Q)));
                    CONTROLLER_NAME.Add(segStr[1].Trim(DBL_Q));
                }
            }
            if (CONTROLLER_NUMBER.Count == 0) return;

            // Each of the four blocks is a fixed 28 lines: a skipped line, a line whose sixth
            // column (index 5) is the calendar number, two skipped lines and 24 hour rows. l_num
            // selects the targets, so block 0 goes to Analog Output 0 and Schedule 4, and block 3
            // to Analog Output 3 and Schedule 7.
            for (uint l_num = 0; l_num < 4; l_num++)
            {
                sReader.ReadLine();
                int calNum = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                sReader.ReadLine();
                sReader.ReadLine();
                // calValue[hour][column]: columns 1 to 7 hold the seven day values for that hour;
                // column 0 is not read.
                string[][] calValue = new string[24][];
                for (int i = 0; i < 24; i++)
                    calValue[i] = sReader.ReadLine().Split(',');

                //カレンダー設定
                Console.WriteLine("Set Calendar Number of Schedule " + (l_num + 1));
                for (int c = 0; c < CONTROLLER_NUMBER.Count; c++)
                {
                    Console.Write("Setting " + CONTROLLER_NAME[c] + "...  ");
                    // The calendar number is written as the present value of Analog Output l_num.
                    // A failure is only printed, and the loop goes on to the next controller and
                    // step.
                    if (bClient.WritePropertyRequest(addList[CONTROLLER_NUMBER[c]], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, l_num), BacnetPropertyIds.PROP_PRESENT_VALUE, new BacnetValue[] { new BacnetValue(calNum) }))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();

                //スケジュール設定

                //送風
                Console.WriteLine("Setting Operating Mode Schedule " + (l_num + 1));
                EncodeBuffer buffer = bClient.GetEncodeBuffer(0);
                // Tag 3 wraps the property value of the WriteProperty request, and each tag 0 pair
                // wraps one day's list of time/value entries. The standard orders the seven days
                // of a weekly schedule from Monday, so column 1 is Monday.
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        // An entry is written only at hour 0 and where the raw cell differs from
                        // the hour before, so runs of equal values collapse. For example, blank
                        // cells at 0-7, "Cooling" at 8-17 and blank at 18-23 yield 0:00→0, 8:00→2
                        // and 18:00→0. The comparison uses untrimmed text, while the switch trims
                        // quotes.
                        if (hourIdx == 0 || calValue[hourIdx][1 + dayIdx] != calValue[hourIdx - 1][1 + dayIdx])
                        {
                            string val;
                            switch (calValue[hourIdx][1 + dayIdx].Trim(DBL_Q))
                            {
                                // Mode text maps to the integers 1, 2 and 3; any other text,
                                // including blank, sends 0.
                                case "Blow": val = "1"; break;
                                case "Cooling": val = "2"; break;
                                case "Heating": val = "3"; break;
                                default: val = "0"; break;
                            }

                            // The hour becomes a time string such as "8:00:00" and is parsed into
                            // a BACnet time; the mode is sent as a signed integer.
                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                // Shrinks the encode buffer to the bytes written so far, so the request carries
                // only the encoded schedule.
                Array.Resize(ref buffer.buffer, buffer.offset);
                for (int c = 0; c < CONTROLLER_NUMBER.Count; c++)
                {
                    // outdata is passed by ref, so it is taken from buffer.buffer again before
                    // each controller's request.
                    byte[] outdata = buffer.buffer;
                    Console.Write("Setting " + CONTROLLER_NAME[c] + "...  ");
                    // Sends the bytes as a confirmed WriteProperty of Weekly_Schedule to Schedule
                    // l_num + 4, that is, 4 to 7.
                    if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                        addList[CONTROLLER_NUMBER[c]],
                        new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, l_num + 4),
                        BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                        BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                        ref outdata
                        ))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();
            }
            WriteMessage("Communication end");
        }

        #endregion

        #region AHUのスケジュール
        /// <summary>
        /// Follows the same flow as scheduleFCU, but with 29 controller rows and two weekly
        /// schedules per block. The operating mode comes from columns 1 to 7 and goes to Schedules
        /// 4 to 7. The setpoint temperature comes from columns 8 to 14 and goes to Schedules 11 to
        /// 14.
        /// </summary>
        static private void scheduleAHU(StreamReader sReader)
        {
            BacnetClient bClient = new BacnetClient(new BacnetIpUdpProtocolTransport(0xbac0));
            bClient.WritePriority = 7;
            bClient.Start();

            List<uint> CONTROLLER_NUMBER = new List<uint>();
            List<string> CONTROLLER_NAME = new List<string>();

            sReader.ReadLine();
            // Exactly 29 controller rows are read after the skipped line, with the same column
            // layout as in scheduleFCU. A shorter file makes ReadLine return null, and Split then
            // throws.
            for (int i = 0; i < 29; i++)
            {
                string[] segStr = sReader.ReadLine().Split(',');
                if (bool.Parse(segStr[0].Trim(DBL_Q)))
                {
                    CONTROLLER_NUMBER.Add(uint.Parse(segStr[2].Trim(DBL_Q)));
                    CONTROLLER_NAME.Add(segStr[1].Trim(DBL_Q));
                }

            }
            if (CONTROLLER_NUMBER.Count == 0) return;

            for (uint l_num = 0; l_num < 4; l_num++)
            {
                sReader.ReadLine();
                int calNum = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                sReader.ReadLine();
                sReader.ReadLine();
                string[][] calValue = new string[24][];
                for (int i = 0; i < 24; i++)
                    calValue[i] = sReader.ReadLine().Split(',');

                //カレンダー設定
                Console.WriteLine("Set Calendar Number of Schedule " + (l_num + 1));
                for (int c = 0; c < CONTROLLER_NUMBER.Count; c++)
                {
                    Console.Write("Setting " + CONTROLLER_NAME[c] + "...  ");
                    if (bClient.WritePropertyRequest(addList[CONTROLLER_NUMBER[c]], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, l_num), BacnetPropertyIds.PROP_PRESENT_VALUE, new BacnetValue[] { new BacnetValue(calNum) }))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();

                //スケジュール設定
                //換気
                Console.WriteLine("Setting Operating Mode Schedule " + (l_num + 1));
                EncodeBuffer buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        if (hourIdx == 0 || calValue[hourIdx][1 + dayIdx] != calValue[hourIdx - 1][1 + dayIdx])
                        {
                            string val;
                            switch (calValue[hourIdx][1 + dayIdx].Trim(DBL_Q))
                            {
                                // Here the first mode is "Ventilation" rather than "Blow"; both
                                // map to 1, and unmatched text sends 0.
                                case "Ventilation": val = "1"; break;
                                case "Cooling": val = "2"; break;
                                case "Heating": val = "3"; break;
                                default: val = "0"; break;
                            }

                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                for (int c = 0; c < CONTROLLER_NUMBER.Count; c++)
                {
                    byte[] outdata = buffer.buffer;
                    Console.Write("Setting " + CONTROLLER_NAME[c] + "...  ");
                    if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                        addList[CONTROLLER_NUMBER[c]],
                        new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, l_num + 4),
                        BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                        BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                        ref outdata
                        ))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();

                //温度設定
                Console.WriteLine("Setting Setpoint Temperature Schedule " + (l_num + 1));
                // A fresh buffer is taken for the second schedule; the previous one has been
                // resized and already sent.
                buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        // Setpoints come from columns 8 to 14, again one entry per change. For
                        // example, 26 for hours 0-12 and 24 afterwards gives 0:00→26 and 13:00→24.
                        if (hourIdx == 0 || calValue[hourIdx][8 + dayIdx] != calValue[hourIdx - 1][8 + dayIdx])
                        {
                            string val = calValue[hourIdx][8 + dayIdx].Trim(DBL_Q);
                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            // Cell text is passed to the parser with the double tag, unlike the
                            // signed integer used for the mode schedule.
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                for (int c = 0; c < CONTROLLER_NUMBER.Count; c++)
                {
                    byte[] outdata = buffer.buffer;
                    Console.Write("Setting " + CONTROLLER_NAME[c] + "...  ");
                    if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                        addList[CONTROLLER_NUMBER[c]],
                        new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, l_num + 11),
                        BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                        BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                        ref outdata
                        ))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();
            }
            WriteMessage("Communication end");
        }
        #endregion

        #region 熱源機更新
        /// <summary>
        /// Sends heat source schedules to a single central controller rather than a list. For each
        /// of four blocks, it writes the calendar number and then five weekly schedules, each built
        /// from its own group of seven day columns. The column groups start at 1, 8, 15, 22 and 29.
        /// They go to Schedules starting at 4, 19, 23, 27 and 31, offset by the block index.
        /// </summary>
        static private void scheduleHeatSource(StreamReader sReader)
        {
            BacnetClient bClient = new BacnetClient(new BacnetIpUdpProtocolTransport(0xbac0));
            bClient.WritePriority = 7;
            bClient.Start();

            // Key 101000 with BUILDING_NUMBER 1; it must be present in ExclusivePort.csv.
            BacnetAddress centralAddress = addList[100000 + BUILDING_NUMBER * 1000];

            // Three lines are skipped where the other methods read a controller list; the same
            // 28-line blocks follow.
            sReader.ReadLine();
            sReader.ReadLine();
            sReader.ReadLine();
            for (int l_num = 0; l_num < 4; l_num++)
            {
                sReader.ReadLine();
                int calNum = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                sReader.ReadLine();
                sReader.ReadLine();
                string[][] calValue = new string[24][];
                for (int i = 0; i < 24; i++)
                    calValue[i] = sReader.ReadLine().Split(',');

                //カレンダー設定
                Console.WriteLine("Set Calendar Number of Schedule " + (l_num + 1));

                // The calendar number goes to Analog Output l_num on the central controller only.
                if (bClient.WritePropertyRequest(centralAddress, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)l_num), BacnetPropertyIds.PROP_PRESENT_VALUE, new BacnetValue[] { new BacnetValue(calNum) }))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();

                //スケジュール設定
                //冷暖
                Console.WriteLine("Setting Operating Mode Schedule " + (l_num + 1));
                EncodeBuffer buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        if (hourIdx == 0 || calValue[hourIdx][1 + dayIdx] != calValue[hourIdx - 1][1 + dayIdx])
                        {
                            string val;
                            switch (calValue[hourIdx][1 + dayIdx].Trim(DBL_Q))
                            {
                                // Here "Cooling" is 1, "Heating" is 2 and "Both" is 3, unlike the
                                // AHU and FCU mapping; other text sends 0.
                                case "Cooling": val = "1"; break;
                                case "Heating": val = "2"; break;
                                case "Both": val = "3"; break;
                                default: val = "0"; break;
                            }

                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                // With a single target, outdata is taken once per schedule before its request.
                byte[] outdata = buffer.buffer;

                if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                    centralAddress,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)(l_num + 4)),
                    BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                    BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                    ref outdata
                    ))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();

                //空冷
                Console.WriteLine("Setting Air Source Heatpump Operating Stage Schedule " + (l_num + 1));
                buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        // Air source heat pump stages are sent as each cell's own integer text,
                        // from columns 8 to 14, to Schedules 19 to 22.
                        if (hourIdx == 0 || calValue[hourIdx][8 + dayIdx] != calValue[hourIdx - 1][8 + dayIdx])
                        {
                            string val = calValue[hourIdx][8 + dayIdx].Trim(DBL_Q);

                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                outdata = buffer.buffer;

                if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                    centralAddress,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)(l_num + 19)),
                    BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                    BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                    ref outdata
                    ))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();

                //吸収冷凍機運転段数送信
                Console.WriteLine("Setting Absorption Chiller Operating Stage Schedule " + (l_num + 1));
                buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        // Absorption chiller stages come from columns 15 to 21 and go to Schedules
                        // 23 to 26.
                        if (hourIdx == 0 || calValue[hourIdx][15 + dayIdx] != calValue[hourIdx - 1][15 + dayIdx])
                        {
                            string val = calValue[hourIdx][15 + dayIdx].Trim(DBL_Q);

                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                outdata = buffer.buffer;

                if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                    centralAddress,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)(l_num + 23)),
                    BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                    BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                    ref outdata
                    ))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();

                //蓄熱槽運転段数送信
                Console.WriteLine("Setting Water Tank Operating Stage Schedule " + (l_num + 1));
                buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        // Water tank stages come from columns 22 to 28 and go to Schedules 27 to
                        // 30.
                        if (hourIdx == 0 || calValue[hourIdx][22 + dayIdx] != calValue[hourIdx - 1][22 + dayIdx])
                        {
                            string val = calValue[hourIdx][22 + dayIdx].Trim(DBL_Q);

                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                outdata = buffer.buffer;

                if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                    centralAddress,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)(l_num + 27)),
                    BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                    BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                    ref outdata
                    ))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();

                //蓄熱槽蓄熱モード送信
                Console.WriteLine("Setting Water Tank Charging Schedule " + (l_num + 1));
                buffer = bClient.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int hourIdx = 0; hourIdx < 24; hourIdx++)
                    {
                        if (hourIdx == 0 || calValue[hourIdx][29 + dayIdx] != calValue[hourIdx - 1][29 + dayIdx])
                        {
                            // Charging cells must parse as a boolean, otherwise bool.Parse throws
                            // FormatException. True becomes unsigned 1 and false becomes 0, sent
                            // to Schedules 31 to 34. For example, False at hours 0-21 and True at
                            // 22-23 gives 0:00→0 and 22:00→1.
                            bool val = bool.Parse(calValue[hourIdx][29 + dayIdx].Trim(DBL_Q));

                            BacnetValue time = Property.DeserializeValue(hourIdx.ToString() + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue value = Property.DeserializeValue(val ? "1" : "0", BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, time);
                            ASN1.bacapp_encode_application_data(buffer, value);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                outdata = buffer.buffer;

                if (bClient.RawEncodedDecodedPropertyConfirmedRequest(
                    centralAddress,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)(l_num + 31)),
                    BacnetPropertyIds.PROP_WEEKLY_SCHEDULE,
                    BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY,
                    ref outdata
                    ))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();
            }
            WriteMessage("Communication end");
        }

        #endregion

        /// <summary>
        /// Prints the message and a prompt, then blocks on Console.ReadLine so the console stays
        /// open until input arrives. It is used for early exits and at the end of each schedule
        /// method.
        /// </summary>
        private static void WriteMessage(string msg)
        {
            Console.WriteLine(msg);
            Console.WriteLine("Press any key to continue.");
            Console.ReadLine();
        }
    }
}
