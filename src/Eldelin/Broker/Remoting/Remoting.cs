/*
 * Two read-only list proxies, one holding FeaturedLabel items and one holding FeaturedStyleDecade
 * items, each tied to a remoting context and an object id. Populate decodes an item count and that
 * many objects from a byte buffer, then swaps the whole list in at once. Unless it is the initial
 * fill, it calls WriteBarrier first and then raises the class's static Changed event. Public reads
 * of _backing go through Read, which hands its lambda an instance to read from, and every
 * list-interface mutator throws NotSupportedException. Apart from the item type, the two classes
 * hold the same code.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Concurrency;
using Api = Eldelin.Broker.Api;
using Remoting = Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Remoting
{
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy :
        SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy,RemotingThread>,
		IReferenceTypeProxy,
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedLabel>
    {
        /// <summary>
        /// Context used by Populate to decode each element, and exposed through
        /// IReferenceTypeProxy.Context.
        /// </summary>
        readonly IRemotingContext _cx;
        readonly long _oid;
		/// <summary>
		/// Starts empty, so Count is 0 until Populate runs. Populate replaces this list with a new
		/// one and never edits it in place.
		/// </summary>
		private List<Zalsabex.Broker.Api.FeaturedLabel> _backing = new List<Zalsabex.Broker.Api.FeaturedLabel>();

        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy(
            IRemotingContext cx, long oid)
        {
            this._cx = cx;
            this._oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy Copy()
        {
            // MemberwiseClone makes the copy share _cx, _oid and the current list reference with
            // this instance.
            var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy)this.MemberwiseClone();
		    this._backing = new List<Zalsabex.Broker.Api.FeaturedLabel>(this._backing);
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get { return this._cx; }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get { return this._oid; }
        }

        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // The count comes first in the buffer and pos advances past it. A count of 0 gives an
            // empty list, and a negative count makes the List constructor throw before _backing is
            // touched.
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var v1 = new List<Zalsabex.Broker.Api.FeaturedLabel>(count);
            for (int i1 = 0; i1 < count; i1++)
            {
                // Each GetObject call advances pos past one element, so a count of 3 consumes
                // three encoded objects in order. An element of another type fails this cast with
                // InvalidCastException.
                var v2 = (Zalsabex.Broker.Api.FeaturedLabel)this._cx.GetObject(r, ref pos);
                v1.Add(v2);
            }
            // The whole list is built before this point, so a decode failure leaves the previous
            // list in place. The initial fill skips both the barrier and the event.
            if (initial)
            {
                this._backing = v1;
                return;
            }
            // WriteBarrier is called before the list reference changes, and handlers are only
            // notified after the new list is in place.
            this.WriteBarrier(false);
            this._backing = v1;
            FireEvent(ChangedEvent, h => h(this));
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            // No event ids are handled, so every id is rejected.
            throw new MissingEventException(@"unknown event id: " + eid);
        }

        /// <summary>
        /// Static, so one handler list serves every instance of this class, and FireEvent passes
        /// the changed instance to each handler.
        /// </summary>
        private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

		public bool IsLoading {
			get {
				return false;
			}
		}

        /// <summary>
        /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all reject changes, which
        /// matches IsReadOnly returning true.
        /// </summary>
        public void Insert(int index, Zalsabex.Broker.Api.FeaturedLabel item)
		{
			throw new NotSupportedException();
		}

        public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

        public void Add(Zalsabex.Broker.Api.FeaturedLabel item)
		{
			throw new NotSupportedException();
		}

        public void Clear()
		{
			throw new NotSupportedException();
		}

        public bool Remove(Zalsabex.Broker.Api.FeaturedLabel item)
		{
			throw new NotSupportedException();
		}

        public void CopyTo(Zalsabex.Broker.Api.FeaturedLabel[] array, int arrayIndex)
		{
			// The list reference is taken through Read, but the copy into the caller's array
			// happens after Read returns.
			this.Read(self => self._backing).CopyTo(array,arrayIndex);
		}

        public int Count
        {
			get {
				return this.Read(self => self._backing.Count);
			}
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int IndexOf(Zalsabex.Broker.Api.FeaturedLabel item)
		{
			return this.Read(self => self._backing.IndexOf(item));
		}

        public Zalsabex.Broker.Api.FeaturedLabel this[int index]
        {
			get {
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the list,
				// unlike subscript_get.
				return this.Read(self => self._backing[index]);
			}
			set {
				throw new NotSupportedException();
			}
        }

        public bool Contains(Zalsabex.Broker.Api.FeaturedLabel item)
		{
			return this.Read(self => self._backing.Contains(item));
		}

        public IEnumerator<Zalsabex.Broker.Api.FeaturedLabel> GetEnumerator()
		{
			// The enumerator walks whichever list was current when Read returned. A later Populate
			// assigns a new list rather than changing this one.
			return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy self) => self._backing).GetEnumerator();	
		}

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy self) => self._backing).GetEnumerator();	
		}

        event DataSourceChangedDelegate System.IDataSource.Changed
        {
            // Handlers go into the static ChangedEvent, so they fire for updates on any instance
            // of this class.
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        object System.IDataSource.this[int index]
		{
			get {
				// The index is applied after Read returns, to the list reference it handed back.
				return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy self) => self._backing)[index];
			}
		}
		
		public int property_count
        {
            // Same value as Count, read through the same Read call.
            get { return Count; }
        }

        public object subscript_get(int idx)
        {
            return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabel___Proxy self) => 
				{
					// Out-of-range indexes give null instead of throwing. With two items, idx 2
					// and idx -1 both return null, while idx 1 returns the second item.
					if (idx < 0 || idx >= self._backing.Count)
						return null;
					else
						return self._backing[idx];
				});
        }
    }

    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy :
        SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy,RemotingThread>,
		IReferenceTypeProxy,
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedStyleDecade>
    {
        /// <summary>
        /// The fields and members below mirror the FeaturedLabel proxy, with FeaturedStyleDecade as
        /// the element type.
        /// </summary>
        readonly IRemotingContext _cx;
        readonly long _oid;
		private List<Zalsabex.Broker.Api.FeaturedStyleDecade> _backing = new List<Zalsabex.Broker.Api.FeaturedStyleDecade>();

        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy(
            IRemotingContext cx, long oid)
        {
            this._cx = cx;
            this._oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy Copy()
        {
            var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy)this.MemberwiseClone();
		    this._backing = new List<Zalsabex.Broker.Api.FeaturedStyleDecade>(this._backing);
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get { return this._cx; }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get { return this._oid; }
        }

        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // The layout is the same as above: an integer count, then that many encoded objects
            // read through the context.
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var v1 = new List<Zalsabex.Broker.Api.FeaturedStyleDecade>(count);
            for (int i1 = 0; i1 < count; i1++)
            {
                var v2 = (Zalsabex.Broker.Api.FeaturedStyleDecade)this._cx.GetObject(r, ref pos);
                v1.Add(v2);
            }
            // As above, the initial fill only stores the list, while later fills call the barrier
            // and then raise the static ChangedEvent.
            if (initial)
            {
                this._backing = v1;
                return;
            }
            this.WriteBarrier(false);
            this._backing = v1;
            FireEvent(ChangedEvent, h => h(this));
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            // No event ids are handled here either.
            throw new MissingEventException(@"unknown event id: " + eid);
        }

        private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

		public bool IsLoading {
			get {
				return false;
			}
		}

        public void Insert(int index, Zalsabex.Broker.Api.FeaturedStyleDecade item)
		{
			throw new NotSupportedException();
		}

        public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

        public void Add(Zalsabex.Broker.Api.FeaturedStyleDecade item)
		{
			throw new NotSupportedException();
		}

        public void Clear()
		{
			throw new NotSupportedException();
		}

        public bool Remove(Zalsabex.Broker.Api.FeaturedStyleDecade item)
		{
			throw new NotSupportedException();
		}

        public void CopyTo(Zalsabex.Broker.Api.FeaturedStyleDecade[] array, int arrayIndex)
		{
			// Only the list reference is taken under Read; the array copy runs afterwards.
			this.Read(self => self._backing).CopyTo(array,arrayIndex);
		}

        public int Count
        {
			get {
				return this.Read(self => self._backing.Count);
			}
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int IndexOf(Zalsabex.Broker.Api.FeaturedStyleDecade item)
		{
			return this.Read(self => self._backing.IndexOf(item));
		}

        public Zalsabex.Broker.Api.FeaturedStyleDecade this[int index]
        {
			get {
				// Throws ArgumentOutOfRangeException for indexes outside 0..Count-1.
				return this.Read(self => self._backing[index]);
			}
			set {
				throw new NotSupportedException();
			}
        }

        public bool Contains(Zalsabex.Broker.Api.FeaturedStyleDecade item)
		{
			return this.Read(self => self._backing.Contains(item));
		}

        public IEnumerator<Zalsabex.Broker.Api.FeaturedStyleDecade> GetEnumerator()
		{
			// Enumerates the list instance current at the time of the call.
			return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy self) => self._backing).GetEnumerator();	
		}

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy self) => self._backing).GetEnumerator();	
		}

        event DataSourceChangedDelegate System.IDataSource.Changed
        {
            // Handlers are shared by all instances through the static ChangedEvent.
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        object System.IDataSource.this[int index]
		{
			get {
				return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy self) => self._backing)[index];
			}
		}
		
		public int property_count
        {
            get { return Count; }
        }

        public object subscript_get(int idx)
        {
            return this.Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyleDecade___Proxy self) => 
				{
					// Returns null for an index below 0 or at or past Count; otherwise it returns
					// the element.
					if (idx < 0 || idx >= self._backing.Count)
						return null;
					else
						return self._backing[idx];
				});
        }
    }
}
