// Stand-in for WinRT's Windows.System.DispatcherQueueController and DispatcherQueue, which are not
// in Mono: one dedicated thread runs the queued handlers in order, and its SynchronizationContext
// posts back into the queue, so queued work that awaits resumes on the same thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.System
{
    public delegate void DispatcherQueueHandler();

    public sealed class DispatcherQueueController
    {
        private DispatcherQueueController()
        {
            DispatcherQueue = new DispatcherQueue();
        }

        public DispatcherQueue DispatcherQueue { get; }

        public static DispatcherQueueController CreateOnDedicatedThread()
        {
            return new DispatcherQueueController();
        }

        /// <summary>
        /// Refuses new work, lets the queued handlers run, and completes when the thread ends.
        /// </summary>
        public Task ShutdownQueueAsync()
        {
            return DispatcherQueue.Shutdown();
        }
    }

    public sealed class DispatcherQueue
    {
        private readonly BlockingCollection<DispatcherQueueHandler> _handlers = new BlockingCollection<DispatcherQueueHandler>();
        private readonly TaskCompletionSource<bool> _stopped = new TaskCompletionSource<bool>();
        private readonly Thread _thread;

        internal DispatcherQueue()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "DispatcherQueue" };
            _thread.Start();
        }

        public bool HasThreadAccess => Thread.CurrentThread == _thread;

        /// <summary>
        /// False once the queue is shut down; the handler then never runs.
        /// </summary>
        public bool TryEnqueue(DispatcherQueueHandler handler)
        {
            try
            {
                _handlers.Add(handler);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        internal Task Shutdown()
        {
            _handlers.CompleteAdding();
            return _stopped.Task;
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new QueueSynchronizationContext(this));
            foreach (var handler in _handlers.GetConsumingEnumerable())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    // Windows would end the process here; the stand-in reports it and goes on.
                    Console.Error.WriteLine($"DispatcherQueue handler failed: {e}");
                }
            }
            _stopped.TrySetResult(true);
        }

        private sealed class QueueSynchronizationContext : SynchronizationContext
        {
            private readonly DispatcherQueue _queue;

            public QueueSynchronizationContext(DispatcherQueue queue)
            {
                _queue = queue;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.TryEnqueue(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
