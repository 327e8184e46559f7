using Microsoft.Win32;
using Xunit;

namespace PanelManager.Tests
{
    public class DimmingOptionTests
    {
        private const string DimmingOption = @"Quavilor\QuavilorSettings\DimmingOption";

        [Fact]
        public void Start_WritesDefaultOptionsAndDimsTenSecondsBeforeFiveMinutes()
        {
            Registry.CurrentUser.DeleteSubKeyTree(DimmingOption, false);

            string log = TestLog.CaptureStderr(() => AMOLEDPanelDimManager.Instance.Start());

            using (var key = TestLog.OpenKey(DimmingOption))
            {
                Assert.Equal(5, key.GetValue("Interval"));
                Assert.Equal(1, key.GetValue("SmartDimming"));
            }
            Assert.Contains("PanelDimManager Interval time = 290000 Smart Dimming = 1", log);
        }

        // Stored minutes become milliseconds less 10 s; zero and a value that is not a DWORD fall
        // back to the 5-minute default.
        [Theory]
        [InlineData(2, "Interval time = 110000 Smart Dimming = 0")]
        [InlineData(0, "Interval time = 290000 Smart Dimming = 0")]
        [InlineData("2", "Interval time = 290000")]
        public void Start_DerivesIntervalFromStoredMinutes(object interval, string expected)
        {
            using (var key = TestLog.OpenKey(DimmingOption))
            {
                key.SetValue("Interval", interval);
                key.SetValue("SmartDimming", 0, RegistryValueKind.DWord);
            }

            string log = TestLog.CaptureStderr(() => AMOLEDPanelDimManager.Instance.Start());

            Assert.Contains("PanelDimManager " + expected, log);
        }
    }
}
