using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Kind = Shizuku.Tests.TestCommunicator.Kind;

namespace Shizuku.Tests
{
    /// <summary>The emulator from July 15 (a Wednesday) at two hours a second, for the command-file tools.</summary>
    public sealed class ToolsEmulator : IDisposable
    {
        public readonly Emulator Emulator = new Emulator("start=2026-07-15 rate=7200");
        public void Dispose() { Emulator.Dispose(); }
    }

    public class CommandFileTests : IClassFixture<ToolsEmulator>
    {
        readonly Emulator emulator;
        readonly TestCommunicator c;

        public CommandFileTests(ToolsEmulator fixture)
        {
            emulator = fixture.Emulator;
            c = new TestCommunicator(emulator.Addresses);
        }

        /// <summary>Runs ExcelCommunicator of 'dir' on the command file it lays beside it, and gives what it printed.</summary>
        internal static string RunExcel(string dir, string command)
        {
            File.WriteAllText(Path.Combine(dir, "excelCommand.csv"), command);
            return Programs.Run(Path.Combine(dir, "ExcelCommunicator.exe"), dir);
        }

        /// <summary>Runs ExcelCommunicator on 'command'; every write must succeed.</summary>
        string excel(StringBuilder command)
        {
            string output = RunExcel(emulator.Dir, command.ToString());
            Assert.DoesNotContain("Failed", output);
            Assert.DoesNotContain("Exception", output);
            return output;
        }

        /// <summary>Four seasonal blocks (calendars 2-5, the defaults): a title line, the calendar number in column 5, 'third', a header, then 24 hourly rows.</summary>
        static void seasons(StringBuilder sb, string third, Func<int, string> hourRow)
        {
            for (int m = 0; m < 4; m++)
            {
                sb.Append("Schedule " + (m + 1) + "\n,,,,,\"" + (m + 2) + "\"\n" + third + "\nhour\n");
                for (int h = 0; h < 24; h++) sb.Append(h + ":00," + hourRow(h) + "\n");
            }
        }

        static string repeat(string cell, int times) { return string.Join(",", Enumerable.Repeat(cell, times)); }

        /// <summary>The next day (a Thursday) at 10:00.</summary>
        DateTime nextMorning() { return emulator.Now().Date.AddDays(1).AddHours(10); }

        [Fact]
        public void AnAHUScheduleReachesTheAHU()
        {
            // AHU 104201 selected, off all day every day of every season; 104202 keeps its schedule.
            StringBuilder sb = new StringBuilder("ahu\nselect\n");
            for (int m = 0; m < 29; m++) sb.Append((m == 5 ? "\"true\"" : "false") + ",AHU,104" + (m < 5 ? 1 : (m - 5) / 4 + 2) + "0" + (m < 5 ? m + 1 : (m - 5) % 4 + 1) + "\n");
            seasons(sb, "", h => repeat("Off", 7) + "," + repeat("16.5", 7));
            string output = excel(sb);
            Assert.Equal(4 * 3, output.Split('\n').Count(l => l.Contains("Success")));
            Assert.Equal(5, c.Read(104201, Kind.AO, 3));

            emulator.WaitUntil(nextMorning());
            Assert.Equal(0u, c.Read(104201, Kind.BI, 88));
            Assert.Equal(1u, c.Read(104202, Kind.BI, 88));
        }

        [Fact]
        public void HeatSourceAndPumpSchedulesReachThePlant()
        {
            // Heat source: heating all day (mode 2), stages 3/2/1, no storage; the modular chiller in
            // cooling, the absorption chiller and the storage in heating.
            StringBuilder sb = new StringBuilder("heatsource\n\n\n\n");
            seasons(sb, repeat("", 14) + ",Cooling," + repeat("", 6) + ",Heating," + repeat("", 6) + ",Heating",
                h => repeat("Heating", 7) + "," + repeat("3", 7) + "," + repeat("2", 7) + "," + repeat("1", 7) + "," + repeat("False", 7));
            excel(sb);
            Assert.Equal(1u, c.Read(101100, Kind.BO, 4));
            Assert.Equal(0u, c.Read(101200, Kind.BO, 5));

            // Secondary pumps, chilled water (columns 1-7) and hot water (8-14): off all day.
            sb = new StringBuilder("pump\n\n\n\n");
            seasons(sb, "", h => repeat("False", 14));
            excel(sb);

            emulator.WaitUntil(nextMorning());
            Assert.Equal(2, c.Read(101000, Kind.AO, 51));     // the current mode
            Assert.Equal(0, c.Read(101000, Kind.AI, 49));     // chilled water secondary pumps running
            Assert.Equal(0, c.Read(101000, Kind.AI, 50));     // hot water
        }

        [Fact]
        public void PresentValuesAreWritten()
        {
            excel(new StringBuilder("preval\ndevice,instance,type,value\n104301,75,OBJECT_ANALOG_OUTPUT,21.5\n\"104301\",\"101\",\"OBJECT_BINARY_OUTPUT\",\"#TRUE#\"\n"));
            Assert.Equal(21.5, c.Read(104301, Kind.AO, 75));
            Assert.Equal(1u, c.Read(104301, Kind.BO, 101));
        }

        [Fact]
        public void RemoteCommunicatorRunsTheSampleCommunicator()
        {
            double before = (double)c.Read(104401, Kind.AO, 74);
            using (System.Diagnostics.Process p = Programs.Start(Path.Combine(emulator.Dir, "RemoteCommunicator.exe"), emulator.Dir))
            {
                p.OutputDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                Emulator.Wait(() => (double)c.Read(104401, Kind.AO, 74) != before, 60, "the PMV setpoint");
                p.Kill();
            }
            for (uint zone = 74; zone < 78; zone++)
                Assert.InRange((double)c.Read(104401, Kind.AO, zone), 16, 30);
        }
    }

    public class CalendarTests
    {
        [Fact]
        public void SavedCalendarsComeBackByDayAndName()
        {
            using (Emulator emulator = new Emulator("start=2026-07-15 rate=60"))
            {
                // Calendar 1: January 1-3 and all of August; calendar 2: nothing marked, so no day at all.
                StringBuilder sb = new StringBuilder("SaveCalendar\n\n\n\n");
                for (int i = 0; i < 20; i++)
                {
                    sb.Append(",,,,\"Holidays " + (i + 1) + "\",");
                    for (DateTime d = new DateTime(2019, 1, 1); d.Year == 2019; d = d.AddDays(1))
                        sb.Append("," + (i == 0 && (d.DayOfYear <= 3 || d.Month == 8) ? "\"*\"" : ""));
                    sb.Append("\n");
                }
                string output = CommandFileTests.RunExcel(emulator.Dir, sb.ToString());
                Assert.Equal(40, output.Split('\n').Count(l => l.Contains("Success")));

                string[] days = CommandFileTests.RunExcel(emulator.Dir, "CalendarDays\n").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(20, days.Length);
                string[] first = days[0].Trim().Split(',');
                Assert.Equal("0", first[0]);
                for (int d = 1; d <= 365; d++)
                    Assert.Equal(d <= 3 || new DateTime(2019, 1, 1).AddDays(d - 1).Month == 8 ? "true" : "false", first[d]);
                Assert.DoesNotContain("true", days[1]);

                string[] names = CommandFileTests.RunExcel(emulator.Dir, "CalendarNames\n").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(Enumerable.Range(1, 20).Select(i => "Holidays " + i), names.Select(n => n.Trim()));
            }
        }
    }
}
