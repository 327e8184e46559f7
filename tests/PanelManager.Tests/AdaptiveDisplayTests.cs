using System.Diagnostics;
using Microsoft.Win32;
using Xunit;

namespace PanelManager.Tests
{
    public class AdaptiveDisplayTests
    {
        private static ScreenModeMonitor StartIn(ScreenModeMonitor.ColorProfile stored)
        {
            using (var key = TestLog.OpenKey())
                key.SetValue("ColorProfile", (int)stored, RegistryValueKind.DWord);
            var monitor = new ScreenModeMonitor();
            monitor.Start();
            return monitor;
        }

        private static object StoredProfile()
        {
            using (var key = TestLog.OpenKey())
                return key.GetValue("ColorProfile");
        }

        [Fact]
        public void SetColorProfile_GivesReadingAppsTheEbookProfileAndOtherAppsTheBasicOne()
        {
            var monitor = StartIn(ScreenModeMonitor.ColorProfile.CP_ADAPTIVE_BASIC);

            string log = TestLog.CaptureStderr(() => monitor.SetColorProfile("RidiBooks", "", (uint)Process.GetCurrentProcess().Id));
            Assert.Equal((int)ScreenModeMonitor.ColorProfile.CP_ADAPTIVE_EBOOK, StoredProfile());
            // The reading app's exit is watched so the profile can be worked out again.
            Assert.Contains("ScreenModeMonitor SetTerminatedCallback", log);

            monitor.SetColorProfile("LockAppHost", "", 0);
            Assert.Equal((int)ScreenModeMonitor.ColorProfile.CP_ADAPTIVE_EBOOK, StoredProfile());

            monitor.SetColorProfile("notepad", "crema - notes", 0);
            Assert.Equal((int)ScreenModeMonitor.ColorProfile.CP_ADAPTIVE_BASIC, StoredProfile());
        }

        [Fact]
        public void SetColorProfile_LeavesAFixedScreenModeAlone()
        {
            var monitor = StartIn(ScreenModeMonitor.ColorProfile.CP_CINEMA);

            monitor.SetColorProfile("ridibooks", "", 0);

            Assert.Equal((int)ScreenModeMonitor.ColorProfile.CP_CINEMA, StoredProfile());
        }
    }
}
