// Stand-in for the WinRT Windows.System.DispatcherQueueController and DispatcherQueue:
// a queue of work run in order on one dedicated thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.System
{
    public delegate void DispatcherQueueHandler();

    public sealed class DispatcherQueue
    {
        private readonly BlockingCollection<DispatcherQueueHandler> _work = new BlockingCollection<DispatcherQueueHandler>();
        internal readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();

        internal DispatcherQueue()
        {
            new Thread(() =>
            {
                foreach (var handler in _work.GetConsumingEnumerable())
                {
                    // A handler that throws is dropped, and the thread goes on with the next one.
                    // The WinRT queue does not swallow such an exception but reports it as
                    // unhandled.
                    try { handler(); }
                    catch (Exception) { }
                }
                Done.SetResult(true);
            }) { IsBackground = true, Name = "DispatcherQueue" }.Start();
        }

        public bool TryEnqueue(DispatcherQueueHandler callback)
        {
            try
            {
                _work.Add(callback);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;  // shut down
            }
        }

        internal void Shutdown()
        {
            try { _work.CompleteAdding(); }
            catch (ObjectDisposedException) { }
        }
    }

    public sealed class DispatcherQueueController
    {
        private DispatcherQueueController() { }

        public DispatcherQueue DispatcherQueue { get; } = new DispatcherQueue();

        public static DispatcherQueueController CreateOnDedicatedThread() => new DispatcherQueueController();

        /// <summary>Runs the work already queued, then ends the thread.</summary>
        public Task ShutdownQueueAsync()
        {
            DispatcherQueue.Shutdown();
            return DispatcherQueue.Done.Task;
        }
    }
}
