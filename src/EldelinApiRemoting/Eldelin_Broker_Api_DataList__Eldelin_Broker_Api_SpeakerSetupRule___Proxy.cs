/*
 * Proxy holding a read-only local copy of a list of SpeakerSetupRule objects, tied to a remoting
 * context and object id. The list is filled from a byte buffer by Populate, which builds a
 * complete new list before swapping it in. Every refresh after the first passes through
 * WriteBarrier and fires the IDataSource Changed event. Lookups run inside Read, and the IList
 * members that would add, remove or overwrite items throw NotSupportedException.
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

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<SpeakerSetupRule>, IList<SpeakerSetupRule>, ICollection<SpeakerSetupRule>, IEnumerable<SpeakerSetupRule>, IEnumerable, IDataSource
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Populate swaps in a whole new list rather than modifying this one, so callers holding the
	/// previous list from Read are unaffected.
	/// </summary>
	private List<SpeakerSetupRule> _backing = new List<SpeakerSetupRule> ();
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy (IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy Copy ()
	{
		var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy) MemberwiseClone ();
		_backing = new List<SpeakerSetupRule> (_backing);
		return h;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Buffer layout at pos: one integer count, followed by count objects decoded through the
	/// remoting context. A count of 0 yields an empty list and consumes only the integer.
	/// </summary>
	internal void Populate (PropertyMapping[] props, bool initial, Byte[] r, ref int pos)
	{
		var count = RemotingUtils.ReadInteger (r, ref pos);
		var new_backing = new List<SpeakerSetupRule> (count);
		for (int i = 0; i != count;++i) {
			var h = (SpeakerSetupRule) _cx.GetObject (r, ref pos);
			new_backing.Add (h);
		}
		if (initial) {
			_backing = new_backing;
		} else {
			// WriteBarrier comes before the new list is published, and handlers are only notified
			// once the swap is done.
			WriteBarrier ();
			_backing = new_backing;
			FireEvent (ChangedEvent, h => h.Invoke (this));
		}
	}

	void IReferenceTypeProxy.NotifyEvent (int eid, Byte[] r, ref int pos)
	{
		// With no cases, any event id reaching this proxy results in MissingEventException.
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

	public void Insert (int index, SpeakerSetupRule item)
	{
		throw new NotSupportedException ();
	}

	public void RemoveAt (int index)
	{
		throw new NotSupportedException ();
	}

	public void Add (SpeakerSetupRule item)
	{
		throw new NotSupportedException ();
	}

	public void Clear ()
	{
		throw new NotSupportedException ();
	}

	public bool Remove (SpeakerSetupRule item)
	{
		throw new NotSupportedException ();
	}


	public void CopyTo (SpeakerSetupRule [] array, int arrayIndex)
	{
		Read (self => self._backing).CopyTo (array, arrayIndex);
	}

	public int Count {
		get { return Read (self => self._backing.Count); }
	}

	/// <summary>
	/// Matches the mutators above, which all throw NotSupportedException.
	/// </summary>
	public bool IsReadOnly {
		get { return true; }
	}

	public int IndexOf (SpeakerSetupRule item)
	{
		return Read (self => self._backing.IndexOf (item));
	}

	public SpeakerSetupRule this [int index] {
		get { return Read (self => self._backing [index]); }
		set {
			throw new NotSupportedException ();
		}
	}

	public bool Contains (SpeakerSetupRule item)
	{
		return Read (self => self._backing.Contains (item));
	}

	public IEnumerator<SpeakerSetupRule> GetEnumerator ()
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
		// Returns null for an index below 0 or at or beyond Count, where the indexer would throw.
		// For example, with three items, idx 3 yields null.
		return Read ((self) => {
				if (idx < 0 || idx >= self._backing.Count)
					return null;
				return self._backing [idx];
			});
	}

}
