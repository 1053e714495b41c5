using System;
using System.Runtime.InteropServices;
using Brimerix.UiCommon;

namespace Brimerix.Win32.Hooks
{
    /// <summary>
    /// Installs a Windows low-level hook and hands each event to Handle; with BlockInput set, the
    /// event is still handled, then swallowed instead of passed on.
    /// </summary>
    public abstract class LowLevelHook
    {
        private readonly int _hookType;
        // Kept in a field so the collector does not free the delegate that Windows calls.
        private readonly WinFunctions.LowLevelHookProc _proc;
        private IntPtr _hook = IntPtr.Zero;

        protected LowLevelHook(int hookType)
        {
            _hookType = hookType;
            _proc = HookProc;
        }

        public bool BlockInput { get; set; }

        public void Install()
        {
            if (_hook != IntPtr.Zero)
            {
                Logger.Log(level_enum.warning, "Already installed");
                return;
            }
            _hook = WinFunctions.SetWindowsHookEx(_hookType, _proc, WinFunctions.GetModuleHandle(null), 0);
            if (_hook == IntPtr.Zero)
            {
                Logger.Log(level_enum.error, $"SetWindowsHookEx failed with error {Marshal.GetLastWin32Error()}");
            }
        }

        public void Uninstall()
        {
            if (_hook == IntPtr.Zero)
            {
                return;
            }
            if (!WinFunctions.UnhookWindowsHookEx(_hook))
            {
                Logger.Log(level_enum.error, $"UnhookWindowsHookEx failed with error {Marshal.GetLastWin32Error()}");
            }
            _hook = IntPtr.Zero;
        }

        protected abstract void Handle(IntPtr wParam, IntPtr lParam);

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                Handle(wParam, lParam);
                if (BlockInput)
                {
                    return new IntPtr(1);
                }
            }
            return WinFunctions.CallNextHookEx(_hook, nCode, wParam, lParam);
        }
    }
}
