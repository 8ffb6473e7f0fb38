/*
 * Returns an always-empty, read-only list that ignores every change. Add, Insert, RemoveAt, Clear
 * and CopyTo do nothing, lookups report absence and subscriptions to Changed are dropped. The
 * static Instance lets callers share one object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    public class EmptyDataList<T> : DataList<T>
    {
        public bool IsLoading => false;

        public static EmptyDataList<T> Instance = new EmptyDataList<T>();
        public EmptyDataList()
        {
        }

        public void Insert(int index, T item) { }
        public void RemoveAt(int index) { }
        public void Add(T item) { }
        public void Clear() { }
        public void CopyTo(T[] array, int arrayIndex) { }

        public bool Remove(T item)
        {
            return false;
        }

        public int IndexOf(T item)
        {
            return -1;
        }

        public T this[int index]
        {
            // Any index is out of range on an empty list. Setting a value throws a different
            // exception because the list is read-only.
            get { throw new ArgumentOutOfRangeException(); }
            set { throw new InvalidOperationException(); }
        }

        public bool Contains(T item)
        {
            return false;
        }

        public int Count { get { return 0; } }

        public bool IsReadOnly { get { return true; } }

        public IEnumerator<T> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield break;
        }

        public event DataSourceChangedDelegate Changed { add { } remove { } }
        /// <summary>
        /// Unlike the typed indexer, this untyped one returns null instead of throwing.
        /// </summary>
        object IDataSource.this[int index] { get { return null; } }

        public int property_count => 0;
        public object subscript_get(int idx)
        {
            return null;
        }
    }
}
