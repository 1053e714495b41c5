using System;

namespace Brimerix.Win32.Hooks
{
    /// <summary>
    /// A low-level hook of the system's mouse input.
    /// </summary>
    public interface IMouseHook
    {
        /// <summary>
        /// The screen position of each mouse event.
        /// </summary>
        event Action<int, int> PositionChanged;

        /// <summary>
        /// While set, the hooked mouse input is swallowed instead of passed on.
        /// </summary>
        bool BlockInput { get; set; }

        void Install();
        void Uninstall();
    }
}
