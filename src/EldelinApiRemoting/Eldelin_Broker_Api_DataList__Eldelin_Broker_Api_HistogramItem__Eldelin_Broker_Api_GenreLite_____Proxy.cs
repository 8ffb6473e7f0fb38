/*
 * Exposes a remote list of genre histogram items as a read-only local list that is filled from
 * serialized bytes. The list is filled through Populate, which decodes a count and that many
 * objects through the remoting context and then swaps the new list into _backing. Reads of
 * _backing go through Read, with the instance passed as self. Any change through the list
 * interface throws, so updates arrive only through Populate.
 */
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite_____Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite_____Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>
{

	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	private readonly long _oid;

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite_____Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite_____Proxy Copy()
	{
	var v = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite_____Proxy)MemberwiseClone();

	_backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>(_backing);
	return v;
	}

	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
	get { return _cx; }
	}

	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
	get { return _oid; }
	}

	private List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>> _backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>();

	/// <summary>
	/// Decodes a count k, then k objects; for k = 3 it makes three GetObject calls, each advancing
	/// pos. The first fill only assigns _backing. Later fills call WriteBarrier(false), swap the
	/// list and raise Changed.
	/// </summary>
	internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
	var k = RemotingUtils.ReadInteger(r, ref pos);
	var vv = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>(k);
	for (var i = 0; i < k; i++)
	{
		var v = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>)_cx.GetObject(r, ref pos);
		vv.Add(v);
	}
	if (initial)
	{
		// The initial fill neither calls WriteBarrier nor raises Changed.
		_backing = vv;
		return;
	}
	/* UPDATE */ 
	{
	WriteBarrier(false);
		// _backing is replaced with a new list, never changed in place, so a list already taken by
		// a reader keeps its old items.
		_backing = vv;
		FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
	}
	}

	/// <summary>
	/// This type declares no events, so every event id throws.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		throw new MissingEventException("unknown event id: " + eid);
	}

	/// <summary>
	/// The event object is static, so it is shared by all instances; handlers are added through
	/// AddHandler on each instance.
	/// </summary>
	private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
	event DataSourceChangedDelegate IDataSource.Changed
	{
		add { AddHandler(ChangedEvent, value); }
		remove { RemoveHandler(ChangedEvent, value); }
	}
	public bool IsLoading { get { return false; } }

	/// <summary>
	/// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException,
	/// matching IsReadOnly being true.
	/// </summary>
	public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> item)
	{
	throw new NotSupportedException();
	}
	public void RemoveAt(int index)
	{
	throw new NotSupportedException();
	}
	public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> item)
	{
	throw new NotSupportedException();
	}
	public void Clear()
	{
	throw new NotSupportedException();
	}
	public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> item)
	{
	throw new NotSupportedException();
	}
	public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>[] array, int arrayIndex)
	{
	Read(self => self._backing).CopyTo(array, arrayIndex);
	}
	public int Count
	{
	get { return Read(self => self._backing.Count); }
	}
	public bool IsReadOnly { get { return true; } }
	public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> item)
	{
	return Read(self => self._backing.IndexOf(item));
	}
	public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> this[int index]
	{
	// An out-of-range index throws, as the list indexer does; subscript_get below returns null
	// instead.
	get {		return Read(self => self._backing[index]);
	}
	set {		throw new NotSupportedException();
	}
	}
	public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> item)
	{
	return Read(self => self._backing.Contains(item));
	}

	public IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>> GetEnumerator()
	{
		// The list is taken inside Read but enumerated after Read returns; a later Populate swaps
		// in a new list and does not affect this enumeration.
		return Read(self => self._backing).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}

	object IDataSource.this[int index]
	{
	get { return Read(self => self._backing)[index]; }
	}

	/* public status properties */
	public int property_count
	{ get { return Count; }
	}

	/* public functions */
	public object subscript_get(int idx) { return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; }); }


}
