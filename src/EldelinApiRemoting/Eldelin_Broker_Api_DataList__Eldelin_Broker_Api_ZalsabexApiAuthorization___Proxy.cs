/*
 * Mirrors a server-side list of ZalsabexApiAuthorization objects on the client, tied to the
 * context and object id passed to the constructor. Populate decodes an element count and that many
 * objects from a byte buffer and swaps in a freshly built list; after the first fill it also calls
 * WriteBarrier and raises the shared Changed event. Every read goes through Read, whose delegate
 * receives this instance as self. Insert, RemoveAt, Add, Clear, Remove and the indexer setter
 * throw NotSupportedException. The IDataSource members reuse the same reads, and subscript_get
 * returns null instead of throwing for a bad index.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using System;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Read-only client mirror of a server-held list of ZalsabexApiAuthorization. Only Populate changes
/// its contents, and Add, Insert, Remove, Clear and the indexer setter all throw.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> {
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Starts empty and is replaced wholesale by Populate rather than edited in place, so a list
	/// already handed out by Read keeps the contents it had.
	/// </summary>
	private List<Zalsabex.Broker.Api.ZalsabexApiAuthorization> _backing = new List<Zalsabex.Broker.Api.ZalsabexApiAuthorization>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy Copy() {
		Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy)MemberwiseClone();
		_backing = new List<Zalsabex.Broker.Api.ZalsabexApiAuthorization>(_backing);
		return copy;
	}

	#pragma warning disable 168
		IRemotingContext IReferenceTypeProxy.Context {
			get { return _cx; }
		}

		long IReferenceTypeProxy.ObjectId {
			get { return _oid; }
		}

		/// <summary>
		/// No event ids are handled here, so every notification, whatever eid holds, ends in
		/// MissingEventException with the id in its message, and the buffer is not read.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
			throw new MissingEventException("unknown event id: " + eid);
		}

	/// <summary>
	/// Reads an integer count followed by that many objects, each decoded by the context, and
	/// advances pos past all of them; for example, a count of 3 means three GetObject calls.
	/// initial chooses a silent assignment over one followed by a Changed notification.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		var mutation___TempName___ = RemotingUtils.ReadInteger(r, ref pos);
		// The count doubles as the capacity: zero yields an empty list, and a negative count makes
		// the List constructor throw before any element is read.
		List<Zalsabex.Broker.Api.ZalsabexApiAuthorization> value = new List<Zalsabex.Broker.Api.ZalsabexApiAuthorization>(mutation___TempName___);
		for (var step = 0; step < mutation___TempName___; step++) {
			// The cast throws InvalidCastException if the context returns a non-null object of
			// another type.
			var k = (Zalsabex.Broker.Api.ZalsabexApiAuthorization)_cx.GetObject(r, ref pos);
			value.Add(k);
		}

		// The first fill assigns without a barrier or an event.
		if (initial)
			_backing = value;
		else {
			// Later fills call WriteBarrier(false) before the swap and raise Changed only after
			// it, so handlers already see the new list.
			WriteBarrier(false);
			_backing = value;
			FireEvent (ChangedEvent, new Action<DataSourceChangedDelegate>(h=>h(this)));
		}
	}

	#region IDataSource implementation

		/// <summary>
		/// Subscriptions are registered under the static ChangedEvent, the same event Populate
		/// fires with this proxy as the argument.
		/// </summary>
		event DataSourceChangedDelegate IDataSource.Changed {
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		public bool IsLoading {
			get { return false; }
		}

	#endregion

	#region IList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> implementation

		public void Insert (int index, Zalsabex.Broker.Api.ZalsabexApiAuthorization item) {
			throw new NotSupportedException();
		}

		public void RemoveAt (int index) {
			throw new NotSupportedException();
		}

	#endregion

	#region ICollection<Zalsabex.Broker.Api.ZalsabexApiAuthorization> implementation

		public void Add (Zalsabex.Broker.Api.ZalsabexApiAuthorization item) {
			throw new NotSupportedException();
		}

		public void Clear () {
			throw new NotSupportedException();
		}

		public bool Remove (Zalsabex.Broker.Api.ZalsabexApiAuthorization item) {
			throw new NotSupportedException();
		}

		public void CopyTo (Zalsabex.Broker.Api.ZalsabexApiAuthorization[] array, int arrayIndex) {
			// Read hands back the current list itself, and the copy into array happens after Read
			// returns; List.CopyTo throws if array has too little room from arrayIndex on.
			Read(self => self._backing).CopyTo(array, arrayIndex);
		}

		public int Count {
			get { return Read(self => self._backing.Count); }
		}

		public bool IsReadOnly {
			get { return true; }
		}

	#endregion

	#region IList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> implementation

		public int IndexOf (Zalsabex.Broker.Api.ZalsabexApiAuthorization item) {
			return Read(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy self) {
				return self._backing.IndexOf(item);
			});
		}

		/// <summary>
		/// An out-of-range index throws from List, unlike subscript_get, which returns null.
		/// </summary>
		public Zalsabex.Broker.Api.ZalsabexApiAuthorization this[int index] {
			get { 
				return Read(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy self) {
					return self._backing[index];
				});
			}
			set { 
				throw new NotSupportedException();
			}
		}

	#endregion

	#region ICollection<Zalsabex.Broker.Api.ZalsabexApiAuthorization> implementation

		public bool Contains (Zalsabex.Broker.Api.ZalsabexApiAuthorization item) {
			return Read(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy self) {
				return self._backing.Contains(item);
			});
		}

	#endregion

	#region IEnumerable<Zalsabex.Broker.Api.ZalsabexApiAuthorization> implementation

		public IEnumerator<Zalsabex.Broker.Api.ZalsabexApiAuthorization> GetEnumerator () {
			// The enumerator walks the list that was current at the call, and a later Populate
			// swaps in another list without disturbing it.
			return Read(self => self._backing).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator () {
			return Read(self => self._backing).GetEnumerator();
		}

		object IDataSource.this[int index] {
			get { return Read(self => self._backing)[index];}
		}
	#endregion

	#region IDataSource implementation

		/// <summary>
		/// Goes through Count, so it also reads under Read.
		/// </summary>
		public int property_count {
			get { return Count; }
		}

		public object subscript_get(int idx) {
			return Read(
				delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy self) {
					// invalid results are null
					if (idx < 0 || idx >= self._backing.Count)
						return null;
					return self._backing[idx];
				}
			);
		}

	#endregion

	/// <summary>
	/// Static, so a single Event object is shared by every instance of this proxy type and is
	/// passed to AddHandler, RemoveHandler and FireEvent along with this instance.
	/// </summary>
	private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
}
