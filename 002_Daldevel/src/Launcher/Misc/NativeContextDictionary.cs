using System;
using System.Collections.Generic;

namespace Daldevel.Launcher.Misc
{
    /// <summary>
    /// Maps the native context handles to their sessions for the static callbacks, which native
    /// code may raise on any thread; every access takes the lock.
    /// </summary>
    public class NativeContextDictionary<T>
    {
        private readonly Dictionary<IntPtr, T> items = new Dictionary<IntPtr, T>();

        public void Add(IntPtr context, T value)
        {
            lock (items)
            {
                items.Add(context, value);
            }
        }

        public bool Remove(IntPtr context)
        {
            lock (items)
            {
                return items.Remove(context);
            }
        }

        public bool TryGetValue(IntPtr context, out T value)
        {
            lock (items)
            {
                return items.TryGetValue(context, out value);
            }
        }
    }
}
