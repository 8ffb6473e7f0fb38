/*
 * Keeps a reference count per item: Add increments it, and Remove decrements it and deletes the
 * key when the count reaches zero, so Contains and Count reflect only items that are currently
 * referenced.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker
{
    public class RefCounter<T>
    {
        public void Add(T i)
        {
            int rc;
            if (_refcounts.TryGetValue(i, out rc))
                _refcounts[i] = rc + 1;
            else
                _refcounts[i] = 1;
        }

        readonly Dictionary<T, int> _refcounts = new Dictionary<T, int>();

        /// <summary>
        /// Removing an item that has no count throws KeyNotFoundException instead of going
        /// negative, so each Remove must pair with an earlier Add.
        /// </summary>
        internal void Remove(T i)
        {
            int rc;
            if (_refcounts.TryGetValue(i, out rc))
            {
                if (rc == 1)
                    _refcounts.Remove(i);
                else
                    _refcounts[i] = rc - 1;
            }
            else
                throw new KeyNotFoundException("Failed to find key in refcounter");
        }

        /// <summary>
        /// Hands out the inner dictionary itself, so callers see later changes.
        /// </summary>
        public IEnumerable<KeyValuePair<T, int>> RefCounts { get { return _refcounts; } }

        /// <summary>
        /// Returns the ref count of the object.  If the object does not exist, the ref count is 0.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public int Get(T t)
        {
            int rc;
            if (_refcounts.TryGetValue(t, out rc))
                return rc;
            else
                return 0;
        }

        public bool Contains(T i)
        {
            return _refcounts.ContainsKey(i);
        }

        public int Count { get { return _refcounts.Count; } }

        /// <summary>
        /// Copies only the distinct keys, not their counts; the array needs Count free slots
        /// starting at p.
        /// </summary>
        internal void CopyTo(T[] arr, int p)
        {
            _refcounts.Keys.CopyTo(arr, p);
        }
    }
}
