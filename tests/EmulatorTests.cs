/*
 * Checks that a value written to the system device outlives a restart. The first emulator runs
 * with its clock speed off, takes a write of 120 to analog output 0 and is asked for a backup.
 * After that it runs for a simulated day. A second emulator then starts in the same folder from
 * the backup file, and analog output 0 must read 120 again.
 */
using System.IO;
using Xunit;
using Kind = Shizuku.Tests.TestCommunicator.Kind;

namespace Shizuku.Tests
{
    public class EmulatorTests
    {
        const uint SYSTEM = 199999;

        [Fact]
        public void SystemDeviceTakesWritesMakesBackupsAndResumesFromThem()
        {
            string backup;
            string dir;
            using (Emulator emulator = new Emulator("start=2026-07-01 speed=off"))
            {
                dir = emulator.Dir;
                backup = Path.Combine(dir, "Shizuku.backup");
                TestCommunicator c = new TestCommunicator(emulator.Addresses);
                Assert.True(c.Write(SYSTEM, Kind.AO, 0, 120u));
                Assert.Equal(120u, c.Read(SYSTEM, Kind.AO, 0));

                Assert.True(c.Write(SYSTEM, Kind.BO, 7, 1u));
                // Binary output 7 going back to 0 is taken to mean the backup is done; the file is
                // checked only after that.
                Emulator.Wait(() => (uint)c.Read(SYSTEM, Kind.BO, 7) == 0, 30, "the backup flag to clear");
                Assert.True(File.Exists(backup));
                // At full speed the whole building runs a simulated day.
                Emulator.Wait(() => { lock (emulator.Output) return emulator.Output.ToString().Contains("2026/07/02 00:00"); }, 120, "a simulated day");
            }
            // The first emulator has been killed on leaving its using block, so the second gets
            // the same folder without a live process in it.
            using (Emulator emulator = new Emulator("resume=" + backup, dir))
                Assert.Equal(120u, new TestCommunicator(emulator.Addresses).Read(SYSTEM, Kind.AO, 0));
        }
    }
}
