using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.Ipc
{
    /// <summary>
    /// The pipe to the companion app: requests come in with a reply callback, events go out.
    /// </summary>
    public interface IIpcConnectableDuplexPipe
    {
        event Action<bool> ConnectionStateChanged;

        /// <summary>
        /// Raised for each request; each call of the callback sends one reply to it.
        /// </summary>
        event Action<ValueSet, Func<ValueSet, Task>> MessageReceived;

        /// <summary>
        /// Sends an event when the app is connected; otherwise logs and returns.
        /// </summary>
        Task SendMessageSafe(ValueSet message);
    }
}
