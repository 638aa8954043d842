using System;
using System.Diagnostics;
using System.IO;

namespace Shizuku.Tests
{
    /// <summary>Runs the built programs of bin/ under Mono, as their users start them.</summary>
    static class Programs
    {
        public static readonly string Bin = findBin();

        static string findBin()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Shizuku.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "bin");
        }

        /// <summary>Starts 'exe' of bin/ (or the one at the full path 'exe') under Mono.</summary>
        public static Process Start(string exe, string workDir, string args = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(Bin, exe) + "\" " + args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            return Process.Start(info);
        }

        /// <summary>Runs a program to its end (Enter on its standard input) and gives what it printed.</summary>
        public static string Run(string exe, string workDir, string args = "", int timeoutMs = 60000)
        {
            using (Process p = Start(exe, workDir, args))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                var err = p.StandardError.ReadToEndAsync();
                p.StandardInput.WriteLine();
                p.StandardInput.Close();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe + " did not end: " + output.Result); }
                return output.Result + err.Result;
            }
        }

        /// <summary>A new folder holding a copy of the built programs, as a user lays them out.</summary>
        public static string Install()
        {
            string dir = NewFolder();
            foreach (string f in Directory.GetFiles(Bin, "*", SearchOption.AllDirectories))
                if (f.EndsWith(".exe") || f.EndsWith(".dll"))
                {
                    string copy = Path.Combine(dir, f.Substring(Bin.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(f, copy);
                }
            return dir;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "shizuku-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
