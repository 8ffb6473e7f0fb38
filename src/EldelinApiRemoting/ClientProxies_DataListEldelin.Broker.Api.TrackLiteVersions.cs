/*
 * Client-side read-only mirror of a remote broker list of TrackLiteVersions, addressed by a
 * remoting context and an object id. The remoting layer hands serialized snapshots to Populate,
 * which decodes them and swaps in a whole new backing list. Every read goes through a Read lambda
 * over _backing, and every mutating member throws NotSupportedException.
 */
#pragma warning disable 0169
#pragma warning disable 1591
#pragma warning disable 0108
#pragma warning disable 0114
#pragma warning disable 0219
#pragma warning disable 0168
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLiteVersions>
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy Copy()
	{
		var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy) MemberwiseClone();
		_backing = new List<Zalsabex.Broker.Api.TrackLiteVersions>(_backing);
		return ret;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	/// <summary>
	/// Decodes a count, then that many objects through _cx.GetObject, with pos advancing past each
	/// one. A count of 3 gives a three-item list in wire order, and a count of 0 gives an empty
	/// list. The props argument is not used.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		var listcount = RemotingUtils.ReadInteger(r, ref pos);
		var newbacking = new List<Zalsabex.Broker.Api.TrackLiteVersions>(listcount);
		for (int j = 0; j < listcount; j++)
		{
			var newitem = (Zalsabex.Broker.Api.TrackLiteVersions) _cx.GetObject(r, ref pos);
			newbacking.Add(newitem);
		}
		// The first snapshot is stored without calling WriteBarrier and without raising Changed.
		if (initial)
		{
			_backing = newbacking;
			return;
		}
		// On later snapshots WriteBarrier runs before the swap. Changed fires only once _backing
		// holds the new list, so handlers read the fresh items. An empty refresh still fires the
		// event.
		WriteBarrier(false);
		_backing = newbacking;
		FireEvent(ChangedEvent, h => h(this));
	}
	/// <summary>
	/// This list declares no remote events, so any event id ends in MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		throw new MissingEventException("unknown event id: " + eid);
	}
	/// <summary>
	/// Handlers are registered under the static ChangedEvent, which is shared by every instance of
	/// this proxy type.
	/// </summary>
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
	public void Insert(int index, Zalsabex.Broker.Api.TrackLiteVersions item)
	{
		throw new NotSupportedException();
	}
	public void RemoveAt(int index)
	{
		throw new NotSupportedException();
	}
	public void Add(Zalsabex.Broker.Api.TrackLiteVersions item)
	{
		throw new NotSupportedException();
	}
	public void Clear()
	{
		throw new NotSupportedException();
	}
	public bool Remove(Zalsabex.Broker.Api.TrackLiteVersions item)
	{
		throw new NotSupportedException();
	}
	public void CopyTo(Zalsabex.Broker.Api.TrackLiteVersions[] array, int arrayIndex)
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
	public int IndexOf(Zalsabex.Broker.Api.TrackLiteVersions item)
	{
		return Read(self => self._backing.IndexOf(item));
	}
	public Zalsabex.Broker.Api.TrackLiteVersions this[int index]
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
	public bool Contains(Zalsabex.Broker.Api.TrackLiteVersions item)
	{
		return Read(self => self._backing.Contains(item));
	}
	public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.TrackLiteVersions> GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}
	/// <summary>
	/// The index is applied after Read returns, so an out-of-range index throws List's
	/// ArgumentOutOfRangeException.
	/// </summary>
	object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
	public int property_count { get { return Count; } }
	/// <summary>
	/// Unlike the indexers, this returns null for an out-of-range idx. With 2 items, idx -1 or 2
	/// gives null and idx 1 gives the second item.
	/// </summary>
	public object subscript_get(int idx) { return Read(self =>  { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }); }
	private List<Zalsabex.Broker.Api.TrackLiteVersions> _backing = new List<Zalsabex.Broker.Api.TrackLiteVersions>();
}
