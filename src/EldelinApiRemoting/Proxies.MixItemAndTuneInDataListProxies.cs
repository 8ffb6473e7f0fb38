/*
 * Two read-only list proxies, one for MixItem and one for TuneInOutline, mirror a remote list
 * known by its context and object id. Contents arrive through Populate, which decodes a count
 * followed by that many objects from a byte buffer and swaps in a newly built list. Later updates
 * call WriteBarrier and then raise the type's Changed event. Reads pass a lambda over the instance
 * to Read, and every mutating list member throws NotSupportedException. The two classes share the
 * same code and differ only in element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

#region Zalsabex.Broker.Remoting.IReferenceTypeProxy Proxies

//------------ Eldelin.Broker.Api.DataList`1[[Eldelin.Broker.Api.MixItem, Zalsabex.Broker.Api, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]]----------------- 


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MixItem___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MixItem___Proxy, RemotingThread>
                                                  , DataList<Zalsabex.Broker.Api.MixItem>
                                                  , IReferenceTypeProxy
{
	#region Fields

	/// <summary>
	/// Context that Populate uses to decode each element; it is also returned as the proxy's
	/// Context.
	/// </summary>
	private readonly IRemotingContext _cx;
	/// <summary>
	/// Remote object id, exposed only through ObjectId; nothing here decodes or changes it.
	/// </summary>
	private readonly long _oid;
	/// <summary>
	/// Starts empty, so reads made before the first Populate see Count 0. In this code the list is
	/// only replaced whole and never edited in place.
	/// </summary>
	private System.Collections.Generic.List<Zalsabex.Broker.Api.MixItem> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MixItem>();

	#endregion

	#region Constructor

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MixItem___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	#endregion

	#region Overrides

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MixItem___Proxy Copy()
	{
		Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MixItem___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MixItem___Proxy) MemberwiseClone();
		_backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MixItem>(_backing);
		return copy;
	}

	#endregion

	#region IReferenceTypeProxy Members

	IRemotingContext IReferenceTypeProxy.Context    { get { return _cx; } }
	long             IReferenceTypeProxy.ObjectId   { get { return _oid; } }


	/// <summary>
	/// Reads an integer count, then decodes that many objects with the context and casts each one
	/// to MixItem. pos is passed by ref, so the caller resumes right after the last element. For
	/// n=3 there is one ReadInteger and three GetObject calls. A failed cast throws before _backing
	/// is assigned, so the old contents stay. A negative count makes the List constructor throw
	/// before any element is read.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r,
	                       ref int pos)
	{
		int n = RemotingUtils.ReadInteger(r, ref pos);
		System.Collections.Generic.List<Zalsabex.Broker.Api.MixItem> backing =
			new System.Collections.Generic.List<Zalsabex.Broker.Api.MixItem>(n);

		for (int c = 0; c < n; c++)
		{
			Zalsabex.Broker.Api.MixItem p = (Zalsabex.Broker.Api.MixItem)
				_cx.GetObject(r, ref pos);
			backing.Add(p);
		}

		// The initial fill assigns directly, with no barrier and no event, so subscribers are not
		// told about the first load.
		if (initial)
			_backing = backing;
		else
		{
			// The barrier runs before the swap, and the event fires after it, so handlers that
			// read the list see the new contents.
			WriteBarrier(false);
			_backing = backing;
			FireEvent(ChangedEvent, h => h(this));
		}
	}

	#region ChangedEvent

	/// <summary>
	/// Static, so there is one event key per proxy type. Handlers added through IDataSource.Changed
	/// are stored against this key through AddHandler.
	/// </summary>
	static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

	#endregion

	/// <summary>
	/// No remote event ids are mapped for this type, so every id throws MissingEventException.
	/// Subscribers learn of changes only through Populate.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		throw new MissingEventException("unknown event id: " + eid);
	}

	#endregion

	#region Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MixItem> Members

	#region Changed

	event DataSourceChangedDelegate IDataSource.Changed
	{ 
		add
		{ 
			AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); 
		} 
		remove
		{ 
			RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); 
		}
	}

	#endregion

	#region IsLoading

	/// <summary>
	/// Always false: the contents are either the empty initial list or one that has been fully
	/// decoded.
	/// </summary>
	public bool IsLoading { get { return false; } }

	#endregion

	#region Read only implementation

	/// <summary>
	/// Each mutator throws, so the contents change only when Populate decodes a new list.
	/// </summary>
	public void Insert(int index, Zalsabex.Broker.Api.MixItem item)
	{
		throw new System.NotSupportedException();
	}
	
	public void RemoveAt(int index)
	{
		throw new System.NotSupportedException();
	}
	
	public void Add(Zalsabex.Broker.Api.MixItem item)
	{
		throw new System.NotSupportedException();
	}
	
	public void Clear()
	{
		throw new System.NotSupportedException();
	}
	
	public bool Remove(Zalsabex.Broker.Api.MixItem item)
	{
		throw new System.NotSupportedException();
	}

	#endregion

	#region CopyTo

	public void CopyTo(Zalsabex.Broker.Api.MixItem[] array, int arrayIndex)
	{
		// Read only fetches the list reference, and the copy runs after Read returns. Because
		// Populate replaces the list instead of editing it, the copy comes from one whole
		// snapshot.
		Read(self => self._backing).CopyTo(array, arrayIndex);
	}
	
	#endregion

	#region Count

	public int Count
	{
		get { return Read(self => self._backing.Count); }
	}

	#endregion

	#region IsReadOnly

	public bool IsReadOnly { get { return true; } }

	#endregion

	#region IndexOf

	public int IndexOf(Zalsabex.Broker.Api.MixItem item)
	{
		return Read(self => self._backing.IndexOf(item));
	}

	#endregion

	#region this

	public Zalsabex.Broker.Api.MixItem this[int index]
	{
		// An index out of range throws ArgumentOutOfRangeException from List, unlike
		// subscript_get, which returns null.
		get { return Read(self => self._backing[index]); }
		set { throw new System.NotSupportedException(); }
	}

	#endregion

	#region Contains
	
	public bool Contains(Zalsabex.Broker.Api.MixItem item)
	{
		return Read(self => self._backing.Contains(item));
	}

	#endregion

	#region GetEnumerator<T>

	public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.MixItem> GetEnumerator()
	{
		// The enumerator walks the list that is current at call time. A later Populate swaps in a
		// new list and leaves this enumerator's list untouched.
		return Read(self => self._backing).GetEnumerator();
	}

	#endregion

	#region GetEnumerator

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}

	#endregion

	#endregion

	#region Eldelin.Broker.Api.IDataSource Members

	#region this

	object IDataSource.this[int index]
	{
		// Indexes into the list after Read has returned it, with the same throwing range rule as
		// the typed indexer.
		get { return Read(self => self._backing)[index]; }
	}

	#endregion

	#endregion

	#region Eldelin.Broker.DynamicMarshal Members

	public int property_count  { get { return Count; } }
	/// <summary>
	/// Returns null instead of throwing for any index out of range. With two elements, idx 1 gives
	/// the second element, while idx 2 or -1 gives null.
	/// </summary>
	public object subscript_get(int idx)
	{
		return Read(self => idx >= 0 && idx < self._backing.Count ?  self._backing[idx] : null);
	}

	#endregion
}
//------------ Eldelin.Broker.Api.DataList`1[[Eldelin.Broker.Api.TuneInOutline, Zalsabex.Broker.Api, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]]----------------- 


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TuneInOutline___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TuneInOutline___Proxy, RemotingThread>
                                                  , DataList<Zalsabex.Broker.Api.TuneInOutline>
                                                  , IReferenceTypeProxy
{
	#region Fields

	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Like the MixItem proxy's list: empty until Populate runs, and only ever replaced whole.
	/// </summary>
	private System.Collections.Generic.List<Zalsabex.Broker.Api.TuneInOutline> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.TuneInOutline>();

	#endregion

	#region Constructor

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TuneInOutline___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	#endregion

	#region Overrides

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TuneInOutline___Proxy Copy()
	{
		Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TuneInOutline___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TuneInOutline___Proxy) MemberwiseClone();
		_backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.TuneInOutline>(_backing);
		return copy;
	}

	#endregion

	#region IReferenceTypeProxy Members

	IRemotingContext IReferenceTypeProxy.Context    { get { return _cx; } }
	long             IReferenceTypeProxy.ObjectId   { get { return _oid; } }


	/// <summary>
	/// Same decoding as the MixItem proxy's Populate, with each decoded object cast to
	/// TuneInOutline; a wrong type throws before the list is swapped.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r,
	                       ref int pos)
	{
		int n = RemotingUtils.ReadInteger(r, ref pos);
		System.Collections.Generic.List<Zalsabex.Broker.Api.TuneInOutline> backing =
			new System.Collections.Generic.List<Zalsabex.Broker.Api.TuneInOutline>(n);

		for (int c = 0; c < n; c++)
		{
			Zalsabex.Broker.Api.TuneInOutline p = (Zalsabex.Broker.Api.TuneInOutline)
				_cx.GetObject(r, ref pos);
			backing.Add(p);
		}

		if (initial)
			_backing = backing;
		else
		{
			// As in the MixItem proxy, the barrier runs before the swap and the event fires after
			// it.
			WriteBarrier(false);
			_backing = backing;
			FireEvent(ChangedEvent, h => h(this));
		}
	}

	#region ChangedEvent

	/// <summary>
	/// A separate static key from the MixItem proxy's, so Changed handlers for the two list types
	/// never mix.
	/// </summary>
	static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

	#endregion

	/// <summary>
	/// Every event id is rejected here as well; only Populate reports changes.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		throw new MissingEventException("unknown event id: " + eid);
	}

	#endregion

	#region Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TuneInOutline> Members

	#region Changed

	event DataSourceChangedDelegate IDataSource.Changed
	{ 
		add
		{ 
			AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); 
		} 
		remove
		{ 
			RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); 
		}
	}

	#endregion

	#region IsLoading

	public bool IsLoading { get { return false; } }

	#endregion

	#region Read only implementation

	public void Insert(int index, Zalsabex.Broker.Api.TuneInOutline item)
	{
		throw new System.NotSupportedException();
	}
	
	public void RemoveAt(int index)
	{
		throw new System.NotSupportedException();
	}
	
	public void Add(Zalsabex.Broker.Api.TuneInOutline item)
	{
		throw new System.NotSupportedException();
	}
	
	public void Clear()
	{
		throw new System.NotSupportedException();
	}
	
	public bool Remove(Zalsabex.Broker.Api.TuneInOutline item)
	{
		throw new System.NotSupportedException();
	}

	#endregion

	#region CopyTo

	public void CopyTo(Zalsabex.Broker.Api.TuneInOutline[] array, int arrayIndex)
	{
		// Copies from the list reference that Read returned, so a concurrent swap by Populate does
		// not change what is copied.
		Read(self => self._backing).CopyTo(array, arrayIndex);
	}
	
	#endregion

	#region Count

	public int Count
	{
		get { return Read(self => self._backing.Count); }
	}

	#endregion

	#region IsReadOnly

	public bool IsReadOnly { get { return true; } }

	#endregion

	#region IndexOf

	public int IndexOf(Zalsabex.Broker.Api.TuneInOutline item)
	{
		return Read(self => self._backing.IndexOf(item));
	}

	#endregion

	#region this

	public Zalsabex.Broker.Api.TuneInOutline this[int index]
	{
		get { return Read(self => self._backing[index]); }
		set { throw new System.NotSupportedException(); }
	}

	#endregion

	#region Contains
	
	public bool Contains(Zalsabex.Broker.Api.TuneInOutline item)
	{
		return Read(self => self._backing.Contains(item));
	}

	#endregion

	#region GetEnumerator<T>

	public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.TuneInOutline> GetEnumerator()
	{
		// Enumerates the snapshot that is current when the call is made; replacements made later
		// are not seen.
		return Read(self => self._backing).GetEnumerator();
	}

	#endregion

	#region GetEnumerator

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}

	#endregion

	#endregion

	#region Eldelin.Broker.Api.IDataSource Members

	#region this

	object IDataSource.this[int index]
	{
		get { return Read(self => self._backing)[index]; }
	}

	#endregion

	#endregion

	#region Eldelin.Broker.DynamicMarshal Members

	public int property_count  { get { return Count; } }
	/// <summary>
	/// Same rule as the MixItem proxy: any index out of range yields null instead of an exception.
	/// </summary>
	public object subscript_get(int idx)
	{
		return Read(self => idx >= 0 && idx < self._backing.Count ?  self._backing[idx] : null);
	}

	#endregion
}
#endregion
