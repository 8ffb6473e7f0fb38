using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Keeps the n values with the highest scores and enumerates them highest score first. Among
    /// equal scores the value added first comes first, and a value that only ties the lowest kept
    /// score does not displace it once n values are held.
    /// </summary>
    internal sealed class TopN<T> : IEnumerable<T>
    {
        private readonly int _n;
        private readonly List<KeyValuePair<double, T>> _items = new List<KeyValuePair<double, T>>();

        public TopN(int n)
        {
            _n = n;
        }

        public bool WouldAdd(double score)
        {
            return _items.Count < _n || (_n > 0 && score > _items[_items.Count - 1].Key);
        }

        public void Add(double score, T value)
        {
            if (!WouldAdd(score))
                return;
            // Inserted after every kept value whose score is at least this one.
            int lo = 0, hi = _items.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (_items[mid].Key >= score) lo = mid + 1; else hi = mid;
            }
            _items.Insert(lo, new KeyValuePair<double, T>(score, value));
            if (_items.Count > _n)
                _items.RemoveAt(_items.Count - 1);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var item in _items)
                yield return item.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
