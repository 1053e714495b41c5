using System;

namespace Brimerix.Win32.Hooks
{
    /// <summary>
    /// A low-level hook of the system's keyboard input; the key events carry (scanCode, vkCode).
    /// </summary>
    public interface IKeyboardHook
    {
        event Action<uint, uint> KeyDown;
        event Action<uint, uint> KeyUp;

        /// <summary>
        /// While set, the hooked keys are swallowed instead of passed on.
        /// </summary>
        bool BlockInput { get; set; }

        void Install();
        void Uninstall();
    }
}
