/*
 * Wraps a List<T> so that every call that changes the contents raises Changed with the source
 * itself, and the event carries no detail of what changed, so a binding has to re-read the list.
 * Reads go straight to the inner list. The binding-facing members (the object indexer,
 * property_count, subscript_get and constmethod_index_of) expose the same items by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuameRio
{
    /// <summary>
    /// A list of items for the UI's bindings: every change fires Changed with this list.
    /// </summary>
    public class ListDataSource<T> : IList<T>, IReadOnlyList<T>, IDataSource
    {
        /// <summary>
        /// Owned by this instance. The constructor that takes items copies them into a new list, so
        /// later changes to the passed collection are not seen here.
        /// </summary>
        readonly List<T> _items;

        public ListDataSource() { _items = new List<T>(); }
        public ListDataSource(IEnumerable<T> items) { _items = new List<T>(items); }

        public event DataSourceChangedDelegate Changed;

        /// <summary>
        /// Changed carries only the sender, and the null-conditional call makes raising it with no
        /// subscribers a no-op.
        /// </summary>
        protected void OnChanged()
        {
            Changed?.Invoke(this);
        }

        public int Count { get { return _items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get { return _items[index]; }
            // Fires Changed even when the assigned value equals the old one.
            set { _items[index] = value; OnChanged(); }
        }

        object IDataSource.this[int index] { get { return _items[index]; } }

        public int property_count { get { return _items.Count; } }

        /// <summary>
        /// Indexed read for bindings: an index out of range gives null.
        /// </summary>
        public object subscript_get(int idx)
        {
            // Unlike the indexers, which throw for a bad index, this returns null for a negative
            // index or one at or past Count.
            if (idx < 0 || idx >= _items.Count) return null;
            return _items[idx];
        }

        public int constmethod_index_of(T item) { return _items.IndexOf(item); }

        public void Add(T item) { _items.Add(item); OnChanged(); }
        public void AddRange(IEnumerable<T> items) { _items.AddRange(items); OnChanged(); }
        public void Insert(int index, T item) { _items.Insert(index, item); OnChanged(); }
        public void InsertRange(int index, IEnumerable<T> items) { _items.InsertRange(index, items); OnChanged(); }

        public bool Remove(T item)
        {
            // Changed fires only when an item was actually found and removed.
            if (!_items.Remove(item)) return false;
            OnChanged();
            return true;
        }

        public void RemoveAt(int index) { _items.RemoveAt(index); OnChanged(); }
        public void RemoveRange(int index, int count) { _items.RemoveRange(index, count); OnChanged(); }
        /// <summary>
        /// No event when the predicate matched nothing; the count of removed items is returned
        /// either way.
        /// </summary>
        public int RemoveAll(Predicate<T> match) { int n = _items.RemoveAll(match); if (n != 0) OnChanged(); return n; }
        /// <summary>
        /// Fires Changed even when the list was already empty.
        /// </summary>
        public void Clear() { _items.Clear(); OnChanged(); }

        /// <summary>
        /// Replaces the whole contents with one Changed.
        /// </summary>
        public void Replace(IEnumerable<T> items)
        {
            _items.Clear();
            // A null argument leaves the list empty.
            if (items != null) _items.AddRange(items);
            OnChanged();
        }

        /// <summary>
        /// Both Sort overloads fire Changed even when the order did not change.
        /// </summary>
        public void Sort(Comparison<T> comparison) { _items.Sort(comparison); OnChanged(); }
        public void Sort(IComparer<T> comparer) { _items.Sort(comparer); OnChanged(); }

        public int IndexOf(T item) { return _items.IndexOf(item); }
        public bool Contains(T item) { return _items.Contains(item); }
        /// <summary>Whether other holds the same items in the same order; null counts as empty.</summary>
        public bool DataSequenceEqual(IEnumerable<T> other) { return System.Linq.Enumerable.SequenceEqual(_items, other ?? System.Array.Empty<T>()); }
        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
        public T[] ToArray() { return _items.ToArray(); }

        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }
}
