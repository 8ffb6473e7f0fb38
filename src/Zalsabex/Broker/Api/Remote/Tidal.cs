/*
 * Two read-only list proxies that mirror remote lists, one holding TidalStreamFormat values and
 * one holding QobuzStreamFormat values, each tied to a remoting context and an object id. Populate
 * decodes a count and then that many integers from a byte buffer, builds a new list and swaps it
 * in. On a later, non-initial update it also calls WriteBarrier first and raises the Changed event
 * afterwards. Every read goes through the base SharedObject's Read with a lambda over the current
 * list, and every mutating IList member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

#pragma warning disable 414

namespace Zalsabex.Broker.Api.Remote
{
    ///<summary>internal</summary>
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<TidalStreamFormat>, IList<TidalStreamFormat>, ICollection<TidalStreamFormat>, IEnumerable<TidalStreamFormat>, IEnumerable, IDataSource
	{
		/// <summary>
		/// Only the context and object id are stored here; the list stays empty until Populate
		/// fills it.
		/// </summary>
		internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy(IRemotingContext cx, long oid)
		{
			this._cx = cx;
			this._oid = oid;
			
		}
		
		protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy Copy()
		{
			Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy that = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy) this.MemberwiseClone();
			this._backing = new List< TidalStreamFormat >(this._backing);
			return that;
		}
		
		IRemotingContext IReferenceTypeProxy.Context { get {
			return this._cx;
		} }long IReferenceTypeProxy.ObjectId { get {
			return this._oid;
		} }
		
		/// <summary>
		/// Items are built into a local list first, so readers see either the old list or the
		/// complete new one, never a half-filled one. The props argument is not read here.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// The first integer is the item count. Each read advances pos, so the caller's
			// position ends just past the last item.
			int count = RemotingUtils.ReadInteger(r, ref pos);
			var _backing = new List< TidalStreamFormat >(count);
			for (int i = 0; i < count; i++)
			{
				// Each item is sent as a plain integer and cast straight to the item type. For
				// example, a count of 2 followed by 5 and 7 yields a two-item list, with pos moved
				// past three integers.
				TidalStreamFormat a2 =(TidalStreamFormat) RemotingUtils.ReadInteger(r, ref pos);
				_backing.Add(a2);
			}
			// The first fill swaps the list in without a write barrier and raises no event.
			if (initial)
			{
				this._backing = _backing;
			}
			else
			{
				// WriteBarrier(false) runs before the reference is replaced, and the event fires
				// only after the swap, so handlers that read the proxy get the new contents.
				WriteBarrier(false);
				this._backing = _backing;
				FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
			}
		}
		
		/// <summary>
		/// This list defines no remote events, so any event id it receives throws.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			throw new MissingEventException("unknown event id: " + eid);
		}
		
		/// <summary>
		/// Handlers are stored in the base class under the static ChangedEvent key.
		/// </summary>
		event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); }}
		/// <summary>
		/// Count, indexers, IndexOf, Contains, CopyTo and enumeration each run inside Read over the
		/// current list. The typed indexer passes a bad index through to List, which throws.
		/// subscript_get instead checks the index and returns null when it is out of range.
		/// </summary>
		public bool IsLoading { get { return false; } }public void Insert(int index, TidalStreamFormat item) {throw new NotSupportedException();}public void RemoveAt(int index) {throw new NotSupportedException();}public void Add(TidalStreamFormat item) {throw new NotSupportedException();}public void Clear() {throw new NotSupportedException();}public bool Remove(TidalStreamFormat item) {throw new NotSupportedException();}public void CopyTo(TidalStreamFormat[] array, int arrayIndex) { this.Read(self => self._backing).CopyTo(array, arrayIndex); }public int Count { get { return this.Read(self => self._backing.Count); } }public bool IsReadOnly { get { return true; } }public int IndexOf(TidalStreamFormat item) { return this.Read(self => self._backing.IndexOf(item)); }public TidalStreamFormat this[int index] { get { return this.Read(self => self._backing[index]); } set {throw new NotSupportedException();}}public bool Contains(TidalStreamFormat item) { return this.Read(self => self._backing.Contains(item)); }public IEnumerator<TidalStreamFormat> GetEnumerator() { return ((IEnumerable<TidalStreamFormat>)this.Read(self => self._backing)).GetEnumerator(); }IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable)this.Read(self => self._backing)).GetEnumerator(); }object IDataSource.this[int index] { get { return this.Read(self => self._backing)[index]; } }public int property_count { get { return this.Count;} }public object subscript_get(int idx){ return this.Read<object>(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy self) {
// Negative indexes and indexes at or past Count give null. With Count 3, idx 2 returns the last
// item, while idx 3 or -1 returns null.
if ((!(idx < 0)) && (!(idx >= self._backing.Count) ))
{ return self._backing[idx]; }
else
{ return null; }
}
 ) ;}
		
/// <summary>
/// A single static event key is shared by every instance of this proxy type.
/// </summary>
private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
		
		/// <summary>
		/// This field is replaced as a whole by Populate and is never changed in place, so a list
		/// returned by Read is not altered by later updates.
		/// </summary>
		private List< TidalStreamFormat > _backing = new List< TidalStreamFormat >();
		private readonly IRemotingContext _cx;
		private readonly long _oid;
	}
	
	///<summary>internal</summary>
	public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<QobuzStreamFormat>, IList<QobuzStreamFormat>, ICollection<QobuzStreamFormat>, IEnumerable<QobuzStreamFormat>, IEnumerable, IDataSource
	{
		/// <summary>
		/// This mirrors the TidalStreamFormat proxy above, but its items are QobuzStreamFormat
		/// values.
		/// </summary>
		internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy(IRemotingContext cx, long oid)
		{
			this._cx = cx;
			this._oid = oid;
			
		}
		
		protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy Copy()
		{
			Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy that = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy) this.MemberwiseClone();
			this._backing = new List< QobuzStreamFormat >(this._backing);
			return that;
		}
		
		IRemotingContext IReferenceTypeProxy.Context { get {
			return this._cx;
		} }long IReferenceTypeProxy.ObjectId { get {
			return this._oid;
		} }
		
		/// <summary>
		/// The wire layout is the same as in the Tidal proxy: an item count followed by one integer
		/// per item, read in sequence from pos.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			int count = RemotingUtils.ReadInteger(r, ref pos);
			var _backing = new List< QobuzStreamFormat >(count);
			for (int i = 0; i < count; i++)
			{
				QobuzStreamFormat a2 =(QobuzStreamFormat) RemotingUtils.ReadInteger(r, ref pos);
				_backing.Add(a2);
			}
			if (initial)
			{
				this._backing = _backing;
			}
			else
			{
				// The barrier comes before the swap and the Changed event comes after it, in the
				// same order as in the Tidal proxy.
				WriteBarrier(false);
				this._backing = _backing;
				FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
			}
		}
		
		/// <summary>
		/// No event ids are handled for this list, so any id throws MissingEventException.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			throw new MissingEventException("unknown event id: " + eid);
		}
		
		event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); }}
		/// <summary>
		/// Reads go through Read, mutators throw, and subscript_get returns null for an
		/// out-of-range index instead of throwing.
		/// </summary>
		public bool IsLoading { get { return false; } }public void Insert(int index, QobuzStreamFormat item) {throw new NotSupportedException();}public void RemoveAt(int index) {throw new NotSupportedException();}public void Add(QobuzStreamFormat item) {throw new NotSupportedException();}public void Clear() {throw new NotSupportedException();}public bool Remove(QobuzStreamFormat item) {throw new NotSupportedException();}public void CopyTo(QobuzStreamFormat[] array, int arrayIndex) { this.Read(self => self._backing).CopyTo(array, arrayIndex); }public int Count { get { return this.Read(self => self._backing.Count); } }public bool IsReadOnly { get { return true; } }public int IndexOf(QobuzStreamFormat item) { return this.Read(self => self._backing.IndexOf(item)); }public QobuzStreamFormat this[int index] { get { return this.Read(self => self._backing[index]); } set {throw new NotSupportedException();}}public bool Contains(QobuzStreamFormat item) { return this.Read(self => self._backing.Contains(item)); }public IEnumerator<QobuzStreamFormat> GetEnumerator() { return ((IEnumerable<QobuzStreamFormat>)this.Read(self => self._backing)).GetEnumerator(); }IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable)this.Read(self => self._backing)).GetEnumerator(); }object IDataSource.this[int index] { get { return this.Read(self => self._backing)[index]; } }public int property_count { get { return this.Count;} }public object subscript_get(int idx){ return this.Read<object>(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy self) {
if ((!(idx < 0)) && (!(idx >= self._backing.Count) ))
{ return self._backing[idx]; }
else
{ return null; }
}
 ) ;}
		
/// <summary>
/// Handlers added through IDataSource.Changed are keyed by this static event.
/// </summary>
private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
		
		private List< QobuzStreamFormat > _backing = new List< QobuzStreamFormat >();
		private readonly IRemotingContext _cx;
		private readonly long _oid;
	}
}
