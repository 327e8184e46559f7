using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The code under test shares static state, the registry and standard error, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PanelManager.Tests
{
    static class TestLog
    {
        // The path as ScreenModeMonitor and RegistryHelper name it. Mono's registry caches values per
        // path string, so reading the key under another spelling could see stale values.
        public const string SettingsPath = @"Quavilor\\QuavilorSettings";

        /// <summary>
        /// Runs action and returns what it wrote to standard error, where the event channel
        /// stand-in puts every log entry.
        /// </summary>
        public static string CaptureStderr(Action action)
        {
            var original = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(original);
            }
            return captured.ToString();
        }

        public static RegistryKey OpenKey(string path = SettingsPath)
        {
            return Registry.CurrentUser.CreateSubKey(path);
        }
    }
}
