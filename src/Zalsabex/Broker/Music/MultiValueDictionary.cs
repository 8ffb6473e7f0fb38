using System.Collections.Generic;
using PetitSearch;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Several values under one key, as the library keeps its performer and work mappings and
    /// dependants. Count is the number of values.
    /// </summary>
    internal sealed class MultiValueDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> _values = new Dictionary<TKey, List<TValue>>();
        private int _count;

        public int Count => _count;

        public void Add(TKey key, TValue value)
        {
            if (!_values.TryGetValue(key, out var list))
                _values[key] = list = new List<TValue>();
            list.Add(value);
            _count++;
        }

        public bool Remove(TKey key, TValue value)
        {
            if (!_values.TryGetValue(key, out var list) || !list.Remove(value))
                return false;
            if (list.Count == 0)
                _values.Remove(key);
            _count--;
            return true;
        }

        /// <summary>The values under key, none when it holds none.</summary>
        public IEnumerable<TValue> GetValues(TKey key)
        {
            return _values.TryGetValue(key, out var list) ? list : (IEnumerable<TValue>)System.Array.Empty<TValue>();
        }

        /// <summary>One list of values per key, as the library walks all its mappings.</summary>
        public IEnumerator<IReadOnlyList<TValue>> GetEnumerator()
        {
            foreach (var list in _values.Values)
                yield return list;
        }

        public void Clear()
        {
            _values.Clear();
            _count = 0;
        }

        public void TrimExcessIfNeeded()
        {
            _values.TrimExcessIfNeeded();
        }
    }
}
