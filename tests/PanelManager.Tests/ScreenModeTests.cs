using Xunit;

namespace PanelManager.Tests
{
    public class ScreenModeTests
    {
        [Fact]
        public void SetScreenMode_StoresTheProfileThatGetScreenModeReadsBack()
        {
            var monitor = new ScreenModeMonitor();

            monitor.SetScreenMode((int)ScreenModeMonitor.ScreenMode.SM_AMOLED_PHOTO);
            using (var key = TestLog.OpenKey())
                Assert.Equal((int)ScreenModeMonitor.ColorProfile.CP_PHOTO, key.GetValue("ColorProfile"));
            Assert.Equal((int)ScreenModeMonitor.ScreenMode.SM_AMOLED_PHOTO, monitor.GetScreenMode());

            monitor.SetScreenMode((int)ScreenModeMonitor.ScreenMode.SM_ADAPTIVE_DISPLAY);
            using (var key = TestLog.OpenKey())
                Assert.Equal((int)ScreenModeMonitor.ColorProfile.CP_ADAPTIVE_BASIC, key.GetValue("ColorProfile"));
            Assert.Equal((int)ScreenModeMonitor.ScreenMode.SM_ADAPTIVE_DISPLAY, monitor.GetScreenMode());
        }

        // An adaptive profile, a missing value and an unreadable one all mean adaptive display.
        [Theory]
        [InlineData((int)ScreenModeMonitor.ColorProfile.CP_ADAPTIVE_EBOOK)]
        [InlineData(null)]
        [InlineData("cinema")]
        public void GetScreenMode_MapsStoredProfileToAdaptiveDisplay(object stored)
        {
            using (var key = TestLog.OpenKey())
            {
                if (stored == null)
                    key.DeleteValue("ColorProfile", false);
                else
                    key.SetValue("ColorProfile", stored);
            }

            Assert.Equal((int)ScreenModeMonitor.ScreenMode.SM_ADAPTIVE_DISPLAY, new ScreenModeMonitor().GetScreenMode());
        }
    }
}
