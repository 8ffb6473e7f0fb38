/*
 * Presents a remote list of FromMuchPlayedStyle objects as a read-only DataList, identified by a
 * remoting context and an object id. Populate decodes a count and that many objects from a byte
 * buffer, then swaps in a fresh backing list; on any load after the first it also raises Changed.
 * Readers fetch the list through Read on the shared-object base, and every mutating member throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy
	: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<FromMuchPlayedStyle>
{
	readonly IRemotingContext _cx;

	readonly long _oid;

	/// <summary>
	/// Populate replaces this list as a whole and never edits it in place, so a list already
	/// obtained through Read stays unchanged after later updates.
	/// </summary>
	List<FromMuchPlayedStyle> _backing = new List<FromMuchPlayedStyle>();

	/// <summary>
	/// Static, so every instance of this class passes the same descriptor to AddHandler,
	/// RemoveHandler and FireEvent.
	/// </summary>
	static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy Copy()
	{
		Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy o =
			(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy)MemberwiseClone();
		_backing = new List<FromMuchPlayedStyle>(_backing);
		return o;
	}

	IRemotingContext IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	/// <summary>
	/// Reads from r at pos an integer count n, then n objects, each decoded by the context's
	/// GetObject, leaving pos just past the last item; a count of 2 yields a two-item list. props
	/// is not read. The initial load swaps silently, while later loads call WriteBarrier(false)
	/// before the swap and fire Changed after it.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		int _backing_n = RemotingUtils.ReadInteger(r, ref pos);
		List<FromMuchPlayedStyle> _backing_v = new List<FromMuchPlayedStyle>(_backing_n);
		for (int _backing_i = 0; _backing_i < _backing_n; _backing_i++)
		{
			FromMuchPlayedStyle _backing_item = (FromMuchPlayedStyle)_cx.GetObject(r, ref pos);
			_backing_v.Add(_backing_item);
		}

		if (initial)
			_backing = _backing_v;
		else
		{
			WriteBarrier(false);
			_backing = _backing_v;
			FireEvent(ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// The list declares no events of its own, so any event id sent to it throws.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) { throw new MissingEventException("unknown event id: " + eid.ToString()); }

	event DataSourceChangedDelegate IDataSource.Changed
	{
		add { AddHandler(ChangedEvent, value); }
		remove { RemoveHandler(ChangedEvent, value); }
	}

	public bool IsLoading
	{
		get { return false; }
	}

	/// <summary>
	/// All mutators throw, matching IsReadOnly, so contents change only through Populate.
	/// </summary>
	public void Insert(int index, FromMuchPlayedStyle item) { throw new NotSupportedException(); }

	public void RemoveAt(int index) { throw new NotSupportedException(); }

	public void Add(FromMuchPlayedStyle item) { throw new NotSupportedException(); }

	public void Clear() { throw new NotSupportedException(); }

	public bool Remove(FromMuchPlayedStyle item) { throw new NotSupportedException(); }

	public void CopyTo(FromMuchPlayedStyle[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }

	public int Count
	{
		get { return Read(self => self._backing.Count); }
	}

	public bool IsReadOnly
	{
		get { return true; }
	}

	public int IndexOf(FromMuchPlayedStyle item) { return Read(self => self._backing.IndexOf(item)); }

	public FromMuchPlayedStyle this[int index]
	{
		get { return Read(self => self._backing[index]); }
		set { throw new NotSupportedException(); }
	}

	public bool Contains(FromMuchPlayedStyle item) { return Read(self => self._backing.Contains(item)); }

	/// <summary>
	/// Enumerates whichever list was current at the call, and a later Populate does not alter an
	/// enumeration already in progress.
	/// </summary>
	public IEnumerator<FromMuchPlayedStyle> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }

	IEnumerator IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }

	object IDataSource.this[int index]
	{
		get { return Read(self => self._backing)[index]; }
	}

	public int property_count
	{
		get { return Count; }
	}

	/// <summary>
	/// Bounds-checked counterpart of the indexer: with three items, idx 3 or -1 returns null
	/// instead of throwing.
	/// </summary>
	public object subscript_get(int idx) { return Read(self => (idx >= 0 && idx < self._backing.Count) ? self._backing[idx] : null); }
}
