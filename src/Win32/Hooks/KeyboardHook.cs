using System;
using System.Runtime.InteropServices;

namespace Brimerix.Win32.Hooks
{
    public class KeyboardHook : LowLevelHook, IKeyboardHook
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        public KeyboardHook() : base(WinFunctions.WH_KEYBOARD_LL)
        {
        }

        public event Action<uint, uint> KeyDown;
        public event Action<uint, uint> KeyUp;

        protected override void Handle(IntPtr wParam, IntPtr lParam)
        {
            var info = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
            int message = wParam.ToInt32();
            var handler = message == WM_KEYDOWN || message == WM_SYSKEYDOWN ? KeyDown : KeyUp;
            handler?.Invoke(info.scanCode, info.vkCode);
        }
    }
}
