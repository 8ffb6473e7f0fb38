/*
 * Keeps a read-only client-side copy of a remote list of histogram items over PerformerLite,
 * identified by a remoting context and an object id. Its contents change only through Populate,
 * which decodes a length-prefixed run of objects from a byte buffer and replaces the whole list.
 * Updates after the first one also raise the Changed event. Reads go through the Read helper of
 * the SharedObject base, and every mutating member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite_____Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite_____Proxy, RemotingThread>, IReferenceTypeProxy, DataList<HistogramItem<PerformerLite>>
    {
        /// <summary>
        /// The context and object id identify the remote list. Both are fixed at construction and
        /// are exposed only through the IReferenceTypeProxy members.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long _oid;

        /// <summary>
        /// The list starts empty, so reads before the first Populate see zero items. Populate swaps
        /// in a new list rather than editing this one.
        /// </summary>
        private List<HistogramItem<PerformerLite>> _backing = new List<HistogramItem<PerformerLite>>();

        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite_____Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite_____Proxy Copy()
        {
            var clone = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite_____Proxy) MemberwiseClone();
            _backing = new List<HistogramItem<PerformerLite>>(_backing);
            return clone;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // This is the length prefix: an xlen of 3 makes the loop decode the next three
            // objects, each call advancing pos. A negative length makes the List capacity
            // constructor throw.
            var xlen = RemotingUtils.ReadInteger(r, ref pos);
            var xvar = new List<HistogramItem<PerformerLite>>(xlen);

            for (var i = 0; i < xlen; i++)
            {
                var xelt = (HistogramItem<PerformerLite>) _cx.GetObject(r, ref pos);
                xvar.Add(xelt);
            }
            // The first population assigns the list directly, with no barrier and no event. Later
            // ones call WriteBarrier(false) before the swap and fire ChangedEvent only after the
            // new list is in place.
            if (initial) { _backing = xvar; }
            else
            {
                WriteBarrier(false);
                _backing = xvar;
                FireEvent(ChangedEvent, h => h(this));
            }
        }

        /// <summary>
        /// This proxy defines no event ids, so every notification throws.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            throw new MissingEventException("unknown event id: " + eid);
        }

        event DataSourceChangedDelegate IDataSource.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value);  }
        }

        public bool IsLoading { get { return false; } }

        /// <summary>
        /// Mutation is refused here, as in Add, Remove, Clear and the indexer setter. The contents
        /// change only through remote updates to Populate.
        /// </summary>
        public void Insert(int index, HistogramItem<PerformerLite> item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
        public void Add(HistogramItem<PerformerLite> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }
        public bool Remove(HistogramItem<PerformerLite> item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(HistogramItem<PerformerLite>[] array, int arrayIndex)
        {
            // The copy is taken from whatever list Read returns, so it reflects one whole snapshot
            // of the list.
            Read(self => self._backing).CopyTo(array, arrayIndex);
        }

        public int Count { 
            get { return Read(self => self._backing.Count); }
        }
        public bool IsReadOnly { get { return true; } }

        public int IndexOf(HistogramItem<PerformerLite> item)
        {
            return Read(self => self._backing.IndexOf(item));
        }



        public HistogramItem<PerformerLite> this[int index]
        {
            // An out-of-range index throws from the List indexer, unlike subscript_get.
            get { return Read(self => self._backing[index]); }
            set { throw new NotSupportedException(); }
        }

        public bool Contains(HistogramItem<PerformerLite> item)
        {
            return Read(self => self._backing.Contains(item));
        }

        public IEnumerator<HistogramItem<PerformerLite>> GetEnumerator()
        {
            return Read(self => self._backing).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Read(self => self._backing).GetEnumerator();
        }

        object System.IDataSource.this[int index]
        {
            get { return Read(self => self._backing)[index]; }
        }

        /// <summary>
        /// This is the same value as Count.
        /// </summary>
        public int property_count
        {
            get { return Count; }
        }

        /// <summary>
        /// This is bounds-checked access: for a two-item list, an idx of 2 or -1 returns null
        /// instead of throwing.
        /// </summary>
        public object subscript_get(int idx)
        {
            return Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite_____Proxy self) =>
                         (idx >= 0 && idx < self._backing.Count) ?
                            (self._backing[idx] as object) : null);
        }
        /// <summary>
        /// Changed handlers are added, removed and fired under this shared static key.
        /// </summary>
        static readonly Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
        }
}
