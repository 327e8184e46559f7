/*
 * Keeps the panel's screen mode and color profile in step with a settings key under
 * HKEY_CURRENT_USER and with the foreground app. Start builds the table of reading apps, opens or
 * creates the key, and arms a one-shot registry change watch. It then applies the mode that
 * follows from the stored ColorProfile. Each change notification re-arms the watch and applies the
 * stored ScreenMode through SetScreenMode when it differs from CurrentScreenMode. While the mode
 * is adaptive display, SetColorProfile picks a profile for a matching foreground process or
 * caption and watches that process's exit, on which WindowsSystemHook.SetForegroundProfile is
 * called. The static CurrentScreenMode and CurrentColorProfile are shared by all these paths, and
 * Start must run before SetColorProfile, which searches the table Start builds.
 */
using LogManagerNameSpace;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace PanelManager
{
    class ScreenModeMonitor
    {
        /// <summary>
        /// With fAsynchronous true the call returns at once and signals hEvent on the next matching
        /// change, once per call, so every notification needs a fresh call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        /// <summary>
        /// Numbers stored in the ColorProfile registry DWORD and passed to the controller; 5 is
        /// skipped, so CP_ADAPTIVE_BROWSER is 6.
        /// </summary>
        public enum ColorProfile
        {
            CP_BASIC = 0,
            CP_CINEMA,
            CP_PHOTO,
            CP_ADAPTIVE_BASIC,
            CP_ADAPTIVE_EBOOK,
            CP_ADAPTIVE_BROWSER = 6
        }

        /// <summary>
        /// Modes 0 to 2 share their numbers with CP_BASIC, CP_CINEMA and CP_PHOTO, so a
        /// non-adaptive mode can be written straight as a color profile; only 99 lets
        /// SetColorProfile follow the foreground app.
        /// </summary>
        public enum ScreenMode
        {
            SM_AMOLED_BASIC = 0,
            SM_AMOLED_CINEMA,
            SM_AMOLED_PHOTO,
            SM_ADAPTIVE_DISPLAY = 99
        }

        private ScreenModeController screenModeController;
        private List<CPApp> cpApps;
        /// <summary>
        /// Static and written both from thread-pool callbacks and from callers of SetScreenMode;
        /// SetColorProfile does nothing unless it equals 99.
        /// </summary>
        public static int CurrentScreenMode;
        /// <summary>
        /// Last profile sent to the controller; SetColorProfile compares against it so that a
        /// repeat switch to the same profile is skipped.
        /// </summary>
        public static int CurrentColorProfile;
        /// <summary>
        /// Registration for the registry event; it is replaced each time the watch is re-armed.
        /// </summary>
        private RegisteredWaitHandle waitHandle;
        private ManualResetEvent wait;
        private RegistryKey settingsRegKey;

        /// <summary>
        /// Lookup entry: for CPAT_PROCESS, WindowText must equal the whole process name, and for
        /// CPAT_CAPTION it need only appear inside the caption, both compared in lower case.
        /// </summary>
        public class CPApp
        {
            public CPAppType Type { get; set; }
            public String WindowText { get; set; }
            public ColorProfile ColorProfile { get; set; }
        }

        public enum CPAppType
        {
            CPAT_PROCESS = 0,
            CPAT_CAPTION = 1
        }

        private static ScreenModeMonitor _instance;

        public static ScreenModeMonitor Instance
        {
            get
            {
                if (_instance == null) // Threading 에 대한 추가적인 라이브러리 참조가 필요하지 않은 Main App 에서의 lazy instantiation
                {
                    _instance = new ScreenModeMonitor();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Once OpenProcess succeeds this handle belongs to waitProcess and is closed through it,
        /// never directly.
        /// </summary>
        IntPtr hProcess = IntPtr.Zero;

        [DllImport("kernel32.dll")]
        static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);
        public const uint MAXIMUM_ALLOWED = 0x02000000;

        private RegisteredWaitHandle waitHandleProcess;
        private ManualResetEvent waitProcess;

        public ScreenModeMonitor()
        {
            screenModeController = new ScreenModeController();
        }

        public void Start()
        {
            try
            {
                LogManager.Instance.Log("ScreenModeMonitor Start");

                // Rebuilt on every Start; all three entries match by process name.
                cpApps = new List<CPApp>();
                cpApps.Add(new CPApp() { Type = CPAppType.CPAT_PROCESS, WindowText = "ridibooks", ColorProfile = ColorProfile.CP_ADAPTIVE_EBOOK });
                cpApps.Add(new CPApp() { Type = CPAppType.CPAT_PROCESS, WindowText = "crema", ColorProfile = ColorProfile.CP_ADAPTIVE_EBOOK });
                cpApps.Add(new CPApp() { Type = CPAppType.CPAT_PROCESS, WindowText = "elibrary", ColorProfile = ColorProfile.CP_ADAPTIVE_EBOOK });

                RegistryHelper.SetValue(RegistryHive.CurrentUser, "applist test", 1, RegistryValueKind.DWord, @"Quavilor\\QuavilorSettings");

                // Uses the 64-bit registry view on a 64-bit OS and the 32-bit view otherwise.
                var hkcu = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                // Read-only access is enough because the key is only watched and read here; a
                // missing key is created so the watch has a handle.
                settingsRegKey = hkcu.OpenSubKey(@"Quavilor\QuavilorSettings", false);

                if (settingsRegKey == null)
                {
                    settingsRegKey = hkcu.CreateSubKey(@"Quavilor\QuavilorSettings");
                }

                WatchRegistry();

                // The mode is derived from the stored ColorProfile: a stored 4 gives 99, which
                // SetScreenMode turns back into profile 3.
                SetScreenMode(GetScreenMode());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor Start ex = " + ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                LogManager.Instance.Log("ScreenModeMonitor Stop");
                // The waits are unregistered before their handles are closed, as in the callbacks.
                if (waitHandle != null)
                {
                    waitHandle.Unregister(wait);
                    waitHandle = null;
                    wait.Close();
                    wait = null;
                }
                if (waitHandleProcess != null)
                {
                    // Unregisters the exit wait and closes the process handle it owns.
                    ReleaseProcessWait();
                }
                if (settingsRegKey != null)
                {
                    settingsRegKey.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor Stop ex = " + ex.Message);
            }
        }

        private void WatchRegistry()
        {
            try
            {
                // A new unsignalled event for each arm, since the callback closes the previous
                // one.
                wait = new ManualResetEvent(false);
                // Subscribe to value change notifications on the "HKEY_CURRENT_USER\Quavilor\QuavilorSettings" key.
                RegNotifyChangeKeyValue(settingsRegKey.Handle.DangerousGetHandle(), false, 4, wait.Handle, true);
                // No timeout and executeOnlyOnce true match the one-shot notification, so
                // RegChangedCallback runs once per change and must arm the next watch itself.
                waitHandle = ThreadPool.RegisterWaitForSingleObject(wait, RegChangedCallback, "Changed", -1, true);
                LogManager.Instance.Log("ScreenModeMonitor - Start WatchRegistry");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor WatchRegistry ex = " + ex.Message);
            }
        }

        private void RegChangedCallback(object state, bool timedOut)
        {
            try
            {
                LogManager.Instance.Log("ScreenModeMonitor - RegChangedCallback");
                // unregister  wait and close handles, and dispose already registered wait.
                waitHandle.Unregister(wait);
                waitHandle = null;
                wait.Close();
                wait.Dispose();
                wait = null;

                // Re-armed before the value is read, so a change made while it is read still
                // raises the next callback.
                WatchRegistry();

                object screenModeValue = settingsRegKey.GetValue("ScreenMode");
                if(screenModeValue != null)
                {
                    // The cast expects a DWORD; any other kind throws, is caught below, and the
                    // watch is already re-armed by then.
                    int screenMode = (int)screenModeValue;
                    // A notification that leaves ScreenMode unchanged, such as a write of
                    // ColorProfile alone, is only logged.
                    if (screenMode != CurrentScreenMode)
                    {
                        LogManager.Instance.Log("ScreenModeMonitor RegChangedCallback - SetScreenMode - screenMode = " + screenMode);
                        SetScreenMode(screenMode);
                    }
                    else
                    {
                        LogManager.Instance.Log("ScreenModeMonitor RegChangedCallback - SetScreenMode - same value = " + screenMode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Keeps the key watched when the throw came before the watch was re-armed above;
                // a second registration would leave the first one behind.
                if (waitHandle == null)
                    WatchRegistry();
                LogManager.Instance.Log("ScreenModeMonitor RegChangedCallback ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Acts only in mode 99: an exact process match wins, then a caption substring match, and
        /// otherwise the profile falls back to CP_ADAPTIVE_BASIC. For example "RidiBooks"
        /// lowercases to "ridibooks", so profile 4 is written, sent, recorded and the process exit
        /// watched. A null processName throws in ToLower and is only logged.
        /// </summary>
        public void SetColorProfile(string processName, string captionName, uint processID = 0)
        {
            try
            {
                // Notification SMART Ebook mode
                if (CurrentScreenMode == (int)ScreenMode.SM_ADAPTIVE_DISPLAY)
                {
                    // Process 명으로 색상 프로파일 변경.
                    var findCPApp = cpApps.Find(x => (processName.ToLower() == x.WindowText.ToLower() && x.Type == CPAppType.CPAT_PROCESS));
                    if (findCPApp != null)
                    {
                        // Same profile: nothing is written and no new exit watch is set.
                        if (CurrentColorProfile == (int)findCPApp.ColorProfile)
                        {
                            LogManager.Instance.Log("[process isFound true] Same ColorProfile - ignored - " + processName);
                            return;
                        }

                        LogManager.Instance.Log("[process isFound true]>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + processName);
                        RegistryHelper.SetValue(RegistryHive.CurrentUser, "ColorProfile", findCPApp.ColorProfile, RegistryValueKind.DWord, @"Quavilor\\QuavilorSettings");

                        screenModeController.SetColorProfile((int)findCPApp.ColorProfile);
                        CurrentColorProfile = (int)findCPApp.ColorProfile;
                        // A processID of 0 leaves the switch without an exit watch.
                        SetTerminatedCallback(processID);
                    }
                    else // Process 명으로 찾지 못했다면, 캡션명으로 색상 프로파일 변경.
                    {
                        // A null caption becomes empty, so the caption search is skipped and only
                        // the fallback remains.
                        if (string.IsNullOrEmpty(captionName) == true)
                        {
                            captionName = "";
                        }

                        if (captionName != "")
                        {
                            findCPApp = cpApps.Find(x => (captionName.ToLower().Contains(x.WindowText.ToLower()) && x.Type == CPAppType.CPAT_CAPTION));
                            if (findCPApp != null)
                            {
                                if (CurrentColorProfile == (int)findCPApp.ColorProfile)
                                {
                                    LogManager.Instance.Log("[caption isFound true] Same ColorProfile - ignored - " + captionName);
                                    return;
                                }
                                LogManager.Instance.Log("[caption isFound true]>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + captionName);
                                RegistryHelper.SetValue(RegistryHive.CurrentUser, "ColorProfile", findCPApp.ColorProfile, RegistryValueKind.DWord, @"Quavilor\\QuavilorSettings");

                                screenModeController.SetColorProfile((int)findCPApp.ColorProfile);
                                CurrentColorProfile = (int)findCPApp.ColorProfile;
                                SetTerminatedCallback(processID);
                                return;
                            }
                        }

                        // No match: fall back unless already at CP_ADAPTIVE_BASIC.
                        if (CurrentColorProfile != (int)ColorProfile.CP_ADAPTIVE_BASIC)
                        {
                            // A foreground lockapphost leaves the current profile as it is, so a
                            // reading profile survives it.
                            if (processName.ToLower() == "lockapphost")
                            {
                                LogManager.Instance.Log("ScreenModeMonitor - Foregorund - lockapphost ignored");
                            }
                            else
                            {
                                LogManager.Instance.Log("[Return to Basic]>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + processName + ", " + captionName);
                                RegistryHelper.SetValue(RegistryHive.CurrentUser, "ColorProfile", (int)ColorProfile.CP_ADAPTIVE_BASIC, RegistryValueKind.DWord, @"Quavilor\\QuavilorSettings");

                                // Not process and Not caption, Return to Adaptive Basic mode.
                                screenModeController.SetColorProfile((int)ColorProfile.CP_ADAPTIVE_BASIC);
                                CurrentColorProfile = (int)ColorProfile.CP_ADAPTIVE_BASIC; ;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor SetColorProfile ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Watches the exit of processID so the profile can be recomputed when a reading app
        /// closes; processID 0 or a failed OpenProcess leaves no watch at all.
        /// </summary>
        private void SetTerminatedCallback(uint processID)
        {
            try
            {
                if (processID == 0)
                {
                    LogManager.Instance.Log("ScreenModeMonitor SetTerminatedCallback processID = 0");
                    return;
                }

                LogManager.Instance.Log("ScreenModeMonitor SetTerminatedCallback");

                // A reading app still watched from an earlier switch is let go first, or its
                // exit would release the new watch and its own handle would stay open.
                if (waitHandleProcess != null)
                {
                    ReleaseProcessWait();
                }

                // MAXIMUM_ALLOWED asks for whatever access the caller may hold; failure comes back
                // as zero, checked below.
                hProcess = OpenProcess(ScreenModeMonitor.MAXIMUM_ALLOWED, false, processID);
                if (hProcess == IntPtr.Zero)
                {
                    LogManager.Instance.Log("ScreenModeMonitor SetTerminatedCallback - hProcess = 0");
                    return;
                }

                // A process handle becomes signalled when the process exits, so wrapping it in the
                // event makes the wait fire on exit. The event's own handle is closed before the
                // process handle takes its place.
                waitProcess = new ManualResetEvent(false);
                waitProcess.SafeWaitHandle.Close();
                waitProcess.Handle = hProcess;

                // TerminatedCallback runs once, on a thread-pool thread, when the process exits.
                waitHandleProcess = ThreadPool.RegisterWaitForSingleObject(
                    waitObject: waitProcess,
                    // Method to be executed when Wait Handle receives a signal 
                    callBack: TerminatedCallback,
                    // An optional object that is passed to your callback method
                    state: "Terminated",
                    // Time-out interval or Timeout. -1 indicating that the wait will never time out
                    millisecondsTimeOutInterval: -1,
                    // Indicates whether the thread should monitor until the registered wait times out
                    executeOnlyOnce: true
                    );
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor - SetTerminatedCallback - Exception = " + ex.Message);
            }
        }

        /// <summary>
        /// Unregisters the wait on a reading app's exit. waitProcess owns hProcess, so closing it
        /// closes the process handle once, and hProcess is only zeroed.
        /// </summary>
        private void ReleaseProcessWait()
        {
            waitHandleProcess.Unregister(null);
            waitHandleProcess = null;
            waitProcess.Close();
            waitProcess = null;
            hProcess = IntPtr.Zero;
        }

#region "CallBack"
        /// <summary>
        /// Runs when a watched process exits: the wait and the process handle are released first,
        /// then control passes to WindowsSystemHook.SetForegroundProfile.
        /// </summary>
        private void TerminatedCallback(object state, bool timedOut)
        {
            try
            {
                // The state is the "Terminated" string passed at registration.
                if(string.IsNullOrEmpty(state as string) == false)
                {
                    LogManager.Instance.Log("ScreenModeMonitor - TerminatedCallback - state = " + state.ToString());
                }

                ReleaseProcessWait();

                WindowsSystemHook.SetForegroundProfile();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor - TerminatedCallback - Exception = " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Maps the stored ColorProfile to a screen mode and records it in CurrentColorProfile
        /// along the way.
        /// </summary>
        public int GetScreenMode()
        {
            try
            {
                // A missing value makes ToString throw and non-numeric text makes Parse throw;
                // both land in the catch, which returns 99.
                int colorProfile = Int32.Parse(RegistryHelper.GetValue(RegistryHive.CurrentUser, "ColorProfile", @"Quavilor\\QuavilorSettings").ToString());

                CurrentColorProfile = colorProfile;
                // Every adaptive profile (3, 4 or 6) means the adaptive mode 99.
                if ( colorProfile == (int)ColorProfile.CP_ADAPTIVE_BASIC || colorProfile == (int)ColorProfile.CP_ADAPTIVE_EBOOK || colorProfile == (int)ColorProfile.CP_ADAPTIVE_BROWSER)
                {
                    return (int)ScreenMode.SM_ADAPTIVE_DISPLAY;
                }

                // System Default, Set AdaptiveDisplay
                if (colorProfile == -1)
                {
                    return (int)ScreenMode.SM_ADAPTIVE_DISPLAY;
                }

                // Any other value is returned as a mode, relying on the shared numbers 0 to 2; a
                // stored 2 gives SM_AMOLED_PHOTO.
                return colorProfile;
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor GetScreenMode ex = " + ex.Message);
                return (int)ScreenMode.SM_ADAPTIVE_DISPLAY;
            }
        }

        /// <summary>
        /// CurrentScreenMode is set before anything can fail, and the result is true even when the
        /// write or controller call throws.
        /// </summary>
        public bool SetScreenMode(int screenMode)
        {
            CurrentScreenMode = screenMode;

            LogManager.Instance.Log("ScreenModeMonitor SetScreenMode - screenMode = " + screenMode);

            try
            {
                // Adaptive mode starts at CP_ADAPTIVE_BASIC; app-specific profiles come later from
                // SetColorProfile.
                if (screenMode == (int)ScreenMode.SM_ADAPTIVE_DISPLAY)
                {
                    RegistryHelper.SetValue(RegistryHive.CurrentUser, "ColorProfile", (int)ColorProfile.CP_ADAPTIVE_BASIC, RegistryValueKind.DWord, @"Quavilor\\QuavilorSettings");

                    screenModeController.SetColorProfile((int)ColorProfile.CP_ADAPTIVE_BASIC);
                    CurrentColorProfile = (int)ColorProfile.CP_ADAPTIVE_BASIC;
                }
                else
                {
                    // Non-adaptive modes are written and sent as the profile with the same number,
                    // e.g. mode 1 as CP_CINEMA.
                    RegistryHelper.SetValue(RegistryHive.CurrentUser, "ColorProfile", screenMode, RegistryValueKind.DWord, @"Quavilor\\QuavilorSettings");

                    screenModeController.SetColorProfile(screenMode);
                    CurrentColorProfile = screenMode;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor SetScreenMode ex = " + ex.Message);
            }

            return true;
        }
    }
}
