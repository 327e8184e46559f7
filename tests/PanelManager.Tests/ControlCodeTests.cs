using Xunit;

namespace PanelManager.Tests
{
    public class ControlCodeTests
    {
        [Fact]
        public void CTL_CODE_PacksTheFieldsAsTheWindowsMacroDoes()
        {
            var helper = new IOControlHelper();

            // The panel device's dimming-on code.
            Assert.Equal(0x84860030u, helper.CTL_CODE(0x8486, 0xC, 0, 0));
            // Access in bits 14-15 and method in bits 0-1.
            Assert.Equal(0x22C007u, helper.CTL_CODE(0x22, 1, 3, 3));
        }
    }
}
