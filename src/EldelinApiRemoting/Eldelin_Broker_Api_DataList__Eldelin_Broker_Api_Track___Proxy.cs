/*
 * Presents a remote list of Track objects as a read-only local list. The remoting layer calls
 * Populate with a byte buffer and a read position. Populate reads a count, then that many objects,
 * resolving each through the remoting context, and swaps in the new list. Later refreshes also
 * pass through WriteBarrier and raise the Changed event; the first fill does neither. Every read
 * goes through Read on the shared object, and every mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>
{
	/***************************************************************************
	 * For proxying remote objects
	 **************************************************************************/

	private readonly IRemotingContext _cx;
	/// <summary>
	/// Object id paired with _cx to identify the remote object; both are exposed only through
	/// IReferenceTypeProxy.
	/// </summary>
	private readonly long _oid;
	/// <summary>
	/// Replaced wholesale by Populate rather than edited in place; starts empty, so reads before
	/// the first fill see zero items.
	/// </summary>
	private List<Zalsabex.Broker.Api.Track> _backing = new List<Zalsabex.Broker.Api.Track>();
	
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy)MemberwiseClone();

		_backing = new List<Zalsabex.Broker.Api.Track>(_backing);

        return h;
    }

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	internal void Populate (PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// The count prefix sets both the list capacity and the loop bound; pos advances past each
		// item, so for n = 2 the context is asked for two objects in sequence.
		var n = RemotingUtils.ReadInteger(r, ref pos);
		var backing = new List<Zalsabex.Broker.Api.Track>(n);
		for (var i = 0; i < n; ++i) {
var item = (Zalsabex.Broker.Api.Track)_cx.GetObject (r, ref pos);
			backing.Add(item);
		}

		// The initial fill only assigns the list. A later fill calls WriteBarrier, replaces the
		// list, then notifies Changed handlers with this proxy.
		if (initial) {
_backing = backing;
		} else {
WriteBarrier(false);
_backing = backing;
FireEvent(ChangedEvent, h => h.Invoke(this));
		}
	}

	void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
	{
		// No event ids are defined for this list, so every notification is rejected.
		throw new MissingEventException ("unknown event id: " + eid);
	}

    
event DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
/// <summary>
/// Static, so one event descriptor is shared by every instance; handlers are added and removed
/// through AddHandler and RemoveHandler.
/// </summary>
private static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();

public bool IsLoading { get { return false; } }

/// <summary>
/// Every mutator throws; the contents change only through Populate.
/// </summary>
public void Insert (int index, Zalsabex.Broker.Api.Track item) { throw new NotSupportedException(); }
public void RemoveAt (int index) { throw new NotSupportedException(); }
public void Add (Zalsabex.Broker.Api.Track item) { throw new NotSupportedException(); }
public void Clear () { throw new NotSupportedException(); }
public bool Remove (Zalsabex.Broker.Api.Track item) { throw new NotSupportedException(); }

public void CopyTo (Zalsabex.Broker.Api.Track[] array, int arrayIndex) { 
// Read hands back the list reference, and CopyTo then runs on that list.
Read(self => self._backing).CopyTo(array, arrayIndex); }

public int Count { get { return Read(self => self._backing.Count); } }
public bool IsReadOnly { get { return true; } }
public int IndexOf (Zalsabex.Broker.Api.Track item) { 
return Read(self => self._backing.IndexOf(item)); }

public Zalsabex.Broker.Api.Track this[int index] {
	get {
return Read(self => self._backing[index]); }
	set {
throw new NotSupportedException(); }
}
public bool Contains (Zalsabex.Broker.Api.Track item) { 
return Read(self => self._backing.Contains(item)); }

public IEnumerator<Zalsabex.Broker.Api.Track> GetEnumerator () { 
return Read(self => self._backing).GetEnumerator(); }


System.Collections.IEnumerator IEnumerable.GetEnumerator () { 
return Read(self => self._backing).GetEnumerator(); }


object IDataSource.this[int index] { get { 
return Read(self => self._backing)[index]; }  }

	/***************************************************************************
	 * For local remoting
	 **************************************************************************/

	public int property_count {
		get { return Count; }
	}

	public object subscript_get (int idx)
	{
		// Out-of-range indexes give null instead of the exception the indexer raises: with three
		// items, idx 3 or -1 returns null.
		return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; else return (object)self._backing[idx]; });
	}


}
