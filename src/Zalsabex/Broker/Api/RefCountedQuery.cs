/*
 * Shares one Query among several holders through a reference count. The count starts at 1, each
 * Reference adds one and each Dispose takes one away; the wrapped query is disposed when the count
 * reaches zero. Reads, events and index searches are handed straight to the wrapped query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Api
{
    public class RefCountedQuery<T> : Query<T>, IEnumerable<T>, IReadOnlyList<T>, IReadOnlyCollection<T>, IDisposable
    {
        readonly Query<T> _query;
        int _refcount;

        public static RefCountedQuery<T> Create(Query<T> query)
        {
            return new RefCountedQuery<T>(query);
        }

        public RefCountedQuery(Query<T> query)
        {
            _query = query;
            _refcount = 1;
        }

        public int Count => _query.Count;

        public T this[int index]
        {
            get
            {
                return _query[index];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_query).GetEnumerator();
        }

        /// <summary>
        /// Handlers are attached to the wrapped query itself, so events arrive with the wrapped
        /// query as sender rather than this object.
        /// </summary>
        public event Action<Query<T>, T> ElementAdded { add { _query.ElementAdded += value; } remove { _query.ElementAdded -= value; } }
        public event Action<Query<T>, T> ElementRemoved { add { _query.ElementRemoved += value; } remove { _query.ElementRemoved -= value; } }
        public event Action<Query<T>> Changed { add { _query.Changed += value; } remove { _query.Changed -= value; } }

        public void Reference()
        {
            _refcount++;
        }

        public void NumericIndexOf(int value, ResultCallback<int> index)
        {
            _query.NumericIndexOf(value, index);
        }

        public void AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index)
        {
            _query.AlphaIndexOf(value, mode, index);
        }

        public void AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> index)
        {
            _query.AlphaNavIndexOf(prefix, index);
        }

        public void AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> cb_result)
        {
            _query.AlphaNavNextChars(prefix, cb_result);
        }

        public void Dispose()
        {
            // For example, Create sets 1, Reference makes 2, and the second Dispose brings it to 0
            // and disposes the query. A further Dispose takes the count to -1 and does not dispose
            // again.
            _refcount--;
            if (_refcount == 0)
                _query.Dispose();
        }
    }
}
