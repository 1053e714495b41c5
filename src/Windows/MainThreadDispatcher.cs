using System;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.Errors;
using Brimerix.UiCommon;

namespace Brimerix.Windows
{
    /// <summary>
    /// Runs work on the program's main thread, through the SynchronizationContext that the start
    /// hands over once.
    /// </summary>
    public static class MainThreadDispatcher
    {
        private static SynchronizationContext _context;

        public static void Initialize(SynchronizationContext context)
        {
            _context = context;
        }

        /// <summary>
        /// With fireAndForget the returned task does not wait, and an exception is logged.
        /// </summary>
        public static Task InvokeAsync(Func<Task> action, bool fireAndForget = false)
        {
            var completion = new TaskCompletionSource<bool>();
            _context.Post(async _ =>
            {
                try
                {
                    await action();
                    completion.SetResult(true);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            }, null);

            if (!fireAndForget)
            {
                return completion.Task;
            }
            completion.Task.ContinueWith(
                t => Logger.Error(ExceptionUtils.ToStringNoStack(t.Exception.InnerException)),
                TaskContinuationOptions.OnlyOnFaulted);
            return Task.CompletedTask;
        }
    }
}
