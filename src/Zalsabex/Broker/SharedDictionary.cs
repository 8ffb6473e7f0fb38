/*
 * Wraps a plain Dictionary so it can be shared as a SharedObject. Every mutation calls
 * WriteBarrier before it touches the backing dictionary and raises Changed once afterwards. Every
 * read runs inside Read on the instance Read passes in, and enumerations, key lists and value
 * lists are materialised into new lists or arrays there, so callers never hold a live view of the
 * backing store. Copy gives each copy its own dictionary, and the non-generic IDictionary members
 * forward to the typed ones after casting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Dictionary shared across threads, the dictionary form of SharedList: writers go through
    /// WriteBarrier and every change raises Changed.
    /// </summary>
    public class SharedDictionary<K, V, THREAD> : SharedObject<SharedDictionary<K, V, THREAD>, THREAD>, DataDictionary<K, V>
    {
        /// <summary>
        /// Reached only inside Read lambdas or after WriteBarrier; Copy replaces it in each copy so
        /// copies do not share entries.
        /// </summary>
        private Dictionary<K, V> _backing = new Dictionary<K, V>();

        protected override SharedDictionary<K, V, THREAD> Copy()
        {
            var copy = (SharedDictionary<K, V, THREAD>)MemberwiseClone();
            // MemberwiseClone alone would leave the copy pointing at the same dictionary, so a
            // write to one would show in the other.
            copy._backing = new Dictionary<K, V>(_backing);
            return copy;
        }

        public bool IsLoading { get { return false; } }

        /// <summary>
        /// Clears and refills under one barrier, with a single Changed afterwards.
        /// </summary>
        public void Replace(IDictionary<K, V> items)
        {
            // Replace runs under a single barrier and ends with a single Changed, rather than one
            // per entry. A key repeated in items keeps its last value, and an empty items leaves
            // the dictionary empty.
            WriteBarrier();
            _backing.Clear();
            foreach (var kvp in items)
                _backing[kvp.Key] = kvp.Value;
            OnChanged();
        }

        public V this[K key]
        {
            // A missing key throws KeyNotFoundException from the backing dictionary; TryGetValue
            // is the non-throwing lookup.
            get { return Read(self => self._backing[key]); }
            set
            {
                WriteBarrier();
                _backing[key] = value;
                OnChanged();
            }
        }

        public void Add(K key, V value)
        {
            WriteBarrier();
            // Dictionary.Add throws ArgumentException on a duplicate key after WriteBarrier has
            // already run; in that case OnChanged is not reached.
            _backing.Add(key, value);
            OnChanged();
        }

        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(K key)
        {
            WriteBarrier();
            bool removed = _backing.Remove(key);
            // Changed fires only when an entry was actually removed, so removing a missing key is
            // silent.
            if (removed)
                OnChanged();
            return removed;
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            WriteBarrier();
            bool removed = ((ICollection<KeyValuePair<K, V>>)_backing).Remove(item);
            if (removed)
                OnChanged();
            return removed;
        }

        public void Clear()
        {
            WriteBarrier();
            _backing.Clear();
            OnChanged();
        }

        /// <summary>
        /// ToList makes a snapshot, so a later write does not alter a Keys or Values collection
        /// already handed out.
        /// </summary>
        public ICollection<K> Keys { get { return Read(self => self._backing.Keys.ToList()); } }
        public ICollection<V> Values { get { return Read(self => self._backing.Values.ToList()); } }
        public int Count { get { return Read(self => self._backing.Count); } }
        public bool IsReadOnly { get { return false; } }

        public bool ContainsKey(K key)
        {
            return Read(self => self._backing.ContainsKey(key));
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            return Read(self => ((ICollection<KeyValuePair<K, V>>)self._backing).Contains(item));
        }

        public bool TryGetValue(K key, out V value)
        {
            V outval = default(V);
            // An out parameter cannot be captured by a lambda, so the result goes through a local
            // and is copied out afterwards.
            bool found = Read(self => self._backing.TryGetValue(key, out outval));
            value = outval;
            return found;
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            Read(self => self._backing.ToArray()).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            // The enumerator walks a list copied inside Read, so writes made during enumeration do
            // not throw and are not seen.
            return Read(self => self._backing.ToList()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool IDictionary.IsFixedSize { get { return false; } }
        /// <summary>
        /// The casts throw InvalidCastException on keys or values of the wrong type.
        /// </summary>
        object IDictionary.this[object key] { get { return this[(K)key]; } set { this[(K)key] = (V)value; } }
        ICollection IDictionary.Keys { get { return Read(self => self._backing.Keys.ToList()); } }
        ICollection IDictionary.Values { get { return Read(self => self._backing.Values.ToList()); } }
        void IDictionary.Add(object key, object value) { Add((K)key, (V)value); }
        void IDictionary.Remove(object key) { Remove((K)key); }
        /// <summary>
        /// The type test makes a wrongly typed or null key return false instead of throwing.
        /// </summary>
        bool IDictionary.Contains(object key) { return key is K k && ContainsKey(k); }
        /// <summary>
        /// Read copies the entries into a new Dictionary, and that copy supplies the
        /// IDictionaryEnumerator.
        /// </summary>
        IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IDictionary)Read(self => new Dictionary<K, V>(self._backing))).GetEnumerator(); }
        object ICollection.SyncRoot { get { return this; } }
        bool ICollection.IsSynchronized { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)Read(self => self._backing.ToArray())).CopyTo(array, index); }

        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<DataDictionary<K, V>> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Static, so one Event object serves every instance of a given K, V and THREAD; the
        /// instance is passed to AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        static Event<Action<DataDictionary<K, V>>> ChangedEvent = new Event<Action<DataDictionary<K, V>>>();
    }
}
