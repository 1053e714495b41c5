using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brimerix.Win32
{
    /// <summary>
    /// Window and monitor structures of user32, in Windows' own layouts.
    /// </summary>
    public static class WindowReference
    {
        public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = new IntPtr(-3);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public static explicit operator Rectangle(RECT rc)
            {
                return Rectangle.FromLTRB(rc.left, rc.top, rc.right, rc.bottom);
            }
        }

        /// <summary>
        /// MONITORINFOEX; WindowsApi.GetMonitorInfo sets Size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MonitorInfoEx
        {
            public int Size;
            public RECT Monitor;
            public RECT WorkArea;
            public uint Flags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
        }
    }
}
