// Stand-in for WinRT's Windows.System.DispatcherQueueController and DispatcherQueue, which are not
// in Mono: one dedicated thread runs the queued handlers in order, and its SynchronizationContext
// posts back into the queue, so queued work that awaits resumes on the same thread. On Windows, as
// WinRT's, that thread is STA and runs a window-message loop, WPF's dispatcher, which also runs the
// handlers, so windows and low-level hooks made there get their messages. Under Mono, which has no
// Win32 messages and whose WPF dispatcher cannot post, the thread takes the handlers from a queue.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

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
        private static readonly bool UnderMono = Type.GetType("Mono.Runtime") != null;

        private readonly BlockingCollection<DispatcherQueueHandler> _handlers = new BlockingCollection<DispatcherQueueHandler>();
        private readonly TaskCompletionSource<bool> _stopped = new TaskCompletionSource<bool>();
        private readonly Thread _thread;
        // The thread's message loop on Windows; null under Mono.
        private readonly Dispatcher _messageLoop;

        internal DispatcherQueue()
        {
            if (UnderMono)
            {
                _thread = new Thread(Run) { IsBackground = true, Name = "DispatcherQueue" };
                _thread.Start();
                return;
            }
            var started = new TaskCompletionSource<Dispatcher>();
            _thread = new Thread(() => RunMessageLoop(started)) { IsBackground = true, Name = "DispatcherQueue" };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            _messageLoop = started.Task.Result;
        }

        public bool HasThreadAccess => Thread.CurrentThread == _thread;

        /// <summary>
        /// False once the queue is shut down; the handler then never runs.
        /// </summary>
        public bool TryEnqueue(DispatcherQueueHandler handler)
        {
            if (_messageLoop != null)
            {
                lock (_stopped)
                {
                    if (_handlers.IsAddingCompleted)
                    {
                        return false;
                    }
                    _messageLoop.BeginInvoke(handler);
                    return true;
                }
            }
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
            lock (_stopped)
            {
                _handlers.CompleteAdding();
                // At the handlers' priority, so the ones queued before it run first.
                _messageLoop?.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
            return _stopped.Task;
        }

        private void RunMessageLoop(TaskCompletionSource<Dispatcher> started)
        {
            var loop = Dispatcher.CurrentDispatcher;
            loop.UnhandledException += (sender, e) =>
            {
                Report(e.Exception);
                e.Handled = true;
            };
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(loop));
            started.SetResult(loop);
            Dispatcher.Run();
            _stopped.TrySetResult(true);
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
                    Report(e);
                }
            }
            _stopped.TrySetResult(true);
        }

        // Windows would end the process here; the stand-in reports it and goes on.
        private static void Report(Exception e)
        {
            Console.Error.WriteLine($"DispatcherQueue handler failed: {e}");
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
