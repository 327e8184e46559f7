/*
 * Drives two display settings through IntelGfxExtendHelper: the PSR switch, mirrored from the
 * PSREnable registry value under HKLM, and the HBM flag, chosen from ambient light readings. Start
 * applies the stored value, then arms an asynchronous registry notification that signals a named
 * event. A thread-pool wait on that event runs PSREnableChangedCallback, which reapplies the value
 * and re-arms the notification. Start also launches a one-second timer that polls until a default
 * light sensor exists, then subscribes ALSChanged to its readings. ALSChanged counts consecutive
 * bright or dark readings while the WMI brightness is 100, flips the flag after enough of them,
 * and Stop releases the wait, the event and the registry keys.
 */
namespace PanelManager
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;
    using Windows.Devices.Sensors;
    using Windows.Foundation;
    using Microsoft.Win32;

    /// <summary>
    /// Obtained only through Instance, so the PSR and HBM state below is held by one object.
    /// </summary>
    class AMOLEDPanelManager
    {
        /// <summary>
        /// Null until OnALSInitTimedEvent finds the default sensor; ALSChanged later adjusts its
        /// ReportInterval.
        /// </summary>
        LightSensor lightSensor;

        private static AMOLEDPanelManager _instance = null;
        public static AMOLEDPanelManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AMOLEDPanelManager();
                return _instance;
            }
        }

        private AMOLEDPanelManager()
        {

        }

        private float fCurrentLUX = 0;

        private RegistryKey LocalMachineKey;

        /// <summary>
        /// Opened once in Start and read by both Start and PSREnableChangedCallback; its handle is
        /// also what the change notification watches.
        /// </summary>
        private RegistryKey PSREnableRegKey;
        private EventWaitHandle PSREnableChangedEvt;
        private RegisteredWaitHandle PSREnableChangedEvtHandle;
        /// <summary>
        /// Last value handed to PSREnable; it starts at 0, and the callback acts only when a
        /// freshly read value differs from it.
        /// </summary>
        private long currentPSREnable;

        /// <summary>
        /// Counts of consecutive readings past the on threshold (40000 lux) or the off threshold
        /// (5000 lux); a reading back inside the band, or a switch of the flag, resets them to 0.
        /// </summary>
        private int HBMOnCnt;
        private int HBMOffCnt;
        /// <summary>
        /// The HBM flag as last sent to SetBrightness; it starts false.
        /// </summary>
        private bool currentHMB;
        private static System.Timers.Timer ALSInitTimer;

        public void Start()
        {
            try
            {
                // Repeats every second until OnALSInitTimedEvent finds a light sensor.
                ALSInitTimer = new System.Timers.Timer(1000);
                ALSInitTimer.Elapsed += OnALSInitTimedEvent;
                ALSInitTimer.Start();
                string PSR_REG_KEY = "SOFTWARE\\Quavilor\\QuavilorSettings";
                // On 64-bit Windows the 64-bit view is opened, from a 32-bit process too, as
                // RegistryHelper does.
                bool bIs64BitWindows = Environment.Is64BitOperatingSystem;
                LocalMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, bIs64BitWindows ? RegistryView.Registry64 : RegistryView.Registry32);

                // Opened without write access; reading the value and watching for changes are its
                // only uses here.
                PSREnableRegKey = LocalMachineKey.OpenSubKey(PSR_REG_KEY);
                if (PSREnableRegKey == null)
                {
                    // A newly created key has no PSREnable, so nothing is applied now and
                    // currentPSREnable stays 0; the first notification then reads the default 1
                    // and turns PSR on.
                    PSREnableRegKey = LocalMachineKey.CreateSubKey(PSR_REG_KEY);
                }
                else
                {
                    long PSREnableValue = 0;
                    try
                    {
                        // A missing value reads as 1, and any value other than 1 disables PSR. A
                        // value that is not a 32-bit integer makes the cast throw, which the catch
                        // below logs without applying anything.
                        PSREnableValue = (int)PSREnableRegKey.GetValue("PSREnable", 1);
                        if (PSREnableValue == 1)
                            IntelGfxExtendHelper.Instance.PSREnable(true);
                        else
                            IntelGfxExtendHelper.Instance.PSREnable(false);

                        currentPSREnable = PSREnableValue;
                    }
                    catch (Exception ex)
                    {
                        LogManagerNameSpace.LogManager.Instance.Log("PanelManager - Init PSR ex = " + ex.Message);
                    }
                }
                // Auto-reset, so each signal releases one callback and the event returns to
                // unsignalled. The event and the key must both exist before SetPSRChangedNotyfy
                // uses their handles.
                PSREnableChangedEvt = new EventWaitHandle(false, EventResetMode.AutoReset, "PSREnableChangedEvt");
                SetPSRChangedNotyfy();
                // A timeout of -1 waits without limit and executeOnlyOnce is false, so the
                // callback runs on every signal and timedOut is never true.
                PSREnableChangedEvtHandle = ThreadPool.RegisterWaitForSingleObject(PSREnableChangedEvt, PSREnableChangedCallback, "PSREnableChanged", -1, false);
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - Start");
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - Start ex = " + ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - Stop");
                // The wait is unregistered before the event is closed, so the thread pool stops
                // waiting on the event first.
                if (PSREnableChangedEvtHandle != null)
                {
                    PSREnableChangedEvtHandle.Unregister(PSREnableChangedEvt);
                    PSREnableChangedEvtHandle = null;
                    PSREnableChangedEvt.Close();
                    PSREnableChangedEvt.Dispose();
                    PSREnableChangedEvt = null;
                }

                if (LocalMachineKey != null)
                {
                    LocalMachineKey.Close();
                    LocalMachineKey.Dispose();
                }

                if (PSREnableRegKey != null)
                {
                    PSREnableRegKey.Close();
                    PSREnableRegKey.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - Stop Exception" + ex.Message);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(Microsoft.Win32.SafeHandles.SafeRegistryHandle hKey,
          bool watchSubtree, int dwNotifyFilter, Microsoft.Win32.SafeHandles.SafeWaitHandle hEvent, bool fAsynchronous);
        private void SetPSRChangedNotyfy()
        {
            try
            {
                // Asynchronous: the call returns at once and the event is signalled on the next
                // matching change to this key's values, once per call.
                RegNotifyChangeKeyValue(PSREnableRegKey.Handle, false, 4, PSREnableChangedEvt.SafeWaitHandle, true);
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - Start SetPSRChangedNotyfy");
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - SetPSRChangedNotyfy Excpetion = " + ex.Message);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread for each signal, and calls the driver only on a real
        /// change: with currentPSREnable 1 and a new value 0, PSREnable(false) runs and
        /// currentPSREnable becomes 0, while a repeat signal that still reads 0 does nothing.
        /// </summary>
        private void PSREnableChangedCallback(object state, bool timedOut)
        {
            long PSREnableValue = 0;
            try
            {
                PSREnableValue = (int)PSREnableRegKey.GetValue("PSREnable", 1);
                if (currentPSREnable != PSREnableValue)
                {
                    if (PSREnableValue == 1)
                        IntelGfxExtendHelper.Instance.PSREnable(true);
                    else
                        IntelGfxExtendHelper.Instance.PSREnable(false);

                    currentPSREnable = PSREnableValue;
                }
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - PSREnableChangedCallback Exception = " + ex.Message);
            }
            // Re-armed also after a value that fails to read, or later changes go unnoticed.
            SetPSRChangedNotyfy();
        }

        /// <summary>
        /// Runs for each sensor reading. Counting happens only at WMI brightness 100, and between
        /// 5000 and 40000 lux neither counter moves. Example at 100 with the flag off: readings
        /// 45000, 50000 and 42000 bring HBMOnCnt to 3 and turn the flag on, while a 30000 between
        /// them would reset it to 0. Turning the flag off takes 5 readings at or below 5000.
        /// </summary>
        private void ALSChanged(LightSensor sender, LightSensorReadingChangedEventArgs args)
        {
            LightSensorReading reading = args.Reading;
            fCurrentLUX = reading.IlluminanceInLux;
            // Queried from WMI on every reading rather than cached.
            int currentBrightness = GetBrightness();
            if (currentBrightness == 100)
            {
                if (!currentHMB)
                {
                    if (fCurrentLUX >= 40000)
                    {
                        HBMOnCnt += 1;
                        LogManagerNameSpace.LogManager.Instance.Log("PanelManager - ALSChanged Lux = " + fCurrentLUX);
                    }
                    else
                    {
                        HBMOnCnt = 0;
                    }
                }
                else
                {
                    if (fCurrentLUX <= 5000)
                    {
                        HBMOffCnt += 1;
                        LogManagerNameSpace.LogManager.Instance.Log("PanelManager - ALSChanged Lux = " + fCurrentLUX);
                    }
                    else
                    {
                        HBMOffCnt = 0;
                    }
                }

                // The on count is tested first; both counters are cleared whenever the flag flips,
                // so counting restarts from the new state.
                if (HBMOnCnt >= 3)
                {
                    if (!currentHMB)
                    {
                        currentHMB = true;
                        IntelGfxExtendHelper.Instance.SetBrightness(currentBrightness, currentHMB);
                        HBMOnCnt = 0;
                        HBMOffCnt = 0;
                    }
                }
                else if (HBMOffCnt >= 5)
                {
                    if (currentHMB)
                    {
                        currentHMB = false;
                        IntelGfxExtendHelper.Instance.SetBrightness(currentBrightness, currentHMB);
                        HBMOnCnt = 0;
                        HBMOffCnt = 0;
                    }
                }
            }
            else
            {
                // Below 100 the flag is cleared at once, with no count, and SetBrightness receives
                // the lower level.
                if (currentBrightness < 100)
                {
                    if (currentHMB)
                    {
                        currentHMB = false;
                        IntelGfxExtendHelper.Instance.SetBrightness(currentBrightness, currentHMB);
                        HBMOnCnt = 0;
                        HBMOffCnt = 0;
                    }
                }
            }
            // The sensor reports every 3000 ms while idle and every 500 ms while a count is
            // running, so a switch is confirmed in about 1.5 s (3 × 500) or 2.5 s (5 × 500) rather
            // than 9 s or 15 s.
            if (HBMOffCnt == 0 && HBMOnCnt == 0)
            {
                if (lightSensor.ReportInterval != 3000)
                {
                    lightSensor.ReportInterval = 3000;
                    LogManagerNameSpace.LogManager.Instance.Log("PanelManager - ALSChanged ReportInterval changed = " + lightSensor.ReportInterval);
                }
            }
            else
            {
                if (lightSensor.ReportInterval != 500)
                {
                    lightSensor.ReportInterval = 500;
                    LogManagerNameSpace.LogManager.Instance.Log("PanelManager - ALSChanged ReportInterval changed = " + lightSensor.ReportInterval);
                }
            }
        }

        /// <summary>
        /// Returns CurrentBrightness of the first WmiMonitorBrightness instance, or 0 if the query
        /// yields none; a failing query throws to the caller.
        /// </summary>
        private static int GetBrightness()
        {
            ManagementScope scope = new ManagementScope(@"root\WMI");

            SelectQuery query = new
                   SelectQuery("WmiMonitorBrightness");

            // The using blocks dispose the searcher and the results also when the query throws.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection objectCollection = searcher.Get())
            {
                byte currentBrightness = 0;
                foreach (ManagementObject mo in objectCollection)
                {
                    currentBrightness = (byte)mo.GetPropertyValue("CurrentBrightness");
                    break;
                }
                return currentBrightness;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread at each tick, and GetDefault returns null while no sensor
        /// is available, so the next tick tries again. On success the timer is stopped and
        /// disposed, the interval is set to 3000 ms and ALSChanged is attached.
        /// </summary>
        private void OnALSInitTimedEvent(Object source, ElapsedEventArgs e)
        {
            lightSensor = LightSensor.GetDefault();
            if (lightSensor != null)
            {
                if (ALSInitTimer.Enabled)
                {
                    ALSInitTimer.Stop();
                }
                ALSInitTimer.Dispose();
                ALSInitTimer = null;
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - OnALSInitTimedEvent - ALS init timer stop");

                lightSensor.ReportInterval = 3000;
                lightSensor.ReadingChanged += new TypedEventHandler<LightSensor, LightSensorReadingChangedEventArgs>(ALSChanged);
                LogManagerNameSpace.LogManager.Instance.Log("PanelManager - ALS read start");
            }
        }
    }
}
