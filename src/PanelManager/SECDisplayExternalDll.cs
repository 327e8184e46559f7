/*
 * Turns panel dimming on or off by sending one of two device control codes to a fixed ACPI device
 * path through IOControlHelper. PanelDimming is the internal entry point and forwards to
 * SPanelDimming. Separate helpers set and read monitor brightness through WMI in the root\WMI
 * namespace, each acting only on the first instance returned and logging the level.
 */
using System;
using System.Management;
using LogManagerNameSpace;

namespace PanelManager
{
    class SECDisplayExternalDll
    {
        internal static void PanelDimming(bool DimmingOn)
        {
            SPanelDimming(DimmingOn);
        }

        static void SetBrightness(int brightness)
        {
            // The cast keeps only the low eight bits, so 300 becomes 44.
            byte b = (byte)brightness;
            ManagementScope scope = new ManagementScope("root\\WMI");
            SelectQuery query = new SelectQuery("WmiMonitorBrightnessMethods");

            using (ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query))
            {
                using (ManagementObjectCollection moc = mos.Get())
                {
                    foreach (ManagementObject o in moc)
                    {
                        // The two arguments are the WMI timeout and the brightness level.
                        o.InvokeMethod("WmiSetBrightness", new Object[] { 0, b });
                        LogManager.Instance.Log("PanelDimManager - SetBrightness level =" + brightness);
                        break; //only work on the first object
                    }
                }
            }
        }


        static int GetBrightness()
        {
            ManagementScope scope = new ManagementScope("root\\WMI");
            SelectQuery query = new SelectQuery("WmiMonitorBrightness");
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection moc = mos.Get())
            {
                // Stays 0 when the query returns no monitor.
                byte curBrightness = 0;

                foreach (ManagementObject o in moc)
                {
                    // CurrentBrightness is a byte-sized WMI property, so the unboxing cast matches
                    // its type.
                    curBrightness = (byte)o.GetPropertyValue("CurrentBrightness");
                    LogManager.Instance.Log("PanelDimManager - GetBrightness level =" + curBrightness);

                    break; //only work on the first object
                }

                return curBrightness;
            }
        }

        static public bool SPanelDimming(bool bDimming)
        {
            IOControlHelper ioHandler = new IOControlHelper();
            string szSPanelDevicePath = "\\\\.\\ACPI#SAM0101#1#{9c8804d7-4bbb-4cbf-8e9a-658c9aa622c2}";
            uint dwIOControlCode = 0;
            if (bDimming == true)
            {
                // The on and off codes share the same first argument and differ only in the
                // second, 0xC versus 0xD.
                dwIOControlCode = ioHandler.CTL_CODE(0x8486, 0xC, 0, 0);
            }
            else
            {
                dwIOControlCode = ioHandler.CTL_CODE(0x8486, 0xD, 0, 0);
            }
            // The caller gets whatever bool SendData reports.
            return ioHandler.SendData(szSPanelDevicePath, dwIOControlCode, 0);
        }
    }
}
