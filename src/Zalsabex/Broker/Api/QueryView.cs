/*
 * Shows a Query of one element type as a Query of another. Elements are converted lazily through a
 * callback, and each result is cached by reference identity, so the same source object always maps
 * to the same converted object. Add, remove and change events from the wrapped query are passed on
 * with converted elements. ReleaseView unhooks those handlers and drops the cache. After that,
 * events stop and lookups return default values. Index searches and Dispose go straight to the
 * wrapped query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Api
{
    public class QueryView<FROM_TYPE, TO_TYPE> : Query<TO_TYPE>, IEnumerable<TO_TYPE>, IReadOnlyList<TO_TYPE>, IReadOnlyCollection<TO_TYPE>, IDisposable
    {
        public static QueryView<FROM_TYPE, TO_TYPE> Create(Query<FROM_TYPE> query, Func<FROM_TYPE, TO_TYPE> new_element_cb)
        {
            return new QueryView<FROM_TYPE, TO_TYPE>(query, new_element_cb);
        }

        public QueryView(Query<FROM_TYPE> query, Func<FROM_TYPE, TO_TYPE> new_element_cb, QueryView<FROM_TYPE, TO_TYPE> old = null)
        {
            // A reference-equality comparer makes the cache key on object identity, so two equal
            // but distinct source elements get separate converted elements.
            _data_to_element = new Dictionary<FROM_TYPE, TO_TYPE>(new ReferenceEqualityComparer<FROM_TYPE>());

            if (query == null)
                throw new InvalidOperationException();

            _query = query;
            _new_element_cb = new_element_cb;
            _query.ElementAdded += ev_elementadded;
            _query.ElementRemoved += ev_elementremoved;
            _query.Changed += ev_changed;

            // The new view takes the old view's dictionary object itself, so both views then share
            // one cache and its existing converted elements.
            if (old != null)
            {
                if (old._data_to_element == null)
                    throw new InvalidOperationException("QueryView: CopySelectionState source has already been released");

                _data_to_element = old._data_to_element;
            }
        }

        private void ev_elementadded(Query<FROM_TYPE> query, FROM_TYPE data)
        {
            if (_data_to_element == null)
                return;

            var view = ElementAdded;
            if (view != null)
                view(this, _GetElement(data));
        }

        private void ev_elementremoved(Query<FROM_TYPE> query, FROM_TYPE data)
        {
            Dictionary<FROM_TYPE, TO_TYPE> d = _data_to_element;
            if (d == null)
                return;

            // The element is resolved before it is taken out of the cache, so handlers get the
            // same converted object they saw before. If it was never converted, one is made here
            // just for the event and then dropped.
            var view = ElementRemoved;
            if (view != null)
                view(this, _GetElement(data));

            d.Remove(data);
        }

        private void ev_changed(Query<FROM_TYPE> query)
        {
            if (_data_to_element == null)
                return;

            var view = Changed;
            if (view != null)
                view(this);
        }

        public int Count => _query.Count;

        public TO_TYPE this[int index]
        {
            get
            {
                // Checks against the wrapped query's Count, so an index outside 0 to Count-1
                // throws before the wrapped query is asked.
                if (index >= this.Count || index < 0)
                    throw new IndexOutOfRangeException();

                return _GetElement(_query[index]);
            }
        }

        public IEnumerator<TO_TYPE> GetEnumerator()
        {
            foreach (var element in _query)
                yield return _GetElement(element);
        }

        TO_TYPE _GetElement(FROM_TYPE data)
        {
            // Reads the field once into a local, so a ReleaseView during this call cannot null the
            // dictionary between the check and its use.
            Dictionary<FROM_TYPE, TO_TYPE> d = _data_to_element;
            if (d == null)
                return default(TO_TYPE);

            TO_TYPE o;
            if (d.TryGetValue(data, out o))
                return o;

            TO_TYPE new_element = _new_element_cb(data);
            d[data] = new_element;
            return new_element;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var element in _query)
                yield return _GetElement(element);
        }

        public event Action<Query<TO_TYPE>, TO_TYPE> ElementAdded;
        public event Action<Query<TO_TYPE>, TO_TYPE> ElementRemoved;
        public event Action<Query<TO_TYPE>> Changed;

        public void NumericIndexOf(int value, ResultCallback<int> index)
        {
            _query.NumericIndexOf(value, index);
        }

        public void AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index)
        {
            _query.AlphaIndexOf(value, mode, index);
        }

        public void AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> cb_result)
        {
            _query.AlphaNavNextChars(prefix, cb_result);
        }

        public void AlphaNavIndexOf(IList<IList<char>> value, ResultCallback<int> index)
        {
            _query.AlphaNavIndexOf(value, index);
        }

        /// <summary>
        /// Disposes the wrapped query only; it neither unhooks the handlers nor clears the cache,
        /// which ReleaseView does.
        /// </summary>
        public void Dispose()
        {
            _query.Dispose();
        }

        public void ReleaseView()
        {
            _query.ElementAdded -= ev_elementadded;
            _query.ElementRemoved -= ev_elementremoved;
            _query.Changed -= ev_changed;
            _data_to_element = null;
        }

        /// <summary>
        /// Does nothing unless the wrapped query implements IConnectionScopedShared.
        /// </summary>
        public void ReleaseAllForOwner(object owner)
        {
            (_query as IConnectionScopedShared)?.ReleaseAllForOwner(owner);
        }

        readonly Func<FROM_TYPE, TO_TYPE> _new_element_cb;
        readonly Query<FROM_TYPE> _query;

        // Invariant:
        // * Once _data_to_element == null, it should remain null forever more
        //   (make sure your event handlers are correct in their null pointer checks)
        Dictionary<FROM_TYPE, TO_TYPE> _data_to_element;

        /// <summary>
        /// Returns the cached TO_TYPE representations of FROM_TYPE elements represented in this Query,
        /// without triggering creation of TO_TYPEs for others (As opposed to using the Query interface, which
        /// will lazily construct the TO_Type representations as needed).
        /// </summary>
        public IEnumerable<TO_TYPE> GetResolvedItems()
        {
            // Walks the wrapped query in order but yields only elements already in the cache, so
            // no new conversions are made.
            var map = _data_to_element;
            if (map == null)
            {
                yield break;
            }

            foreach (var item in _query)
            {
                if (map.TryGetValue(item, out var resolved))
                {
                    yield return resolved;
                }
            }
        }

        /// <summary>
        /// Returns the values of _data_to_element without any particular order.
        /// </summary>
        public IEnumerable<TO_TYPE> GetResolvedItemsUnordered()
        {
            var map = _data_to_element;
            if (map == null)
            {
                yield break;
            }

            // Yields in the dictionary's own order, which may differ from the query order and may
            // include elements the query no longer contains.
            foreach (TO_TYPE elem in map.Values)
            {
                yield return elem;
            }
        }
    }
}
