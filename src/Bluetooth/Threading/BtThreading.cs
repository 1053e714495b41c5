using System;
using System.Threading.Tasks;
using Brimerix.Errors;
using Brimerix.Threading;
using Brimerix.UiCommon;

namespace Brimerix.Bluetooth.Threading
{
    /// <summary>
    /// The one thread where capture and sending work runs, in the order it is posted.
    /// </summary>
    public static class BtThreading
    {
        private static readonly DedicatedDispatcher _dispatcher = new DedicatedDispatcher("BtThreading", serializeInvocations: true);

        public static Task<T> PostAsync<T>(Func<Task<T>> action)
        {
            return _dispatcher.InvokeAsync(action);
        }

        public static Task PostAsync(Func<Task> action)
        {
            return _dispatcher.InvokeAsync(action);
        }

        /// <summary>
        /// Does not wait; an exception of the action is logged.
        /// </summary>
        public static void Post(Func<Task> action)
        {
            PostAsync(action).ContinueWith(
                t => Logger.Error(ExceptionUtils.ToStringNoStack(t.Exception.InnerException)),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
