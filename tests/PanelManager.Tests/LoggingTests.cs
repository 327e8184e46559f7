using System;
using System.IO;
using LogManagerNameSpace;
using Microsoft.Win32;
using Xunit;

namespace PanelManager.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void Log_SendsTheEntryAsAPanelManagerEventWithItsTimestamp()
        {
            string log = TestLog.CaptureStderr(() => LogManager.Instance.Log("panel entry"));

            Assert.Matches(@"PanelManager Panel=\d{4}-\d\d-\d\d \d\d:\d\d:\d\d  \|  panel entry", log);
        }

        [Fact]
        public void ETWLogger_PutsModuleAndCallerTagsBeforeTheText()
        {
            var logger = ETWLogger.Instance;
            string log = TestLog.CaptureStderr(() =>
            {
                logger.ModuleName = "Net";
                logger.LogMessage("failed", "Connect");
                logger.WriteException(new Exception("outer", new InvalidOperationException("inner")), "Connect");
                logger.ModuleName = null;
                logger.LogMessage("bare", "");
            });

            Assert.Contains("] [Net][Connect]failed", log);
            Assert.Contains("[Critical] [Net][Connect]Exception is catched!!!!", log);
            Assert.Contains("InvalidOperationException: inner", log);
            Assert.Contains("] bare", log);
        }

        [Fact]
        public void Log_WritesTheLineToTheLogFileUnderLocalAppData()
        {
            const string shellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
            string localAppData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "AppData");
            Directory.CreateDirectory(localAppData);
            using (var key = Registry.CurrentUser.CreateSubKey(shellFolders))
            {
                object previous = key.GetValue("Local AppData");
                key.SetValue("Local AppData", localAppData);
                try
                {
                    new LogManager().Log("file entry");
                }
                finally
                {
                    if (previous == null) key.DeleteValue("Local AppData"); else key.SetValue("Local AppData", previous);
                }
            }

            string logFile = localAppData + @"\PanelManager\PanelLog_" + Environment.UserName + ".txt";
            string text;
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                text = reader.ReadToEnd();
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d   file entry\r?\n$", text);
        }
    }
}
