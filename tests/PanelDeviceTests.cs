/*
 * Tests PanelDevice against the emulated panel in HIDDevice. The constructor plugs the panel in
 * and resets it through a throw-away PanelDevice. Each test then opens its own devices and checks
 * what comes back through status reports, load replies or HIDDevice.Panel directly. The panel and
 * its plug state are static, so one test's leftovers can reach the next.
 */
using System;
using GLOW2;
using Xunit;

// The emulated panel is one per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GLOW2.Tests
{
    public class PanelDeviceTests
    {
        /// <summary>
        /// 65280 is 0xFF00, so these constants and the hex literals used in some tests name the
        /// same panel.
        /// </summary>
        private const ushort Vid = 65280, Pid = 524;

        public PanelDeviceTests()
        {
            // Restores a panel that a test left unplugged. Setting this when the panel is already
            // plugged in changes nothing.
            HIDDevice.Plugged = true;
            // Factory defaults reset mode, levels, colours, hourglass and thresholds. They leave
            // MouseMode, the clock, spectrum and pictures as earlier tests set them.
            new PanelDevice(Vid, Pid).Updatedefault();
        }

        [Fact]
        public void FoundPanelLoadsItsStatusAndTakesThePcClock()
        {
            PanelDevice device = new PanelDevice(0xff00, 524);
            device.SetMode(5, 2);

            // The second device sees the first one's mode because both share the one panel. Its
            // constructor has already loaded status, so LoadStatus asks a second time.
            device = new PanelDevice(Vid, Pid);
            device.LoadStatus();
            device.SetRTC();

            Assert.True(device.IsReady());
            Assert.True(device.GetVer() > 8192);
            Assert.Equal(5, device.GetMode());
            Assert.Equal(2, device.GetModeColorId(5));
            Assert.InRange(device.GetPwmLevel(), 3, 12);
            // SetRTC sends whole seconds, so the panel clock trails Now by under a second plus the
            // test's own run time.
            Assert.InRange((DateTime.Now - HIDDevice.Panel.Clock).TotalSeconds, -1, 3);
        }

        [Fact]
        public void ModeAndColourAreKeptPerModeAndModeBHasOneColour()
        {
            PanelDevice device = new PanelDevice(Vid, Pid);
            device.SetMode(2, 1);
            // Mode 1 keeps a single colour: the panel stores 0 whatever is sent, while mode 2
            // keeps its 1.
            device.SetMode(1, 2);
            Assert.Equal(1, device.GetMode());

            PanelDevice again = new PanelDevice(Vid, Pid);
            Assert.Equal(1, again.GetModeColorId(2));
            Assert.Equal(0, again.GetModeColorId(1));
        }

        [Fact]
        public void LevelsStepWithinTheirRanges()
        {
            PanelDevice device = new PanelDevice(Vid, Pid);
            // From the defaults (light 6, speed 3, fan 7), eleven steps overshoot every range, so
            // the values clamp at 6, 6 and 12. Going down, they clamp at 0, 0 and 3.
            for (int i = 0; i < 11; i++)
            {
                device.SetLightUpDown(1);
                device.SetSpeedUpDown(1);
                device.SetFanPwmUpDown(1);
            }
            // No LoadStatus is needed, because each change broadcasts a status report that
            // refreshes the cached values synchronously.
            Assert.Equal(new[] { 6, 6, 12 }, new[] { device.GetLight(), device.GetSpeed(), device.GetPwmLevel() });

            for (int i = 0; i < 11; i++)
            {
                device.SetLightUpDown(-1);
                device.SetSpeedUpDown(-1);
                device.SetFanPwmUpDown(-1);
            }
            Assert.Equal(new[] { 0, 0, 3 }, new[] { device.GetLight(), device.GetSpeed(), device.GetPwmLevel() });

            device.SetLightUpDown(1);
            Assert.Equal(1, device.GetLight());

            // A speed button sets the speed alone, to its 0-based level.
            device.SetSpeed(2);
            Assert.Equal(new[] { 1, 2 }, new[] { device.GetLight(), device.GetSpeed() });
        }

        [Fact]
        public void LightOffDataSourceAndBypassSwitchBothWays()
        {
            PanelDevice device = new PanelDevice(Vid, Pid);
            // The emulated panel starts these inputs at 1, and PanelDevice has no setter for them.
            Assert.Equal(1, device.GetMotherboardIn());
            Assert.Equal(1, device.GetPwmIn());

            device.SetLightOff(1);
            device.SetDataSource(1);
            device.SetPwmBypass(1);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { device.GetLightOff(), device.GetDataSource(), device.GetPwmBypass() });

            device.SetLightOff(0);
            device.SetDataSource(0);
            device.SetPwmBypass(0);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { device.GetLightOff(), device.GetDataSource(), device.GetPwmBypass() });
        }

        [Fact]
        public void UpdatedefaultUndoesChanges()
        {
            PanelDevice device = new PanelDevice(Vid, Pid);
            int light = device.GetLight();
            device.SetMode(7, 2);
            device.SetLightUpDown(-1);

            device.Updatedefault();
            device.LoadStatus();

            Assert.Equal(0, device.GetMode());
            Assert.Equal(0, device.GetModeColorId(7));
            // SetLightUpDown(−1) moved light from 6 to 5, and the defaults put it back.
            Assert.Equal(light, device.GetLight());
        }

        [Fact]
        public void HourglassAndThresholdsAreReadBackByANewDevice()
        {
            PanelDevice device = new PanelDevice(Vid, Pid);
            device.SetHourglass(30, 7, 5);
            // 65000 checks that values above the signed 16-bit range survive the two-byte round
            // trip.
            device.SetMicThreshold(100, 200, 300, 65000);
            Assert.Equal(30, device.GetHourglassTimeout());

            // The constructor loads the hourglass but not the thresholds, hence the explicit
            // LoadMicThreshold.
            PanelDevice again = new PanelDevice(Vid, Pid);
            again.LoadMicThreshold();
            Assert.Equal(new[] { 30, 7, 5 }, new[] { again.GetHourglassTimeout(), again.GetHourglassInterval(), again.GetHourglassPictureBM() });
            Assert.Equal(new ushort[] { 100, 200, 300, 65000 }, again.GetMicThreshold());
        }

        [Fact]
        public void SavedFramesAreReadBackPixelForPixel()
        {
            PanelDevice device = new PanelDevice(0xFF00, 524);
            device.SetPixel(0, 0, new byte[] { 1, 2, 3 });
            device.SetPixel(17, 7, new byte[] { 250, 128, 9 });
            device.WritePicture(1);
            device.SetPixel(17, 7, new byte[] { 4, 5, 6 });
            // The buffer keeps the first two pixels, so frame 3 differs from frame 1 only at (17,
            // 7).
            device.WritePicture(3);
            // Saving copies all four frames so they survive an unplug; reading them back does not
            // depend on it.
            device.SavePictures();

            PanelDevice again = new PanelDevice(0xFF00, 524);
            again.ReadPicture(1);
            Assert.Equal(new byte[] { 1, 2, 3 }, again.GetPixel(0, 0));
            Assert.Equal(new byte[] { 250, 128, 9 }, again.GetPixel(17, 7));
            // WritePicture sent every chunk of a buffer that was zero here, so the untouched pixel
            // reads back as 0.
            Assert.Equal(new byte[] { 0, 0, 0 }, again.GetPixel(9, 4));
            again.ReadPicture(3);
            Assert.Equal(new byte[] { 4, 5, 6 }, again.GetPixel(17, 7));
        }

        [Fact]
        public void SpectrumReachesThePanel()
        {
            PanelDevice device = new PanelDevice(0xff00, 524);
            byte[] bands = { 0, 1, 2, 3, 5, 8, 13, 17 };
            device.WriteSpectrum(bands);
            // Spectrum writes cause no status report, so the check reads the panel's stored bands
            // directly.
            Assert.Equal(bands, HIDDevice.Panel.Spectrum);
        }

        [Fact]
        public void PanelSideChangesReachEveryOpenDevice()
        {
            PanelDevice window = new PanelDevice(Vid, Pid);
            PanelDevice spectrum = new PanelDevice(0xff00, 524);
            int mouse = window.GetMouseMode();

            // The press changes the panel rather than any PanelDevice. Both devices still see the
            // toggle through the broadcast status report.
            HIDDevice.PressMouseButton();
            Assert.Equal(1 - mouse, window.GetMouseMode());
            Assert.Equal(1 - mouse, spectrum.GetMouseMode());

            window.SetMode(3, 0);
            // One device's change reaches the other through the same broadcast.
            Assert.Equal(3, spectrum.GetMode());
        }

        [Fact]
        public void LostPanelIsNotReadyUntilOpenedAgain()
        {
            PanelDevice device = new PanelDevice(Vid, Pid);
            try
            {
                // The open handle stops being ready and a new one cannot open. The finally block
                // plugs back in even if an assert fails.
                HIDDevice.Plugged = false;
                Assert.False(device.IsReady());
                Assert.False(new PanelDevice(Vid, Pid).IsReady());
            }
            finally
            {
                HIDDevice.Plugged = true;
            }
            // Replugging does not revive the old handle, because it was opened under an earlier
            // plug count.
            Assert.False(device.IsReady());
            device.Close();
            Assert.True(new PanelDevice(Vid, Pid).IsReady());
        }

        [Fact]
        public void WithoutAPanelNothingThrowsAndDefaultsStay()
        {
            // No panel has these ids, so writes are dropped, loads get no reply and every getter
            // keeps PanelDevice's initial values. For example, PwmLevel stays 3 rather than the
            // panel default of 7.
            PanelDevice device = new PanelDevice(0x1234, 1);
            device.LoadStatus();
            device.LoadHourglass();
            device.LoadMicThreshold();
            device.ReadPicture(0);
            device.SetMode(4, 1);
            device.WritePicture(0);

            Assert.False(device.IsReady());
            Assert.Equal(0, device.GetMode());
            Assert.Equal(3, device.GetPwmLevel());
            Assert.Equal(4, device.GetMicThreshold().Length);
            Assert.Equal(new byte[] { 0, 0, 0 }, device.GetPixel(17, 7));
        }
    }
}
