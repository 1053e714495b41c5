using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Brimerix.Geometry;
using Brimerix.UiCommon;
using Brimerix.Win32.Hooks;
using Linearstar.Windows.RawInput;
using Linearstar.Windows.RawInput.Native;
using static InputPassthrough.VirtualVkKeyboard;

namespace Brimerix.Input
{
    /// <summary>
    /// Raises the PC's mouse and keyboard input as events: raw mouse input from the capturing
    /// window at the edge, the cursor position from the mouse hook and the keys from the keyboard
    /// hook.
    /// </summary>
    public class InputCapturer : IInputCapturer
    {
        private readonly ICapturingWindow _window;
        private readonly IMouseHook _mouseHook;
        private readonly IKeyboardHook _keyboardHook;
        // The modifier keys held now, by virtual-key code.
        private readonly HashSet<uint> _heldModifiers = new HashSet<uint>();
        private bool _started;
        private int _lastX;
        private int _lastY;
        private bool _shortcutShift;
        private bool _shortcutCtrl;
        private bool _shortcutAlt;
        private int _shortcutKeyCode;

        public InputCapturer(ICapturingWindow window, IMouseHook mouseHook, IKeyboardHook keyboardHook)
        {
            _window = window;
            _mouseHook = mouseHook;
            _keyboardHook = keyboardHook;
        }

        public event Action<int, int> PcMousePosChanged;
        public event Action<int, int> RelativeMouseMove;
        public event Action MouseLeftClickUp;
        public event Action MouseLeftClickDown;
        public event Action MouseRightClickUp;
        public event Action MouseRightClickDown;
        public event Action MouseMiddleClickUp;
        public event Action MouseMiddleClickDown;
        public event Action<int, int, int> MouseWheel;
        public event Action<uint, uint> KeyDown;
        public event Action<uint, uint> KeyUp;
        public event Action ShortcutActivated;

        public RectangleEdge Edge { get; set; }

        public bool Start(RectangleEdge localEdge)
        {
            Logger.Log($"edge={localEdge}");
            if (_started)
            {
                Logger.Log(level_enum.warning, "Already started");
                return true;
            }

            _started = true;
            Edge = localEdge;
            IntPtr handle = _window.Create(localEdge);
            _window.Input += Window_Input;
            _mouseHook.PositionChanged += MouseHook_PositionChanged;
            _keyboardHook.KeyDown += KeyboardHook_KeyDown;
            _keyboardHook.KeyUp += KeyboardHook_KeyUp;
            _mouseHook.Install();
            _keyboardHook.Install();
            return handle != IntPtr.Zero;
        }

        public void Stop()
        {
            Logger.LogFunction();
            if (!_started)
            {
                Logger.Log("Not started");
                return;
            }

            _started = false;
            _window.Input -= Window_Input;
            _mouseHook.PositionChanged -= MouseHook_PositionChanged;
            _keyboardHook.KeyDown -= KeyboardHook_KeyDown;
            _keyboardHook.KeyUp -= KeyboardHook_KeyUp;
            _mouseHook.Uninstall();
            _keyboardHook.Uninstall();
            _window.Destroy();
        }

        public void SetKeyboardShortcut(bool shift, bool ctrl, bool alt, int keyCode)
        {
            Logger.Log($"shift={shift}, ctrl={ctrl}, alt={alt}, keyCode={keyCode}");
            _shortcutShift = shift;
            _shortcutCtrl = ctrl;
            _shortcutAlt = alt;
            _shortcutKeyCode = keyCode;
        }

        public void SetPriorities(ProcessPriorityClass processPriority, ThreadPriority threadPriority)
        {
            Logger.Log($"Process priority={processPriority}, thread priority={threadPriority}");
            Process.GetCurrentProcess().PriorityClass = processPriority;
            Thread.CurrentThread.Priority = threadPriority;
        }

        private void Window_Input(object sender, RawInputEventArgs e)
        {
            if (!(e.Data is RawInputMouseData data))
            {
                return;
            }

            RawMouse mouse = data.Mouse;
            if ((mouse.Flags & RawMouseFlags.MoveAbsolute) == 0 && (mouse.LastX != 0 || mouse.LastY != 0))
            {
                RelativeMouseMove?.Invoke(mouse.LastX, mouse.LastY);
            }

            RawMouseButtonFlags buttons = mouse.Buttons;
            RaiseIf(buttons, RawMouseButtonFlags.LeftButtonDown, MouseLeftClickDown);
            RaiseIf(buttons, RawMouseButtonFlags.LeftButtonUp, MouseLeftClickUp);
            RaiseIf(buttons, RawMouseButtonFlags.RightButtonDown, MouseRightClickDown);
            RaiseIf(buttons, RawMouseButtonFlags.RightButtonUp, MouseRightClickUp);
            RaiseIf(buttons, RawMouseButtonFlags.MiddleButtonDown, MouseMiddleClickDown);
            RaiseIf(buttons, RawMouseButtonFlags.MiddleButtonUp, MouseMiddleClickUp);
            if ((buttons & RawMouseButtonFlags.MouseWheel) != 0)
            {
                // The wheel's button data is the signed delta, 120 a notch.
                MouseWheel?.Invoke(_lastX, _lastY, mouse.ButtonData);
            }
        }

        private static void RaiseIf(RawMouseButtonFlags buttons, RawMouseButtonFlags flag, Action handler)
        {
            if ((buttons & flag) != 0)
            {
                handler?.Invoke();
            }
        }

        private void MouseHook_PositionChanged(int x, int y)
        {
            _lastX = x;
            _lastY = y;
            PcMousePosChanged?.Invoke(x, y);
        }

        private void KeyboardHook_KeyDown(uint scanCode, uint vkCode)
        {
            if (IsModifier(vkCode))
            {
                _heldModifiers.Add(vkCode);
            }
            KeyDown?.Invoke(scanCode, vkCode);

            if (vkCode == _shortcutKeyCode &&
                IsHeld(VK_LSHIFT, VK_RSHIFT) == _shortcutShift &&
                IsHeld(VK_LCONTROL, VK_RCONTROL) == _shortcutCtrl &&
                IsHeld(VK_LMENU, VK_RMENU) == _shortcutAlt)
            {
                Logger.Log("Shortcut activated");
                ShortcutActivated?.Invoke();
            }
        }

        private void KeyboardHook_KeyUp(uint scanCode, uint vkCode)
        {
            _heldModifiers.Remove(vkCode);
            KeyUp?.Invoke(scanCode, vkCode);
        }

        private static bool IsModifier(uint vkCode)
        {
            return vkCode >= VK_LSHIFT && vkCode <= VK_RMENU;
        }

        private bool IsHeld(uint leftVkCode, uint rightVkCode)
        {
            return _heldModifiers.Contains(leftVkCode) || _heldModifiers.Contains(rightVkCode);
        }
    }
}
