/*
 * Keeps a client-side, read-only copy of a server-held list of ZalsabexApiExtension objects,
 * identified by the context and object id given at construction. Populate reads a count and the
 * elements from a byte buffer, builds a new list, and either assigns it quietly on the first fill
 * or, later, calls WriteBarrier, swaps it in and fires Changed. Callers read through Read
 * delegates that receive this instance as self. Every mutator throws NotSupportedException. The
 * IDataSource members route to the same reads, and subscript_get turns a bad index into null.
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
/// Read-only client mirror of a server-held list of ZalsabexApiExtension. It is refilled only by
/// Populate, and every caller-side mutator throws NotSupportedException.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZalsabexApiExtension> {
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Never edited after assignment: Populate builds a separate list and swaps it in, so lists
	/// returned from Read keep their contents.
	/// </summary>
	private List<Zalsabex.Broker.Api.ZalsabexApiExtension> _backing = new List<Zalsabex.Broker.Api.ZalsabexApiExtension>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy Copy() {
		Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy)MemberwiseClone();
		_backing = new List<Zalsabex.Broker.Api.ZalsabexApiExtension>(_backing);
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
		/// This type handles no event ids, so any notification throws MissingEventException naming
		/// eid, leaving pos where it was.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
			throw new MissingEventException("unknown event id: " + eid);
		}

	/// <summary>
	/// Buffer layout read here: an integer count, then that many objects decoded by the context,
	/// with pos moved past each one; for example, a count of 2 triggers two GetObject calls. The
	/// initial flag decides whether Changed fires.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		var mutation___TempName___ = RemotingUtils.ReadInteger(r, ref pos);
		// The count is used as the capacity, so a count of 0 leaves an empty list and a negative
		// count throws from the List constructor.
		List<Zalsabex.Broker.Api.ZalsabexApiExtension> value = new List<Zalsabex.Broker.Api.ZalsabexApiExtension>(mutation___TempName___);
		for (var step = 0; step < mutation___TempName___; step++) {
			// A non-null object of any other type makes this cast throw InvalidCastException.
			var k = (Zalsabex.Broker.Api.ZalsabexApiExtension)_cx.GetObject(r, ref pos);
			value.Add(k);
		}

		// On the first fill the list is assigned with no barrier and no event.
		if (initial)
			_backing = value;
		else {
			// On later fills WriteBarrier(false) runs before the new list is stored, and Changed
			// fires only once the swap is done.
			WriteBarrier(false);
			_backing = value;
			FireEvent (ChangedEvent, new Action<DataSourceChangedDelegate>(h=>h(this)));
		}
	}

	#region IDataSource implementation

		/// <summary>
		/// Handlers go to AddHandler and RemoveHandler with the static ChangedEvent, which Populate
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

	#region IList<Zalsabex.Broker.Api.ZalsabexApiExtension> implementation

		public void Insert (int index, Zalsabex.Broker.Api.ZalsabexApiExtension item) {
			throw new NotSupportedException();
		}

		public void RemoveAt (int index) {
			throw new NotSupportedException();
		}

	#endregion

	#region ICollection<Zalsabex.Broker.Api.ZalsabexApiExtension> implementation

		public void Add (Zalsabex.Broker.Api.ZalsabexApiExtension item) {
			throw new NotSupportedException();
		}

		public void Clear () {
			throw new NotSupportedException();
		}

		public bool Remove (Zalsabex.Broker.Api.ZalsabexApiExtension item) {
			throw new NotSupportedException();
		}

		public void CopyTo (Zalsabex.Broker.Api.ZalsabexApiExtension[] array, int arrayIndex) {
			// The copy runs on the list Read returned, outside the Read call; List.CopyTo throws
			// when array lacks room from arrayIndex on.
			Read(self => self._backing).CopyTo(array, arrayIndex);
		}

		public int Count {
			get { return Read(self => self._backing.Count); }
		}

		public bool IsReadOnly {
			get { return true; }
		}

	#endregion

	#region IList<Zalsabex.Broker.Api.ZalsabexApiExtension> implementation

		public int IndexOf (Zalsabex.Broker.Api.ZalsabexApiExtension item) {
			return Read(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy self) {
				return self._backing.IndexOf(item);
			});
		}

		/// <summary>
		/// A bad index throws from List here, whereas subscript_get answers null.
		/// </summary>
		public Zalsabex.Broker.Api.ZalsabexApiExtension this[int index] {
			get { 
				return Read(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy self) {
					return self._backing[index];
				});
			}
			set { 
				throw new NotSupportedException();
			}
		}

	#endregion

	#region ICollection<Zalsabex.Broker.Api.ZalsabexApiExtension> implementation

		public bool Contains (Zalsabex.Broker.Api.ZalsabexApiExtension item) {
			return Read(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy self) {
				return self._backing.Contains(item);
			});
		}

	#endregion

	#region IEnumerable<Zalsabex.Broker.Api.ZalsabexApiExtension> implementation

		public IEnumerator<Zalsabex.Broker.Api.ZalsabexApiExtension> GetEnumerator () {
			// Enumerates the list current at the time of the call, which a later Populate replaces
			// rather than changes.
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
		/// Delegates to Count, so this read also goes through Read.
		/// </summary>
		public int property_count {
			get { return Count; }
		}

		public object subscript_get(int idx) {
			return Read(
				delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy self) {
					// invalid results are null
					if (idx < 0 || idx >= self._backing.Count)
						return null;
					return self._backing[idx];
				}
			);
		}

	#endregion

	/// <summary>
	/// Static, so one Event object serves every instance of this proxy type and is passed to
	/// AddHandler, RemoveHandler and FireEvent together with the instance.
	/// </summary>
	private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
}
