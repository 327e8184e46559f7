/*
 * Wraps three cdecl exports of IGfxExtFeature.dll behind one shared instance. Each public method
 * queues its native call on the WPF application dispatcher with BeginInvoke and returns at once,
 * so callers on thread-pool or sensor threads do not block. The queued calls then run one at a
 * time on the dispatcher thread, in the order they were queued. Exceptions are caught and logged
 * inside each queued action. Application.Current must exist whenever a method is called.
 */
namespace PanelManager
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;

    class IntelGfxExtendHelper
    {
        private static IntelGfxExtendHelper _instance = null;
        public static IntelGfxExtendHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new IntelGfxExtendHelper();
                return _instance;
            }
        }

        private IntelGfxExtendHelper()
        {

        }
        /// <summary>
        /// A bool parameter is marshalled by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("IGfxExtFeature.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GfxPSREnable(bool bEnable);

        [DllImport("IGfxExtFeature.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GfxSetBrightness(int bkl, bool bSetHBM);

        [DllImport("IGfxExtFeature.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GfxSetmDNIe(int ColorProfile);

        public void PSREnable(bool bEnable)
        {
            // bEnable is captured by the lambda; the native call happens later, when the
            // dispatcher runs the queued action.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    GfxPSREnable(bEnable);
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - GfxPSREnable = " + bEnable.ToString());
                }
                catch (Exception ex)
                {
                    // A missing DLL or export is caught here too; the failure is logged and nothing
                    // is retried.
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - Not support Intel common user interface");
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - GfxPSREnable Exception = " + ex.Message);
                }
            }));
        }

        public void SetBrightness(int bkl, bool bSetHBM)
        {
            // Both arguments are captured, and two SetBrightness calls in a row reach the driver
            // in the same order.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    // bkl is passed unchanged; AMOLEDPanelManager sends the WMI level, for example
                    // 100 with true to set the flag.
                    GfxSetBrightness(bkl, bSetHBM);
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - SetBrightness level = " + bkl + " HBMEnable = " + bSetHBM.ToString());
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - Not support Intel common user interface");
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - GfxSetBrightness Exception = " + ex.Message);
                }
            }));
        }


        public void SetmDNIe(int ColorProfile)
        {
            // Queued like the other two methods; ColorProfile goes to the driver unchanged.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    GfxSetmDNIe(ColorProfile);
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - GfxSetmDNIe = " + ColorProfile);
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - Not support Intel common user interface");
                    LogManagerNameSpace.LogManager.Instance.Log("IntelGfxExtendHelper - GfxSetmDNIe Exception = " + ex.Message);
                }
            }));
        }
    }
}
