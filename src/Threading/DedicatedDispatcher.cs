/*
 * Runs work items on one dedicated thread owned by a DispatcherQueueController. Every InvokeAsync
 * overload funnels into the generic one. That method records a completion task in _pendingTasks
 * before enqueuing and removes it when the item finishes, so WaitForIdle can await a snapshot of
 * outstanding work. QuitSafely drains that snapshot before shutting the queue down, while Quit
 * shuts it down at once. The serialize flag decides whether callers receive the action's result
 * and exception or a task that is already finished.
 */
#pragma warning disable 1998
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.UiCommon;
using Windows.System;

namespace Brimerix.Threading
{
    public class DedicatedDispatcher : IDispatcher
    {
        private static readonly bool VERBOSE = false;

        readonly DispatcherQueueController _dispatcher;
        private readonly bool _serializeInvocationsAndErrorPropagation;
        public bool HasThreadAccess => this._dispatcher.DispatcherQueue.HasThreadAccess;
        /// <summary>
        /// Set by the first queued item on the dispatcher thread; log lines written before that
        /// item runs show 0.
        /// </summary>
        private int _threadUniqueId;
        private string _name;

        /// <summary>
        /// Guarded by locking _dispatcher. Each entry is completed with true in the work item's
        /// finally block, so awaiting it never throws.
        /// </summary>
        readonly List<Task<bool>> _pendingTasks = new List<Task<bool>>();

        public DedicatedDispatcher(string name, bool serializeInvocations = false, bool setSyncContext = true)
        {
            _name = name;
            _serializeInvocationsAndErrorPropagation = serializeInvocations;

            _dispatcher = DispatcherQueueController.CreateOnDedicatedThread();
            // Queued before any InvokeAsync item can be, so it runs first on the dedicated thread.
            _dispatcher.DispatcherQueue.TryEnqueue(() =>
            {
                _threadUniqueId = Thread.CurrentThread.ManagedThreadId;
                Logger.Log($"Dispatcher {_name} is using thread {_threadUniqueId}");
            });
        }

        public Task InvokeAsync(Action action, bool handleError = true)
        {
            // This async lambda has no await, which is why warning 1998 is disabled at the top; an
            // exception from action becomes a faulted task for the generic overload.
            return InvokeAsync(async () =>
            {
                action();
            }, handleError);
        }

        public Task InvokeAsync(Func<Task> action, bool handleError = true)
        {
            return InvokeAsync(async () =>
            {
                await action();
                // The true result only satisfies the generic signature; callers see just the plain
                // Task.
                return true;
            }, handleError);
        }
        /// <summary>
        /// With serialization on, the returned task finishes with the action's result or exception,
        /// and fails if the queue is shut down; otherwise it finishes immediately with default(T),
        /// before the action has run.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<Task<T>> action, bool handleError = true)
        {
            // returnedCompletion is what the caller receives, while taskCompletion only tracks the
            // item for WaitForIdle.
            var returnedCompletion = new TaskCompletionSource<T>();
            var taskCompletion = new TaskCompletionSource<bool>();

            // Tracked before it is queued, so the item cannot remove itself before it is added.
            AddPendingTask(taskCompletion.Task);
            // TryEnqueue returns false when the queue is shutting down; the item then never runs.
            var enqueued = _dispatcher.DispatcherQueue.TryEnqueue(async () =>
            {
                try
                {
                    var result = await action();
                    if (_serializeInvocationsAndErrorPropagation)
                    {
                        returnedCompletion.TrySetResult(result);
                    }
                }
                catch (Exception e)
                {
                    if (_serializeInvocationsAndErrorPropagation)
                    {
                        returnedCompletion.SetException(e);
                    }
                    else
                    {
                        Logger.Log($"Dispatcher {_name} had exception {e}");
                        // Without serialization nobody awaits the outcome, so the exception is
                        // logged here and then rethrown out of the queued handler.
                        throw;
                    }
                }
                finally
                {
                    // Runs on success and failure alike, so WaitForIdle never waits on an item
                    // that has already run.
                    taskCompletion.TrySetResult(true);
                    RemovePendingTask(taskCompletion.Task);
                }
            });

            if (!enqueued)
            {
                // The item will never run, so its tracker is dropped here; otherwise WaitForIdle
                // would await a completion that never comes.
                RemovePendingTask(taskCompletion.Task);
                if (_serializeInvocationsAndErrorPropagation)
                {
                    returnedCompletion.SetException(new InvalidOperationException($"Dispatcher {_name} is shut down"));
                }
            }

            if (!_serializeInvocationsAndErrorPropagation)
            {
                // This also happens when the enqueue failed, so non-serialized callers get, for
                // example, 0 for an int with no sign of the failure.
                returnedCompletion.SetResult(default);
            }

            return returnedCompletion.Task;
        }

