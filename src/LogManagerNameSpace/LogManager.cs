/*
 * Writes timestamped lines to a text file for each user under the local app-data folder, and sends
 * each line as an event through the shared ETWLogger. The constructor finds the folder from the
 * registry and opens the file, and failures during setup are silently ignored. Log serializes
 * writers with a lock and swallows any error.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using Windows.Foundation.Diagnostics;

namespace LogManagerNameSpace
{
    class LogManager
    {
        private static LogManager _instance = null;
        private StreamWriter sw = null;

        const String SubKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

        public static LogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LogManager();
                }
                return _instance;
            }
        }

        private object logLock = new object();

        public LogManager()
        {
            try
            {
                var localAppDataPath = string.Empty;
                // Reads the "Local AppData" value from the current user's Shell Folders key; if
                // the key is absent the path stays empty.
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(SubKeyPath);
                if (registryKey != null)
                {
                    localAppDataPath = registryKey.GetValue("Local AppData") as string;
                    registryKey.Close();
                }

                var logDir = localAppDataPath + @"\PanelManager";
                // The folder is created only when the path contains "AppData"; with no registry
                // value, logDir is "\PanelManager", so nothing is created.
                if (logDir.Contains("AppData"))
                {
                    if (!Directory.Exists(logDir))
                        Directory.CreateDirectory(logDir);
                }
                // The file name carries the Windows user name, as in PanelLog_<user>.txt, so each
                // account writes to its own file.
                var logFilePath = logDir + @"\PanelLog_" + Environment.UserName + ".txt";                
                // Appends to the earlier entries. Where the folder could not be made, this
                // throws and the entries go to the event channel alone.
                sw = new StreamWriter(logFilePath, true);
            }
            catch (Exception ex)
            {
            }
        }

        public void Log(string log)
        {
            // The lock keeps lines from concurrent callers on this instance from interleaving,
            // both in the file and in the event channel.
            lock (logLock)
            {
                try 
                { 
                    if (sw != null)
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "   " + log);
                        // Flushing after each line moves the entry to the file at once instead of
                        // leaving it in the writer's buffer.
                        sw.Flush();
                    }

                    // Runs even when the file could not be opened. The "Panel" field holds the
                    // timestamp and text separated by "  |  ".
                    var loggingFields = new LoggingFields();
                    loggingFields.AddString("Panel", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  |  " + log);
                    ETWLogger.Instance.LogEvent("PanelManager", loggingFields);
                }
                catch (Exception e){}
            }
        }
    }
}
