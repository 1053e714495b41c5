/*
 * Controls the system cursor for a capturing window. Lock makes that window topmost and clips the
 * cursor to its rectangle, and Unlock undoes both. Show and Hide call ShowCursor until its display
 * counter crosses zero. SetPos moves the cursor along one axis by sending a batch of absolute
 * mouse moves. ClipCoordinate and SetPos read the shared ScreenRectangle, so it must be set before
 * they are called; failing Win32 calls are logged with the last error instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Brimerix.Geometry;
using Brimerix.UiCommon;
using Brimerix.Win32;

namespace Brimerix.Input
{
    /// <summary>
    /// operations that can be done with the mouse cursor
    /// </summary>
    public class CursorHandler : ICursorHandler
    {
        /// <summary>
        /// Each ShowCursor call moves the display counter by one, so Show and Hide can change it by
        /// at most this many steps.
        /// </summary>
        private const int CURSOR_VISIBILITY_RETRIES = 10;
        // SetPos covers a long distance in about this many steps.
        private const int SET_POS_STEPS = 10;
        private readonly ICapturingWindow _capturingWindow;
        private readonly INeighboringScreen _screen;
        private readonly IWindowsApi _windowsApi;
        public CursorHandler(ICapturingWindow capturingWindow, INeighboringScreen screen, IWindowsApi windowsApi)
        {
            _capturingWindow = capturingWindow;
            _screen = screen;
            _windowsApi = windowsApi;
        }

        /// <summary>
        /// Clamps a coordinate along the edge to the bounds of the capturing screen: y for Left or
        /// Right, x for Top or Bottom. Bottom and Right are exclusive bounds of Rectangle, so a
        /// coordinate at or past them becomes the last pixel.
        /// </summary>
        public int ClipCoordinate(RectangleEdge edge, int coordinate)
        {
            // Example: on a Left edge with a screen spanning y 0 to 1080, 1200 becomes 1079 and -5
            // becomes 0; an edge value outside the four cases leaves the coordinate unchanged.
            switch (edge)
            {
                case RectangleEdge.Left:
                case RectangleEdge.Right:
                    if (coordinate >= _screen.ScreenRectangle.Bottom) return _screen.ScreenRectangle.Bottom - 1;
                    if (coordinate < _screen.ScreenRectangle.Top) return _screen.ScreenRectangle.Top;
                    break;
                case RectangleEdge.Top:
                case RectangleEdge.Bottom:
                    if (coordinate >= _screen.ScreenRectangle.Right) return _screen.ScreenRectangle.Right - 1;
                    if (coordinate < _screen.ScreenRectangle.Left) return _screen.ScreenRectangle.Left;
                    break;
            }
            return coordinate;
        }

        public void Lock()
        {
            // If either call below fails, the window stays topmost but the cursor is not clipped.
            _capturingWindow.BringToTop();

            WindowReference.RECT rc;
            if (!_windowsApi.GetWindowRect(_capturingWindow.GetHandle(), out rc))
            {
                Logger.Log(level_enum.error, $"GetWindowRect failed with error {Marshal.GetLastWin32Error()}");
                return;
            }
            if (!_windowsApi.ClipCursor(ref rc))
            {
                Logger.Log(level_enum.error, $"ClipCursor failed with error {Marshal.GetLastWin32Error()}");
                return;
            }
            Logger.Log($"Cursor clip = {(Rectangle)rc}");
        }

        public void Unlock()
        {
            _capturingWindow.RemoveFromTop();

            // A null rectangle lets the cursor move anywhere again.
            if (!_windowsApi.ClipCursor(null))
            {
                Logger.Log(level_enum.error, $"ClipCursor failed with error {Marshal.GetLastWin32Error()}");
                return;
            }
            Logger.Log("Cursor unclipped");
        }

        public void Show()
        {
            // The state check only logs; the loop runs either way.
            var invisible = IsCursorHidden();
            if (invisible == false)
            {
                Logger.Log("Cursor already shown");
            }
            // Stops at the first call that leaves the counter at zero or above. Example: from -3,
            // three calls reach 0.
            for (int n = 0; n < CURSOR_VISIBILITY_RETRIES; n++)
            {
                var count = _windowsApi.ShowCursor(true);
                if (count >= 0)
                {
                    Logger.Log($"Cursor shown after {n + 1} attempts. Ref count = {count}");
                    // Called only to log the resulting cursor flags.
                    IsCursorHidden();
                    return;
                }
            }
            Logger.Log($"Failed to show cursor after {CURSOR_VISIBILITY_RETRIES} attempts");

        }

        public void Hide()
        {
            var invisible = IsCursorHidden();
            if (invisible == true)
            {
                Logger.Log("Cursor already hidden");
            }

            // Stops at the first negative counter. Example: from 0, one call gives -1.
            for (int n = 0; n < CURSOR_VISIBILITY_RETRIES; n++)
            {
                var count = _windowsApi.ShowCursor(false);
                if (count < 0)
                {
                    Logger.Log($"Cursor hidden after {n + 1} attempts. Ref count = {count}");
                    return;
                }
            }
            Logger.Log($"Failed to hide cursor after {CURSOR_VISIBILITY_RETRIES} attempts");
       }

        public void SetPos(int? x, int? y)
        {
            Logger.Log($"Setting cursor pos to ({x}, {y})");

            // Exactly one axis moves: both set or both null is rejected.
            if (x.HasValue == y.HasValue)
            {
                Logger.Log(level_enum.error, $"One and only one argument should have a value");
                return;
            }

            CursorReference.POINT cursorPos;
            if (!_windowsApi.GetCursorPos(out cursorPos))
            {
                Logger.Log(level_enum.error, $"Failed to get cursor pos. Error = {Marshal.GetLastWin32Error()}");
                return;
            }

            var inputs = new List<CursorReference.INPUT>();
            // Step size is at least 50 pixels, or about a tenth of the distance plus one, either way.
            // Example: moving x from 100 to 1100 gives max(50, 101) = 101, which takes 10 steps.
            int maxMove = Math.Max(50, x.HasValue ? Math.Abs(x.Value - cursorPos.x) / SET_POS_STEPS + 1 : Math.Abs(y.Value - cursorPos.y) / SET_POS_STEPS + 1);
            Logger.Log($"Current cursor pos is ({cursorPos.x}, {cursorPos.y}). MaxMove={maxMove}");
            // dest starts at the current coordinate on the moving axis and walks toward the
            // target.
            int dest = x.HasValue ? cursorPos.x : cursorPos.y;

            do
            {
                // The do-while adds at least one input even when the cursor is already at the
                // target, where GetDiff returns 0.
                dest += GetDiff(dest, x.HasValue ? x.Value : y.Value, maxMove);
                // Absolute moves use 0..65535 across the screen width and height, and the axis
                // that doesn't move keeps its starting value. Example: width 1920 and x 960 give
                // 960*65535/1920 = 32767.
                int dx = x.HasValue ? (dest * 65535) / _screen.ScreenRectangle.Width : (cursorPos.x * 65535) / _screen.ScreenRectangle.Width;
                int dy = y.HasValue ? (dest * 65535) / _screen.ScreenRectangle.Height : (cursorPos.y * 65535) / _screen.ScreenRectangle.Height;
                inputs.Add(new CursorReference.INPUT
                {
                    type = CursorReference.InputType.INPUT_MOUSE,
                    mi = new CursorReference.MOUSEINPUT
                    {
                        dx = dx,
                        dy = dy,
                        dwFlags = CursorReference.MOUSEEVENTF.MOUSEEVENTF_MOVE | CursorReference.MOUSEEVENTF.MOUSEEVENTF_ABSOLUTE
                    }
                });

                Logger.Log($"added new input ({inputs.Count}: {dest} --> {dx}, {dy})");
            } while (dest != (x.HasValue ? x.Value : y.Value));

            // All the steps go out in one SendInput call; a smaller count than sent means some
            // were not inserted.
            uint actual = _windowsApi.SendInput((uint)inputs.Count, inputs.ToArray(), CursorReference.INPUT.Size);
         
            Logger.Log($"SendInput result = {actual}. Expected = {inputs.Count}");
            if (actual != inputs.Count)
            {
                Logger.Log(level_enum.error, $"Error = {Marshal.GetLastWin32Error()}");
            }
        }

        /// <summary>
        /// Returns a signed step toward dest that is at most maxMove long. Example: 1000 to 1100
        /// with maxMove 101 gives 100, and 1100 to 100 gives -101.
        /// </summary>
        private int GetDiff(int src, int dest, int maxMove)
        {
            if (src < dest)
            {
                return Math.Min(maxMove, dest - src);
            }
            else
            {
                return Math.Max(-maxMove, dest - src);
            }
        }

        private bool? IsCursorHidden()
        {
            CursorReference.CURSORINFO info = new CursorReference.CURSORINFO();
            // GetCursorInfo requires cbSize to be set to the structure size first.
            info.cbSize = Marshal.SizeOf(typeof(CursorReference.CURSORINFO));
            if (_windowsApi.GetCursorInfo(ref info))
            {
                Logger.Log($"GetCursorInfo returned flags = {info.flags}, pos = ({info.ptScreenPos.x}, {info.ptScreenPos.y})");
                // Returns true when the flags are 0, false for any other flags, and null when the
                // call fails.
                return info.flags == 0;
            }
            else
            {
                Logger.Log(level_enum.error, $"GetCursorInfo failed. Error = {Marshal.GetLastWin32Error()}");
                return null;
            }
        }
    }

}
