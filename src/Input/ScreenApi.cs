/*
 * Answers questions about the local monitors through Windows Forms screen information and, for a
 * single screen's rectangle, the Win32 monitor enumeration reached through IWindowsApi.
 * GetPrimaryScreenRect and GetScreenRect each find a Screen and pass it to the private overload,
 * which reads that screen's bounds in per-monitor DPI-aware coordinates.
 */
using Brimerix.UiCommon;
using Brimerix.Win32;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Screen = System.Windows.Forms.Screen;

namespace Brimerix.Input
{
    public class ScreenApi : IScreenApi
    {
        private IWindowsApi _winApi;

        public ScreenApi(IWindowsApi winApi)
        {
            _winApi = winApi;
        }

        public Rectangle GetVirtualScreenRect()
        {
            return System.Windows.Forms.SystemInformation.VirtualScreen;
        }

        public Rectangle GetPrimaryScreenRect()
        {
            return GetScreenRect(Screen.PrimaryScreen);
        }

        public Rectangle GetScreenRect(Rectangle rc)
        {
            return GetScreenRect(Screen.FromRectangle(rc));
        }

        private Rectangle GetScreenRect(Screen scr)
        {
            // A null screen returns Rectangle.Empty, and so does a failed enumeration or a screen
            // whose name matches no monitor.
            if (scr == null)
            {
                return Rectangle.Empty;
            }
            Logger.Log($"Name: {scr.DeviceName}, bounds={scr.Bounds}");
            Rectangle screenRc = Rectangle.Empty;
            // The thread switches to per-monitor DPI awareness only for the enumeration, so the
            // rectangle is reported in unscaled pixels; the previous context is restored
            // afterwards, whether the enumeration succeeded or failed.
            IntPtr prevDpiAwareness = _winApi.SetThreadDpiAwarenessContext(WindowReference.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE);
            if (!_winApi.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, delegate (IntPtr hMonitor, IntPtr hdcMonitor, ref WindowReference.RECT prcMonitor, IntPtr param)
            {
                Logger.Log($"rc={(Rectangle)prcMonitor}");
                WindowReference.MonitorInfoEx info = new WindowReference.MonitorInfoEx();
                if (_winApi.GetMonitorInfo(hMonitor, ref info))
                {
                    Logger.Log($"name={info.DeviceName}, rc={(Rectangle)info.Monitor}, flags={info.Flags}");
                    // Monitors are matched by device name, and the callback returns true to keep
                    // enumerating, so if several monitors matched, the last one would win.
                    if (info.DeviceName == scr.DeviceName)
                    {
                        screenRc = (Rectangle)prcMonitor;
                    }
                }
                return true;
            }, IntPtr.Zero))
            {
                Logger.Error($"EnumDisplayMonitors failed. Error={Marshal.GetLastWin32Error()}");
                screenRc = Rectangle.Empty;
            }
            _winApi.SetThreadDpiAwarenessContext(prevDpiAwareness);
            return screenRc;
        }

        public bool IsRectInSingleScreen(System.Drawing.Rectangle rc)
        {
            Screen screenTopLeft = Screen.FromPoint(new Point(rc.Left, rc.Top));
            Screen screenBottomRight = Screen.FromPoint(new Point(rc.Right, rc.Bottom));
            // The rectangle counts as lying on one screen when the screens holding its top-left
            // and bottom-right points have equal hash codes.
            return screenTopLeft.GetHashCode().Equals(screenBottomRight.GetHashCode());
        }

        public int GetNumberOfScreens()
        {
            return Screen.AllScreens.Length;
        }
    }
}
