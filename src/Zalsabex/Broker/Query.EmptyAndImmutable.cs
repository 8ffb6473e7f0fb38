/*
 * Provides two fixed Query implementations whose contents never change: one with no elements and
 * one holding a snapshot of a given sequence. Both accept event subscriptions but discard them,
 * since nothing is ever added or removed. Every index lookup reports NotFound through its
 * callback, called inline before the method returns, and the navigation character histogram is
 * always empty.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Base;

using Zalsabex.Broker;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker {
    public class EmptyQuery<ELEMENT> : Query<ELEMENT> {
        IEnumerator<ELEMENT> IEnumerable<ELEMENT>.GetEnumerator() { yield break; }
        IEnumerator IEnumerable.GetEnumerator() { yield break; }
        public int Count => 0;
        /// <summary>
        /// Any index throws, including 0, because Count is 0.
        /// </summary>
        public ELEMENT this[int index] => throw new IndexOutOfRangeException();

        /// <summary>
        /// The empty add and remove bodies drop handlers, so subscribers are never called and no
        /// reference to them is kept.
        /// </summary>
        public event Action<Query<ELEMENT>, ELEMENT> ElementAdded { add { } remove { } }
        public event Action<Query<ELEMENT>, ELEMENT> ElementRemoved { add { } remove { } }
        public event Action<Query<ELEMENT>>          Changed        { add { } remove { } }

        public void NumericIndexOf (int value,                           ResultCallback<int> cb_result) => cb_result (Status.NotFound);
        public void AlphaIndexOf   (string value, AlphaIndexOfMode mode, ResultCallback<int> cb_result) => cb_result (Status.NotFound);

        public void AlphaNavIndexOf   (IList<IList<char>> value, ResultCallback<int>                       cb_result) => cb_result (Status.NotFound);
        public void AlphaNavNextChars (IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> cb_result) => cb_result (System.Array.Empty<HistogramItem<char>>());

        public void Dispose() { }
    }

    public class ImmutableQuery<ELEMENT> : Query<ELEMENT> {
        /// <summary>
        /// Private list filled once by the constructor; later changes to the source sequence are
        /// not seen here.
        /// </summary>
        List<ELEMENT> _elements;
        IEnumerator<ELEMENT> IEnumerable<ELEMENT>.GetEnumerator() { foreach (var e in _elements) yield return e; }
        IEnumerator IEnumerable.GetEnumerator() { foreach (var e in _elements) yield return e; }
        public int Count => _elements.Count;
        /// <summary>
        /// An out-of-range index throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public ELEMENT this[int index] => _elements[index];

        public event Action<Query<ELEMENT>, ELEMENT> ElementAdded { add { } remove { } }
        public event Action<Query<ELEMENT>, ELEMENT> ElementRemoved { add { } remove { } }
        public event Action<Query<ELEMENT>>          Changed        { add { } remove { } }

        /// <summary>
        /// These lookups do not search _elements, so even a value that is present yields NotFound.
        /// </summary>
        public void NumericIndexOf (int value,                           ResultCallback<int> cb_result) => cb_result (Status.NotFound);
        public void AlphaIndexOf   (string value, AlphaIndexOfMode mode, ResultCallback<int> cb_result) => cb_result (Status.NotFound);

        public void AlphaNavIndexOf   (IList<IList<char>> value, ResultCallback<int>                       cb_result) => cb_result (Status.NotFound);
        public void AlphaNavNextChars (IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> cb_result) => cb_result (System.Array.Empty<HistogramItem<char>>());

        public ImmutableQuery(IEnumerable<ELEMENT> elements) {
            // ToList enumerates the source once, right now; a null argument throws
            // ArgumentNullException.
            _elements = elements.ToList();
        }

        public void Dispose() { }
    }
}
