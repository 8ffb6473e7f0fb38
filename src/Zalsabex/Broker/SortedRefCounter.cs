/*
 * Reference-counts items the same way RefCounter does, while also keeping the distinct items in a
 * SortedSet so the smallest and largest referenced item can be read directly. An item is in the
 * set exactly while its count is above zero.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker {
    public class SortedRefCounter<T> where T : IComparable<T> {
        private readonly SortedSet<T> _values = new SortedSet<T>();
        private readonly Dictionary<T, int> _refcounts = new Dictionary<T, int>();
        public void Add(T i) {
            int rc;
            if (_refcounts.TryGetValue(i, out rc)) {
                _refcounts[i] = rc + 1;
            } else {
                _refcounts[i] = 1;
                // Only the first reference inserts into the set; later ones just raise the count.
                _values.Add(i);
            }
        }

        internal void Remove(T i)
        {
            int rc;
            if (_refcounts.TryGetValue(i, out rc))
            {
                if (rc == 1)
                {
                    _refcounts.Remove(i);
                    _values.Remove(i);
                }
                else
                    _refcounts[i] = rc - 1;
            }
            else
                throw new KeyNotFoundException("Failed to find key in refcounter");
        }

        public bool Contains(T i) {
            return _refcounts.ContainsKey(i);
        }

        /// <summary>
        /// SortedSet gives default(T) for Max and Min when it is empty, so check Count before
        /// relying on the result.
        /// </summary>
        internal T FindMax() {
            return _values.Max;
        }

        internal T FindMin() {
            return _values.Min;
        }

        public int Count { get { return _refcounts.Count; } }
    }
}
