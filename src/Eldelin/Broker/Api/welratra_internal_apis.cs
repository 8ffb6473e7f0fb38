/*
 * Two read-only list proxies, one for ZenvenexVenue items and one for TagLite items, each keep a
 * local list of items decoded from a byte buffer. Populate reads an item count, decodes that many
 * objects through the remoting context, builds a fresh list and swaps it in; after the first fill
 * it also calls WriteBarrier and raises the Changed event. Reads go through the Read helper from
 * the SharedObject base, while every mutator throws NotSupportedException. The context and object
 * id passed to the constructor are returned through IReferenceTypeProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
	public class
	Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy
	:
	Eldelin.Concurrency.SharedObject<
				Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy,
				Zalsabex.Broker.RemotingThread
			>,
			Zalsabex.Broker.Remoting.IReferenceTypeProxy,
	Zalsabex.Broker.Api.DataList<
				Zalsabex.Broker.Api.ZenvenexVenue
			>
	{
		/// <summary>
		/// Populate only ever swaps in a new list and never edits the current one in place, so a
		/// list handed out by Read is not changed by a later Populate.
		/// </summary>
		private List<
				Zalsabex.Broker.Api.ZenvenexVenue
			> _backing = new List<
				Zalsabex.Broker.Api.ZenvenexVenue
			>();
		
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		private readonly long _oid;
		
		internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy(
				Zalsabex.Broker.Remoting.IRemotingContext cx,
				long oid
		) {
			_cx = cx;
			_oid = oid;
		}
		
		protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy Copy() {
			var h =
			(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy)MemberwiseClone();
			_backing = new List<
				Zalsabex.Broker.Api.ZenvenexVenue
			>(
				_backing
			);
			return h;
		}
		
		Zalsabex.Broker.Remoting.IRemotingContext
		Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
			get {
				return _cx;
			}
		}
		
		long
		Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
			get {
				return _oid;
			}
		}
		
		/// <summary>
		/// Reads an item count at pos, then decodes that many items from r, each advancing pos. For
		/// example, a count of 3 makes three GetObject calls, and pos ends just past the third
		/// item. The props argument is not read.
		/// </summary>
		internal void Populate(
				Zalsabex.Broker.Remoting.PropertyMapping[] props,
				bool initial,
				byte[] r,
				ref int pos
		) {
			var cnt = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			// The list is sized to the count up front, so the loop adds items without growing it.
			var tmp = new List<
				Zalsabex.Broker.Api.ZenvenexVenue
			>(
				cnt
			);
			for(var i = 0; i < cnt; i++) {
				var h = ((Zalsabex.Broker.Api.ZenvenexVenue)_cx.GetObject(
				r,
				ref pos));
				tmp.Add( h );
			}
			// The first fill assigns the list directly, with no barrier and no event. Later fills
			// call WriteBarrier before the swap and fire ChangedEvent after it, so handlers see
			// the new contents.
			if(initial) {
				_backing = tmp;
			} else {	
				WriteBarrier(false );
				_backing = tmp;
				FireEvent(
				ChangedEvent,
				h => h.Invoke( this ));
			}
		}
		
		/// <summary>
		/// No event ids are handled here, so every id throws MissingEventException.
		/// </summary>
		void
		Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
				int eid,
				byte[] r,
				ref int pos
		) {
			throw new Zalsabex.Broker.Remoting.MissingEventException(
					"unknown event id: " + eid
			);
		}
		
		/// <summary>
		/// Handlers are stored through the base class's AddHandler and RemoveHandler under the
		/// static ChangedEvent key, and Populate raises them.
		/// </summary>
		event DataSourceChangedDelegate
		IDataSource.Changed {
			add {
				AddHandler(ChangedEvent, value);
			}
			remove {
				RemoveHandler(ChangedEvent, value);
			}
		}
		
		/// <summary>
		/// Always false, because the items arrive all at once in Populate.
		/// </summary>
		public bool IsLoading {
			get {
				return false;
			}
		}
		
		public void
		Insert(
			int index, 
			 Zalsabex.Broker.Api.ZenvenexVenue item
		) {
			throw new NotSupportedException();
		}
		
		public void
		RemoveAt(
			int index
		) {
			throw new NotSupportedException();
		}
		
		public void
		Add(
			 Zalsabex.Broker.Api.ZenvenexVenue item
		) {
			throw new NotSupportedException();
		}
		
		public void
		Clear(
		) {
			throw new NotSupportedException();
		}
		
		public bool
		Remove(
			 Zalsabex.Broker.Api.ZenvenexVenue item
		) {
			throw new NotSupportedException();
		}
		
		public void
		CopyTo(
			 Zalsabex.Broker.Api.ZenvenexVenue[] array, 
			int arrayIndex
		) {
			// Copies a snapshot of the list. Because Populate replaces the list instead of editing
			// it, the copy stays internally consistent even if a Populate runs at the same time.
			Read(x => x._backing).CopyTo(array, arrayIndex);
		}
		
		public int
		Count {
			get {
			return Read(x => x._backing.Count);
			}
		}
		
		public bool
		IsReadOnly {
			get {
				return true;
			}
		}
		
		public int IndexOf(
				 Zalsabex.Broker.Api.ZenvenexVenue item
		) {
			return Read(x => x._backing.IndexOf(item));
		}
		
		public 
			Zalsabex.Broker.Api.ZenvenexVenue
		this[int index] {
			get {
				return Read(
				x => x._backing[ index ]
				);
			}
			set {
				throw new NotSupportedException();
			}
		}
		
		public bool
		Contains(
			 Zalsabex.Broker.Api.ZenvenexVenue item
		) {
			return Read(x => x._backing.Contains(item));
		}
		
		public IEnumerator<
				Zalsabex.Broker.Api.ZenvenexVenue
			> GetEnumerator() {
			// Enumerates the list taken at this moment, so a later Populate does not disturb an
			// enumeration already in progress.
			return Read(x => x._backing).GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.
		GetEnumerator() {
			return Read(x => x._backing).GetEnumerator();
		}
		
		object IDataSource.this[int index] {
			get {
				return Read(x => x._backing)[
					index
				];
			}
		}
		
		public int property_count {
			get {
				return Count;
			}
		}
		
		/// <summary>
		/// Does the bounds check inside Read, so the check and the lookup use the same list. With
		/// Count 2, an idx of 2 or of -1 returns null.
		/// </summary>
		public object subscript_get(
			int idx
		) {
			return Read(self => {
				if(idx < 0 || idx >= self._backing.Count) return null;
				return self._backing[ idx ];
			});
		}
		
		/// <summary>
		/// Static, so one Event object serves all instances of this class. Each handler receives
		/// the proxy that fired it.
		/// </summary>
		static Event<
		DataSourceChangedDelegate
		> ChangedEvent = new Event<
		DataSourceChangedDelegate
		>();
	}
}
namespace Eldelin.Broker.Api
{
	public class
	Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy
	:
	Eldelin.Concurrency.SharedObject<
				Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy,
				Zalsabex.Broker.RemotingThread
			>,
			Zalsabex.Broker.Remoting.IReferenceTypeProxy,
	Zalsabex.Broker.Api.DataList<
				Zalsabex.Broker.Api.TagLite
			>
	{
		/// <summary>
		/// As in the venue proxy, this list is only ever replaced, never edited, so lists returned
		/// by Read stay unchanged.
		/// </summary>
		private List<
				Zalsabex.Broker.Api.TagLite
			> _backing = new List<
				Zalsabex.Broker.Api.TagLite
			>();
		
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		private readonly long _oid;
		
		internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy(
				Zalsabex.Broker.Remoting.IRemotingContext cx,
				long oid
		) {
			_cx = cx;
			_oid = oid;
		}
		
		protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy Copy() {
			var h =
			(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy)MemberwiseClone();
			_backing = new List<
				Zalsabex.Broker.Api.TagLite
			>(
				_backing
			);
			return h;
		}
		
		Zalsabex.Broker.Remoting.IRemotingContext
		Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
			get {
				return _cx;
			}
		}
		
		long
		Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
			get {
				return _oid;
			}
		}
		
		/// <summary>
		/// Decodes a count and then that many TagLite objects from r, moving pos past each one. The
		/// props argument is unused.
		/// </summary>
		internal void Populate(
				Zalsabex.Broker.Remoting.PropertyMapping[] props,
				bool initial,
				byte[] r,
				ref int pos
		) {
			var cnt = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			var tmp = new List<
				Zalsabex.Broker.Api.TagLite
			>(
				cnt
			);
			for(var i = 0; i < cnt; i++) {
				var h = ((Zalsabex.Broker.Api.TagLite)_cx.GetObject(
				r,
				ref pos));
				tmp.Add( h );
			}
			// The initial fill swaps silently. Later fills call WriteBarrier, swap the list, and
			// then notify Changed handlers.
			if(initial) {
				_backing = tmp;
			} else {	
				WriteBarrier(false );
				_backing = tmp;
				FireEvent(
				ChangedEvent,
				h => h.Invoke( this ));
			}
		}
		
		/// <summary>
		/// This proxy handles no event ids, so any notification throws MissingEventException.
		/// </summary>
		void
		Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
				int eid,
				byte[] r,
				ref int pos
		) {
			throw new Zalsabex.Broker.Remoting.MissingEventException(
					"unknown event id: " + eid
			);
		}
		
		event DataSourceChangedDelegate
		IDataSource.Changed {
			add {
				AddHandler(ChangedEvent, value);
			}
			remove {
				RemoveHandler(ChangedEvent, value);
			}
		}
		
		public bool IsLoading {
			get {
				return false;
			}
		}
		
		public void
		Insert(
			int index, 
			 Zalsabex.Broker.Api.TagLite item
		) {
			throw new NotSupportedException();
		}
		
		public void
		RemoveAt(
			int index
		) {
			throw new NotSupportedException();
		}
		
		public void
		Add(
			 Zalsabex.Broker.Api.TagLite item
		) {
			throw new NotSupportedException();
		}
		
		public void
		Clear(
		) {
			throw new NotSupportedException();
		}
		
		public bool
		Remove(
			 Zalsabex.Broker.Api.TagLite item
		) {
			throw new NotSupportedException();
		}
		
		public void
		CopyTo(
			 Zalsabex.Broker.Api.TagLite[] array, 
			int arrayIndex
		) {
			// Takes one snapshot of the list and copies it into the array at arrayIndex.
			Read(x => x._backing).CopyTo(array, arrayIndex);
		}
		
		public int
		Count {
			get {
			return Read(x => x._backing.Count);
			}
		}
		
		public bool
		IsReadOnly {
			get {
				return true;
			}
		}
		
		public int IndexOf(
				 Zalsabex.Broker.Api.TagLite item
		) {
			return Read(x => x._backing.IndexOf(item));
		}
		
		public 
			Zalsabex.Broker.Api.TagLite
		this[int index] {
			get {
				return Read(
				x => x._backing[ index ]
				);
			}
			set {
				throw new NotSupportedException();
			}
		}
		
		public bool
		Contains(
			 Zalsabex.Broker.Api.TagLite item
		) {
			return Read(x => x._backing.Contains(item));
		}
		
		public IEnumerator<
				Zalsabex.Broker.Api.TagLite
			> GetEnumerator() {
			// Returns an enumerator over the current list. A later Populate swaps the list out
			// without affecting this enumerator.
			return Read(x => x._backing).GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.
		GetEnumerator() {
			return Read(x => x._backing).GetEnumerator();
		}
		
		object IDataSource.this[int index] {
			get {
				return Read(x => x._backing)[
					index
				];
			}
		}
		
		public int property_count {
			get {
				return Count;
			}
		}
		
		/// <summary>
		/// With Count 0, every idx returns null. The check runs inside Read, so it sees the same
		/// list as the lookup.
		/// </summary>
		public object subscript_get(
			int idx
		) {
			return Read(self => {
				if(idx < 0 || idx >= self._backing.Count) return null;
				return self._backing[ idx ];
			});
		}
		
		/// <summary>
		/// One Event object is shared by all TagLite proxies. Populate fires it with the updated
		/// proxy as the argument.
		/// </summary>
		static Event<
		DataSourceChangedDelegate
		> ChangedEvent = new Event<
		DataSourceChangedDelegate
		>();
	}
}
