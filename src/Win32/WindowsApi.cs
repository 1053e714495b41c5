using System;
using System.Runtime.InteropServices;

namespace Brimerix.Win32
{
    public class WindowsApi : IWindowsApi
    {
        public bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags) =>
            WinFunctions.SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, uFlags);

        public bool GetWindowRect(IntPtr hWnd, out WindowReference.RECT rect) => WinFunctions.GetWindowRect(hWnd, out rect);

        public bool ClipCursor(ref WindowReference.RECT rect) => WinFunctions.ClipCursor(ref rect);

        public bool ClipCursor(WindowReference.RECT? rect)
        {
            if (!rect.HasValue)
            {
                return WinFunctions.ClipCursor(IntPtr.Zero);
            }
            var value = rect.Value;
            return WinFunctions.ClipCursor(ref value);
        }

        public int ShowCursor(bool show) => WinFunctions.ShowCursor(show);

        public bool GetCursorPos(out CursorReference.POINT point) => WinFunctions.GetCursorPos(out point);

        public uint SendInput(uint count, CursorReference.INPUT[] inputs, int size) => WinFunctions.SendInput(count, inputs, size);

        public bool GetCursorInfo(ref CursorReference.CURSORINFO info) => WinFunctions.GetCursorInfo(ref info);

        public bool SystemParametersInfo(uint action, ref uint value) => WinFunctions.SystemParametersInfo(action, 0, ref value, 0);

        public IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext) => WinFunctions.SetThreadDpiAwarenessContext(dpiContext);

        public bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc callback, IntPtr dwData) =>
            WinFunctions.EnumDisplayMonitors(hdc, lprcClip, callback, dwData);

        public bool GetMonitorInfo(IntPtr hMonitor, ref WindowReference.MonitorInfoEx info)
        {
            info.Size = Marshal.SizeOf(typeof(WindowReference.MonitorInfoEx));
            return WinFunctions.GetMonitorInfo(hMonitor, ref info);
        }
    }
}
