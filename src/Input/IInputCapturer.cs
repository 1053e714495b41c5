/*
 * Declares an input source that is started at a local screen edge and then reports what the user
 * does as events. These events cover absolute and relative mouse movement, each button going up or
 * down, wheel turns and key presses. It also raises an event when the key combination set through
 * SetKeyboardShortcut is pressed.
 */
using Brimerix.Geometry;
using System.Diagnostics;

namespace Brimerix.Input
{
    public interface IInputCapturer
    {
        event System.Action<int, int> PcMousePosChanged;
        event System.Action<int, int> RelativeMouseMove;
        event System.Action MouseLeftClickUp;
        event System.Action MouseLeftClickDown;
        event System.Action MouseRightClickUp;
        event System.Action MouseRightClickDown;
        event System.Action MouseMiddleClickUp;
        event System.Action MouseMiddleClickDown;
        event System.Action<int, int, int> MouseWheel;
        event System.Action<uint, uint> KeyDown;
        event System.Action<uint, uint> KeyUp;
        event System.Action ShortcutActivated;

        /// <summary>
        /// update the physical edge on the PC screen that we capture at
        /// </summary>
        RectangleEdge Edge { get; set; }

        bool Start(RectangleEdge localEdge);
        void Stop();
        void SetKeyboardShortcut(bool shift, bool ctrl, bool alt, int keyCode);

        /// <summary>
        /// Process and thread priority are separate settings, taken as enums from
        /// System.Diagnostics and System.Threading.
        /// </summary>
        void SetPriorities(
            ProcessPriorityClass processPriority,
            System.Threading.ThreadPriority threadPriority);
    }
}
