/*
 * Reports the tick count at the latest user input, read through GetLastInputInfo, from one lazily
 * created instance.
 */
using System.Runtime.InteropServices;

namespace PanelManager
{
    class UserActivityMonitor
    {
        private uint _LastInputTime;
        private static UserActivityMonitor _instance;

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        [DllImport("kernel32.dll")]
        private static extern uint GetTickCount();

        /// <summary>
        /// Win32 LASTINPUTINFO layout; cbSize must hold the struct's size before the call, which
        /// SizeOf supplies.
        /// </summary>
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTime;
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        public static UserActivityMonitor Instance
        {
            get
            {
                if (_instance == null) // Threading 에 대한 추가적인 라이브러리 참조가 필요하지 않은 Main App 에서의 lazy instantiation
                {
                    _instance = new UserActivityMonitor();
                }

                return _instance;
            }
        }


        private UserActivityMonitor()
        {

        }

        /// <summary>
        /// The result is in GetTickCount milliseconds and is never later than the current tick: a
        /// dwTime of 5000 read when the tick is 4000 returns 4000. The return value of
        /// GetLastInputInfo is ignored, so a failed call leaves the 0 set below.
        /// </summary>
        public uint GetLastInputTime()
        {
            LASTINPUTINFO plii = new LASTINPUTINFO();
            plii.dwTime = 0; ;
            plii.cbSize = LASTINPUTINFO.SizeOf;
            GetLastInputInfo(ref plii);
            _LastInputTime = plii.dwTime;
            uint currTick = GetTickCount();
            if (_LastInputTime > currTick)
            {
                _LastInputTime = currTick;
            }
            return _LastInputTime;
        }
    }
}
