/*
 * Builds a nearly invisible, borderless WPF window and adopts its handle as a WinForms
 * NativeWindow. It places the window as a thin strip along one edge of the virtual screen, or of
 * the primary monitor when the strip would cross several monitors, and registers it for background
 * raw mouse input. Each WM_INPUT message reaching WndProc is wrapped in RawInputEventArgs and
 * raised through Input. Create must run before BringToTop, RemoveFromTop or ScreenRectangle are
 * used, because they depend on the window and the rectangle it sets up; Destroy undoes the
 * registration and the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Brimerix.Geometry;
using Brimerix.UiCommon;
using Brimerix.Win32;
using Linearstar.Windows.RawInput;
using System.Drawing;

namespace Brimerix.Input
{
    public class CapturingWindow : NativeWindow, ICapturingWindow, INeighboringScreen
    {
        /// <summary>
        /// Thickness in pixels of the strip, used for the width of a Left or Right strip and the
        /// height of a Top or Bottom one.
        /// </summary>
        public const int WINDOW_STRIP_SIZE = 10;

        private const int WM_INPUT = 0x00FF;

        private readonly IScreenApi _screenApi;

        /// <summary>
        /// The WPF window whose handle this object adopts; null before Create and after Destroy.
        /// </summary>
        private Window _window;

        public CapturingWindow(IScreenApi screenApi)
        {
            _screenApi = screenApi;
        }

        public event EventHandler<RawInputEventArgs> Input;

        /// <summary>
        /// The monitor rectangle the strip sits on, set during Create; CursorHandler reads it to
        /// clip coordinates and normalize absolute moves.
        /// </summary>
        public Rectangle ScreenRectangle { get; private set; }

        public string WindowTitle { get; set; } = typeof(CapturingWindow).Name;

        public IntPtr Create(RectangleEdge edge)
        {
            // A second Create returns the existing handle without repositioning the window or
            // registering input again.
            if (Handle != IntPtr.Zero)
            {
                Logger.Log(level_enum.warning, "Already created");
                return Handle;
            }

            // Zero size at 0,0 is only a starting point; SetWindowPos later gives the strip its
            // real place. WPF accepts AllowsTransparency only together with WindowStyle.None.
            _window = new Window
            {
                Title = WindowTitle,
                Width = 0,
                Height = 0,
                Left = 0,
                Top = 0,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Opacity = 0.01 // seems to work only for values that are not 0 or 1
            };
            // The window must be shown first, because WindowInteropHelper.Handle is zero until the
            // native window exists.
            _window.Show();
            // Subclassing the window's handle routes its messages through the WndProc override
            // below.
            AssignHandle(new WindowInteropHelper(_window).Handle);

            var rc = _screenApi.GetVirtualScreenRect();

            Logger.Log($"VirtualScreen={rc}");
            // The strip is first placed on the virtual screen; the next call may move it onto the
            // primary monitor.
            var targetRc = AdjustToRectangle(edge, rc);
            AdjustToPrimaryMonitorIfNecessary(edge, targetRc);
            
            // Registration comes after the handle exists, since the raw input is sent to this
            // handle.
            RegisterInput();

            return Handle;
        }

        public void Destroy()
        {
            UnregisterInput();
            DestroyHandle();
            _window = null;
        }

        public IntPtr GetHandle()
        {
            return Handle;
        }

        public void BringToTop()
        {
            Logger.LogFunction();
            _window.Topmost = true;
        }

        public void RemoveFromTop()
        {
            Logger.LogFunction();
            _window.Topmost = false;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_INPUT)
            {
                // Reads the raw input packet that lParam refers to.
                var data = RawInputData.FromHandle(m.LParam);
                Input?.Invoke(this, new RawInputEventArgs(data));
            }

            // Every message, WM_INPUT included, still goes on to the default handling.
            base.WndProc(ref m);
        }

        private void RegisterInput()
        {
            Logger.LogFunction();
            RawInputDevice.RegisterDevice(
                HidUsageAndPage.Mouse,
                RawInputDeviceFlags.InputSink, // receive data in the background
                Handle);
        }

        private void UnregisterInput()
        {
            Logger.LogFunction();
            RawInputDevice.UnregisterDevice(
                HidUsageAndPage.Mouse);
        }

        /// <summary>
        /// Builds a strip WINDOW_STRIP_SIZE pixels thick on the chosen edge of rc, spanning its
        /// full other side. Example: Right edge of 0,0,1920x1080 gives left 1910, top 0, width 10,
        /// height 1080. Any edge other than Left or Right gives a horizontal strip.
        /// </summary>
        private Rectangle AdjustToRectangle(RectangleEdge edge, Rectangle rc)
        {
            int left = (edge == RectangleEdge.Right) ? (rc.Left + rc.Width - WINDOW_STRIP_SIZE) : rc.Left;
            int top = (edge == RectangleEdge.Bottom) ? (rc.Top + rc.Height - WINDOW_STRIP_SIZE) : rc.Top;
            int width = (edge == RectangleEdge.Left || edge == RectangleEdge.Right) ? WINDOW_STRIP_SIZE : rc.Width;
            int height = (edge == RectangleEdge.Left || edge == RectangleEdge.Right) ? rc.Height : WINDOW_STRIP_SIZE;

            var windowsApi = new WindowsApi();

            IntPtr HWND_TOP = IntPtr.Zero; // 0
            const uint SWP_NOZORDER = 0x0004;
            const uint SWP_SHOWWINDOW = 0x0040;

            // SWP_NOZORDER keeps the z-order, so the HWND_TOP argument is ignored.
            if (!windowsApi.SetWindowPos(Handle, HWND_TOP, left, top, width, height, SWP_NOZORDER | SWP_SHOWWINDOW))
            {
                Logger.Log(level_enum.error, $"SetWindowPos failed with error {Marshal.GetLastWin32Error()}");
                // The exception leaves Create after the window is already shown and its handle
                // assigned.
                throw new Exception("SetWindowPos failed");
            }

            var res = new Rectangle(left, top, width, height);

           
            Logger.Log($"edge={edge}, window={res}");
            return res;
        }

        private void AdjustToPrimaryMonitorIfNecessary(RectangleEdge edge, Rectangle rc)
        {
            // With one monitor the strip stays where it was placed, and ScreenRectangle is the
            // screen that the screen API finds for it.
            if (_screenApi.GetNumberOfScreens() == 1)
            {
                ScreenRectangle = _screenApi.GetScreenRect(rc);

                Logger.Log("Single monitor");
                return;
            }

            if (_screenApi.IsRectInSingleScreen(rc))
            {
                Logger.Log("Entire window is in a single monitor");
                ScreenRectangle = _screenApi.GetScreenRect(rc);
                Logger.Log($"Screen that contains the window in pixels: {ScreenRectangle}");

                return;
            }

            // there are at least 2 monitors and the window is on multiple of them

            var primaryRc = _screenApi.GetPrimaryScreenRect();
            // Example: a Top strip 3840x10 across two 1920x1080 monitors is placed again as a
            // strip along the top of the primary monitor alone.
            Logger.Log($"Adjust the window {rc} to the primary monitor: {primaryRc}");

            ScreenRectangle = primaryRc;

            AdjustToRectangle(edge, primaryRc);
        }
    }
}
