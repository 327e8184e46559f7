using Xunit;

namespace PanelManager.Tests
{
    public class ControlCodeTests
    {
        // The panel device's codes: dimming on (0xC), dimming off (0xD) and colour profile (0x10).
        [Theory]
        [InlineData(0xCu, 0x84860030u)]
        [InlineData(0xDu, 0x84860034u)]
        [InlineData(0x10u, 0x84860040u)]
        public void CTL_CODE_PacksDeviceTypeAndFunction(uint function, uint expected)
        {
            Assert.Equal(expected, new IOControlHelper().CTL_CODE(0x8486, function, 0, 0));
        }

        [Fact]
        public void CTL_CODE_PutsAccessAndMethodInTheLowBits()
        {
            Assert.Equal(0x22C007u, new IOControlHelper().CTL_CODE(0x22, 1, 3, 3));
        }
    }
}
