/*
 * Dims the internal panel once the user has been idle for a configured time, and restores it on
 * input. A one-shot timer checks how long ago the last input was and whether a power request came
 * in lately. If both are older than the interval, it dims the panel, unless smart dimming is on
 * and the front camera sees a face. While dimmed, the timer polls every 200 ms and undims on new
 * input. The interval and smart-dim flag come from a per-user registry key and are reloaded
 * through a change notification. Monitor-power and power-source events reset or stop the timer.
 */
using System;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.Win32;
using Windows.Media.FaceAnalysis;
using System.Threading;

using System.Threading.Tasks;
using System.Timers;
using Windows.Media.Capture;
using Windows.Media.Devices;
using media = System.Windows.Media;
using Windows.Devices.Enumeration;
using System.Windows;
using Windows.Media.MediaProperties;
using LogManagerNameSpace;
using Microsoft.WindowsAPICodePack.ApplicationServices;

namespace PanelManager
{
    class AMOLEDPanelDimManager
    {
        /// <summary>
        /// Registry "Interval" is stored in minutes. Start and the change callback multiply it by
        /// 60000 and then subtract 10000, so 5 minutes runs as 290000 ms.
        /// </summary>
        private const Int32 DEFAULT_INTERVAL = (300000);  // default panel dimming time = 5min
        private const bool DEFAULT_SMART_DIM_ENABLE = true;
        /// <summary>
        /// Win32 filter flag that asks RegNotifyChangeKeyValue to report changes to the key's
        /// values, not to its subkeys.
        /// </summary>
        private const Int32 REG_NOTIFY_CHANGE_LAST_SET = 4;
        /// <summary>
        /// True while the panel is dimmed. Shared by the timer handler, the power event handlers
        /// and the registry callback, which skips interval changes while it is set.
        /// </summary>
        private static bool bDimming = false;
        // delay screen dimming time for safety reason
        private static Int32 DimmingIntervalTime = DEFAULT_INTERVAL;
        /// <summary>
        /// Only the value 1 runs the camera face check before dimming; any other value dims without
        /// it.
        /// </summary>
        private static Int32 IsSmartDimEnable = 0;
        /// <summary>
        /// A single timer drives the whole dim cycle. Most paths run it one-shot and re-arm it by
        /// hand; only the dimmed state leaves it repeating.
        /// </summary>
        private static System.Timers.Timer DimIntervalTimer = null;
        /// <summary>
        /// Static, so the extra one-second camera warm-up delay happens only on the first capture
        /// in the process.
        /// </summary>
        private static bool bCamInitialized = false;
        private static AMOLEDPanelDimManager _instance = null;
        /// <summary>
        /// Thread-pool registration that runs DimOptRegChangedCallback each time DimOptionEvt is
        /// signalled; released in Stop.
        /// </summary>
        private RegisteredWaitHandle DimOptionEvtHandle;
        /// <summary>
        /// Named auto-reset event that the registry change notification signals.
        /// </summary>
        private EventWaitHandle DimOptionEvt;
        private RegistryKey CurUserKey;
        private RegistryKey DimOptionRegKey;
        /// <summary>
        /// Lock used only by the monitor-on handler.
        /// </summary>
        private System.Object syncLockObj = null;
        /// <summary>
        /// Stops a second face check from starting while one is still running on the dispatcher.
        /// </summary>
        private bool IsCheckingFace = false;

        /// <summary>
        /// Milliseconds since boot as UInt32. Elapsed times below are computed by unsigned
        /// subtraction, which stays correct when the counter wraps.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount")]
        private static extern UInt32 GetTickCount();

        /// <summary>
        /// With fAsynchronous true, the call returns at once and signals hEvent on the next
        /// matching change. It fires only once, so it must be armed again after every change.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue", SetLastError = true)]
        private static extern Int32 RegNotifyChangeKeyValue(SafeHandle hKey, bool watchSubtree, Int32 dwNotifyFilter, SafeHandle hEvent, bool fAsynchronous);

        /// <summary>
        /// Created on first access. The constructor already subscribes to power events, so the
        /// timer can be reset by them even before Start has loaded the registry interval. Until
        /// then, DimmingIntervalTime holds the 5-minute default.
        /// </summary>
        public static AMOLEDPanelDimManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AMOLEDPanelDimManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Kept in step with the monitor power event and read by FaceDetect to skip the camera when
        /// the display is off.
        /// </summary>
        public bool IsMonitorOn = true;

        /// <summary>
        /// The timer is created without an interval; Start, ResetTimer or the handler set it before
        /// each run.
        /// </summary>
        private AMOLEDPanelDimManager()
        {
            DimIntervalTimer = new System.Timers.Timer();
            DimIntervalTimer.Elapsed += OnDimmingTimedEvent;
            syncLockObj = new Object();
            System.GC.KeepAlive(syncLockObj);
            PowerManager.IsMonitorOnChanged += PowerManager_IsMonitorOnChanged;
            PowerManager.PowerSourceChanged += PowerManager_PowerSourceChanged;
        }

