/*
 * Writes two days of ten-minute logs in Shift_JIS under 2020/1 and runs MakeHourlyData.exe in that
 * folder. The program must write 2020-1.csv with the same header and one row per hour for each day
 * that has a log.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Shizuku.Tests
{
    public class MakeHourlyDataTests
    {
        [Fact]
        public void MinuteLogsBecomeHourlyRowsWithCounterDifferences()
        {
            string dir = Programs.NewFolder();
            Encoding sjis = Encoding.GetEncoding("Shift_JIS");
            Directory.CreateDirectory(Path.Combine(dir, "2020", "1"));
            // Days 1 and 3 of January; day 2 is missing and is skipped.
            foreach (int day in new[] { 1, 3 })
            {
                StringBuilder sb = new StringBuilder("時刻,熱量[MJ],室温[C]\n");
                for (int m = 0; m < 24 * 60; m += 10)
                {
                    // The counter goes up by one each minute, and day 3 starts at 1440. Between
                    // two hours it therefore rises by 60: at 01:00 it reads 60 and at 00:00 it
                    // reads 0.
                    double counter = (day == 1 ? 0 : 1440) + m;
                    // All readings within an hour equal 20 plus the hour. The one reading at 05:00
                    // on day 1 is "---", and its hourly cell must come out empty.
                    string temperature = (day == 1 && m == 5 * 60) ? "---" : (20 + m / 60).ToString();
                    sb.Append((m / 60).ToString("00") + ":" + (m % 60).ToString("00") + "," + counter + "," + temperature + "\n");
                }
                File.WriteAllText(Path.Combine(dir, "2020", "1", day + "-1.csv"), sb.ToString(), sjis);
            }

            Programs.Run("MakeHourlyData.exe", dir);

            string[] lines = File.ReadAllLines(Path.Combine(dir, "2020-1.csv"), sjis);
            // There is one header line and 24 rows each for days 1 and 3; day 2 has no log and so
            // no rows.
            Assert.Equal(1 + 48, lines.Length);
            Assert.Equal("時刻,熱量[MJ],室温[C]", lines[0]);
            Assert.Equal("2020/01/01 00:00,0,20", lines[1]);
            Assert.Equal("2020/01/01 01:00,60,21", lines[2]);
            Assert.Equal("2020/01/01 05:00,60,", lines[6]);
            Assert.Equal("2020/01/01 23:00,60,43", lines[24]);
            Assert.Equal("2020/01/03 00:00,60,20", lines[25]);
            Assert.Equal("2020/01/03 23:00,60,43", lines[48]);
        }
    }
}
