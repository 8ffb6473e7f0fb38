/*
 * Wraps a Dictionary so each value carries the local time it was last written, and treats it as
 * present only while it is younger than the decay span given to the constructor. Lookups, Count,
 * Values, CopyTo and enumeration all filter through UpdatedWithin, so an expired entry behaves as
 * missing without being deleted. It stays in the inner dictionary until Remove, Clear, the indexer
 * setter or Add on the same key drops or replaces it. Keys is the one member that returns the
 * inner keys unfiltered.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Broker
{
    public class DecayDictionary<K, V> : IDictionary<K, V>
    {
        private struct _ComposeTime<T>
        {
            public T Value;
            public DateTime LastUpdated;

            /// <summary>
            /// Strict comparison against DateTime.Now: with a five-minute span, an entry written at
            /// 10:00 is live at 10:04:59 and expired from 10:05:00 on.
            /// </summary>
            public bool UpdatedWithin(TimeSpan decaytime)
            {
                return (DateTime.Now - LastUpdated) < decaytime;
            }
        }

        private TimeSpan _decaytime;
        private Dictionary<K, _ComposeTime<V>> _dict = new Dictionary<K, _ComposeTime<V>>();
        public DecayDictionary(TimeSpan decaytime)
        {
            _decaytime = decaytime;
        }

        public void Add(K key, V value)
        {
            // Add throws on a duplicate live key; an expired entry under the same key is
            // replaced. The indexer setter always overwrites.
            if (!ContainsKey(key))
                _dict.Remove(key);
            _dict.Add(key, new _ComposeTime<V>
            {
                Value = value,
                LastUpdated = DateTime.Now,
            });
        }

        /// <summary>
        /// Goes through TryGetValue, so an expired key reports false even though it is still
        /// stored.
        /// </summary>
        public bool ContainsKey(K key)
        {
            V val;
            return TryGetValue(key, out val);
        }

        public ICollection<K> Keys
        {
            get
            {
                return _dict.Keys;
            }
        }

        /// <summary>
        /// Drops the stored entry whether it is live or expired, but returns true only if it was
        /// still live, so removing an expired key looks the same as removing nothing.
        /// </summary>
        public bool Remove(K key)
        {
            _ComposeTime<V> dedt;
            if (_dict.TryGetValue(key, out dedt))
            {
                _dict.Remove(key);
                return dedt.UpdatedWithin(_decaytime);
            }
            else
                return false;
        }

        public bool TryGetValue(K key, out V value)
        {
            _ComposeTime<V> dedt;
            if (_dict.TryGetValue(key, out dedt))
            {
                if (dedt.UpdatedWithin(_decaytime))
                {
                    value = dedt.Value;
                    return true;
                }
            }

            value = default(V);
            return false;
        }

        public ICollection<V> Values
        {
            get 
            {
                var rv = new List<V>();
                foreach (var kvp in _dict.Values)
                    if (kvp.UpdatedWithin(_decaytime))
                        rv.Add(kvp.Value);

                return rv;
            }
        }

        public V this[K key]
        {
            get
            {
                _ComposeTime<V> dedt;
                if (_dict.TryGetValue(key, out dedt))
                    if (dedt.UpdatedWithin(_decaytime))
                        return dedt.Value;

                throw new KeyNotFoundException();
            }
            set
            {
                // Overwrites any entry, live or expired, and restarts its decay clock.
                _dict[key] = new _ComposeTime<V>
                {
                    LastUpdated = DateTime.Now,
                    Value = value,
                };
            }
        }

        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _dict.Clear();
        }

        /// <summary>
        /// Checks only whether the key is live; the pair's value is not compared.
        /// </summary>
        public bool Contains(KeyValuePair<K, V> item)
        {
            return ContainsKey(item.Key);
        }

        /// <summary>
        /// Writes only live entries, packed together from arrayIndex on, so the array needs room
        /// for Count items, which may be fewer than the inner dictionary holds.
        /// </summary>
        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            int i = 0;
            foreach (var kvp in _dict)
                if (kvp.Value.UpdatedWithin(_decaytime))
                    array[i++ + arrayIndex] = new KeyValuePair<K,V>(kvp.Key, kvp.Value.Value);
        }

        /// <summary>
        /// This count skips expired values while counting.
        /// </summary>
        public int Count
        {
            // Walks every stored entry, so the cost grows with expired entries that have not yet
            // been dropped.
            get 
            {
                int count = 0;
                foreach (var kvp in _dict)
                    if (kvp.Value.UpdatedWithin(_decaytime))
                        count++;
                return count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            return Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (var kvp in _dict)
                if (kvp.Value.UpdatedWithin(_decaytime))
                    yield return new KeyValuePair<K,V>(kvp.Key, kvp.Value.Value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var kvp in _dict)
                if (kvp.Value.UpdatedWithin(_decaytime))
                    yield return new DictionaryEntry(kvp.Key, kvp.Value.Value);
        }
    }
}
