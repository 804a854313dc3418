/*
 * Enqueue can be called from any thread and hands items to a single background worker, which runs
 * the action on them in arrival order. The queue instance is both the lock and the Monitor signal.
 * Enqueue pulses it after adding an item, and the worker waits on it while the queue is empty.
 * Dispose sets the flag under the same lock, clears what is pending, wakes the worker and waits
 * for it to leave.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rewired.Utils.Classes.Utility
{
    /// <summary>
    /// A worker thread that calls the action for each enqueued item, at most updatesPerSecond items
    /// a second. It holds at most maxQueueLength items; when full, the oldest is dropped unless
    /// allowOverflow.
    /// </summary>
    public sealed class ThreadedMessageQueue<T> : IDisposable
    {
        readonly Queue<T> _queue = new Queue<T>();
        readonly int _maxQueueLength;
        readonly int _intervalMs;
        readonly bool _allowOverflow;
        readonly Action<T> _action;
        readonly Thread _thread;
        bool _disposed;

        public ThreadedMessageQueue(int maxQueueLength, int updatesPerSecond, int startDelayMs, bool allowOverflow, Action<T> action)
        {
            _maxQueueLength = maxQueueLength;
            // This is integer division: 60 updates a second give a 16 ms pause, about 62 items a
            // second, plus the time the action takes. A rate of zero or less means no pause.
            _intervalMs = updatesPerSecond > 0 ? 1000 / updatesPerSecond : 0;
            _allowOverflow = allowOverflow;
            _action = action;
            _thread = new Thread(() => Run(startDelayMs));
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                if (_disposed) return;
                // With allowOverflow, or with a length of 0 or less, the queue grows without
                // bound.
                if (!_allowOverflow && _maxQueueLength > 0)
                {
                    while (_queue.Count >= _maxQueueLength) _queue.Dequeue();
                }
                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
        }

        void Run(int startDelayMs)
        {
            if (startDelayMs > 0) Thread.Sleep(startDelayMs);
            while (true)
            {
                T item;
                lock (_queue)
                {
                    while (_queue.Count == 0 && !_disposed) Monitor.Wait(_queue);
                    if (_disposed) return;
                    item = _queue.Dequeue();
                }
                // The action runs outside the lock, so Enqueue never waits on it. An exception
                // from the action is not caught here and leaves Run.
                _action(item);
                if (_intervalMs > 0) Thread.Sleep(_intervalMs);
            }
        }

        /// <summary>Stops the worker; items not yet handled are dropped.</summary>
        public void Dispose()
        {
            lock (_queue)
            {
                _disposed = true;
                _queue.Clear();
                Monitor.Pulse(_queue);
            }
            // Join is skipped when the action itself calls Dispose on the worker thread, which
            // would otherwise wait on itself.
            if (Thread.CurrentThread != _thread) _thread.Join();
        }
    }
}
