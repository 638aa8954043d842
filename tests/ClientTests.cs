using System;
using System.Reflection;
using System.Windows.Forms;
using ShizukuClient;
using Xunit;
using Kind = Shizuku.Tests.TestCommunicator.Kind;

namespace Shizuku.Tests
{
    /// <summary>The client's forms on the display of the test run (Xvfb), against the running emulator.</summary>
    public class ClientTests
    {
        [Fact]
        public void TheSystemControlPanelShowsTheRateAndApplyWritesANewOne()
        {
            using (Emulator emulator = new Emulator("start=2026-07-15 rate=600"))
            using (MainForm main = new MainForm())
            using (SystemControlForm form = new SystemControlForm())
            {
                form.Show();
                form.StartBACnetConnction(1, 1000, emulator.Addresses, main);
                Assert.Equal("600", form.Controls.Find("lbl_rate", true)[0].Text);

                // The user moves the track bar to 5 (300 s/s) and presses Apply.
                TrackBar bar = (TrackBar)form.Controls.Find("trackBar", true)[0];
                bar.Value = 5;
                typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
                Assert.Equal("300", form.Controls.Find("lbl_rate", true)[0].Text);
                ((Button)form.Controls.Find("btnAply", true)[0]).PerformClick();

                TestCommunicator c = new TestCommunicator(emulator.Addresses);
                Assert.Equal(300u, c.Read(199999, Kind.AO, 0));
                Assert.Equal(1u, c.Read(199999, Kind.BO, 3));
            }
        }
    }
}
