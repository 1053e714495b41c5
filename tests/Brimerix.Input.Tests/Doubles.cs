/*
 * Test doubles stand in for the capturing window, user32 and the mouse and keyboard hooks, and Rig
 * builds the program's InputParts over one instance of each. Tests drive input by raising events
 * on the doubles: raw mouse input on FakeWindow, and positions and keys on the hooks. They read
 * the effects back from public fields, such as whether a window was created, whether a hook is
 * installed, and the clip, show count and position of the cursor on FakeWindowsApi. FakeWindowsApi
 * models a 1920×1080 screen, so the cursor starts at its centre and SendInput maps coordinates
 * back into those pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimerix.Geometry;
using Brimerix.Win32;
using Brimerix.Win32.Hooks;
using Linearstar.Windows.RawInput;
using Linearstar.Windows.RawInput.Native;

namespace Brimerix.Input.Tests
{
    /// <summary>
    /// The capturing window on a 1920×1080 screen; tests raise its raw mouse input.
    /// </summary>
    public class FakeWindow : ICapturingWindow, INeighboringScreen
    {
        public Rectangle ScreenRectangle => new Rectangle(0, 0, 1920, 1080);
        public string WindowTitle { get; set; }
        /// <summary>
        /// Null until Create and again after Destroy; GetHandle derives a nonzero handle from it,
        /// so the handle is IntPtr.Zero whenever no window exists.
        /// </summary>
        public RectangleEdge? CreatedAt;
        public event EventHandler<RawInputEventArgs> Input;

        public IntPtr Create(RectangleEdge edge)
        {
            CreatedAt = edge;
            return GetHandle();
        }

        public void Destroy() => CreatedAt = null;
        public IntPtr GetHandle() => CreatedAt.HasValue ? new IntPtr(1) : IntPtr.Zero;
        public void BringToTop() { }
        public void RemoveFromTop() { }

        /// <summary>
        /// Builds one RawMouse from the arguments and raises Input with it. A nonzero wheel also
        /// sets the MouseWheel flag, since the delta in ButtonData only counts alongside that flag.
        /// </summary>
        public void Raise(int dx = 0, int dy = 0, RawMouseButtonFlags buttons = RawMouseButtonFlags.None, short wheel = 0)
        {
            if (wheel != 0)
            {
                buttons |= RawMouseButtonFlags.MouseWheel;
            }
            var mouse = new RawMouse { LastX = dx, LastY = dy, Buttons = buttons, ButtonData = wheel };
            Input?.Invoke(this, new RawInputEventArgs(new RawInputMouseData(mouse)));
        }

        public void Click(RawMouseButtonFlags down)
        {
            Raise(buttons: down);
            // The release flag is the press flag shifted left once, as in the Windows raw mouse
            // flags, e.g. 1 → 2 for the left button.
            Raise(buttons: (RawMouseButtonFlags)((int)down << 1));
        }
    }

    /// <summary>
    /// user32 for a 1920×1080 screen: it keeps the clip, the cursor's display count and position.
    /// </summary>
    public class FakeWindowsApi : IWindowsApi
    {
        public WindowReference.RECT? Clip;
        /// <summary>
        /// Works like the user32 display counter: ShowCursor adds or subtracts one and returns the
        /// new count, and GetCursorInfo reports the cursor as showing while the count is 0 or more.
        /// </summary>
        public int ShowCount;
        public CursorReference.POINT Cursor = new CursorReference.POINT { x = 960, y = 540 };
        public uint ScrollLines = 5;

        public bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags) => true;

        public bool GetWindowRect(IntPtr hWnd, out WindowReference.RECT rect)
        {
            // The same 10-pixel strip along the right edge, x 1910 to 1920, whatever handle is
            // asked for.
            rect = new WindowReference.RECT { left = 1910, top = 0, right = 1920, bottom = 1080 };
            return true;
        }

        public bool ClipCursor(ref WindowReference.RECT rect)
        {
            Clip = rect;
            return true;
        }

        public bool ClipCursor(WindowReference.RECT? rect)
        {
            Clip = rect;
            return true;
        }

        public int ShowCursor(bool show) => show ? ++ShowCount : --ShowCount;

        public bool GetCursorPos(out CursorReference.POINT point)
        {
            point = Cursor;
            return true;
        }

        /// <summary>
        /// Absolute moves put the cursor where they point, in 0..65535 of the screen.
        /// </summary>
        public uint SendInput(uint count, CursorReference.INPUT[] inputs, int size)
        {
            // Each input overwrites the cursor, so the last one in the array decides. For example,
            // dx 32768 gives round(32768 × 1920 / 65535.0) = round(960.01) = 960.
            foreach (var input in inputs)
            {
                Cursor.x = (int)Math.Round(input.mi.dx * 1920 / 65535.0);
                Cursor.y = (int)Math.Round(input.mi.dy * 1080 / 65535.0);
            }
            return count;
        }

        public bool GetCursorInfo(ref CursorReference.CURSORINFO info)
        {
            info.flags = ShowCount >= 0 ? 1 : 0;
            return true;
        }

        public bool SystemParametersInfo(uint action, ref uint value)
        {
            value = ScrollLines;
            return true;
        }

        public IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext) => IntPtr.Zero;
        /// <summary>
        /// Both report failure, and EnumDisplayMonitors never calls the callback.
        /// </summary>
        public bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc callback, IntPtr dwData) => false;
        public bool GetMonitorInfo(IntPtr hMonitor, ref WindowReference.MonitorInfoEx info) => false;
    }

    public class FakeMouseHook : IMouseHook
    {
        public event Action<int, int> PositionChanged;
        public bool BlockInput { get; set; }
        public bool Installed;
        public void Install() => Installed = true;
        public void Uninstall() => Installed = false;
        public void Move(int x, int y) => PositionChanged?.Invoke(x, y);
    }

    public class FakeKeyboardHook : IKeyboardHook
    {
        public event Action<uint, uint> KeyDown;
        public event Action<uint, uint> KeyUp;
        public bool BlockInput { get; set; }
        public bool Installed;
        public void Install() => Installed = true;
        public void Uninstall() => Installed = false;
        public void Down(uint scanCode, uint vkCode) => KeyDown?.Invoke(scanCode, vkCode);
        public void Up(uint scanCode, uint vkCode) => KeyUp?.Invoke(scanCode, vkCode);
    }

    /// <summary>
    /// The program's classes joined over the doubles.
    /// </summary>
    public class Rig
    {
        public readonly FakeWindow Window = new FakeWindow();
        public readonly FakeWindowsApi Api = new FakeWindowsApi();
        public readonly FakeMouseHook MouseHook = new FakeMouseHook();
        public readonly FakeKeyboardHook KeyboardHook = new FakeKeyboardHook();
        public readonly InputParts Parts;

        public Rig()
        {
            // The one FakeWindow fills both the capturing-window and the neighbouring-screen
            // arguments, so raw input and screen geometry come from the same object.
            Parts = new InputParts(Api, Window, Window, MouseHook, KeyboardHook);
        }

        public List<string> Reports => Parts.DeviceEntities.GetHidReportProvider().Reports;

        /// <summary>
        /// The last reports, from the first one that starts with the given text.
        /// </summary>
        public List<string> ReportsFrom(string first)
        {
            var reports = Reports;
            // Searches from the end, so the slice starts at the latest match: for reports A1, B,
            // A2, C and the text "A" it returns A2 and C; with no match it returns an empty list.
            int index = reports.FindLastIndex(r => r.StartsWith(first));
            return index < 0 ? new List<string>() : reports.GetRange(index, reports.Count - index);
        }

        /// <summary>
        /// A cursor at the right edge, then a relative move past it.
        /// </summary>
        public void CrossRightEdge(int y = 540)
        {
            // Sets both the API cursor and the hook's reported position to the last column before
            // raising a raw move 5 pixels to the right, so the move arrives with the cursor
            // already at the edge.
            Api.Cursor = new CursorReference.POINT { x = 1919, y = y };
            MouseHook.Move(1919, y);
            Window.Raise(dx: 5);
        }
    }
}
