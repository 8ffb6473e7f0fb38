/*
 * Two read-only list proxies mirror remote lists, one of PEQChannel and one of PEQRemixRule, and
 * identify their remote object by a context and an object id. Incoming data enters through
 * Populate, which decodes a whole new element list and swaps it in. Every read goes through the
 * SharedObject Read helper, so callers only ever see a complete list. Mutating members throw
 * NotSupportedException. Later updates raise the IDataSource Changed event; the first fill does
 * not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// The element list is never edited in place; each update swaps in a new List, so readers holding
/// the old instance are unaffected.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy,RemotingThread>, IReferenceTypeProxy, DataList<PEQChannel>, IDataSource
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Starts empty, so Count is 0 and subscript_get returns null until the first Populate.
	/// </summary>
	private List<PEQChannel> _backing = new List<PEQChannel>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy Copy()
	{
		var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy)MemberwiseClone();
		_backing = new List<PEQChannel>(_backing);
		return copy;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Decodes a count followed by that many objects, resolved through the remoting context, and
	/// replaces the whole list; props is not used.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// A negative count makes the List constructor throw before any element is read; a count of
		// 0 yields an empty list.
		var n = RemotingUtils.ReadInteger(r, ref pos);
		var l = new List<PEQChannel>(n);
		for (var i = 0; i < n; i++) { var x = (PEQChannel)_cx.GetObject(r, ref pos); l.Add(x); }
		// On the initial fill the list is assigned without a write barrier or Changed event; on
		// later updates the barrier runs before the swap and the event fires after it, even if the
		// contents are unchanged.
		if (initial) _backing = l;
		else { WriteBarrier(false); _backing = l; FireEvent(ChangedEvent, h => h(this)); }
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) { throw new MissingEventException("unknown event id: " + eid); }

	event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
	/// <summary>
	/// Static, so this key is shared by all instances of this proxy type; handlers are attached
	/// through the instance's AddHandler.
	/// </summary>
	private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

	public bool IsLoading { get { return false; } }

	/// <summary>
	/// All mutators throw because the list content comes only from the remote side through
	/// Populate.
	/// </summary>
	public void Insert(int index, PEQChannel item) { throw new NotSupportedException(); }
	public void RemoveAt(int index) { throw new NotSupportedException(); }
	public void Add(PEQChannel item) { throw new NotSupportedException(); }
	public void Clear() { throw new NotSupportedException(); }
	public bool Remove(PEQChannel item) { throw new NotSupportedException(); }
	public void CopyTo(PEQChannel[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
	public int Count { get { return Read(self => self._backing.Count); } }
	public bool IsReadOnly { get { return true; } }
	public int IndexOf(PEQChannel item) { return Read(self => self._backing.IndexOf(item)); }
	public PEQChannel this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); } }
	public bool Contains(PEQChannel item) { return Read(self => self._backing.Contains(item)); }
	/// <summary>
	/// Enumerates the list instance that was current at the call; a later Populate swaps in a new
	/// list and does not disturb this enumeration.
	/// </summary>
	public IEnumerator<PEQChannel> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }

	/// <summary>
	/// Unlike subscript_get, an out-of-range index here throws ArgumentOutOfRangeException from
	/// List.
	/// </summary>
	object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

	public int property_count { get { return Count; } }
	public object subscript_get(int idx)
	{
		return Read<object>(self =>
		{
			// With 3 elements, idx 3 or -1 returns null instead of throwing.
			if (idx < 0 || idx >= self._backing.Count) return null;
			return self._backing[idx];
		});
	}
}

/// <summary>
/// Same pattern as the PEQChannel proxy, applied to PEQRemixRule elements.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy,RemotingThread>, IReferenceTypeProxy, DataList<PEQRemixRule>, IDataSource
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	private List<PEQRemixRule> _backing = new List<PEQRemixRule>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy Copy()
	{
		var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy)MemberwiseClone();
		_backing = new List<PEQRemixRule>(_backing);
		return copy;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Reads a count and then that many PEQRemixRule objects through the context, and replaces the
	/// list as a whole.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		var n = RemotingUtils.ReadInteger(r, ref pos);
		var l = new List<PEQRemixRule>(n);
		for (var i = 0; i < n; i++) { var x = (PEQRemixRule)_cx.GetObject(r, ref pos); l.Add(x); }
		// The first fill is silent; later fills pass the write barrier, swap the list, then notify
		// Changed handlers.
		if (initial) _backing = l;
		else { WriteBarrier(false); _backing = l; FireEvent(ChangedEvent, h => h(this)); }
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) { throw new MissingEventException("unknown event id: " + eid); }

	event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
	private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

	public bool IsLoading { get { return false; } }

	public void Insert(int index, PEQRemixRule item) { throw new NotSupportedException(); }
	public void RemoveAt(int index) { throw new NotSupportedException(); }
	public void Add(PEQRemixRule item) { throw new NotSupportedException(); }
	public void Clear() { throw new NotSupportedException(); }
	public bool Remove(PEQRemixRule item) { throw new NotSupportedException(); }
	public void CopyTo(PEQRemixRule[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
	public int Count { get { return Read(self => self._backing.Count); } }
	public bool IsReadOnly { get { return true; } }
	public int IndexOf(PEQRemixRule item) { return Read(self => self._backing.IndexOf(item)); }
	public PEQRemixRule this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); } }
	public bool Contains(PEQRemixRule item) { return Read(self => self._backing.Contains(item)); }
	public IEnumerator<PEQRemixRule> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }

	object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

	public int property_count { get { return Count; } }
	/// <summary>
	/// Bounds-checked access that returns null for an index outside 0 to Count-1 rather than
	/// throwing.
	/// </summary>
	public object subscript_get(int idx)
	{
		return Read<object>(self =>
		{
			if (idx < 0 || idx >= self._backing.Count) return null;
			return self._backing[idx];
		});
	}
}
