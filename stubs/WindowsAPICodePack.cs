// Stand-in for the Windows API Code Pack's PowerManager, which no package registry serves here.
// It reports the monitor on and AC power, and raises no event.
using System;

namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    public enum PowerSource
    {
        AC = 0,
        Battery = 1,
        Ups = 2
    }

    public static class PowerManager
    {
        public static bool IsMonitorOn
        {
            get { return true; }
        }

        public static PowerSource PowerSource
        {
            get { return PowerSource.AC; }
        }

        public static event EventHandler IsMonitorOnChanged
        {
            add { }
            remove { }
        }

        public static event EventHandler PowerSourceChanged
        {
            add { }
            remove { }
        }
    }
}
