using System;
using System.Collections.Generic;
using System.IO.BACnet;
using Xunit;
using Kind = Shizuku.Tests.TestCommunicator.Kind;

namespace Shizuku.Tests
{
    /// <summary>
    /// The emulator started on a July Wednesday, run fast to 10:00, then slowed to ten simulated minutes
    /// a second for the tests.
    /// </summary>
    public class OfficeHours : IDisposable
    {
        public readonly Emulator Emulator;
        public readonly TestCommunicator C;

        public OfficeHours() : this(600) { }

        internal OfficeHours(uint rate, uint priority = 7)
        {
            Emulator = new Emulator("start=2026-07-15 rate=7200");
            C = new TestCommunicator(Emulator.Addresses);
            Emulator.WaitUntil(new DateTime(2026, 7, 15, 10, 0, 0));
            Assert.True(C.Write(199999, Kind.AO, 0, rate, priority));
        }

        public void Dispose() { Emulator.Dispose(); }
    }

    public class RunningEmulatorTests : IClassFixture<OfficeHours>
    {
        readonly OfficeHours office;
        readonly TestCommunicator c;

        public RunningEmulatorTests(OfficeHours office)
        {
            this.office = office;
            c = office.C;
        }

        [Fact]
        public void ServesEveryDevice()
        {
            Assert.Equal(93, office.Emulator.Addresses.Count);
        }

        [Fact]
        public void TheBuildingDeviceGivesTheClockAndTheOutdoorAir()
        {
            DateTime now = office.Emulator.Now();
            Assert.Equal(new DateTime(2026, 7, 15), now.Date);
            Assert.InRange(now.Hour, 10, 18);
            Assert.InRange((double)c.Read(100000, Kind.AI, 1), 20, 35);     // outdoor [°C]
            Assert.InRange((double)c.Read(100000, Kind.AI, 2), 30, 100);    // outdoor [%]
            Assert.True((double)c.Read(100000, Kind.AI, 43) > 0);            // sun altitude [rad]
        }

        [Fact]
        public void AnAHURunsInItsHoursAndAZoneSetpointMovesItsVAV()
        {
            const uint AHU = 104201;
            Assert.Equal(1u, c.Read(AHU, Kind.BI, 88));
            Assert.True(c.Write(AHU, Kind.AO, 74, 16.0));
            Emulator.Wait(() => (double)c.Read(AHU, Kind.AO, 89) >= 0.99, 30, "the VAV to open");
            Assert.True(c.Write(AHU, Kind.AO, 74, 30.0));
            Emulator.Wait(() => (double)c.Read(AHU, Kind.AO, 89) <= 0.41, 30, "the VAV to close");
        }

        [Fact]
        public void LoadResetFollowsAFullyOpenVAVThoughTheLastIsAtItsMinimum()
        {
            // The first VAV held fully open and the others at their minimum: the AHU needs colder air,
            // so the cooling setpoint falls by load reset to its floor of 8 °C and stays there.
            const uint AHU = 104301;
            Assert.True(c.Write(AHU, Kind.AO, 89, 1.0));
            for (uint vav = 90; vav <= 94; vav++) Assert.True(c.Write(AHU, Kind.AO, vav, 0.4));
            Emulator.Wait(() => (double)c.Read(AHU, Kind.AO, 85) <= 8, 30, "the supply setpoint to fall to 8 °C");
            office.Emulator.WaitUntil(office.Emulator.Now().AddMinutes(11));
            Assert.Equal(8.0, c.Read(AHU, Kind.AO, 85));
        }

        [Fact]
        public void AnFCUCoolsInTheCoolingHoursOfItsSchedule()
        {
            const uint FCU = 105200;
            Assert.True(c.Write(FCU, Kind.AO, 21, 16.0));    // the EV hall's current setpoint
            Emulator.Wait(() => (uint)c.Read(FCU, Kind.BI, 18) == 1, 30, "the EV hall FCU to cool");
        }

        [Fact]
        public void TheHeatSourceStagesAUnitOnUnderLoad()
        {
            const uint HS = 101000;
            Emulator.Wait(() => ((uint)c.Read(HS, Kind.BO, 52) == 1 || (uint)c.Read(HS, Kind.BO, 53) == 1)
                && (double)c.Read(HS, Kind.AI, 35) < 10, 30, "a heat source to run and cool the supply header");
        }

        [Fact]
        public void TheHeatPumpsSwitchNoSoonerThanTheStageChangeDelay()
        {
            // Over a simulated hour, the heat pumps (stage 3) go on or off at most once per 20-minute
            // delay, less the polling's lag.
            const uint HS = 101000;
            DateTime end = office.Emulator.Now().AddHours(1), changed = DateTime.MinValue;
            uint state = (uint)c.Read(HS, Kind.BO, 52);
            for (DateTime now = office.Emulator.Now(); now < end; now = office.Emulator.Now())
            {
                uint s = (uint)c.Read(HS, Kind.BO, 52);
                if (s == state) continue;
                Assert.True(now - changed >= TimeSpan.FromMinutes(15), "The heat pumps switched at " + changed + " and again at " + now);
                state = s;
                changed = now;
            }
        }

        [Fact]
        public void AnOccupantsDeviceListsItsFloorsOccupants()
        {
            // Floor 1: 16 zones, 5 desks each.
            IList<BacnetValue> list = office.Emulator.Read(107204, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, 107204), BacnetPropertyIds.PROP_OBJECT_LIST);
            Assert.Equal(201, list.Count);
            for (uint i = 1; i <= 80; i += 5)
                Assert.Equal((int)(i - 1) / 5 + 1, c.Read(107204, Kind.AI, i));   // the desk zone of the occupant present
            Assert.Equal(0, c.Read(107204, Kind.AI, 81));
            Assert.Equal(1u, c.Read(107203, Kind.BI, 1));                    // at the desk
        }
    }

    public class SystemDeviceTests
    {
        [Fact]
        public void CountsAndReductionRatesMoveOffZeroInOfficeHours()
        {
            using (OfficeHours office = new OfficeHours(7200))
            {
                TestCommunicator c = office.C;
                // The heat source shut off: the building warms while the reference keeps cool.
                Assert.True(c.Write(101000, Kind.AO, 51, 0));
                office.Emulator.WaitUntil(new DateTime(2026, 7, 15, 14, 0, 0));
                Assert.True(c.Write(199999, Kind.AO, 0, 60u));
                Assert.True((uint)c.Read(199999, Kind.AI, 1) > 0);      // staying
                Assert.True((uint)c.Read(199999, Kind.AI, 2) > 0);      // dissatisfied
                // Less energy than the reference; the reference keeps everyone satisfied, so the
                // dissatisfied reduction rate stays 0.
                Assert.True((double)c.Read(199999, Kind.AI, 5) > 0);    // energy reduction rate
                Assert.True((double)c.Read(199999, Kind.AI, 8) > 0);    // instantaneous
                Assert.Equal(0.0, c.Read(199999, Kind.AI, 6));
            }
        }
    }
}
