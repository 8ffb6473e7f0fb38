/*
 * Holds a broker list of ZenvenexSong objects on the client, bound to a remote object id through
 * an IRemotingContext. Incoming byte snapshots rebuild the whole list in Populate. Later snapshots
 * notify IDataSource.Changed subscribers, and lookups read _backing through Read.
 */
#pragma warning disable 0169
#pragma warning disable 1591
#pragma warning disable 0108
#pragma warning disable 0114
#pragma warning disable 0219
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
/// <summary>
/// Same read-only replace-on-refresh list as the track version list, holding ZenvenexSong items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexSong>
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy Copy()
	{
		var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy) MemberwiseClone();
		_backing = new List<Zalsabex.Broker.Api.ZenvenexSong>(_backing);
		return ret;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	/// <summary>
	/// The wire layout is an integer count followed by that many encoded objects, each resolved by
	/// _cx.GetObject. For example, a count of 2 consumes the integer plus two objects and leaves
	/// pos just past the second.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		var listcount = RemotingUtils.ReadInteger(r, ref pos);
		var newbacking = new List<Zalsabex.Broker.Api.ZenvenexSong>(listcount);
		for (int j = 0; j < listcount; j++)
		{
			var newitem = (Zalsabex.Broker.Api.ZenvenexSong) _cx.GetObject(r, ref pos);
			newbacking.Add(newitem);
		}
		// With initial set, the list is assigned and the method returns early, so no WriteBarrier
		// call and no Changed notification occur.
		if (initial)
		{
			_backing = newbacking;
			return;
		}
		// For refreshes, WriteBarrier is called before _backing is reassigned. Subscribers are
		// invoked afterward with this proxy, even when the new list has zero items.
		WriteBarrier(false);
		_backing = newbacking;
		FireEvent(ChangedEvent, h => h(this));
	}
	/// <summary>
	/// No event ids are handled here; every call throws MissingEventException naming the id.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		throw new MissingEventException("unknown event id: " + eid);
	}
	event System.DataSourceChangedDelegate System.IDataSource.Changed
	{
		add { AddHandler(ChangedEvent, value); } 
		remove { RemoveHandler(ChangedEvent, value); }
	}private static Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<System.DataSourceChangedDelegate>();
public bool IsLoading
	{
		get
		{
			return false;
		}
	}
	/// <summary>
	/// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException.
	/// Contents change only when Populate replaces the list.
	/// </summary>
	public void Insert(int index, Zalsabex.Broker.Api.ZenvenexSong item)
	{
		throw new NotSupportedException();
	}
	public void RemoveAt(int index)
	{
		throw new NotSupportedException();
	}
	public void Add(Zalsabex.Broker.Api.ZenvenexSong item)
	{
		throw new NotSupportedException();
	}
	public void Clear()
	{
		throw new NotSupportedException();
	}
	public bool Remove(Zalsabex.Broker.Api.ZenvenexSong item)
	{
		throw new NotSupportedException();
	}
	public void CopyTo(Zalsabex.Broker.Api.ZenvenexSong[] array, int arrayIndex)
	{
		Read(self => self._backing).CopyTo(array, arrayIndex);
	}
	public int Count
	{
		get
		{
			return Read(self => self._backing.Count);
		}
	}
	public bool IsReadOnly
	{
		get
		{
			return true;
		}
	}
	public int IndexOf(Zalsabex.Broker.Api.ZenvenexSong item)
	{
		return Read(self => self._backing.IndexOf(item));
	}
	public Zalsabex.Broker.Api.ZenvenexSong this[int index]
	{
		get
		{
			return Read(self => self._backing[index]);
		}
		set
		{
			throw new NotSupportedException();
		}
	}
	public bool Contains(Zalsabex.Broker.Api.ZenvenexSong item)
	{
		return Read(self => self._backing.Contains(item));
	}
	public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.ZenvenexSong> GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}
	object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
	public int property_count { get { return Count; } }
	/// <summary>
	/// Out-of-range indices return null instead of throwing: with 4 items, idx 4 yields null and
	/// idx 3 yields the last song.
	/// </summary>
	public object subscript_get(int idx) { return Read(self =>  { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }); }
	/// <summary>
	/// Starts empty, so Count is 0 until Populate runs. Populate replaces the list rather than
	/// editing it in place.
	/// </summary>
	private List<Zalsabex.Broker.Api.ZenvenexSong> _backing = new List<Zalsabex.Broker.Api.ZenvenexSong>();
}
