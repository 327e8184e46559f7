/*
 * Finds which entry of Screen.AllScreens is the built-in panel and what rotation that panel has,
 * using the Windows display configuration API. Both lookups first size their buffers with
 * GetDisplayConfigBufferSizes and fill them with QueryDisplayConfig for active paths only. They
 * then walk the target modes and ask DisplayConfigGetDeviceInfo for each target's output
 * technology until an internal one turns up. The instance handed out by Instance works out the
 * internal screen in its constructor and refreshes it on each DisplaySettingsChanged event, so
 * callers read InternalScreenInfo without querying. The structs and enums below mirror the native
 * layouts that these calls marshal.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;

namespace PanelManager
{
    internal class DisplayInfo
    {
        #region API

        /// <summary>
        /// Win32 status codes compared against the API results; an insufficient-buffer result means
        /// the configuration grew between the size query and the fill.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;

        //Determines the size of the buffers that we need to allocate to retrieve all possible
        // paths and mode information.
        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS Flags, out uint NumPathArrayElements, out uint NumModeInfoArrayElements);

        //Retrieves information about all possible display paths for all display devices, or views, in
        // the current setting.
        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS Flags, ref uint NumPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] PathInfoArray, ref uint NumModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] ModeInfoArray, IntPtr CurrentTopologyId);

        /// <summary>
        /// Fills the request record in place; the header's size and type select which record the
        /// API writes, here the target name record.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

        /// <summary>
        /// Every lookup calls this with 2, which asks for per-monitor DPI awareness; no caller
        /// checks the returned status, so repeated calls do not stop a lookup.
        /// </summary>
        [DllImport("Shcore.dll")]
        private static extern int SetProcessDpiAwareness([In]uint value);

        #endregion

        static DisplayInfo _instance;

        /// <summary>
        /// Created on first read. The constructor runs a full display query and subscribes to
        /// display changes, so that first read can throw a Win32Exception from the query.
        /// </summary>
        public static DisplayInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DisplayInfo();
                }

                return _instance;
            }
        }

        // 화면의 크기 등 정보를 저장
        public Screen InternalScreenInfo;

        /// <summary>
        /// The internal screen is computed before the subscription, so the field holds a value
        /// before any change event can replace it; it is null when no active target is internal.
        /// </summary>
        public DisplayInfo()
        {
            InternalScreenInfo = GetInternalDisplayInfo();
            StartDisplayChangeWatcher();
        }

        // 내장/외장 화면 구분
        DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY GetDisplayConnectionType(LUID adapterId, uint targetId)
        {

            SetProcessDpiAwareness(2);

            DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName = new DISPLAYCONFIG_TARGET_DEVICE_NAME();
            // The size must cover the whole marshalled record, including the inline name strings,
            // or the API rejects the request.
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_TARGET_DEVICE_NAME));
            // adapterId and id come from a target mode entry and pick out which target is
            // described.
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = targetId;
            deviceName.header.type = DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME;
            // A failure throws here and propagates out of both screen lookups and out of the
            // display change handler.
            int result = DisplayConfigGetDeviceInfo(ref deviceName);
            if (result != ERROR_SUCCESS)
            {
                throw new Win32Exception(result);
            }

            // Callers use only the output technology; the name and device path strings are filled
            // in but not read.
            return deviceName.outputTechnology;
        }

        // 화면의 크기 등 현재 화면에 대한 정보를 가져옴
        Screen GetInternalDisplayInfo()
        {
            SetProcessDpiAwareness(2);

            Screen[] screenList = Screen.AllScreens;

            uint pathCount, modeCount;
            // QDC_ONLY_ACTIVE_PATHS limits the counts to paths in use, so inactive targets never
            // appear in the mode list walked below.
            int result = GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount);
            if (result != ERROR_SUCCESS)
            {
                throw new Win32Exception(result);
            }

            DISPLAYCONFIG_PATH_INFO[] pathArray = new DISPLAYCONFIG_PATH_INFO[pathCount];
            DISPLAYCONFIG_MODE_INFO[] modeArray = new DISPLAYCONFIG_MODE_INFO[modeCount];
            // Both counts are passed by reference and come back as the number of elements actually
            // written, and the loops below use them as bounds.
            result = QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, ref pathCount, pathArray, ref modeCount, modeArray, IntPtr.Zero);
            // The configuration changed after the size query, so the lookup starts over.
            if (result == ERROR_INSUFFICIENT_BUFFER)
                return GetInternalDisplayInfo();
            if (result != ERROR_SUCCESS)
            {
                throw new Win32Exception(result);
            }

            // Counts the target modes seen so far and is used as an index into Screen.AllScreens,
            // so target modes must come in the same order as AllScreens. Example: modes source,
            // target(HDMI), source, target(internal) leave 1, which selects AllScreens[1]. When
            // no target mode is internal, null is returned. In a duplicate mode several targets
            // show one screen, so the count is kept within the screen list.
            int internalScreenCnt = -1;
            bool bInternalFound = false;
            for (int i = 0; i < modeCount; i++)
            {
                if (modeArray[i].infoType == DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_TARGET)
                {
                    internalScreenCnt++;
                    // find if the display is connected using DisplayPort, HDMI, DVI etc..
                    DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY targetTechnology = GetDisplayConnectionType(modeArray[i].adapterId, modeArray[i].id);
                    // The first internal target ends the search, which leaves internalScreenCnt on
                    // that target's position among the target modes.
                    if (DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL == targetTechnology)
                    {
                        bInternalFound = true;
                        break;
                    }
                }
            }

            if (!bInternalFound)
            {
                return null;
            }

            // Example: three target modes, two screens, and the internal panel as the third target
            // give a count of 2, which is clamped to 1 and selects the last screen.
            return screenList[Math.Min(internalScreenCnt, screenList.Length - 1)];
        }

        // 현재 내장화면의 회전정보를 알아옴
        public int GetInternalDisplayRotation()
        {
            // Repeats the buffer sizing and query of GetInternalDisplayInfo and returns 0, 90, 180
            // or 270.
            SetProcessDpiAwareness(2);

            Screen[] screenList = Screen.AllScreens;

            uint pathCount, modeCount;
            int result = GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount);
            if (result != ERROR_SUCCESS)
            {
                throw new Win32Exception(result);
            }

            DISPLAYCONFIG_PATH_INFO[] pathArray = new DISPLAYCONFIG_PATH_INFO[pathCount];
            DISPLAYCONFIG_MODE_INFO[] modeArray = new DISPLAYCONFIG_MODE_INFO[modeCount];
            result = QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, ref pathCount, pathArray, ref modeCount, modeArray, IntPtr.Zero);
            // An insufficient buffer means the configuration changed after sizing, so the query
            // restarts with fresh counts.
            if (result == ERROR_INSUFFICIENT_BUFFER)
                return GetInternalDisplayRotation();
            if (result != ERROR_SUCCESS)
            {
                throw new Win32Exception(result);
            }

            // Here the count serves only as a presence test. It stays -1 only when there is no
            // target mode at all, and then 0 is returned; targets that are all external still
            // reach the path loop.
            int internalScreenCnt = -1;
            for (int i = 0; i < modeCount; i++)
            {
                if (modeArray[i].infoType == DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_TARGET)
                {
                    internalScreenCnt++;
                    // find if the display is connected using DisplayPort, HDMI, DVI etc..
                    DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY targetTechnology = GetDisplayConnectionType(modeArray[i].adapterId, modeArray[i].id);
                    if (DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL == targetTechnology)
                    {
                        break;
                    }
                }
            }

            if (-1 == internalScreenCnt)
            {
                return 0;
            }

            // The rotation is read from the path array rather than from the mode found above. The
            // first path whose target reports internal technology and one of the four known
            // rotations decides the result. Example: a path with ROTATE180 returns 180. With no
            // such path, the result is 0.
            for(int i=0; i<pathCount; i++)
            {
                if(pathArray[i].targetInfo.outputTechnology == DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL)
                {
                    if(pathArray[i].targetInfo.rotation == DISPLAYCONFIG_ROTATION.DISPLAYCONFIG_ROTATION_IDENTITY)
                    {
                        return 0;
                    }
                    else if (pathArray[i].targetInfo.rotation == DISPLAYCONFIG_ROTATION.DISPLAYCONFIG_ROTATION_ROTATE90)
                    {
                        return 90;
                    }
                    else if (pathArray[i].targetInfo.rotation == DISPLAYCONFIG_ROTATION.DISPLAYCONFIG_ROTATION_ROTATE180)
                    {
                        return 180;
                    }
                    else if(pathArray[i].targetInfo.rotation == DISPLAYCONFIG_ROTATION.DISPLAYCONFIG_ROTATION_ROTATE270)
                    {
                        return 270;
                    }
                }
            }

            return 0;
        }

        // 화면정보 변경 수신 클래스 등록
        private void StartDisplayChangeWatcher()
        {
            // The handler is added here and is not removed anywhere in this class.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        // 화면정보 변경 수신
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Replaces the cached screen on each settings change, such as a resolution or rotation
            // change. The value can become null when the internal panel goes inactive, and a
            // Win32Exception from the query escapes this handler.
            InternalScreenInfo = GetInternalDisplayInfo();
            LogManagerNameSpace.LogManager.Instance.Log("MonitorInfo - " + InternalScreenInfo);
        }

        // 연결되어 있는 모니터 개수를 가져옴
        public int GetMonitorCount()
        {
            // Counts every screen Windows reports, internal and external alike.
            return Screen.AllScreens.Count();
        }

        #region Display Config UnManaged API Definitions
         
        /// <summary>
        /// Placing both members at offset 0 makes each mode element as large as the native mode
        /// record, so the API's writes line up element by element in the array.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct DISPLAYCONFIG_MODE_INFO_UNION
        {
            // All members are explicit, for system compatibility (32-bit and 64-bit platform)
            // 64-bit packing:
            // Target mode : 48 bytes with packing at 8.
            // Source mode : 16 bytes with packing at 8.
            // 32-bit packing:
            // Target mode : 48 bytes with packing at 4.
            // Source mode : 16 bytes with packing at 4.
            // So we just use satisticaly the max packing of the platform with 48 bytes (similar for source mode with 16)

            [FieldOffset(0)] public DISPLAYCONFIG_TARGET_MODE targetMode;

            [FieldOffset(0)] public DISPLAYCONFIG_SOURCE_MODE sourceMode;
        }

        /// <summary>
        /// The loops read infoType to tell source modes from target modes; only target entries are
        /// counted or looked up.
        /// </summary>
        private enum DISPLAYCONFIG_MODE_INFO_TYPE : uint
        {
            DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE = 1,

            DISPLAYCONFIG_MODE_INFO_TYPE_TARGET = 2,

            DISPLAYCONFIG_MODE_INFO_TYPE_FORCE_UINT32 = 0xFFFFFFFF
        }

        /// <summary>
        /// Only QDC_ONLY_ACTIVE_PATHS is passed by this class.
        /// </summary>
        [Flags]
        private enum QUERY_DEVICE_CONFIG_FLAGS : uint
        {
            QDC_ALL_PATHS = 0x00000001,
            QDC_ONLY_ACTIVE_PATHS = 0x00000002,
            QDC_DATABASE_CURRENT = 0x00000004
        }

        /// <summary>
        /// INTERNAL is the high-bit value, distinct from the embedded DisplayPort and UDI values,
        /// and it alone marks the built-in panel in both lookups.
        /// </summary>
        private enum DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY : uint
        {
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_OTHER = 0xFFFFFFFF,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HD15 = 0,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SVIDEO = 1,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPOSITE_VIDEO = 2,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPONENT_VIDEO = 3,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DVI = 4,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HDMI = 5,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS = 6,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_D_JPN = 8,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDI = 9,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EXTERNAL = 10,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED = 11,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EXTERNAL = 12,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED = 13,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDTVDONGLE = 14,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST = 15,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL = 0x80000000,

            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_FORCE_UINT32 = 0xFFFFFFFF
        }

        /// <summary>
        /// Field order matches the native header, which leads every device-info request record.
        /// </summary>
        private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        private enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
        {
            DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1,

            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2,

            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE = 3,

            DISPLAYCONFIG_DEVICE_INFO_GET_ADAPTER_NAME = 4,

            DISPLAYCONFIG_DEVICE_INFO_SET_TARGET_PERSISTENCE = 5,

            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_BASE_TYPE = 6,

            DISPLAYCONFIG_DEVICE_INFO_FORCE_UINT32 = 0xFFFFFFFF
        }

        /// <summary>
        /// Adapter identifier, copied from a mode entry into the request header so the API can find
        /// the matching target.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        /// <summary>
        /// Present for layout only, so the source mode record has its native size; the coordinates
        /// are never read.
        /// </summary>
        private struct POINTL
        {
            private int x;
            private int y;
        }

        private struct DISPLAYCONFIG_2DREGION
        {
            public uint cx;
            public uint cy;
        }

        /// <summary>
        /// Native path record. Only the output technology and rotation in targetInfo are read; the
        /// other fields keep the element size correct for the array fill.
        /// </summary>
        private struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;

            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        /// <summary>
        /// The leading infoType says which union member holds data; the loops read only infoType,
        /// id and adapterId.
        /// </summary>
        private struct DISPLAYCONFIG_MODE_INFO
        {
            public DISPLAYCONFIG_MODE_INFO_TYPE infoType;
            public uint id;
            public LUID adapterId;
            public DISPLAYCONFIG_MODE_INFO_UNION modeInfo;
        }

        /// <summary>
        /// CharSet.Unicode with ByValTStr sizes of 64 and 128 marshals the strings as inline
        /// wide-character arrays, which Marshal.SizeOf includes when the header size is set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS flags;
            public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }

        /// <summary>
        /// Wrapped in a struct to keep the native 32-bit field width.
        /// </summary>
        private struct DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS
        {
            public uint value;
        }

        /// <summary>
        /// rotation is the field that GetInternalDisplayRotation maps to degrees. targetAvailable
        /// as a bool marshals by default as a four-byte value, matching the native BOOL width.
        /// </summary>
        private struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
            public DISPLAYCONFIG_ROTATION rotation;
            public DISPLAYCONFIG_SCALING scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
            public bool targetAvailable;
            public uint statusFlags;
        }

        /// <summary>
        /// Values 1 to 4 map to 0, 90, 180 and 270 degrees in GetInternalDisplayRotation; any other
        /// value falls through to the next path.
        /// </summary>
        private enum DISPLAYCONFIG_ROTATION : uint
        {
            DISPLAYCONFIG_ROTATION_IDENTITY = 1,

            DISPLAYCONFIG_ROTATION_ROTATE90 = 2,

            DISPLAYCONFIG_ROTATION_ROTATE180 = 3,

            DISPLAYCONFIG_ROTATION_ROTATE270 = 4,

            DISPLAYCONFIG_ROTATION_FORCE_UINT32 = 0xFFFFFFFF
        }

        /// <summary>
        /// Declared to keep the path target record at its native size; scaling is not read here.
        /// </summary>
        private enum DISPLAYCONFIG_SCALING : uint
        {
            DISPLAYCONFIG_SCALING_IDENTITY = 1,

            DISPLAYCONFIG_SCALING_CENTERED = 2,

            DISPLAYCONFIG_SCALING_STRETCHED = 3,

            DISPLAYCONFIG_SCALING_ASPECTRATIOCENTEREDMAX = 4,

            DISPLAYCONFIG_SCALING_CUSTOM = 5,

            DISPLAYCONFIG_SCALING_PREFERRED = 128,

            DISPLAYCONFIG_SCALING_FORCE_UINT32 = 0xFFFFFFFF
        }

        private enum DISPLAYCONFIG_PIXELFORMAT : uint
        {
            DISPLAYCONFIG_PIXELFORMAT_8BPP = 1,

            DISPLAYCONFIG_PIXELFORMAT_16BPP = 2,

            DISPLAYCONFIG_PIXELFORMAT_24BPP = 3,

            DISPLAYCONFIG_PIXELFORMAT_32BPP = 4,

            DISPLAYCONFIG_PIXELFORMAT_NONGDI = 5,

            DISPLAYCONFIG_PIXELFORMAT_FORCE_UINT32 = 0xffffffff
        }

        /// <summary>
        /// INTERLACED_UPPERFIELDFIRST shares the value 2 with INTERLACED, so the two names compare
        /// equal.
        /// </summary>
        private enum DISPLAYCONFIG_SCANLINE_ORDERING : uint
        {
            DISPLAYCONFIG_SCANLINE_ORDERING_UNSPECIFIED = 0,

            DISPLAYCONFIG_SCANLINE_ORDERING_PROGRESSIVE = 1,

            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED = 2,

            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_UPPERFIELDFIRST =
                DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED,

            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_LOWERFIELDFIRST = 3,

            DISPLAYCONFIG_SCANLINE_ORDERING_FORCE_UINT32 = 0xFFFFFFFF
        }

        /// <summary>
        /// Rates are stored as a numerator over a denominator; nothing in this class reads them.
        /// </summary>
        private struct DISPLAYCONFIG_RATIONAL
        {
            public uint Numerator;
            public uint Denominator;
        }

        private struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        /// <summary>
        /// Part of the target mode record. Its fields set the union's larger size even though none
        /// of them is read here.
        /// </summary>
        private struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
        {
            public ulong pixelRate;
            public DISPLAYCONFIG_RATIONAL hSyncFreq;
            public DISPLAYCONFIG_RATIONAL vSyncFreq;
            public DISPLAYCONFIG_2DREGION activeSize;
            public DISPLAYCONFIG_2DREGION totalSize;
            public uint videoStandard;
            public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
        }

        private struct DISPLAYCONFIG_TARGET_MODE
        {
            public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;
        }

        /// <summary>
        /// Declared so the source member of the union has its native size; none of its fields is
        /// read in this class.
        /// </summary>
        private struct DISPLAYCONFIG_SOURCE_MODE
        {
            public uint width;
            public uint height;
            public DISPLAYCONFIG_PIXELFORMAT pixelFormat;
            public POINTL position;
        }

        #endregion
    }
}
