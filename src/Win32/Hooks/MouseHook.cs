using System;
using System.Runtime.InteropServices;

namespace Brimerix.Win32.Hooks
{
    public class MouseHook : LowLevelHook, IMouseHook
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public CursorReference.POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        public MouseHook() : base(WinFunctions.WH_MOUSE_LL)
        {
        }

        public event Action<int, int> PositionChanged;

        protected override void Handle(IntPtr wParam, IntPtr lParam)
        {
            var info = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
            PositionChanged?.Invoke(info.pt.x, info.pt.y);
        }
    }
}
