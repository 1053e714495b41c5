using System;
using System.Runtime.InteropServices;

namespace Brimerix.Win32
{
    /// <summary>
    /// Cursor and input structures of user32, in Windows' own layouts.
    /// </summary>
    public static class CursorReference
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CURSORINFO
        {
            public int cbSize;
            public int flags;
            public IntPtr hCursor;
            public POINT ptScreenPos;
        }

        public enum InputType : uint
        {
            INPUT_MOUSE = 0,
        }

        [Flags]
        public enum MOUSEEVENTF : uint
        {
            MOUSEEVENTF_MOVE = 0x0001,
            MOUSEEVENTF_ABSOLUTE = 0x8000,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public uint mouseData;
            public MOUSEEVENTF dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        /// <summary>
        /// MOUSEINPUT is the largest member of INPUT's union, so it alone gives INPUT its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT
        {
            public InputType type;
            public MOUSEINPUT mi;

            public static int Size => Marshal.SizeOf(typeof(INPUT));
        }
    }
}
