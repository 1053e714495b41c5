using System;

namespace Brimerix.Win32
{
    public delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref WindowReference.RECT lprcMonitor, IntPtr dwData);

    /// <summary>
    /// The user32 calls of the program, behind an interface so that tests can stand in for them.
    /// </summary>
    public interface IWindowsApi
    {
        bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        bool GetWindowRect(IntPtr hWnd, out WindowReference.RECT rect);
        bool ClipCursor(ref WindowReference.RECT rect);

        /// <summary>
        /// Null releases the cursor.
        /// </summary>
        bool ClipCursor(WindowReference.RECT? rect);
        int ShowCursor(bool show);
        bool GetCursorPos(out CursorReference.POINT point);
        uint SendInput(uint count, CursorReference.INPUT[] inputs, int size);
        bool GetCursorInfo(ref CursorReference.CURSORINFO info);
        bool SystemParametersInfo(uint action, ref uint value);
        IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);
        bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc callback, IntPtr dwData);
        bool GetMonitorInfo(IntPtr hMonitor, ref WindowReference.MonitorInfoEx info);
    }
}
