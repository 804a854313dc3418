/*
 * Maps objects to uint ids under a lock, so an id can cross threads or native code and later be
 * turned back into its object. Register hands out the next free nonzero id, Unregister drops it,
 * and TryGetInstance looks it up with a type check.
 */
using System.Collections.Generic;

namespace Rewired.Utils.Classes.Utility
{
    /// <summary>Hands out numeric ids for objects, so native callbacks can carry an id instead of a GC handle.</summary>
    public sealed class ObjectInstanceTracker
    {
        static readonly ObjectInstanceTracker _default = new ObjectInstanceTracker();

        readonly Dictionary<uint, object> _objects = new Dictionary<uint, object>();
        uint _lastId;

        public static ObjectInstanceTracker Default { get { return _default; } }

        public uint Register(object instance)
        {
            lock (_objects)
            {
                // Skips 0 and any id still registered, so after the counter wraps, an id that is
                // still live is never handed out again.
                do { _lastId++; } while (_lastId == 0 || _objects.ContainsKey(_lastId));
                _objects.Add(_lastId, instance);
                return _lastId;
            }
        }

        public void Unregister(uint id)
        {
            lock (_objects) _objects.Remove(id);
        }

        public bool TryGetInstance<T>(uint id, out T instance)
        {
            object o;
            lock (_objects)
            {
                // An id that holds an object of a different type fails just as a missing id does.
                if (_objects.TryGetValue(id, out o) && o is T)
                {
                    instance = (T)o;
                    return true;
                }
            }
            instance = default(T);
            return false;
        }
    }
}
