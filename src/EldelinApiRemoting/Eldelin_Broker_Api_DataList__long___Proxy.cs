/*
 * Mirrors a remote list of long values as a read-only local list. Populate reads a length-prefixed
 * run of longs from the buffer through RemotingUtils, builds a fresh list and swaps it in.
 * Refreshes after the first also call WriteBarrier and raise Changed. Reads go through Read, and
 * any attempt to modify the list throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_DataList__long___Proxy : SharedObject<Eldelin_Broker_Api_DataList__long___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<long>
{
	/***************************************************************************
	 * For proxying remote objects
	 **************************************************************************/

	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Swapped as a whole on each Populate; empty until the first fill.
	/// </summary>
	private List<long> _backing = new List<long>();
	
	internal Eldelin_Broker_Api_DataList__long___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__long___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__long___Proxy)MemberwiseClone();

		_backing = new List<long>(_backing);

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
		var n = RemotingUtils.ReadInteger(r, ref pos);
		var backing = new List<long>(n);
		for (var i = 0; i < n; ++i) {
// Each value is read straight from the buffer with ReadLong, moving pos past it, instead of being
// resolved through the remoting context.
var item = (long)RemotingUtils.ReadLong (r, ref pos);
			backing.Add(item);
		}

		// The first fill just assigns the list. Later fills go through WriteBarrier before the
		// swap and fire ChangedEvent after it.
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
		// Every event id throws, since this list defines none.
		throw new MissingEventException ("unknown event id: " + eid);
	}

    
event DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
private static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();

/// <summary>
/// Always false; Populate replaces the whole list at once.
/// </summary>
public bool IsLoading { get { return false; } }

public void Insert (int index, long item) { throw new NotSupportedException(); }
public void RemoveAt (int index) { throw new NotSupportedException(); }
public void Add (long item) { throw new NotSupportedException(); }
public void Clear () { throw new NotSupportedException(); }
public bool Remove (long item) { throw new NotSupportedException(); }

public void CopyTo (long[] array, int arrayIndex) { 
Read(self => self._backing).CopyTo(array, arrayIndex); }

public int Count { get { return Read(self => self._backing.Count); } }
/// <summary>
/// True, matching the mutators, each of which throws NotSupportedException.
/// </summary>
public bool IsReadOnly { get { return true; } }
public int IndexOf (long item) { 
return Read(self => self._backing.IndexOf(item)); }

public long this[int index] {
	get {
return Read(self => self._backing[index]); }
	set {
throw new NotSupportedException(); }
}
public bool Contains (long item) { 
return Read(self => self._backing.Contains(item)); }

public IEnumerator<long> GetEnumerator () { 
return Read(self => self._backing).GetEnumerator(); }


System.Collections.IEnumerator IEnumerable.GetEnumerator () { 
return Read(self => self._backing).GetEnumerator(); }


object IDataSource.this[int index] { get { 
// Read hands back the list and the index is applied afterwards; an out-of-range index throws from
// the List indexer.
return Read(self => self._backing)[index]; }  }

	/***************************************************************************
	 * For local remoting
	 **************************************************************************/

	public int property_count {
		get { return Count; }
	}

	public object subscript_get (int idx)
	{
		// Returns null outside 0..Count-1, for example idx 5 on a two-item list; in-range values
		// are boxed to object.
		return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; else return (object)self._backing[idx]; });
	}


}
