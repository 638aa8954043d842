using System;
using System.IO.BACnet;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ShizukuClient;
using Xunit;
using Kind = Shizuku.Tests.TestCommunicator.Kind;

namespace Shizuku.Tests
{
    /// <summary>
    /// The emulator the client's tests share: office hours with the heat source shut off, so the
    /// energy reduction rate is off zero, then a simulated minute a second, written at the system
    /// control form's priority 8.
    /// </summary>
    public sealed class ClientEmulator : OfficeHours
    {
        public ClientEmulator() : base(60, 8) { Assert.True(C.Write(101000, Kind.AO, 51, 0)); }
    }

    /// <summary>The client started as its Program.Main starts it, on the display of the test run (Xvfb), against the running emulator.</summary>
    public class ClientTests : IClassFixture<ClientEmulator>
    {
        const uint AHU = 104101, SYSTEM = 199999;
        readonly Emulator emulator;
        readonly TestCommunicator c;

        public ClientTests(ClientEmulator fixture)
        {
            emulator = fixture.Emulator;
            c = fixture.C;
        }

        /// <summary>
        /// Runs the client's Program.Main on a thread of its own. From inside its message loops, the
        /// modal ones too, the steps are tried in turn every 100 ms until each returns true; after the
        /// last, the windows close.
        /// </summary>
        static void runClient(params Func<bool>[] steps)
        {
            Exception fault = null;
            Thread ui = new Thread(() =>
            {
                int next = 0;
                DateTime end = DateTime.Now.AddSeconds(90);
                ThreadExceptionEventHandler failed = (s, e) => { fault = fault ?? e.Exception; next = steps.Length; };
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    try
                    {
                        if (next < steps.Length && steps[next]()) next++;
                        else if (next < steps.Length && DateTime.Now > end) throw new TimeoutException("Step " + next + " of the client's run never came about; open: "
                            + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text + (f is ConnectingDialog ? " " + ((ConnectingDialog)f).AddressList.Count : ""))));
                    }
                    catch (Exception x) { failed(null, new ThreadExceptionEventArgs(x)); }
                    // The newest window first, a window a tick, so that a modal one ends its loop
                    // before the main window closes.
                    if (next == steps.Length) Application.OpenForms[Application.OpenForms.Count - 1].Close();
                };
                Application.ThreadException += failed;
                timer.Start();
                typeof(MainForm).Assembly.GetType("ShizukuClient.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                timer.Dispose();
                Application.ThreadException -= failed;
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();
            if (fault != null) throw fault;
        }

        static T open<T>() where T : Form { return Application.OpenForms.OfType<T>().FirstOrDefault(); }

