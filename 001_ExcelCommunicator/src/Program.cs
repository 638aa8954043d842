/*
 * Reads a device address table from ExclusivePort.csv next to the executable. It then reads one
 * command from the first line of excelCommand.csv and hands the rest of that file to one handler,
 * which talks BACnet/IP to devices from the table. The handlers write calendar names and date
 * lists, weekly schedules and present values, or read calendar data back, and print Success or
 * Failed per request. The shared state is addList: Main fills it once before dispatch, and each
 * handler looks up device addresses in it by numeric key, so it must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.BACnet;
using System.Reflection;
using System.IO.BACnet.Serialize;
using System.IO.BACnet.Storage;

namespace ExcelCommunicator
{
    /// <summary>
    /// Every member is static. Each handler builds its own BacnetClient, reads further rows from
    /// the same reader Main opened, and writes only to the console.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Passed to Trim to strip the double quotes wrapping CSV cells. Trim removes quotes only
        /// at the two ends, so a quote inside a cell stays.
        /// </summary>
        static readonly char[] DBL_Q = new char[] {'\"'};

        /// <summary>
        /// Members take values from 0 in declaration order. obj_dateTime is 0, obj_calendar1 is 3
        /// and obj_calendar20 is 22, which are the CALENDAR instances (i + 3) written and read
        /// below. obj_calendar1_name is 23 and obj_calendar20_name is 42, which are the
        /// CHARACTERSTRING_VALUE instances (i + 23) used for names.
        /// </summary>
        internal enum obj_Indices_General
        {
            obj_dateTime,
            obj_outdoorTemp,
            obj_outdoorHumd,
            obj_calendar1,
            obj_calendar2,
            obj_calendar3,
            obj_calendar4,
            obj_calendar5,
            obj_calendar6,
            obj_calendar7,
            obj_calendar8,
            obj_calendar9,
            obj_calendar10,
            obj_calendar11,
            obj_calendar12,
            obj_calendar13,
            obj_calendar14,
            obj_calendar15,
            obj_calendar16,
            obj_calendar17,
            obj_calendar18,
            obj_calendar19,
            obj_calendar20,
            obj_calendar1_name,
            obj_calendar2_name,
            obj_calendar3_name,
            obj_calendar4_name,
            obj_calendar5_name,
            obj_calendar6_name,
            obj_calendar7_name,
            obj_calendar8_name,
            obj_calendar9_name,
            obj_calendar10_name,
            obj_calendar11_name,
            obj_calendar12_name,
            obj_calendar13_name,
            obj_calendar14_name,
            obj_calendar15_name,
            obj_calendar16_name,
            obj_calendar17_name,
            obj_calendar18_name,
            obj_calendar19_name,
            obj_calendar20_name,
            /// <summary>
            /// Continues the same numbering: obj_sunAlt is 43 and obj_sunOri is 44.
            /// </summary>
            obj_sunAlt,
            obj_sunOri
        }

        const uint BUILDING_NUMBER = 1;
        /// <summary>
        /// Maps the device number in the first column of ExclusivePort.csv to its BACnet/IP
        /// address. Handlers index it directly, so a device number missing from the file throws
        /// KeyNotFoundException at the first request for it. A device number listed twice throws
        /// ArgumentException while Main loads the table.
        /// </summary>
        static Dictionary<uint, BacnetAddress> addList = new Dictionary<uint, BacnetAddress>();

        /// <summary>
        /// Order matters. The address table is loaded before the command file is opened, because
        /// every handler reads addList. A missing file prints a message, waits for input and ends
        /// without sending anything.
        /// </summary>
        static void Main(string[] args)
        {
            // Location is the full path of the running assembly file. Cutting at the last
            // directory separator leaves its folder, so both CSV files are looked up beside the
            // executable and not in the working directory.
            string path = Assembly.GetExecutingAssembly().Location;
            // Cuts the file name off the executable path to get its folder.
            path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));

            // This first check prints an extra blank line before the message. The later check for
            // the command file does not.
            if (!File.Exists(path + Path.DirectorySeparatorChar + "ExclusivePort.csv"))
            {
                Console.WriteLine();
                WriteMessage("Couldn't find \"ExclusivePort.csv\"");
                return;
            }

            using (StreamReader sReader = new StreamReader(path + Path.DirectorySeparatorChar + "ExclusivePort.csv"))
            {
                // The first line is the host part shared by every device. Each later line is
                // "deviceNumber,port". For example, line "100000,47809" maps key 100000 to that
                // host plus ":47809".
                string IP = sReader.ReadLine();
                string line;
                while ((line = sReader.ReadLine()) != null)
                {
                    string[] dStr = line.Split(',');
                    // Each row needs at least two comma-separated fields, and the first must parse
                    // as uint. A blank line, or a trailing empty line before end of file, makes
                    // uint.Parse throw FormatException and stops the program before any command
                    // runs.
                    addList.Add(uint.Parse(dStr[0]), new BacnetAddress(BacnetAddressTypes.IP, IP + ":" + dStr[1]));
                }
            }

            if (!File.Exists(path + Path.DirectorySeparatorChar + "excelCommand.csv"))
            {
                WriteMessage("Couldn't find \"excelCommand.csv\"");
                return;
            }

            using (StreamReader sReader = new StreamReader(path + Path.DirectorySeparatorChar + "excelCommand.csv"))
            {
                // Only the first line is consumed here; the reader stays positioned at line two,
                // which each handler relies on to find its own header rows. An empty command file
                // makes ReadLine return null, so Trim throws NullReferenceException.
                string command = sReader.ReadLine().Trim(DBL_Q);
                // Matching is exact and case-sensitive on the command text after its quotes are
                // stripped. An unrecognised command prints "Not supported." and ends without the
                // pause that WriteMessage gives.
                switch (command)
                {
                    case "SaveCalendar":
                        saveCalendar(sReader);
                        break;
                    // Prints the twenty calendar names, one per line, or the default "Calendar n"
                    // names when the read fails.
                    case "CalendarNames":
                        string[] nameTable = loadCalendarNames();
                        foreach (string str in nameTable)
                            Console.WriteLine(str);
                        break;
                    // Prints twenty CSV rows of 366 fields each; see loadCalendarDays for the
                    // layout. Neither read command pauses before exiting.
                    case "CalendarDays":
                        Console.Write(loadCalendarDays());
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
                    case "pump":
                        schedulePump(sReader);
                        break;
                    // The "preval" handler reads every remaining line of the file as a single
                    // write request.
                    case "preval":
                        writePresentValue(sReader);
                        break;
                    default:
                        Console.WriteLine("Not supported.");
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Expects three header rows, then twenty rows with one calendar per row. Column 4 holds
        /// the calendar name, and day d of 2019 is in column d + 5, so January 1 is column 6 and
        /// December 31 is column 370. Names go to CHARACTERSTRING_VALUE 23–42 and date lists to
        /// CALENDAR 3–22, all on device 100000.
        /// </summary>
        static void saveCalendar(StreamReader sReader)
        {
            // 0xBAC0 is 47808, the standard BACnet/IP UDP port. Every handler builds its client
            // with these same arguments.
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            // Sets the BACnet priority at which this client's writes are commanded. All handlers
            // use 7.
            bacnet_client.WritePriority = 7;
            // The transport has to be started before any request; the sends below depend on it.
            bacnet_client.Start();

            string[][] inputTable = new string[20][];
            // The three header rows are thrown away unread. If the file has fewer lines, a later
            // ReadLine returns null and Split throws.
            for (int i = 0; i < 3; i++)
                sReader.ReadLine();
            // Splits on commas only, so a quoted cell that contains a comma would shift every
            // later column of that row.
            for (int i = 0; i < 20; i++)
                inputTable[i] = sReader.ReadLine().Split(new char[] {','});

            for (int i = 0; i < 20; i++)
            {
                Console.Write("Write Calendar Name " + (i + 1) + "... ");
                // Row i goes to instance i + 23, so calendar 1 is CHARACTERSTRING_VALUE 23 and
                // calendar 20 is 42. These are the same instances loadCalendarNames reads back.
                if (bacnet_client.WritePropertyRequest(addList[100000], new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, (uint)i + 23), BacnetPropertyIds.PROP_PRESENT_VALUE,
                    new BacnetValue[] { new BacnetValue(inputTable[i][4].Trim(DBL_Q)) }))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
            }

            for (int i = 0; i < 20; i++)
            {
                // The year is fixed at 2019, which is not a leap year. That gives 365 day columns
                // and matches the 365-slot array in loadCalendarDays. time is created once per
                // calendar and keeps moving forward across the twelve months.
                DateTime time = new DateTime(2019, 1, 1);
                // Builds one date-list value per calendar. Each month contributes either a single
                // wildcard entry or its marked days one by one.
                BACnetCalendarEntry entry = new BACnetCalendarEntry();
                entry.Entries = new List<object>();
                for (int m = 0; m < 12; m++)
                {
                    // add starts true and turns false at the first unmarked day of the month. It
                    // therefore stays true only when every day of that month is marked.
                    bool add = true;
                    List<BacnetDate> tempEntries = new List<BacnetDate>();
                    // Walks time through the days of month m + 1. The loop stops when time reaches
                    // the next month, which becomes the start day for the following pass of the
                    // month loop.
                    while (m + 1 == time.Month)
                    {
                        // Only a cell equal to "*" after quote stripping counts as marked. Any
                        // other text, including an empty cell, leaves the day out and also rules
                        // out the whole-month wildcard.
                        if (inputTable[i][time.DayOfYear + 5].Trim(DBL_Q) == "*")
                            tempEntries.Add(new BacnetDate(255, (byte)(m + 1), (byte)time.Day, 255));
                        else
                            add = false;
                        time = time.AddDays(1);
                        // After December 31, time moves to January 1 2020, and this check ends the
                        // walk there.
                        if (time.Year == 2020) break;
                    }
                    // 255 means "unspecified" for year, day and weekday in a BACnet date. If all
                    // 31 January cells are "*", one entry (255, 1, 255, 255) is added. If only
                    // January 5 and 6 are marked, (255, 1, 5, 255) and (255, 1, 6, 255) are added
                    // instead.
                    if (add)
                        entry.Entries.Add(new BacnetDate(255, (byte)(m + 1), 255, 255));
                    else
                        for (int n = 0; n < tempEntries.Count; n++)
                            entry.Entries.Add(tempEntries[n]);
                }
                // When no day in the year is marked, the date list is written empty, so the calendar
                // matches no day.

                Console.Write("Write Calendar " + (i + 1) + "... ");
                // Row i goes to CALENDAR i + 3, giving instances 3 to 22. The whole entry object
                // is sent as one value of DATE_LIST.
                if (bacnet_client.WritePropertyRequest(addList[100000], new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, (uint)i + 3), BacnetPropertyIds.PROP_DATE_LIST,
                    new BacnetValue[] { new BacnetValue(entry) }))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
            }

            // Pauses for input before returning to Main, so the per-request results stay visible.
            WriteMessage("Communication end");
        }

        /// <summary>
        /// Reads DATE_LIST of CALENDAR 3–22 on device 100000 in one ReadPropertyMultiple request
        /// and turns each calendar into a row of 365 booleans for the days of 2019. A failed
        /// request gives twenty all-false rows, so the caller always gets the same shape.
        /// </summary>
        static string loadCalendarDays()
        {
            StringBuilder strbuilder = new StringBuilder("");

            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();

            // BACNET_ARRAY_ALL asks for the whole property and not a single array element. The
            // same reference list is reused for all twenty objects.
            BacnetPropertyReference[] readproperties = new BacnetPropertyReference[]
            {
                new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_DATE_LIST, ASN1.BACNET_ARRAY_ALL)
            };
            IList<BacnetReadAccessResult> olist;
            if (bacnet_client.ReadPropertyMultipleRequest(addList[100000], new BacnetReadAccessSpecification[]
            {
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 3), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 4), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 5), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 6), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 7), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 8), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 9), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 10), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 11), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 12), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 13), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 14), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 15), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 16), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 17), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 18), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 19), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 20), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 21), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CALENDAR, 22), readproperties)
            }, out olist))
            {
                // Rows come out in reply order. The request lists CALENDAR 3 to 22 in ascending
                // order, so row n is expected to be calendar n + 1.
                for (int n = 0; n < olist.Count; n++)
                {
                    bool[] days = new bool[365];
                    // An empty date list leaves the row all false, which matches an empty list
                    // written by saveCalendar when no day was marked.
                    if (olist[n].values[0].value.Count != 0)
                    {
                        // Only the first value is read, and it is cast to BACnetCalendarEntry. Any
                        // other value type there makes the cast throw InvalidCastException.
                        BACnetCalendarEntry entry = (BACnetCalendarEntry)olist[n].values[0].value[0].Value;

                        foreach (var item in entry.Entries)
                        {
                            // Only plain dates are mapped; entries of any other type leave no mark
                            // in the row.
                            if (item is BacnetDate)
                            {
                                BacnetDate date = (BacnetDate)item;
                                // Decodes the same wildcard forms saveCalendar writes. For
                                // example, month 2 with day 255 marks February 1 (day of year 32,
                                // index 31) through February 28 (index 58).
                                if (date.day == 255)
                                {
                                    // A date with both month and day as 255 matches every day, so
                                    // all 365 slots are set.
                                    if (date.month == 255)
                                    {
                                        for (int m = 0; m < days.Length; m++)
                                            days[m] = true;
                                    }
                                    else
                                        for (DateTime time = new DateTime(2019, date.month, 1); time.Month == date.month; time = time.AddDays(1))
                                            days[time.DayOfYear - 1] = true;
                                }
                                else
                                    days[(new DateTime(2019, date.month, date.day)).DayOfYear - 1] = true;
                            }
                        }
                    }
                    // The row label is n, which starts at 0, so the first calendar (instance 3) is
                    // labelled 0.
                    strbuilder.Append(n);
                    // Each row ends up as the label plus 365 comma-separated "true" or "false"
                    // values, one per day of 2019 in order.
                    for (int m = 0; m < days.Length; m++)
                        strbuilder.Append(days[m] ? ",true" : ",false");
                    strbuilder.AppendLine();
                }
            }
            else
            {
                // Same shape as the success path: labels 0 to 19, each with 365 "false" fields.
                for (int n = 0; n < 20; n++)
                {
                    strbuilder.Append(n);
                    for (int m = 0; m < 365; m++)
                        strbuilder.Append(",false");
                    strbuilder.AppendLine();
                }

            }

            return strbuilder.ToString();
        }

        /// <summary>
        /// Reads the present values of CHARACTERSTRING_VALUE 23 to 42 on device 100000, which are the
        /// names saveCalendar sets. On failure it returns "Calendar 1" to
        /// "Calendar 20".
        /// </summary>
        static string[] loadCalendarNames()
        {
            // The client is set up as in the other handlers; WritePriority is set here too, though
            // this method only reads.
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();

            BacnetPropertyReference[] readproperties = new BacnetPropertyReference[]
            {
                new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, ASN1.BACNET_ARRAY_ALL)
            };
            IList<BacnetReadAccessResult> olist;
            if (bacnet_client.ReadPropertyMultipleRequest(addList[100000], new BacnetReadAccessSpecification[]
            {
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 23), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 24), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 25), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 26), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 27), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 28), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 29), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 30), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 31), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 32), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 33), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 34), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 35), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 36), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 37), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 38), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 39), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 40), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 41), readproperties),
                new BacnetReadAccessSpecification(new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 42), readproperties)
            }, out olist))
            {
                // The array size follows the number of results in the reply, which is 20 when
                // every object is answered.
                string[] nOut = new string[olist.Count];
                for (int n = 0; n < olist.Count; n++)
                    nOut[n] = (string)olist[n].values[0].value[0].Value;
                return nOut;
            }
            else
            {
                // Default names are numbered from 1, so index 0 becomes "Calendar 1" and index 19
                // becomes "Calendar 20".
                string[] nOut = new string[20];
                for (int n = 0; n < nOut.Length; n++)
                    nOut[n] = "Calendar " + (n + 1);
                return nOut;
            }
        }

        /// <summary>
        /// After one header line, seven unit rows follow. Column 0 is a bool that selects the row,
        /// column 1 is a display name and column 2 is the device key into addList. Then come four
        /// schedule blocks, each of which sets the calendar-number output and writes one
        /// operating-mode weekly schedule to every selected unit.
        /// </summary>
        static void scheduleFCU(StreamReader sReader)
        {
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();

            // compList and nameList grow together, so index n in one matches index n in the other.
            List<uint> compList = new List<uint>();
            List<string> nameList = new List<string>();
            sReader.ReadLine();
            for (int m = 0; m < 7; m++)
            {
                string[] strs = sReader.ReadLine().Split(',');
                // bool.Parse accepts "True" or "False" without regard to case and throws
                // FormatException on anything else, including an empty cell.
                if (bool.Parse(strs[0].Trim(DBL_Q)))
                {
                    compList.Add(uint.Parse(strs[2].Trim(DBL_Q)));
                    nameList.Add(strs[1].Trim(DBL_Q));
                }
            }
            // With no unit selected it returns at once, without reading the schedule blocks and
            // without the closing pause.
            if (compList.Count == 0) return;

            for (int m = 0; m < 4; m++)
            {

                // Each block starts with one skipped line. The next line carries the integer in
                // column 5, two more lines are skipped, and then come 24 hourly rows.
                sReader.ReadLine();
                int opSignal = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                sReader.ReadLine();
                sReader.ReadLine();
                // Row h is hour h. Columns 1 to 7 hold the mode for the seven day slots of the
                // weekly schedule.
                string[][] inputTable = new string[24][];
                for (int n = 0; n < 24; n++)
                    inputTable[n] = sReader.ReadLine().Split(',');

                Console.WriteLine("Set Calendar Number of Schedule " + (m + 1));
                for (int n = 0; n < compList.Count; n++)
                {
                    Console.Write("Setting " + nameList[n] + "...  ");
                    // Block m writes to ANALOG_OUTPUT m, so schedule 1 uses instance 0 and
                    // schedule 4 uses instance 3, on every selected unit.
                    if (bacnet_client.WritePropertyRequest(addList[compList[n]], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                        new BacnetValue[] { new BacnetValue(opSignal) }))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();

                Console.WriteLine("Setting Operating Mode Schedule " + (m + 1));
                // Builds the raw WEEKLY_SCHEDULE value by hand. Opening tag 3 wraps the property
                // value of the WriteProperty request, and each of the seven day entries is wrapped
                // in tag 0 holding time/value pairs. Every opening tag needs its matching closing
                // tag below.
                EncodeBuffer buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        // Hour 0 always writes a pair, and later hours write one only when the
                        // cell differs from the hour before. For example, Off for hours 0–7,
                        // Cooling for hours 8–17 and Off afterwards gives the pairs 0:00→0, 8:00→2
                        // and 18:00→0. The cells are compared untrimmed, so a change in quoting
                        // counts as a change.
                        if (h == 0 || inputTable[h][1 + n] != inputTable[h - 1][1 + n])
                        {
                            string modeStr;
                            // Blow maps to 1, Cooling to 2, Heating to 3, and any other text,
                            // including blank, to 0.
                            switch (inputTable[h][1 + n].Trim(DBL_Q))
                            {
                                case "Blow":
                                    modeStr = "1";
                                    break;
                                case "Cooling":
                                    modeStr = "2";
                                    break;
                                case "Heating":
                                    modeStr = "3";
                                    break;
                                default:
                                    modeStr = "0";
                                    break;
                            }
                            // The hour becomes a time string such as "9:00:00", parsed as a BACnet
                            // time. The mode is sent as a signed integer.
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue modeValue = Property.DeserializeValue(modeStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, modeValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                // Shrinks the array to the bytes actually written, so it holds only the encoded
                // schedule and not the unused tail of the encode buffer.
                Array.Resize(ref buffer.buffer, buffer.offset);

                for (int n = 0; n < compList.Count; n++)
                {
                    // A fresh reference is taken for each unit because the request receives the
                    // array by ref. If the request replaced it, the next unit would still get the
                    // encoded schedule from buffer.buffer.
                    byte[] buffArray = buffer.buffer;
                    Console.Write("Setting " + nameList[n] + "...  ");
                    // Block m goes to SCHEDULE m + 4, which is instances 4 to 7 for schedules 1 to
                    // 4.
                    if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(addList[compList[n]], new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 4), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }

                Console.WriteLine();
            }

            WriteMessage("Communication end");
        }

        /// <summary>
        /// Works like scheduleFCU, with these differences: 29 selectable unit rows, "Ventilation"
        /// where the FCU table has "Blow", and a second weekly schedule per block holding setpoints
        /// from columns 8–14, written to SCHEDULE m + 11.
        /// </summary>
        static void scheduleAHU(StreamReader sReader)
        {
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();

            List<uint> compList = new List<uint>();
            List<string> nameList = new List<string>();
            sReader.ReadLine();
            // Exactly 29 rows are read here whether or not they are selected. The schedule blocks
            // must start immediately after them.
            for (int m = 0; m < 29; m++)
            {
                string[] strs = sReader.ReadLine().Split(',');
                if (bool.Parse(strs[0].Trim(DBL_Q)))
                {
                    compList.Add(uint.Parse(strs[2].Trim(DBL_Q)));
                    nameList.Add(strs[1].Trim(DBL_Q));
                }
            }
            if (compList.Count == 0) return;

            for (int m = 0; m < 4; m++)
            {
                
                sReader.ReadLine();
                int opSignal = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                sReader.ReadLine();
                sReader.ReadLine();
                string[][] inputTable = new string[24][];
                for (int n = 0; n < 24; n++)
                    inputTable[n] = sReader.ReadLine().Split(',');

                Console.WriteLine("Set Calendar Number of Schedule " + (m + 1));
                for (int n = 0; n < compList.Count; n++)
                {
                    Console.Write("Setting " + nameList[n] + "...  ");
                    if (bacnet_client.WritePropertyRequest(addList[compList[n]], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                        new BacnetValue[] { new BacnetValue(opSignal) }))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                Console.WriteLine();

                Console.WriteLine("Setting Operating Mode Schedule " + (m + 1));
                EncodeBuffer buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        if (h == 0 || inputTable[h][1 + n] != inputTable[h - 1][1 + n])
                        {
                            string modeStr;
                            switch (inputTable[h][1 + n].Trim(DBL_Q))
                            {
                                // Ventilation maps to 1, Cooling to 2, Heating to 3, and any other
                                // text to 0. This matches the FCU codes apart from the label for
                                // 1.
                                case "Ventilation":
                                    modeStr = "1";
                                    break;
                                case "Cooling":
                                    modeStr = "2";
                                    break;
                                case "Heating":
                                    modeStr = "3";
                                    break;
                                default:
                                    modeStr = "0";
                                    break;
                            }
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue modeValue = Property.DeserializeValue(modeStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, modeValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);
                
                for (int n = 0; n < compList.Count; n++)
                {
                    byte[] buffArray = buffer.buffer;
                    Console.Write("Setting " + nameList[n] + "...  ");
                    if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(addList[compList[n]], new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 4), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                
                Console.WriteLine();

                Console.WriteLine("Setting Setpoint Temperature Schedule " + (m + 1));
                // A new buffer is taken because the previous array was resized to the mode
                // schedule's length.
                buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        // Same change detection as the mode schedule, but over columns 8 to 14. A
                        // setpoint pair is written at hour 0 and at each hour whose cell differs
                        // from the one before.
                        if (h == 0 || inputTable[h][8 + n] != inputTable[h - 1][8 + n])
                        {
                            string setPointStr = inputTable[h][8 + n].Trim(DBL_Q);
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            // The setpoint text is parsed as a BACnet double, so each selected
                            // hour's cell must hold a number.
                            BacnetValue setPointValue = Property.DeserializeValue(setPointStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, setPointValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                for (int n = 0; n < compList.Count; n++)
                {
                    byte[] buffArray = buffer.buffer;
                    Console.Write("Setting " + nameList[n] + "...  ");
                    // Block m goes to SCHEDULE m + 11, which is instances 11 to 14, on each
                    // selected unit.
                    if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(addList[compList[n]], new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 11), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                        Console.WriteLine("Success");
                    else
                        Console.WriteLine("Failed");
                }
                
                Console.WriteLine();
            }
            
            WriteMessage("Communication end");
        }
        
        /// <summary>
        /// Works on four fixed device keys: 101000, 101100, 101200 and 102000. Each of the four
        /// blocks writes the calendar number to all four devices and a cooling flag to three of
        /// them. It then writes five weekly schedules to device 101000: mode to SCHEDULE m+4, three
        /// stage schedules to m+19, m+23 and m+27, and charging to m+31.
        /// </summary>
        static void scheduleHeatSource(StreamReader sReader)
        {
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();

            // Only this key is looked up in advance. The other three are looked up at each write,
            // and any key missing from the table throws KeyNotFoundException.
            BacnetAddress address101000 = addList[101000];
            // The three header lines are skipped unread. Unlike scheduleFCU and scheduleAHU, there
            // is no unit selection here.
            sReader.ReadLine();
            sReader.ReadLine();
            sReader.ReadLine();

            for (int m = 0; m < 4; m++)
            {

                sReader.ReadLine();
                int opSignal = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                string[] bStrs = sReader.ReadLine().Split(',');
                // A flag is true only when its cell reads exactly "Cooling" after quote stripping.
                // Columns 14, 21 and 28 feed devices 101100, 101200 and 102000.
                bool isAHPCooling = bStrs[14].Trim(DBL_Q) == "Cooling", isARCooling = bStrs[21].Trim(DBL_Q) == "Cooling", isStorageCooling = bStrs[28].Trim(DBL_Q) == "Cooling";
                sReader.ReadLine();

                // Hourly rows use seven-column groups, one column per day slot: mode in 1–7,
                // stages in 8–14, 15–21 and 22–28, and charging in 29–35.
                string[][] inputTable = new string[24][];
                for (int n = 0; n < 24; n++)
                    inputTable[n] = sReader.ReadLine().Split(',');

                Console.WriteLine("Set Calendar Number of Schedule " + (m + 1));
                // This one list is reused for the three binary writes below and is cleared before
                // each.
                IList<BacnetValue> oPresentValue = new List<BacnetValue>();
                if (bacnet_client.WritePropertyRequest(address101000, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                    new BacnetValue[] { new BacnetValue(opSignal) }))
                    Console.WriteLine("Success (Heat source system)");
                else
                    Console.WriteLine("Failed");
                if (bacnet_client.WritePropertyRequest(addList[101100], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                        new BacnetValue[] { new BacnetValue(opSignal) }))
                    Console.WriteLine("Success (Air heat source heat pump)");
                else
                    Console.WriteLine("Failed");
                if (bacnet_client.WritePropertyRequest(addList[101200], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                        new BacnetValue[] { new BacnetValue(opSignal) }))
                    Console.WriteLine("Success (Absorption chiller)");
                else
                    Console.WriteLine("Failed");
                if (bacnet_client.WritePropertyRequest(addList[102000], new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                        new BacnetValue[] { new BacnetValue(opSignal) }))
                    Console.WriteLine("Success (Water heat storage tank)");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();

                Console.WriteLine("Set operating mode " + (m + 1) + " (Air heat source heat pump)");
                // The same instance, 4 + m, is used on each of the three devices; schedule 2, for
                // example, writes BINARY_OUTPUT 5. The value written is 1 for Cooling and 0
                // otherwise.
                var id = new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 4 + (uint)m);
                oPresentValue.Clear();
                oPresentValue.Add(new BacnetValue((uint)(isAHPCooling ? 1 : 0)));
                if (bacnet_client.WritePropertyRequest(addList[101100], id, BacnetPropertyIds.PROP_PRESENT_VALUE, oPresentValue))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine("Set operating mode " + (m + 1) + " (Absorption chiller)");
                id = new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 4 + (uint)m);
                oPresentValue.Clear();
                oPresentValue.Add(new BacnetValue((uint)(isARCooling ? 1 : 0)));
                if (bacnet_client.WritePropertyRequest(addList[101200], id, BacnetPropertyIds.PROP_PRESENT_VALUE, oPresentValue))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine("Set operating mode " + (m + 1) + " (Water heat storage tank)");
                id = new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 4 + (uint)m);
                oPresentValue.Clear();
                oPresentValue.Add(new BacnetValue((uint)(isStorageCooling ? 1 : 0)));
                if (bacnet_client.WritePropertyRequest(addList[102000], id, BacnetPropertyIds.PROP_PRESENT_VALUE, oPresentValue))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine("Setting Operating Mode Schedule " + (m + 1));
                EncodeBuffer buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        // Even hours always write a pair, and odd hours only when the cell
                        // changed, so each day has at least 12 pairs. A whole day of "Cooling"
                        // gives 0:00, 2:00 and so on up to 22:00, each with 1.
                        if (h % 2 == 0 || inputTable[h][1 + n] != inputTable[h - 1][1 + n])
                        {
                            string modeStr;
                            switch (inputTable[h][1 + n].Trim(DBL_Q))
                            {
                                // The codes here differ from the air-side handlers: Cooling is 1,
                                // Heating 2, Both 3, and anything else 0.
                                case "Cooling":
                                    modeStr = "1";
                                    break;
                                case "Heating":
                                    modeStr = "2";
                                    break;
                                case "Both":
                                    modeStr = "3";
                                    break;
                                default:
                                    modeStr = "0";
                                    break;
                            }
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue modeValue = Property.DeserializeValue(modeStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, modeValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                byte[] buffArray = buffer.buffer;
                // Block m goes to SCHEDULE m + 4, which is instances 4 to 7, on device 101000.
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address101000, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 4), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();

                Console.WriteLine("Setting Air Source Heatpump Operating Stage Schedule " + (m + 1));
                buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        if (h % 2 == 0 || inputTable[h][8 + n] != inputTable[h - 1][8 + n])
                        {
                            // The stage cell is sent unchanged as a signed integer, so each
                            // selected cell must hold whole-number text.
                            string stageStr = inputTable[h][8 + n].Trim(DBL_Q);
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue stageValue = Property.DeserializeValue(stageStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, stageValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                buffArray = buffer.buffer;
                // Schedule m goes to SCHEDULE m + 19, instances 19 to 22. The five target ranges
                // (4–7, 19–22, 23–26, 27–30, 31–34) do not overlap.
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address101000, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 19), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();

                Console.WriteLine("Setting Absorption Chiller Operating Stage Schedule " + (m + 1));
                buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        if (h % 2 == 0 || inputTable[h][15 + n] != inputTable[h - 1][15 + n])
                        {
                            string stageStr = inputTable[h][15 + n].Trim(DBL_Q);
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue stageValue = Property.DeserializeValue(stageStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, stageValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                buffArray = buffer.buffer;
                // Schedule m goes to SCHEDULE m + 23, instances 23 to 26.
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address101000, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 23), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();

                Console.WriteLine("Setting Water Tank Operating Stage Schedule " + (m + 1));
                buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        if (h % 2 == 0 || inputTable[h][22 + n] != inputTable[h - 1][22 + n])
                        {
                            string stageStr = inputTable[h][22 + n].Trim(DBL_Q);
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue stageValue = Property.DeserializeValue(stageStr, BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, stageValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                buffArray = buffer.buffer;
                // Schedule m goes to SCHEDULE m + 27, instances 27 to 30.
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address101000, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 27), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();

                Console.WriteLine("Setting Water Tank Charging Schedule " + (m + 1));
                buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        if (h % 2 == 0 || inputTable[h][29 + n] != inputTable[h - 1][29 + n])
                        {
                            // The charging cell must be "True" or "False", and is sent as 1 or 0.
                            // Any other text makes bool.Parse throw FormatException, which ends
                            // the run partway through the writes.
                            bool modeBool = bool.Parse(inputTable[h][29 + n].Trim(DBL_Q));
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue modeValue = Property.DeserializeValue(modeBool ? "1" : "0", BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, modeValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                buffArray = buffer.buffer;
                // Schedule m goes to SCHEDULE m + 31, instances 31 to 34.
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address101000, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 31), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();
            }

            WriteMessage("Communication end");
        }
        
        /// <summary>
        /// Works on two fixed device keys, 103000 and 103001. Each of the four blocks writes the
        /// calendar number to ANALOG_OUTPUT m on both devices. It then writes an on/off weekly
        /// schedule to SCHEDULE m + 4 on each device: columns 1–7 go to 103000 and columns 8–14 go
        /// to 103001.
        /// </summary>
        static void schedulePump(StreamReader sReader)
        {
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();

            // Both keys are looked up before any input is read, so a missing key throws
            // KeyNotFoundException before anything is sent.
            BacnetAddress address103000 = addList[103000];
            BacnetAddress address103001 = addList[103001];
            sReader.ReadLine();
            sReader.ReadLine();
            sReader.ReadLine();
            for (int m = 0; m < 4; m++)
            {

                sReader.ReadLine();
                // As in the other handlers, column 5 of the block's second line is the integer
                // written as the calendar number.
                int opSignal = int.Parse(sReader.ReadLine().Split(',')[5].Trim(DBL_Q));
                sReader.ReadLine();
                sReader.ReadLine();
                string[][] inputTable = new string[24][];
                for (int n = 0; n < 24; n++)
                    inputTable[n] = sReader.ReadLine().Split(',');

                Console.WriteLine("Set Calendar Number of Schedule " + (m + 1) + " Chilling Water");
                if (bacnet_client.WritePropertyRequest(address103000, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                    new BacnetValue[] { new BacnetValue(opSignal) }))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine("Set Calendar Number of Schedule " + (m + 1) + " Heating Water");
                if (bacnet_client.WritePropertyRequest(address103001, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)m), BacnetPropertyIds.PROP_PRESENT_VALUE,
                    new BacnetValue[] { new BacnetValue(opSignal) }))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
                Console.WriteLine();

                Console.WriteLine("Setting Chilling Water Pump Operating Schedule " + (m + 1));
                EncodeBuffer buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        // Even hours always write a pair and odd hours only on change, the same
                        // rule as the heat source schedules. Each cell must be "True" or "False",
                        // and is sent as 1 or 0.
                        if (h % 2 == 0 || inputTable[h][1 + n] != inputTable[h - 1][1 + n])
                        {
                            bool modeBool = bool.Parse(inputTable[h][1 + n].Trim(DBL_Q));
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue modeValue = Property.DeserializeValue(modeBool ? "1" : "0", BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, modeValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                byte[] buffArray = buffer.buffer;
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address103000, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 4), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();

                Console.WriteLine("Setting Heating Water Pump Operating Schedule " + (m + 1));
                buffer = bacnet_client.GetEncodeBuffer(0);
                ASN1.encode_opening_tag(buffer, 3);
                for (int n = 0; n < 7; n++)
                {
                    ASN1.encode_opening_tag(buffer, 0);
                    for (int h = 0; h < 24; h++)
                    {
                        if (h % 2 == 0 || inputTable[h][8 + n] != inputTable[h - 1][8 + n])
                        {
                            bool modeBool = bool.Parse(inputTable[h][8 + n].Trim(DBL_Q));
                            BacnetValue timeValue = Property.DeserializeValue(h + ":00:00", BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME);
                            BacnetValue modeValue = Property.DeserializeValue(modeBool ? "1" : "0", BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT);
                            ASN1.bacapp_encode_application_data(buffer, timeValue);
                            ASN1.bacapp_encode_application_data(buffer, modeValue);
                        }
                    }
                    ASN1.encode_closing_tag(buffer, 0);
                }
                ASN1.encode_closing_tag(buffer, 3);
                Array.Resize(ref buffer.buffer, buffer.offset);

                buffArray = buffer.buffer;
                // Uses the same instance numbers (4 to 7) as the chilled-water schedule, but on
                // device 103001.
                if (bacnet_client.RawEncodedDecodedPropertyConfirmedRequest(address103001, new BacnetObjectId(BacnetObjectTypes.OBJECT_SCHEDULE, (uint)m + 4), BacnetPropertyIds.PROP_WEEKLY_SCHEDULE, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, ref buffArray))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");

                Console.WriteLine();
            }

            WriteMessage("Communication end");
        }

        /// <summary>
        /// After skipping one header line, each remaining line is one write in the form
        /// "device,instance,type,value". Lines are read until end of file and each request's result
        /// is printed. A malformed line throws and stops the remaining writes.
        /// </summary>
        static void writePresentValue(StreamReader sReader)
        {
            BacnetClient bacnet_client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""));
            bacnet_client.WritePriority = 7;
            bacnet_client.Start();
            sReader.ReadLine();

            string line;
            while((line=sReader.ReadLine())!=null )
            {
                // Every double quote in the line is removed, not only those at the ends of cells,
                // before the line is split on commas.
                line = line.Replace("\"","");
                string[] strArr = line.Split(',');
                uint deviceID =uint.Parse(strArr[0]), instNum = uint.Parse(strArr[1]);
                Console.WriteLine("WritePropertyRequest Device ID="+ deviceID + ", Instance Number="+ instNum + "...");
                BacnetObjectId id;
                IList<BacnetValue> oPresentValue = new List<BacnetValue>();
                // Only the exact text OBJECT_ANALOG_OUTPUT selects an analog write, whose value is
                // parsed as a double using the current culture's number format. Any other type
                // text is written as a BINARY_OUTPUT.
                if (strArr[2]== "OBJECT_ANALOG_OUTPUT")
                {
                    id = new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, instNum);
                    oPresentValue.Add(new BacnetValue(double.Parse(strArr[3])));
                }else
                {
                    id = new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, instNum);
                    // "#TRUE#" or "1" gives 1, and any other text gives 0. For example,
                    // "100000,5,OBJECT_BINARY_OUTPUT,#TRUE#" writes 1 to BINARY_OUTPUT 5 on device
                    // 100000.
                    bool isTrue = strArr[3]== "#TRUE#" || strArr[3] == "1";
                    oPresentValue.Add(new BacnetValue((uint)(isTrue?1:0)));
                }
                // The device number from column 0 must be a key in addList, or the lookup throws
                // KeyNotFoundException and no later line is written.
                if (bacnet_client.WritePropertyRequest(addList[deviceID], id, BacnetPropertyIds.PROP_PRESENT_VALUE, oPresentValue))
                    Console.WriteLine("Success");
                else
                    Console.WriteLine("Failed");
            }
            

            WriteMessage("Communication end");
        }

        /// <summary>
        /// Used to end most paths. It shows the message, then Console.ReadLine blocks until the
        /// user presses Enter, so the console output stays readable before the program exits.
        /// </summary>
        static void WriteMessage(string msg)
        {
            Console.WriteLine(msg);
            Console.WriteLine("Press any key to continue.");
            Console.ReadLine();
        }
    }
}
