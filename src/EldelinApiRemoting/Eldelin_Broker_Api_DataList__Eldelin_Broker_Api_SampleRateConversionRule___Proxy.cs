/*
 * Read-only client-side mirror of a list of SampleRateConversionRule objects, identified by the
 * remoting context and object id it was built with. Populate decodes the list contents from a byte
 * buffer and swaps in a new list. Updates after the first go through WriteBarrier and raise the
 * IDataSource Changed event. Reads go through Read on the shared object, and every IList member
 * that would change the list throws NotSupportedException.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<SampleRateConversionRule>, IList<SampleRateConversionRule>, ICollection<SampleRateConversionRule>, IEnumerable<SampleRateConversionRule>, IEnumerable, IDataSource
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Populate replaces this list as a whole and never edits it in place, so a list already
	/// returned by Read keeps its contents after an update.
	/// </summary>
	private List<SampleRateConversionRule> _backing = new List<SampleRateConversionRule> ();
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy (IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy Copy ()
	{
		var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy) MemberwiseClone ();
		_backing = new List<SampleRateConversionRule> (_backing);
		return h;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Reads from pos an integer count, then that many objects, each decoded by the remoting
	/// context, leaving pos just past the last one. For example, a count of 3 reads three objects
	/// and stops after the third. A negative count makes the List constructor throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	internal void Populate (PropertyMapping[] props, bool initial, Byte[] r, ref int pos)
	{
		var count = RemotingUtils.ReadInteger (r, ref pos);
		var new_backing = new List<SampleRateConversionRule> (count);
		for (int i = 0; i != count;++i) {
			var h = (SampleRateConversionRule) _cx.GetObject (r, ref pos);
			new_backing.Add (h);
		}
		// The initial fill assigns the list directly and raises no event. Later fills call
		// WriteBarrier before the swap, then pass this proxy to the Changed handlers.
		if (initial) {
			_backing = new_backing;
		} else {
			WriteBarrier ();
			_backing = new_backing;
			FireEvent (ChangedEvent, h => h.Invoke (this));
		}
	}

	void IReferenceTypeProxy.NotifyEvent (int eid, Byte[] r, ref int pos)
	{
		// No event ids are handled, so every notification throws MissingEventException.
		switch (eid) {
		default:
			throw new MissingEventException ("unknown event id: " + eid);
		}
	}


	static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate> ();
	event DataSourceChangedDelegate IDataSource.Changed {
		add { AddHandler (ChangedEvent, value);  }
		remove { RemoveHandler (ChangedEvent, value); }
	}


	public bool IsLoading
	{
		get { return false; }
	}

	public void Insert (int index, SampleRateConversionRule item)
	{
		throw new NotSupportedException ();
	}

	public void RemoveAt (int index)
	{
		throw new NotSupportedException ();
	}

	public void Add (SampleRateConversionRule item)
	{
		throw new NotSupportedException ();
	}

	public void Clear ()
	{
		throw new NotSupportedException ();
	}

	public bool Remove (SampleRateConversionRule item)
	{
		throw new NotSupportedException ();
	}


	public void CopyTo (SampleRateConversionRule [] array, int arrayIndex)
	{
		Read (self => self._backing).CopyTo (array, arrayIndex);
	}

	public int Count {
		get { return Read (self => self._backing.Count); }
	}

	public bool IsReadOnly {
		get { return true; }
	}

	public int IndexOf (SampleRateConversionRule item)
	{
		return Read (self => self._backing.IndexOf (item));
	}

	public SampleRateConversionRule this [int index] {
		get { return Read (self => self._backing [index]); }
		set {
			throw new NotSupportedException ();
		}
	}

	public bool Contains (SampleRateConversionRule item)
	{
		return Read (self => self._backing.Contains (item));
	}

	public IEnumerator<SampleRateConversionRule> GetEnumerator ()
	{
		return Read (self => self._backing).GetEnumerator ();
	}

	IEnumerator IEnumerable.GetEnumerator ()
	{
		return Read (self => self._backing).GetEnumerator ();
	}

	object IDataSource.this[int index]
	{
		get { return Read (self => self._backing) [index]; }
	}

	public int property_count
	{
		get { return Count;  }
	}

	public object subscript_get (int idx)
	{
		// Unlike the indexer, which lets List throw on a bad index, this returns null outside
		// 0..Count-1. With two items, idx 2 or -1 gives null.
		return Read ((self) => {
				if (idx < 0 || idx >= self._backing.Count)
					return null;
				return self._backing [idx];
			});
	}

}