        /// <summary>
        /// On a switch between AC and battery, the panel is undimmed if it was dimmed, and a full
        /// idle countdown starts again.
        /// </summary>
        private void PowerManager_PowerSourceChanged(object sender, EventArgs e)
        {
            LogManager.Instance.Log("PanelDimManager ********** PowerSourceChanged - " + PowerManager.PowerSource.ToString());
            if (true == bDimming)
            {
                // The timer is stopped before the panel is restored so a 200 ms poll cannot run in
                // between. The pause comes before the panel call.
                StopTimer();
                Thread.Sleep(500);
                bDimming = false;
                try { SECDisplayExternalDll.PanelDimming(bDimming); }
                catch (Exception ex) {
                    LogManager.Instance.Log(" DisplayDimManager PowerSourceChanged - Dimming Off exception : " + ex.Message);
                };
                LogManager.Instance.Log(" DisplayDimManager PowerSourceChanged ---------- Dimming Off");
            }
            // Runs whether or not the panel was dimmed, so every power-source change restarts the
            // full interval.
            ResetTimer();
        }
        /// <summary>
        /// Loads settings, arms the registry watch and starts the first countdown. Any failure is
        /// logged, and the timer may then stay unstarted.
        /// </summary>
        public void Start()
        {
            try
            {
                LogManager.Instance.Log("PanelDimManager - Start");
                string registryCheck = @"Quavilor\QuavilorSettings\DimmingOption";
                // check if we are running on a 32bit or 64bit system
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    CurUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                }
                else
                {
                    CurUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                }
                // Opened writable, because missing defaults are written back below. The key is
                // created when it does not exist.
                DimOptionRegKey = CurUserKey.OpenSubKey(registryCheck, true);
                if (null == DimOptionRegKey)
                {
                    DimOptionRegKey = CurUserKey.CreateSubKey(registryCheck);
                }

                try
                {
                    if (null != DimOptionRegKey.GetValue("Interval"))
                    {
                        // The cast throws when the value is not a DWORD, and the catch falls back
                        // to the default. If minutes times 60000 overflows to a negative number,
                        // or the value is 0, the check below also restores 300000.
                        DimmingIntervalTime = (Int32)DimOptionRegKey.GetValue("Interval") * 60000;
                        if (DimmingIntervalTime <= 0)
                        {
                            DimmingIntervalTime = DEFAULT_INTERVAL;
                        }
                    }
                    else
                    {
                        DimmingIntervalTime = DEFAULT_INTERVAL;
                        // Writes the default 5 minutes so the key holds a value for the settings
                        // side to read and change.
                        DimOptionRegKey.SetValue("Interval", 5, RegistryValueKind.DWord);
                    }
                    if (null != DimOptionRegKey.GetValue("SmartDimming"))
                    {
                        IsSmartDimEnable = (Int32)DimOptionRegKey.GetValue("SmartDimming");
                    }
                    else
                    {
                        // true converts to 1, so smart dimming is on by default and stored as
                        // DWORD 1.
                        IsSmartDimEnable = System.Convert.ToInt32(DEFAULT_SMART_DIM_ENABLE);
                        DimOptionRegKey.SetValue("SmartDimming", IsSmartDimEnable, RegistryValueKind.DWord);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - Get dimming value exception ex.message = " + ex.Message);
                    // Only the interval is reset here; IsSmartDimEnable keeps whatever it held
                    // before, 0 on first start.
                    DimmingIntervalTime = DEFAULT_INTERVAL;
                }
                // The working interval is 10 s shorter than the setting. Example: Interval 5 gives
                // 300000 - 10000 = 290000 ms.
                DimmingIntervalTime = DimmingIntervalTime - 10000;
                LogManager.Instance.Log("PanelDimManager Interval time = " + DimmingIntervalTime + " Smart Dimming = " + IsSmartDimEnable);
                // The event must exist before SetDimOptRegNotyfy passes its handle to the registry
                // call.
                DimOptionEvt = new EventWaitHandle(false, EventResetMode.AutoReset, "DimmingOptionEvt");
                SetDimOptRegNotyfy();
                // Infinite timeout, not executeOnlyOnce, so the callback runs on every signal
                // until Stop unregisters it.
                DimOptionEvtHandle = ThreadPool.RegisterWaitForSingleObject(DimOptionEvt, DimOptRegChangedCallback, "DimOptChanged", -1, false);
                // Time already idle at start, so the first countdown covers only the rest of the
                // interval.
                UInt32 IdleTime = GetTickCount() - UserActivityMonitor.Instance.GetLastInputTime();
                DimIntervalTimer.AutoReset = true;
                // Int32 minus UInt32 is computed as a long, so a negative rest is seen as such.
                // Example: interval 290000, idle 60000 gives a first run after 230000 ms. If idle
                // is already 300000, the full 290000 is used.
                if (IdleTime > 0 && (DimmingIntervalTime - IdleTime) > 0)
                {
                    DimIntervalTimer.Interval = (DimmingIntervalTime - IdleTime);
                }
                else
                {
                    DimIntervalTimer.Interval = (DimmingIntervalTime);
                }
                // Left one-shot; the handler decides the next interval each time it fires.
                DimIntervalTimer.AutoReset = false;
                DimIntervalTimer.Start();
                WindowsSystemHook.Instance.Start();
                System.GC.KeepAlive(DimIntervalTimer);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelDimManager - Start - Exception = " + ex.Message);
            }
        }

