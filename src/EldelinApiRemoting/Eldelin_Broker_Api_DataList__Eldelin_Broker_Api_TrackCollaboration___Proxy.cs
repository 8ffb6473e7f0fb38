/*
 * Exposes a remote list of TrackCollaboration objects as a read-only DataList, keyed by a remoting
 * context and an object id. Populate decodes a count followed by that many objects from a byte
 * buffer and installs them as a new backing list, raising Changed for every load except the
 * initial one. Reads go through Read on the shared-object base, while all members that would
 * modify the list throw NotSupportedException.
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

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy
	: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<TrackCollaboration>
{
	readonly IRemotingContext _cx;

	readonly long _oid;

	/// <summary>
	/// Populate swaps in a new list rather than mutating this one, so a reference returned by Read
	/// keeps its old contents after an update.
	/// </summary>
	List<TrackCollaboration> _backing = new List<TrackCollaboration>();

	/// <summary>
	/// Static, so one descriptor is shared by every instance of this class for AddHandler,
	/// RemoveHandler and FireEvent.
	/// </summary>
	static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy Copy()
	{
		Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy o =
			(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy)MemberwiseClone();
		_backing = new List<TrackCollaboration>(_backing);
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
	/// Decodes an integer count n from r at pos, then n objects through the context's GetObject,
	/// advancing pos past them; a count of 0 yields an empty list. props goes unused. On the
	/// initial load the list is assigned without notification; on later loads WriteBarrier(false)
	/// runs first, then the swap, then Changed fires.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		int _backing_n = RemotingUtils.ReadInteger(r, ref pos);
		List<TrackCollaboration> _backing_v = new List<TrackCollaboration>(_backing_n);
		for (int _backing_i = 0; _backing_i < _backing_n; _backing_i++)
		{
			TrackCollaboration _backing_item = (TrackCollaboration)_cx.GetObject(r, ref pos);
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
	/// No events are defined for this list, so every event id throws.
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
	/// Each mutator throws, consistent with IsReadOnly; only Populate changes the contents.
	/// </summary>
	public void Insert(int index, TrackCollaboration item) { throw new NotSupportedException(); }

	public void RemoveAt(int index) { throw new NotSupportedException(); }

	public void Add(TrackCollaboration item) { throw new NotSupportedException(); }

	public void Clear() { throw new NotSupportedException(); }

	public bool Remove(TrackCollaboration item) { throw new NotSupportedException(); }

	public void CopyTo(TrackCollaboration[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }

	public int Count
	{
		get { return Read(self => self._backing.Count); }
	}

	public bool IsReadOnly
	{
		get { return true; }
	}

	public int IndexOf(TrackCollaboration item) { return Read(self => self._backing.IndexOf(item)); }

	public TrackCollaboration this[int index]
	{
		get { return Read(self => self._backing[index]); }
		set { throw new NotSupportedException(); }
	}

	public bool Contains(TrackCollaboration item) { return Read(self => self._backing.Contains(item)); }

	/// <summary>
	/// The enumerator walks the list that was current when called; a later Populate leaves it
	/// untouched.
	/// </summary>
	public IEnumerator<TrackCollaboration> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }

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
	/// Unlike the indexer, which throws out of range, this returns null for any idx below 0 or at
	/// or beyond Count, so with two items idx 2 gives null.
	/// </summary>
	public object subscript_get(int idx) { return Read(self => (idx >= 0 && idx < self._backing.Count) ? self._backing[idx] : null); }
}
