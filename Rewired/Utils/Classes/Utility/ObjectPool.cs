/*
 * Get and Return share one stack under a lock on that stack, so several threads can use one pool.
 * Return passes each non-null item to onReturn first, then keeps it only if there is room.
 */
using System;
using System.Collections.Generic;

namespace Rewired.Utils.Classes.Utility
{
    /// <summary>Keeps up to maxSize returned objects for reuse; Get makes a new one when none is kept.</summary>
    public sealed class ObjectPool<T> where T : class
    {
        readonly Stack<T> _free = new Stack<T>();
        readonly int _maxSize;
        readonly Func<T> _factory;
        readonly Action<T> _onReturn;

        public ObjectPool(int maxSize, Func<T> factory, Action<T> onReturn)
        {
            _maxSize = maxSize;
            _factory = factory;
            _onReturn = onReturn;
        }

        public T Get()
        {
            lock (_free)
            {
                if (_free.Count > 0) return _free.Pop();
            }
            // The factory runs outside the lock, so a slow constructor never holds up Return on
            // another thread.
            return _factory();
        }

        public void Return(T item)
        {
            if (item == null) return;
            if (_onReturn != null) _onReturn(item);
            lock (_free)
            {
                // When the stack is full, or maxSize is 0 or less, the item is dropped even though
                // onReturn has already run on it.
                if (_free.Count < _maxSize) _free.Push(item);
            }
        }
    }
}