        /// <summary>
        /// When the monitor turns on, the countdown starts fresh. When it turns off, any dimming is
        /// undone and the timer is halted, so nothing dims a dark display.
        /// </summary>
        private void PowerManager_IsMonitorOnChanged(object sender, EventArgs e)
        {
            lock (syncLockObj)
            {
                LogManager.Instance.Log("PanelDimManager ********** IsMonitorOnChanged - " + PowerManager.IsMonitorOn.ToString());
                if (true == PowerManager.IsMonitorOn)
                {
                    IsMonitorOn = true;
                    ResetTimer();
                }
                else
                {
                    IsMonitorOn = false;
                    // StopTimer only clears the dimmed flag, so a dimmed panel is restored first.
                    if (true == bDimming)
                    {
                        try { SECDisplayExternalDll.PanelDimming(false); }
                        catch (Exception ex) {
                            LogManager.Instance.Log("PanelDimManager IsMonitorOnChanged - Dimming Off exception : " + ex.Message);
                        };
                    }
                    StopTimer();
                }
            }
        }

        /// <summary>
        /// Clears only the flag; it makes no panel call, so callers restore the panel themselves
        /// when needed.
        /// </summary>
        public void StopTimer()
        {
            DimIntervalTimer.Stop();
            bDimming = false;
            LogManager.Instance.Log("PanelDimManager - StopTimer");
        }

