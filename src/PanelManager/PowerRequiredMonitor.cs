/*
 * Reports, as a tick count, since when the system execution state has lacked bit 2, which the code
 * tracks as display-required. GetPowerInfo reads the state through CallNtPowerInformation. While
 * the bit is set, it returns the caller's tick; once the bit is clear, it returns the tick stored
 * when the bit was first seen clear.
 */
namespace PanelManager
{
    using System;
    using System.Runtime.InteropServices;

    class PowerRequiredMonitor
    {
        private const int SystemExecutionState = 16;

        /// <summary>
        /// These hold whether the bit was set at the last call, the tick at which it was first seen
        /// clear, and the last logged state.
        /// </summary>
        private bool _PrevDisplayRequired;
        private uint _PrevDisplayNotRequiredTime;
        private uint _PrevPowerRequired;

        private static PowerRequiredMonitor _instance = null;
        public static PowerRequiredMonitor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PowerRequiredMonitor();
                return _instance;
            }
        }


        [DllImport("kernel32.dll", EntryPoint = "GetTickCount")]
        private static extern uint GetTickCount();

        [DllImport("powrprof.dll", CharSet = CharSet.Auto, EntryPoint = "CallNtPowerInformation", SetLastError = true)]
        private static extern UInt32 CallNtPowerInformation(
          Int32 InformationLevel,
          IntPtr lpInputBuffer,
          UInt32 nInputBufferSize,
          out UInt32 lpOutputBuffer,
          UInt32 nOutputBufferSize
        );

        private PowerRequiredMonitor()
        {

        }

        /// <summary>
        /// Get current system power information( event = display, system, traditional )
        /// </summary>
        public uint GetPowerInfo(uint currentTickCnt)
        {
            uint answer = 0;
            if (CallNtPowerInformation(SystemExecutionState, new IntPtr(0), 0, out answer, (uint)Marshal.SizeOf(answer)) != 0)
            {

                Marshal.GetLastWin32Error();
                answer = 0;
                LogManagerNameSpace.LogManager.Instance.Log("PowerRequiredMonitor - Error while CallNtPowerInformation");
            }
            else
            {
                if (_PrevPowerRequired != answer)
                {
                    LogManagerNameSpace.LogManager.Instance.Log("PowerRequiredMonitor - EventCode = " + answer);
                    _PrevPowerRequired = answer;
                }
            }

            // Example: the bit set at tick 1000 returns 1000; clear at 2000 stores and returns
            // 2000; still clear at 5000 returns 2000. A failed query leaves answer at 0, which
            // counts as clear.
            if ((answer & 2) == 2)
            {
                _PrevDisplayRequired = true;
                return currentTickCnt;
            }
            else
            {
                if (_PrevDisplayRequired)
                {
                    _PrevDisplayNotRequiredTime = currentTickCnt;
                    _PrevDisplayRequired = false;
                }
                else if (_PrevDisplayNotRequiredTime > GetTickCount())
                {
                    _PrevDisplayNotRequiredTime = currentTickCnt;
                }
                return _PrevDisplayNotRequiredTime;
            }
        }
    }
}