        static T find<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true)[0]; }

        /// <summary>Accept, once the connecting dialog holds the 93 devices.</summary>
        static bool accepted()
        {
            ConnectingDialog dialog = open<ConnectingDialog>();
            if (dialog == null || dialog.AddressList.Count < 93) return false;
            find<Button>(dialog, "btnAccept").PerformClick();
            return true;
        }

        /// <summary>Types the device and the analog outputs into the main window's tool bar and presses the button named; its dialog opens from the message loop.</summary>
        static Func<bool> press(string button, uint device = 0, string objects = "")
        {
            return () =>
            {
                FlowLayoutPanel bar = open<MainForm>().Controls.OfType<FlowLayoutPanel>().First();
                TextBox[] boxes = bar.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = device.ToString();
                boxes[1].Text = objects;
                Button b = bar.Controls.OfType<Button>().First(x => x.Text == button);
                b.BeginInvoke(new Action(b.PerformClick));
                return true;
            };
        }

        [Fact]
        public void AcceptOpensTheSystemControlFormTheE2R2ViewerAndTheChartPanel()
        {
            runClient(accepted, () =>
            {
                // Once the viewer has shown a reading, its labels have their sizes.
                E2R2Viewer viewer = open<E2R2Viewer>();
                if (open<SystemControlForm>() == null || viewer == null || find<Label>(viewer, "lbl_e2r2").Text == "0.00000") return false;
                Assert.InRange(viewer.Height, 1, 999);
                Assert.Equal(94, find<ComboBox>(open<MainForm>(), "cbx_chart1_dvList").Items.Count);   // a heading, then the devices
                return true;
            });
        }

        [Fact]
        public void TheE2R2ViewerShowsTheEnergyReductionRate()
        {
            runClient(accepted, () =>
            {
                E2R2Viewer viewer = open<E2R2Viewer>();
                string expected = Math.Abs((double)c.Read(SYSTEM, Kind.AI, 5)).ToString("F5");
                return viewer != null && expected != "0.00000" && find<Label>(viewer, "lbl_errValue").Text == expected;
            });
        }

        [Fact]
        public void TheSystemControlPanelShowsTheRateAndApplyWritesANewOne()
        {
            runClient(accepted, () =>
            {
                SystemControlForm form = open<SystemControlForm>();
                if (form == null) return false;
                Assert.Equal("60", find<Label>(form, "lbl_rate").Text);
                // The user moves the track bar to 2 (120 s/s) and presses Apply. A programmatic
                // change raises no Scroll event, so the bar's OnScroll is called as a drag would.
                TrackBar bar = find<TrackBar>(form, "trackBar");
                bar.Value = 2;
                typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
                Assert.Equal("120", find<Label>(form, "lbl_rate").Text);
                find<Button>(form, "btnAply").PerformClick();
                return true;
            });
            Assert.Equal(120u, c.Read(SYSTEM, Kind.AO, 0));
            Assert.Equal(1u, c.Read(SYSTEM, Kind.BO, 3));
        }

        [Fact]
        public void TheSpeedSettingsShowTheStayingAndDissatisfiedCounts()
        {
            runClient(accepted, press("Speed Settings"), () =>
            {
                SecretForm form = open<SecretForm>();
                return form != null && find<Label>(form, "lblOcs").Text == c.Read(SYSTEM, Kind.AI, 1).ToString()
                    && find<Label>(form, "lblDss").Text == c.Read(SYSTEM, Kind.AI, 2).ToString();
            });
            Assert.NotEqual(0u, c.Read(SYSTEM, Kind.AI, 1));
        }

        /// <summary>
        /// A controlled rate beyond the track bar's 16 positions (1020 s/s and more, which the
        /// emulator's rate= takes) stands at the top on both screens that show it.
        /// </summary>
        [Fact]
        public void ARateBeyondTheTrackBarStandsAtItsTop()
        {
            object rate = c.Read(SYSTEM, Kind.AO, 0);
            Assert.True(c.Write(SYSTEM, Kind.AO, 0, 1200u, 8));
            try
            {
                runClient(accepted, press("Speed Settings"), () =>
                {
                    SystemControlForm form = open<SystemControlForm>();
                    SecretForm speed = open<SecretForm>();
                    if (form == null || speed == null) return false;
                    Assert.Equal("Max Speed", find<Label>(form, "lbl_rate").Text);
                    Assert.Equal("Max Speed", find<Label>(speed, "lbl_rate").Text);
                    return true;
                });
            }
            finally { c.Write(SYSTEM, Kind.AO, 0, rate, 8); }
        }

        /// <summary>
        /// AO 74 is zone 1's present setpoint, which the AHU's controller writes at priority 8 every
        /// step: the device holds the editor's value only if it came at a higher priority.
        /// </summary>
        [Fact]
        public void TheAnalogOutputEditorShowsAValueAndWritesTheNewOneAbovePriority8()
        {
            runClient(accepted, press("Analog Output", AHU, "74"), () =>
            {
                AnalogOutputEditor editor = open<AnalogOutputEditor>();
                if (editor == null) return false;
                Assert.Equal(c.Read(AHU, Kind.AO, 74).ToString(), find<TextBox>(editor, "tbx_cValue_val").Text);
                find<TextBox>(editor, "tbx_cValue_val").Text = "21.5";
                find<Button>(editor, "btnAccept").PerformClick();
                return true;
            });
            emulator.WaitUntil(emulator.Now().AddMinutes(2));   // two steps of the controller
            Assert.Equal(21.5, c.Read(AHU, Kind.AO, 74));
        }

        [Fact]
        public void TheFourSeasonsEditorShowsTheSetpointsWithTheirCalendarsAndWritesThem()
        {
            Func<int, string> calendarName = n => (string)emulator.Read(100000,
                new BacnetObjectId(BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE, 22 + (uint)n), BacnetPropertyIds.PROP_PRESENT_VALUE)[0].Value;
            runClient(accepted, press("4 Seasons", AHU, "20, 21, 22, 23, 0, 1, 2, 3"), () =>
            {
                AnalogOutputEditor4Seasons editor = open<AnalogOutputEditor4Seasons>();
                if (editor == null) return false;
                for (uint s = 1; s <= 4; s++)
                {
                    Assert.Equal(c.Read(AHU, Kind.AO, 19 + s).ToString(), find<TextBox>(editor, "tbx_cal" + s + "_cValue").Text);
                    Assert.Equal(calendarName((int)c.Read(AHU, Kind.AO, s - 1)), find<Label>(editor, "lblCal" + s).Text);
                    find<TextBox>(editor, "tbx_cal" + s + "_nValue").Text = (20 + s).ToString();
                }
                find<Button>(editor, "btn_Accept").PerformClick();
                return true;
            });
            for (uint s = 1; s <= 4; s++) Assert.Equal(20.0 + s, c.Read(AHU, Kind.AO, 19 + s));
        }

        [Fact]
        public void ThePIDEditorShowsTheGainsAndWritesThem()
        {
            runClient(accepted, press("PID", AHU, "15, 16, 17"), () =>
            {
                PIDEditor editor = open<PIDEditor>();
                if (editor == null) return false;
                string[] terms = { "P", "I", "D" };
                for (uint i = 0; i < 3; i++)
                {
                    Assert.Equal(c.Read(AHU, Kind.AO, 15 + i).ToString(), find<TextBox>(editor, "tbx_" + terms[i] + "_cValue").Text);
                    find<TextBox>(editor, "tbx_" + terms[i] + "_nValue").Text = (0.5 + i).ToString();
                }
                find<Button>(editor, "btn_Accept").PerformClick();
                return true;
            });
            for (uint i = 0; i < 3; i++) Assert.Equal(0.5 + i, c.Read(AHU, Kind.AO, 15 + i));
        }

        [Fact]
        public void TheChartPanelListsADevicesAnalogObjectsByTheirOwnInstances()
        {
            runClient(accepted, () =>
            {
                MainForm main = open<MainForm>();
                if (main == null || open<SystemControlForm>() == null) return false;
                ComboBox devices = find<ComboBox>(main, "cbx_chart1_dvList"), objects = find<ComboBox>(main, "cbx_chart1_instIDs");
                devices.SelectedIndex = devices.Items.Cast<string>().ToList().FindIndex(d => d.StartsWith("100000 "));
                Assert.Equal("1  :  Outdoor air drybulb temperature [C]", objects.Items[1]);
                // The occupants' objects start at instance 1.
                devices.SelectedIndex = devices.Items.Cast<string>().ToList().FindIndex(d => d.StartsWith("107101 "));
                Assert.StartsWith("1  :  ", (string)objects.Items[1]);
                return true;
            });
        }
    }
}
