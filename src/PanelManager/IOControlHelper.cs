/*
 * Talks to a Windows device driver through Win32 I/O control calls. CTL_CODE packs a device type,
 * access, function and transfer method into one 32-bit control code. SendData opens the device
 * path, sends one input byte with that code and closes the handle. Callers build the control code
 * first and then pass it to SendData.
 */
using LogManagerNameSpace;
using System;
using System.Runtime.InteropServices;
using IO = System.IO;

namespace PanelManager
{
    public class IOControlHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(string filename, IO.FileAccess access, IO.FileShare sharing, IntPtr SecurityAttributes, IO.FileMode mode, IO.FileOptions options, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(System.IntPtr device, uint ctlcode, ref byte inbuffer, int inbuffersize, IntPtr outbuffer, int outbufferSize, out uint bytesreturned, IntPtr overlapped);

        [DllImport("kernel32.dll")]

        private static extern void CloseHandle(System.IntPtr hdl);

        public uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            // Example: DeviceType 0x8486, Function 0x10, Method 0, Access 0 gives 0x84860000 |
            // 0x40 = 0x84860040. Nothing masks the inputs, so a Function wider than 12 bits or a
            // Method wider than 2 bits spills into the neighbouring fields.
            return (DeviceType << 16) | (Access << 14) | (Function << 2) | Method;
        }

        public bool SendData(string devicePath, uint controlCode, byte data)
        {
            // FileShare.None asks for exclusive access, so opening fails if another handle already
            // holds the device.
            IntPtr hdl = CreateFile(devicePath,
                 IO.FileAccess.ReadWrite, IO.FileShare.None, IntPtr.Zero,
                 IO.FileMode.Open, IO.FileOptions.None, IntPtr.Zero);
            // CreateFile signals failure with INVALID_HANDLE_VALUE (-1). Throwing before the try
            // block keeps CloseHandle from running on that invalid handle.
            if (hdl == (IntPtr)(-1))
            {
                throw new Exception("CreateFile error");
            }
            try
            {
                // Sends exactly one input byte and asks for no output. A driver failure comes back
                // as false, not as an exception. A synchronous call needs the bytes-returned count.
                uint bytesReturned;
                return DeviceIoControl(hdl, controlCode, ref data, 1, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                throw new Exception("DeviceIoControl" + ex.ToString());
            }
            finally
            {
                // Runs on every path once the handle is open, including when DeviceIoControl
                // returns false.
                CloseHandle(hdl);
            }
        }
    }
}
