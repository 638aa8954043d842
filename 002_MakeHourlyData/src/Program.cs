/*
 * Combines per-day CSV logs kept under year/month folders into one CSV per year and data number,
 * keeping only rows whose time field reads "00" after its first colon. Main scans years 1995
 * through 2100 and, for each year with a folder in the working directory, runs solveData for data
 * numbers 1 to 6, producing files such as 2001-3.csv. solveData reads the day files in date order,
 * copies the header of the first one found, and writes columns whose header holds [MJ], [kWh], [L]
 * or [m3] as the change since the previous kept row.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace MakeHourlyData
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only the year of d matters, so solveData always starts from January 1 at midnight.
            DateTime d = new DateTime(1995, 1, 1, 0, 0, 0);
            while (d.Year <= 2100)
            {
                if (Directory.Exists(d.Year.ToString()))
                {
                    Console.WriteLine("Solving year " + d.Year + "...");
                    solveData(1, d);
                    solveData(2, d);
                    solveData(3, d);
                    solveData(4, d);
                    solveData(5, d); 
                    solveData(6, d);
                    d = d.AddYears(1);
                }
                else
                    d = d.AddYears(1);
            }
        }

        static void solveData(int dataNumber, DateTime dTime)
        {
            char delimiter = Path.DirectorySeparatorChar;
            Console.WriteLine("Solve Data " + dataNumber);
            // The output is overwritten and written in Shift_JIS, the same encoding used to read
            // the day files.
            using (StreamWriter sw = new StreamWriter(dTime.Year.ToString() + "-" + dataNumber.ToString() + ".csv", false, Encoding.GetEncoding("Shift_JIS")))
            {
                bool first = true;
                // val0 holds the previous kept row and lives across day files, so differences
                // carry over from one day to the next.
                double[] val0 = null;
                string[] desc = null;
                // dTime is a local copy, and the loop ends once a day is added that crosses into
                // the next year, so a leap year gives 366 passes.
                for (int year = dTime.Year; dTime.Year == year; dTime = dTime.AddDays(1))
                {
                    // dTime stays at midnight, so this prints once at the start of each month.
                    if (dTime.Day == 1 && dTime.Hour == 0 && dTime.Minute == 0 && dTime.Second == 0)
                        Console.WriteLine("Month " + dTime.Month);
                    string filename = year.ToString() + delimiter + dTime.Month.ToString() + delimiter + dTime.Day.ToString() + "-" + dataNumber.ToString() + ".csv";
                    if (File.Exists(filename))
                    {
                        using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding("Shift_JIS")))
                        {
                            // Each kept row is stamped from the day's midnight plus one hour per
                            // earlier kept row, not from its own time field.
                            DateTime hourDT = dTime;
                            string line;
                            if (first)
                            {
                                // Only the first file found gives the header; later files skip
                                // theirs.
                                string header = sr.ReadLine();
                                sw.WriteLine(header);
                                desc = header.Split(',');
                            }
                            else
                                sr.ReadLine();
                            while ((line = sr.ReadLine()) != null)
                            {
                                string[] vals = line.Split(',');
                                //日付の変換
                                string[] dStr = vals[0].Split(':');
                                if (dStr[1] == "00")
                                {
                                    double[] dVals = new double[vals.Length - 1];
                                    for (int d = 1; d < vals.Length; d++)
                                    {
                                        // A cell that does not parse becomes NaN.
                                        if (!double.TryParse(vals[d], out dVals[d-1]))
                                            dVals[d-1] = double.NaN;
                                    }

                                    // The first kept row seeds val0 with its own values, so its
                                    // difference columns print 0.
                                    if (first)
                                    {
                                        val0 = new double[vals.Length - 1];
                                        for (int v = 0; v < dVals.Length; v++)
                                            val0[v] = dVals[v];
                                        
                                        first = false;
                                    }

                                    sw.Write(hourDT.ToString("yyyy/MM/dd HH:mm"));
                                    for (int a = 0; a < dVals.Length; a++)
                                    {
                                        // Index a+1 skips the time column; for example, a counter
                                        // reading 100.5 and then 102 writes 1.5.
                                        if (desc[a+1].Contains("[MJ]") || desc[a+1].Contains("[kWh]") || desc[a+1].Contains("[L]") || desc[a+1].Contains("[m3]"))
                                            sw.Write("," + (dVals[a] - val0[a]).ToString());
                                        else
                                            sw.Write("," + (double.IsNaN(dVals[a]) ? "" : dVals[a].ToString()));
                                    }
                                    sw.WriteLine();
                                    // Updating the baseline only after writing makes each
                                    // difference span exactly one kept row.
                                    for (int v = 0; v < val0.Length; v++)
                                        val0[v] = dVals[v];

                                    hourDT = hourDT.AddHours(1);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