        /// <summary>
        /// Releases the timer, input hook, registry wait, event and registry keys. Each step is
        /// guarded so a second call does not touch released objects, except for the registry keys.
        /// </summary>
        public void Stop()
        {
            try
            {
                LogManager.Instance.Log("PanelDimManager - Stop");
                if ((DimIntervalTimer != null) && (DimIntervalTimer.Enabled == true))
                {
                    DimIntervalTimer.Stop();
                }
                WindowsSystemHook.Instance.Stop();
                if (null != DimOptionEvtHandle)
                {
                    // Unregistering with the event handle waits for a running callback to finish
                    // before the event is closed.
                    DimOptionEvtHandle.Unregister(DimOptionEvt);
                    DimOptionEvtHandle = null;
                    DimOptionEvt.Close();
                    DimOptionEvt.Dispose();
                    DimOptionEvt = null;
                }
                if(null != CurUserKey)
                {
                    CurUserKey.Close();
                    CurUserKey.Dispose();
                }
                if (null != DimOptionRegKey)
                {
                    DimOptionRegKey.Close();
                    DimOptionRegKey.Dispose();
                } 
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("PanelDimManager - Stop Exception" + e.Message);
            }
        }
        /// <summary>
        /// Timer handler and core of the dim cycle. It compares idle time with the interval and
        /// then dims, undims or reschedules. It runs on a timer thread and may block for a long
        /// time during the face check.
        /// </summary>
        private void OnDimmingTimedEvent(Object source, ElapsedEventArgs e)
        {
            UInt32 LastInputTime = 0;
            // With one monitor, any input counts. With several, only input tracked on the internal
            // display counts, so work on an external screen still lets the panel dim.
            if (DisplayInfo.Instance.GetMonitorCount() == 1)
            {
                LastInputTime = PanelManager.UserActivityMonitor.Instance.GetLastInputTime();
                if (bDimming == false) { LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent - Single monitor"); }
            }
            else
            {
                LastInputTime = PanelManager.WindowsSystemHook.Instance.GetLastInputTimeOnInternalDisplay();
                if (bDimming == false) { LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent - Multi monitor"); }
            }
            UInt32 tickCount = GetTickCount();
            // Both the last input and the value from PowerRequiredMonitor must be older than the
            // interval minus 500 ms of slack. Example: with 290000 ms, each must be more than
            // 289500 ms old.
            if ((tickCount - PowerRequiredMonitor.Instance.GetPowerInfo(tickCount)) > (DimmingIntervalTime - 500)
                && ((tickCount - LastInputTime) > (DimmingIntervalTime - 500)))
            {
                // When already dimmed and still idle, nothing happens here; the 200 ms repeating
                // timer just keeps checking for input.
                if (bDimming == false)
                {
                    // The timer is stopped so it cannot fire again during a camera check that may
                    // take seconds.
                    if(DimIntervalTimer.Enabled == true) { DimIntervalTimer.Stop(); }
                    bool FaceDetected = false;
                    // Blocks this thread for up to 600000 ms (10 minutes). If the wait runs out,
                    // FaceDetected is read as false and dimming goes ahead.
                    if (1 == IsSmartDimEnable) { Task.Run(async () => { FaceDetected = await FaceDetect(); }).Wait(600000); };
                    if (FaceDetected == true)
                    {
                        LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent - Face detected - Reset dim timer");
                        // A face counts as activity: the flag stays clear and a full interval
                        // starts again.
                        ResetTimer();
                    }
                    else
                    {
                        bDimming = true;
                        try { SECDisplayExternalDll.PanelDimming(bDimming); }
                        catch (Exception ex) {
                            LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent - Dimming On exception : " + ex.Message);
                        };
                        // Ends with AutoReset true and 200 ms, so while dimmed the handler repeats
                        // five times a second to spot input quickly.
                        DimIntervalTimer.AutoReset = false;
                        DimIntervalTimer.Interval = 200;
                        DimIntervalTimer.AutoReset = true;
                        DimIntervalTimer.Start();
                        LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent ++++++++++ Screen dimming on");
                    }
                }
            }
            else
            {
                // Input or a power request came in during the interval.
                if (bDimming == true)
                {
                    if (DimIntervalTimer.Enabled == true) { DimIntervalTimer.Stop(); }
                    // Undims and returns to a one-shot countdown of the full interval.
                    bDimming = false;
                    try { SECDisplayExternalDll.PanelDimming(bDimming); }
                    catch (Exception ex) {
                        LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent - Dimming Off exception : " + ex.Message);
                    };
                    DimIntervalTimer.AutoReset = true;
                    DimIntervalTimer.Interval = DimmingIntervalTime;
                    DimIntervalTimer.AutoReset = false;
                    DimIntervalTimer.Start();
                    LogManager.Instance.Log("PanelDimManager - OnDimmingTimedEvent ---------- Screen dimming off");
                }
                else
                {
                    // Reschedules for the time still missing. Example: interval 290000 and last
                    // input 100000 ms ago gives 190000 ms.
                    UInt32 DiffTime = (tickCount - LastInputTime);
                    if (DimIntervalTimer.Enabled == true) { DimIntervalTimer.Stop(); }
                    DimIntervalTimer.AutoReset = true;
                    // The rest is not positive when input has been idle long enough but a recent
                    // power request blocked dimming. Then it retries every 1000 ms until the
                    // request ages out or input arrives.
                    if (DiffTime >= 0 && (DimmingIntervalTime - DiffTime) > 0)
                    {
                        DimIntervalTimer.Interval = (DimmingIntervalTime - DiffTime);
                    }
                    else
                    {
                        DimIntervalTimer.Interval = 1000;
                    }
                    DimIntervalTimer.AutoReset = false;
                    DimIntervalTimer.Start();
                    LogManager.Instance.Log("PanelDimManager - Interval time changed = " + DimIntervalTimer.Interval);
                }
            }
        }
        /// <summary>
        /// Starts a full one-shot countdown. It clears the dimmed flag without a panel call, so
        /// undimming is left to the caller.
        /// </summary>
        public void ResetTimer()
        {
            if (bDimming == true) { bDimming = false; }
            if (DimIntervalTimer.Enabled == true) { DimIntervalTimer.Stop(); }
            DimIntervalTimer.AutoReset = true;
            DimIntervalTimer.Interval = DimmingIntervalTime;
            DimIntervalTimer.AutoReset = false;
            DimIntervalTimer.Start();
            LogManager.Instance.Log("PanelDimManager - ResetTimer - Reset Interval = " + DimmingIntervalTime);
        }
        /// <summary>
        /// Runs on a thread-pool thread after each registry value change. It reloads both settings
        /// and re-arms the notification.
        /// </summary>
        private void DimOptRegChangedCallback(object state, bool timedOut)
        {
            Int32 NewIntervalTime = 0;
            try
            {
                LogManager.Instance.Log("PanelDimManager - DimOptRegChangedCallback");
                try
                {
                    // A missing value casts from null and throws. Missing, invalid and
                    // non-positive values all fall back to 60000 (one minute), unlike the 5-minute
                    // default in Start.
                    NewIntervalTime = (Int32)DimOptionRegKey.GetValue("Interval") * 60000;
                    if (NewIntervalTime <= 0) { NewIntervalTime = 60000; }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - Get dimming interval time value exception ex.message = " + ex.Message);
                    NewIntervalTime = 60000;
                }
                // The stored interval is 10 s short, so the new value is compared the same way.
                if (NewIntervalTime - 10000 != DimmingIntervalTime)
                {
                    // While dimmed, a new interval is dropped. It is only taken up on a later
                    // registry change, when it again differs from the stored value.
                    if (bDimming == false)
                    {
                        // Example: Interval 3 gives 180000 - 10000 = 170000 ms, then a fresh
                        // countdown with that value.
                        DimmingIntervalTime = NewIntervalTime - 10000;
                        ResetTimer();
                    }
                    else
                    {
                        LogManager.Instance.Log("PanelDimManager - DimOptRegChangedCallback - Ignore while Dimming");
                    }
                }
                LogManager.Instance.Log("PanelDimManager - IntervalTime = " + DimmingIntervalTime);
                try
                {
                    // A missing or non-DWORD value throws and turns smart dimming off.
                    IsSmartDimEnable = (Int32)DimOptionRegKey.GetValue("SmartDimming");
                    LogManager.Instance.Log("PanelDimManager - IsSmartDimEnable = " + IsSmartDimEnable);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - Get smart dimming value exception ex.message = " + ex.Message);
                    IsSmartDimEnable = 0;
                }
                // Re-arms the one-shot notification; without it, later registry changes would not
                // reach this callback.
                SetDimOptRegNotyfy();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelDimManager - DimOptRegChangedCallback Exception = " + ex.Message);
            }
        }

        /// <summary>
        /// Arms the registry watch on the option key's own values (subtree false) to signal
        /// DimOptionEvt. It must be called again after each signal.
        /// </summary>
        private void SetDimOptRegNotyfy()
        {
            try
            {
                RegNotifyChangeKeyValue(DimOptionRegKey.Handle, false, REG_NOTIFY_CHANGE_LAST_SET,
                                      DimOptionEvt.SafeWaitHandle, true);
                LogManager.Instance.Log("PanelDimManager - Start SetDimOptRegNotyfy");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelDimManager - SetDimOptRegNotyfy Excpetion = " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the camera check on the WPF dispatcher thread and returns true only when a face was
        /// found. It returns false when the monitor is off, when a check is already running, or on
        /// any exception.
        /// </summary>
        private async Task<bool> FaceDetect()
        {
            bool RetVal = false;
            if (IsMonitorOn == true)
            {
                LogManager.Instance.Log("PanelDimManager - Monitor is on.. call FaceDetect function");
                try
                {
                    if (IsCheckingFace == false)
                    {
                        IsCheckingFace = true;
                        // Invoke runs the lambda on the UI thread and returns its Task, which is
                        // then awaited here.
                        RetVal = await System.Windows.Application.Current.Dispatcher.Invoke(() => FrontCameraFaceDetect());
                        IsCheckingFace = false;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - Dispatcher Invoke FaceDetect Excpetion = " + ex.Message);
                    // The guard is cleared on error too; otherwise later checks would always be
                    // skipped.
                    IsCheckingFace = false;
                }
            }
            else
            {
                LogManager.Instance.Log("PanelDimManager - Monitor is off.. Skip FaceDetect function");
            }
            return RetVal;
        }

        /// <summary>
        /// Takes one frame from the front camera and runs the Windows face detector on it. It first
        /// probes the rear camera and gives up if that probe reports it in use. Capture errors are
        /// logged, and the method goes on to detection with whatever frame it has.
        /// </summary>
        private async Task<bool> FrontCameraFaceDetect()
        {
            bool RetVal = false;
            MediaCapture FrontCameraCapture = null;
            MediaCaptureInitializationSettings MediaCapturesettings = null;
            LowLagPhotoCapture lowLagCapture = null;
            MediaCaptureWPF.CapturePreview preview = null;
            CapturedPhoto photo = null;
            Windows.Media.FaceAnalysis.FaceDetector _faceDetector = null;
            LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect");
            // The probe opens and then releases the rear camera before the front camera is opened
            // here.
            if (await IsRearCameraRun() == true)
            {
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - Rear Camera App Running");
                return false;
            }
            try
            {
                FrontCameraCapture = new MediaCapture();
                MediaCapturesettings = new MediaCaptureInitializationSettings();
                var videoCaptureDeviceInformations = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

                // check for null in the case no webcam connected or not available
                if (videoCaptureDeviceInformations == null || videoCaptureDeviceInformations.Count == 0)
                {
                    MediaCapturesettings = null;
                    if (FrontCameraCapture != null)
                    {
                        FrontCameraCapture.Dispose();
                        FrontCameraCapture = null;
                    }
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - videoCaptureDeviceInformations is null");
                    return RetVal;
                }
                // using this variable to store the front cam info
                foreach (var device in videoCaptureDeviceInformations)
                {
                    MediaCapturesettings.VideoDeviceId = device.Id;
                    if (device.Name.ToLower() == "quavilor camera front")
                    {
                        MediaCapturesettings.VideoDeviceId = device.Id;
                        break;
                    }
                }

                // load the initialization settings
                MediaCapturesettings.PhotoCaptureSource = PhotoCaptureSource.VideoPreview;
                MediaCapturesettings.StreamingCaptureMode = StreamingCaptureMode.Video;
                MediaCapturesettings.MediaCategory = MediaCategory.Other;

                // Each async camera step runs on a pool thread and is waited for up to 10000 ms.
                // After a timeout the next step still runs, and a failure there lands in the
                // catch.
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - FrontCameraCapture.InitializeAsync"); await FrontCameraCapture.InitializeAsync(MediaCapturesettings); }).Wait(10000);
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - Use Default Resolution");
                FrontCameraCapture.VideoDeviceController.PrimaryUse = CaptureUse.Photo;

                var imgFormat = ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8);
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - FrontCameraCapture.PrepareLowLagPhotoCaptureAsync"); lowLagCapture = await FrontCameraCapture.PrepareLowLagPhotoCaptureAsync(imgFormat); }).Wait(10000);
                preview = new MediaCaptureWPF.CapturePreview(FrontCameraCapture);
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - preview.StartAsync"); await preview.StartAsync(); }).Wait(10000);
                // On the first capture only, waits one more second after the preview starts before
                // taking the photo.
                if (bCamInitialized == false)
                {
                    await Task.Delay(1000);
                    bCamInitialized = true;
                }
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - lowLagCapture.CaptureAsync"); photo = await lowLagCapture.CaptureAsync(); }).Wait(10000);
            }
            catch (Exception eX)
            {
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - catch - Front Camera App Running");
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - catch - exception : " + eX.Message);
                RetVal = false;
            }
            finally
            {
                // Releases in reverse order: finish the low-lag capture, stop and dispose the
                // preview, dispose the capture, then pause one second.
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - finally");
                MediaCapturesettings = null;
                try
                {
                    if (lowLagCapture != null)
                    {
                        Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - lowLagCapture.FinishAsync"); await lowLagCapture.FinishAsync(); }).Wait(10000);
                        lowLagCapture = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - lowLagCapture.FinishAsync ex = " + ex.Message);
                }
                try
                {
                    if (preview != null)
                    {
                        Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - preview.StopAsync"); await preview.StopAsync(); }).Wait(10000);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - preview.StopAsync ex = " + ex.Message);
                }
                try
                {
                    preview.Dispose();
                    preview = null;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - preview.Dispose ex = " + ex.Message);
                    preview = null;
                }
                try
                {
                    if (FrontCameraCapture != null)
                    {
                        FrontCameraCapture.Dispose();
                        FrontCameraCapture = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - FrontCameraCapture.Dispose ex = " + ex.Message);
                    FrontCameraCapture = null;
                }
                Thread.Sleep(1000);
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - Dispose front Camera resource");
            }
            LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - Start FaceDetector");
            // _faceDetector is a local set to null above, so a new detector is created on every
            // call.
            if (_faceDetector == null)
            {
                _faceDetector = await Windows.Media.FaceAnalysis.FaceDetector.CreateAsync();
            }
            SoftwareBitmap softBmp = null;
            try
            {
                int orientation = DisplayInfo.Instance.GetInternalDisplayRotation();
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - orientation = " + orientation.ToString());
                // On a rotated display the photo is rotated back first. It is encoded to a JPEG
                // file with the rotation, read back, and converted to Nv12 for the detector.
                if (orientation != 0)
                {
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - read from file");
                    string folderPath = string.Empty;
                    using (RegistryKey shFolders = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders"))
                    {
                        if (null != shFolders)
                        {
                            folderPath = shFolders.GetValue("Local AppData") as string;
                            shFolders.Close();
                        }
                    }
                    var appDirectory = folderPath + @"\LoopBackService";
                    // The folder is created only when the path contains "AppData". If no path was
                    // found, the next call works on "\LoopBackService"; any failure goes to the
                    // catch below and leaves softBmp null.
                    if (appDirectory.Contains("AppData"))
                    {
                        if (!Directory.Exists(appDirectory))
                        {
                            Directory.CreateDirectory(appDirectory);
                        }
                    }
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - folder = " + appDirectory);
                    var folder = await StorageFolder.GetFolderFromPathAsync(appDirectory);
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - folder - creaeted ");
                    // The temporary file is replaced if it exists and deleted in the finally below.
                    var file = await folder.CreateFileAsync("PreviewFrame.jpg", CreationCollisionOption.ReplaceExisting);
                    var stream = await file.OpenAsync(FileAccessMode.ReadWrite);
                    // The finally closes the stream and deletes the file also when encoding or
                    // decoding throws, for example with no photo.
                    try
                    {
                        var imgEncoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream);
                        imgEncoder.SetSoftwareBitmap(photo.Frame.SoftwareBitmap);
                        // Applies the rotation that undoes the display turn; see
                        // PhotoRotationLookup.
                        imgEncoder.BitmapTransform.Rotation = PhotoRotationLookup(orientation);
                        await imgEncoder.FlushAsync();
                        await stream.FlushAsync();
                        // The stream is rewound so the decoder reads the JPEG just written from
                        // its start.
                        stream.Seek(0);
                        var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(BitmapDecoder.JpegDecoderId, stream);
                        var temp = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore);
                        softBmp = Windows.Graphics.Imaging.SoftwareBitmap.Convert(temp, BitmapPixelFormat.Nv12);
                    }
                    finally
                    {
                        stream.Dispose();
                        stream = null;
                        await file.DeleteAsync();
                        file = null;
                        stream = null;
                    }
                }
                else
                {
                    LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - read from photo frame");
                    // At 0 degrees the frame is used directly, converted to Nv12 only when needed.
                    // With no photo, softBmp stays null and the result is false.
                    if (photo != null)
                    {
                        if (photo.Frame.SoftwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Nv12)
                        {
                            softBmp = Windows.Graphics.Imaging.SoftwareBitmap.Convert(photo.Frame.SoftwareBitmap, BitmapPixelFormat.Nv12);
                        }
                        else
                        {
                            // softBmp is the photo frame's own bitmap here, so the Dispose below
                            // also disposes that frame's bitmap.
                            softBmp = photo.Frame.SoftwareBitmap;
                        }
                    }
                }                    
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - Orientation - Exception = " + ex.Message);
            }
            if (softBmp != null)
            {
                var detectedFaces = await _faceDetector.DetectFacesAsync(softBmp);
                LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - face dectected cnt = " + detectedFaces.Count);
                // Any face at all counts, even one detected face.
                if (detectedFaces.Count > 0)
                {
                    RetVal = true;
                }
            }
            else { RetVal = false; }
            photo = null;
            if (null != softBmp)
            {
                softBmp.Dispose();
                softBmp = null;
            }
            _faceDetector = null;
            // Forces a full collection after the camera, bitmap and detector references have been
            // dropped.
            GC.Collect();
            GC.WaitForFullGCComplete();
            LogManager.Instance.Log("PanelDimManager - FrontCameraFaceDetect - End FaceDetector");
            return RetVal;
        }

        /// <summary>
        /// Maps the display rotation to the turn that undoes it, so the two add up to a full
        /// circle. Example: 90 maps to 270 clockwise, and 90 + 270 = 360. Values other than 0, 90,
        /// 180 and 270 get no rotation.
        /// </summary>
        private static BitmapRotation PhotoRotationLookup(int displayOrientation)
        {
            switch (displayOrientation)
            {
                case 0:
                    return BitmapRotation.None;
                case 90:
                    return BitmapRotation.Clockwise270Degrees;
                case 180:
                    return BitmapRotation.Clockwise180Degrees;
                case 270:
                    return BitmapRotation.Clockwise90Degrees;
                default:
                    return BitmapRotation.None;
            }
        }
            
        /// <summary>
        /// Probes whether another app holds the rear camera by opening it and taking a JPEG into
        /// memory. Any exception in that path returns true, an empty device list returns false, and
        /// a completed capture also returns false.
        /// </summary>
        private async Task<bool> IsRearCameraRun()
        {
            bool RetVal = false;
            MediaCapture RearCameraCapture = null;
            MediaCaptureInitializationSettings MediaCapturesettings = null;
            LogManager.Instance.Log("PanelDimManager - IsRearCameraRun");
            try
            {
                RearCameraCapture = new MediaCapture();
                MediaCapturesettings = new MediaCaptureInitializationSettings();
                var videoCaptureDeviceInformations = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

                // check for null in the case no webcam connected or not available
                if (videoCaptureDeviceInformations == null || videoCaptureDeviceInformations.Count == 0)
                {
                    MediaCapturesettings = null;
                    if (RearCameraCapture != null)
                    {
                        RearCameraCapture.Dispose();
                        RearCameraCapture = null;
                    }
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - videoCaptureDeviceInformations is null");
                    return false;
                }
                // using this variable to store the rear cam info
                foreach (var device in videoCaptureDeviceInformations)
                {
                    MediaCapturesettings.VideoDeviceId = device.Id;
                    if (device.Name.ToLower() == "quavilor camera rear")
                    {
                        MediaCapturesettings.VideoDeviceId = device.Id;
                        break;
                    }
                }

                // load the initialization settings
                MediaCapturesettings.PhotoCaptureSource = PhotoCaptureSource.VideoPreview;
                MediaCapturesettings.StreamingCaptureMode = StreamingCaptureMode.Video;
                MediaCapturesettings.MediaCategory = MediaCategory.Other;

                // Init and capture each wait up to 10000 ms. The device error that makes this
                // return true appears as an exception from one of these steps or from the property
                // set between them.
                Task.Run(async () => { await RearCameraCapture.InitializeAsync(MediaCapturesettings); }).Wait(10000);

                RearCameraCapture.VideoDeviceController.PrimaryUse = CaptureUse.Photo;

                Task.Run(async () => { using (InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream())
                    {
                        LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - RearCameraCapture.CapturePhotoToStreamAsync");
                        await RearCameraCapture.CapturePhotoToStreamAsync(ImageEncodingProperties.CreateJpeg(), stream);
                    } }).Wait(10000);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - catch - Rear Camera Running");
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - catch - exception : " + ex.Message);
                // The finally block still runs before this value is returned, so the camera is
                // released either way.
                return true;
            }
            finally
            {
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - finally");
                MediaCapturesettings = null;
                try
                {
                    if (RearCameraCapture != null)
                    {
                        RearCameraCapture.Dispose();
                        RearCameraCapture = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - RearCameraCapture.Dispose ex = " + ex.Message);
                }
                // The collection and the one-second pause come after disposal and before the front
                // camera is opened by the caller.
                GC.Collect();
                GC.WaitForFullGCComplete();
                Thread.Sleep(1000);
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - Dispose Rear Camera resource");
            }
            return RetVal;
        }

        /// <summary>
        /// Rear camera probe with the same steps as FrontCameraFaceDetect: low-lag photo, preview,
        /// one capture. Any exception sets the result to true; the frame itself is never examined.
        /// </summary>
        private async Task<bool> IsRearCameraRun2()
        {
            bool RetVal = false;
            MediaCapture RearCameraCapture = null;
            MediaCaptureInitializationSettings MediaCapturesettings = null;
            LowLagPhotoCapture lowLagCapture = null;
            MediaCaptureWPF.CapturePreview preview = null;
            CapturedPhoto photo = null;
            LogManager.Instance.Log("PanelDimManager - IsRearCameraRun");
            try
            {
                RearCameraCapture = new MediaCapture();
                MediaCapturesettings = new MediaCaptureInitializationSettings();
                var videoCaptureDeviceInformations = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

                // check for null in the case no webcam connected or not available
                if (videoCaptureDeviceInformations == null || videoCaptureDeviceInformations.Count == 0)
                {
                    MediaCapturesettings = null;
                    if (RearCameraCapture != null)
                    {
                        RearCameraCapture.Dispose();
                        RearCameraCapture = null;
                    }
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - videoCaptureDeviceInformations is null");
                    return false;
                }
                // using this variable to store the rear cam info
                foreach (var device in videoCaptureDeviceInformations)
                {
                    MediaCapturesettings.VideoDeviceId = device.Id;
                    if (device.Name.ToLower() == "quavilor camera rear")
                    {
                        MediaCapturesettings.VideoDeviceId = device.Id;
                        break;
                    }
                }

                // load the initialization settings
                MediaCapturesettings.PhotoCaptureSource = PhotoCaptureSource.VideoPreview;
                MediaCapturesettings.StreamingCaptureMode = StreamingCaptureMode.Video;
                MediaCapturesettings.MediaCategory = MediaCategory.Other;

                Task.Run(async () => { await RearCameraCapture.InitializeAsync(MediaCapturesettings); }).Wait(10000);
                RearCameraCapture.VideoDeviceController.PrimaryUse = CaptureUse.Photo;

                var imgFormat = ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8);
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - RearCameraCapture.PrepareLowLagPhotoCaptureAsync"); lowLagCapture = await RearCameraCapture.PrepareLowLagPhotoCaptureAsync(imgFormat); }).Wait(10000);
                preview = new MediaCaptureWPF.CapturePreview(RearCameraCapture);
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - preview.StartAsync"); await preview.StartAsync(); }).Wait(10000);
                // The photo is captured only to test access and is dropped in the finally.
                Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - lowLagCapture.CaptureAsync"); photo = await lowLagCapture.CaptureAsync(); }).Wait(10000);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - catch - Rear Camera Running");
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - catch - exception : " + ex.Message);
                RetVal = true;
            }
            finally
            {
                // Teardown follows the same order as the front camera: finish capture, stop and
                // dispose the preview, dispose the capture, collect, then pause one second.
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - finally");
                MediaCapturesettings = null;
                try
                {
                    if (lowLagCapture != null)
                    {
                        Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - lowLagCapture.FinishAsync"); await lowLagCapture.FinishAsync(); }).Wait(10000);
                        lowLagCapture = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - lowLagCapture.FinishAsync ex = " + ex.Message);
                }
                try
                {
                    if (preview != null)
                    {
                        Task.Run(async () => { LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - preview.StopAsync"); await preview.StopAsync(); }).Wait(10000);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - preview.StopAsync ex = " + ex.Message);
                }
                try
                {
                    preview.Dispose();
                    preview = null;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - preview.Dispose ex = " + ex.Message);
                }
                try
                {
                    if (RearCameraCapture != null)
                    {
                        RearCameraCapture.Dispose();
                        RearCameraCapture = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - RearCameraCapture.Dispose ex = " + ex.Message);
                }
                photo = null;
                GC.Collect();
                GC.WaitForFullGCComplete();
                Thread.Sleep(1000);
                LogManager.Instance.Log("PanelDimManager - IsRearCameraRun - Dispose Rear Camera resource");
            }
            return RetVal;
        }
    }
}