        private void AddPendingTask(Task<bool> task)
        {
            // The list is touched both by callers on any thread and by the dispatcher thread, so
            // access is serialized on the controller object.
            lock (_dispatcher)
            {
                _pendingTasks.Add(task);
            }
            if (VERBOSE)
            {
                Logger.Log(level_enum.debug, $@"added task id: {task.Id} ({_pendingTasks.Count} pending), dispatcher id: {_threadUniqueId}");
            }
        }

        private void RemovePendingTask(Task<bool> task)
        {
            lock (_dispatcher)
            {
                _pendingTasks.Remove(task);
            }
            if (VERBOSE)
            {
                Logger.Log(level_enum.debug, $@"removed task id: {task.Id} dispatcher id: {_threadUniqueId}");
            }
        }

        public async Task WaitForIdle()
        {
            Logger.Log("Begin");
            List<Task<bool>> toWait;
            lock (_dispatcher)
            {
                // Copied under the lock so that items added or removed while awaiting cannot
                // disturb the loop; work queued after the copy is not waited for.
                toWait = new List<Task<bool>>(_pendingTasks);
            }

            foreach (var task in toWait)
            {
                var exception = task.Exception != null ? task.Exception.ToString() : "No";
                // A TaskCompletionSource task stays WaitingForActivation until its result is set,
                // so this logs every item that has not yet finished.
                if (task.Status == TaskStatus.WaitingForActivation)
                {
                    Logger.Log($@"task id: {task.Id} is waiting for activation, is it deadlocked? dispatcher id: {_threadUniqueId}");
                }

                if (VERBOSE)
                {
                    Logger.Log(level_enum.debug, $@"before waiting task exception? {exception}, status: {task.Status}, id: {task.Id} dispatcher id: {_threadUniqueId}");
                }
                // Awaited one at a time in the order they were added; the whole wait ends once the
                // slowest item has finished.
                await task;

                if (VERBOSE)
                {
                    Logger.Log(level_enum.debug, $@"after waiting task dispatcher id: {_threadUniqueId}");
                }
            }

            Logger.Log("End");
        }

        public async Task Quit()
        {
            Logger.Log($@"Forcefully quitting dispatcher {_name} for thread id {_threadUniqueId}");
            // Unlike QuitSafely, nothing here waits on _pendingTasks before the shutdown.
            await _dispatcher.ShutdownQueueAsync();
            Logger.Log($@"Forcefully quitting dispatcher {_name} for thread id {_threadUniqueId} done");
        }

        public async Task QuitSafely()
        {
            Logger.Log($@"Gracefully quitting dispatcher {_name} for thread id {_threadUniqueId}");
            // Draining first lets items queued before this call finish. Once the queue is shut
            // down, later InvokeAsync calls fail to enqueue and take the not-enqueued path.
            await this.WaitForIdle();
            await _dispatcher.ShutdownQueueAsync();
            Logger.Log($@"Gracefully quitting dispatcher {_name} for thread id {_threadUniqueId} done");
        }
    }
}
