/*
 * Ranks items by one profile's normalized play count: each count keys a SortedSet ordered by the
 * caller's comparer, and those sets sit in a dictionary sorted from highest count down. Add and
 * Remove find the bucket from the item's current count, enumeration yields the highest counts
 * first, and IsInTopN walks the same order to rank an item.
 */
using Zalsabex.Broker.Api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    public interface ILibraryNormalizedPlayCount
    {
        int GetNormalizedPlayCount(Guid profileid);
        bool IsHidden { get; }
    }

    public class LibraryMostPlayed<T> : IEnumerable<T>
        where T : ILibraryNormalizedPlayCount
    {
        public LibraryMostPlayed(Guid profileid, bool includehidden, IComparer<T> comparer)
        {
            _comparer = comparer;
            _includehidden = includehidden;
            _profileid = profileid;
        }

        public void Add(T value)
        {
            if (!Accepts(value)) return;

            int np = value.GetNormalizedPlayCount(_profileid);
            SortedSet<T> set;
            // Buckets are created on demand; items the comparer calls equal are kept once.
            if (!_sets.TryGetValue(np, out set))
                set = _sets[np] = new SortedSet<T>(_comparer);
            set.Add(value);
        }

        public bool Accepts(T value)
        {
            return _includehidden || !value.IsHidden;
        }

        public void AddAll(IEnumerable<T> values)
        {
            foreach (T t in values)
            {
                Add(t);
            }
        }

        /// <summary>
        /// Counts the items ahead of node, meaning all items in higher buckets and then those
        /// before it in its own bucket, and fails once that count reaches n. Example with n=3 and
        /// buckets 10:[a,b], 7:[c,d]: for d, accum is 2 after bucket 10, then c makes it 3, so the
        /// result is false.
        /// </summary>
        internal bool IsInTopN(T node, int n)
        {
            int np = node.GetNormalizedPlayCount(_profileid);
            if (np == 0) return false;

            int accum = 0;
            foreach (KeyValuePair<int, SortedSet<T>> p in _sets)
            {
                int ip = p.Key;
                if (ip > np)
                {
                    SortedSet<T> s = p.Value;
                    accum += s.Count;
                    if (accum >= n) return false;
                }
                else if (ip == np)
                {
                    var s = p.Value;
                    // If the whole bucket fits below n, node's place within it doesn't matter.
                    if (accum + s.Count < n) return true;
                    foreach (var si in s)
                    {
                        if ((object)si == (object)node) return true;
                        accum++;
                        if (accum >= n) return false;
                    }
                }
                else if (ip < np)
                {
                    return true;
                }
            }

            return true;
        }

        internal bool IsNotInTopN(T node, int n) { return !IsInTopN(node, n); }

        /// <summary>
        /// The count must still match the one used at Add, since only that count's bucket is
        /// searched.
        /// </summary>
        public void Remove(T node)
        {
            int np = node.GetNormalizedPlayCount(_profileid);
            SortedSet<T> set;
            if (_sets.TryGetValue(np, out set))
                set.Remove(node);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (SortedSet<T> ts in _sets.Values)
            {
                foreach (T t in ts)
                {
                    yield return t;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (SortedSet<T> ts in _sets.Values)
            {
                foreach (T t in ts)
                {
                    yield return t;
                }
            }
        }



        private class DescendingIntComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                return y.CompareTo(x);
            }
        }
        private SortedDictionary<int, SortedSet<T>> _sets = new(new DescendingIntComparer());
        private Guid _profileid;
        private readonly IComparer<T> _comparer;
        private readonly bool _includehidden;
    }
}
