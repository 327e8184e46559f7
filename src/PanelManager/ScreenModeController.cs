/*
 * Controls the display panel. SetColorProfile sends a profile number as one byte to an ACPI device
 * through IOControlHelper. Its control code uses device type 0x8486, function 0x10, buffered
 * transfer and any access. Failures are logged and reported as false. Two private helpers read and
 * set brightness through the WMI classes in root\WMI, and each acts only on the first instance
 * returned.
 */
using LogManagerNameSpace;
using System;
using System.Management;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.AccessControl;

namespace PanelManager
{
    public class ScreenModeController
    {
        IOControlHelper ioControlHelper;

        public ScreenModeController()
        {
            this.ioControlHelper = new IOControlHelper();
        }

        /// <summary>
        /// 設定螢幕色彩 
        /// </summary>
        /// <param name="colorProfile">0x0 , 0x1, 0x2, 0x3, 0x4, 0x5 </param>
        public bool SetColorProfile(int colorProfile)
        {
            bool isSuccess = false;

            try
            {
                // The cast keeps only the low 8 bits, and nothing checks the value against the
                // documented 0 to 5, so 257 would be sent as 1.
                byte data = (byte)colorProfile;
                string devicePath_ACPI = @"\\.\ACPI#SAM0101#1#{9c8804d7-4bbb-4cbf-8e9a-658c9aa622c2}";
                uint controlCode = ioControlHelper.CTL_CODE(0x8486, 0x10, 0, 0);
                // The result is false when the driver rejects the request. It also stays false
                // when an open failure throws, because the catch below logs the error and leaves
                // isSuccess unchanged.
                isSuccess = ioControlHelper.SendData(devicePath_ACPI, controlCode, data);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($@"SetColorProfile ex = {ex.Message}");
            }
            return isSuccess;

        }

        /// <summary>
        /// 目前亮度
        /// </summary>

        private int GetBrightness()
        {
            var scope = new ManagementScope(@"root\WMI");
            var query = new SelectQuery("WmiMonitorBrightness");
            var searcher = new ManagementObjectSearcher(scope, query);
            var instances = searcher.Get();

            // Stays 0 when the query returns no monitor, so callers cannot tell zero brightness
            // from no result.
            Byte currentBrightness = 0;
            foreach (var instance in instances)
            {
                currentBrightness = (Byte)((ManagementObject)instance).GetPropertyValue("CurrentBrightness");
                // Only the first WmiMonitorBrightness instance is read; any further monitors are
                // ignored.
                break;
            }

            instances.Dispose();
            searcher.Dispose();

            return currentBrightness;
        }

        private static void SetBrightness(Byte targetBrightness)
        {
            var scope = new ManagementScope(@"root\WMI");
            var query = new SelectQuery("WmiMonitorBrightnessMethods");
            var searcher = new ManagementObjectSearcher(scope, query);
            var instances = searcher.Get();

            foreach (var instance in instances)
            {
                ((ManagementObject)instance).InvokeMethod("WmiSetBrightness", new object[] { 0, targetBrightness });
                break;
            }

            instances.Dispose();
            searcher.Dispose();
        }

    }
}
