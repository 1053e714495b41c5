/*
 * Declares a sender whose session is initialised with a platform flag and a wakeup timeout, then
 * started and stopped. Mouse and keyboard sending are switched on and off separately, and each
 * change is raised as an event.
 */
using System.Diagnostics;

namespace Brimerix.Input
{
    public interface IInputSender
    {
        event System.Action<int, int> SentMouseDelta;
        event System.Action<bool> SendingMouseChanged;
        event System.Action<bool> SendingKeyboardChanged;

        bool Started { get; }

        bool SendingMouse { get; }

        bool SendingKeyboard { get; }

        void Init(bool isIos, int wakeupTimeout);

        bool Start();

        void Stop();

        bool StartSendingMouse();

        void StopSendingMouse();

        bool StartSendingKeyboard();

        void StopSendingKeyboard();

        void SendRawMove(int dx, int dy);

        void SetPriorities(
            ProcessPriorityClass processPriority,
            System.Threading.ThreadPriority threadPriority);
    }
}
