/*
 * Lets only one copy of the program run and starts its panel services. The first process to create
 * the named mutex logs its version, starts the panel manager and the screen mode monitor, and arms
 * a ten-second repeating timer; a later process shuts down. Each tick checks the setup state in
 * the registry. Once that state is ready, the tick stops the timer and starts the dim manager on
 * the UI thread. Exit stops all three managers.
 */
using System;
using System.Threading;
using System.Windows;


namespace PanelManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static, so the mutex created at startup stays referenced while the process runs.
        /// </summary>
        static Mutex _mutex = null;
        
		// Added DimStartTimer ErrorCheck
        private System.Timers.Timer DimStartTimer;

        private int DimStartTimerCallCnt;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createNew;
            // With initiallyOwned true, createNew reports whether this call created the name;
            // false means another process already holds it.
            _mutex = new Mutex(true, "PanelManager.exe", out createNew);

            if (createNew)
            {
                LogManagerNameSpace.LogManager.Instance.Log("==========================  Start PanelManager - " + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion + " ==========================");

				// Added DimStartTimer for PanelManager.exe to wait for complete to registry Setting of Operating System.
				DimStartTimer = new System.Timers.Timer(1000 * 10);
                DimStartTimer.AutoReset = true;
                DimStartTimer.Elapsed += DimStartTimer_Elapsed;
                DimStartTimer.Start();

                AMOLEDPanelManager.Instance.Start();
                ScreenModeMonitor.Instance.Start();
            }
            else
            {
                App.Current.Shutdown();
            }
            base.OnStartup(e);
        }

        // To Checking PanelManager.exe Registry "IMAGE_STATE_COMPLETE" Setting Complete.
        private void DimStartTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                LogManagerNameSpace.LogManager.Instance.Log("StartAgent - Dimtimer_Elapsed");

                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State");
                // Counted on every tick. Example: if the key stays missing, ticks 1 to 10 return
                // early, and on tick 11 the count is 11, so the dim manager starts without any
                // image state being read.
                DimStartTimerCallCnt++;

                if (rk == null && DimStartTimerCallCnt < 11)
                {
                    return;
                }
                else if (rk != null)
                {
                    string imageState = (String)rk.GetValue("ImageState");
                    rk.Close();

                    LogManagerNameSpace.LogManager.Instance.Log("StartAgent - Dimtimer_Elapsed - ImageState = " + imageState);

                    // When the key exists, the tick limit does not apply: polling goes on until
                    // ImageState reads complete.
                    if (imageState == null || imageState.Equals("IMAGE_STATE_COMPLETE") == false)
                    {
                        return;
                    }
                }

                if(DimStartTimer != null && DimStartTimer.Enabled == true)
                {
                    DimStartTimer.Stop();
                }

                DimStartTimerCallCnt = 0;

                Action uiAction = () =>
                {
                    AMOLEDPanelDimManager.Instance.Start();
                };
                // Elapsed runs on a thread-pool thread, so starting the dim manager is queued onto
                // the UI dispatcher.
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uiAction);
            }
            catch (Exception err)
            {
                LogManagerNameSpace.LogManager.Instance.Log("Dimtimer_Elapsed Exception = " + err.Message);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AMOLEDPanelDimManager.Instance.Stop();
            AMOLEDPanelManager.Instance.Stop();
            ScreenModeMonitor.Instance.Stop();

            base.OnExit(e);
        }
    }
}
