/*
 * Mirrors a remote list of KKBoxStreamFormat values as a read-only DataList on the client.
 * Populate decodes a count and then that many integers from a message buffer, casts each one to
 * the enum and swaps the new list into _backing. Any update after the first also raises the
 * Changed event. Every member that reads _backing does so through Read, and every mutator throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;

using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy :
	Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy, RemotingThread>,
	IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat>
{
	/// <summary>
	/// Set once by the constructor and only handed out through the IReferenceTypeProxy members.
	/// </summary>
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Starts empty, so Count is 0 and enumeration yields nothing until the first Populate.
	/// </summary>
	private List<Zalsabex.Broker.Api.KKBoxStreamFormat> _backing = new List<Zalsabex.Broker.Api.KKBoxStreamFormat>();
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy Copy()
	{
		var copyOfThis = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy)MemberwiseClone();
		_backing = new List<Zalsabex.Broker.Api.KKBoxStreamFormat>(_backing);
		return copyOfThis;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Moves pos past the whole list. For example, the integers 3, 0, 2, 1 give a three-item list
	/// holding the enum values 0, 2 and 1. A leading 0 gives an empty list. props is not read.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		var __n = RemotingUtils.ReadInteger(r, ref pos);
		var __n_backing = new List<Zalsabex.Broker.Api.KKBoxStreamFormat>(__n);
		for(int __i = 0; __i < __n; __i++)
		{
			// The cast has no range check, so an integer with no named member is kept as it is.
			var __o = (Zalsabex.Broker.Api.KKBoxStreamFormat)RemotingUtils.ReadInteger(r, ref pos);
			__n_backing.Add(__o);
		}
		// The first fill skips both the barrier and the event. Later fills call WriteBarrier
		// before the swap and then pass this proxy to the Changed handlers.
		if(initial)
		{
			_backing = __n_backing;
			return;
		}
		else
		{
			WriteBarrier(false);
			_backing = __n_backing;
			FireEvent(ChangedEvent, h => h(this));
		}
	}
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		// No remote events are defined for this list, so every event id is rejected.
		throw new MissingEventException("unknown event id: " + eid);
	}
	private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new ();
	event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

	public bool IsLoading {
		get { return false; }
	}
	public void Insert(int index, Zalsabex.Broker.Api.KKBoxStreamFormat item)
	{
		throw new System.NotSupportedException();
	}
	public void RemoveAt(int index)
	{
		throw new System.NotSupportedException();
	}
	public void Add(Zalsabex.Broker.Api.KKBoxStreamFormat item)
	{
		throw new System.NotSupportedException();
	}
	public void Clear()
	{
		throw new System.NotSupportedException();
	}
	public bool Remove(Zalsabex.Broker.Api.KKBoxStreamFormat item)
	{
		throw new System.NotSupportedException();
	}
	public void CopyTo(Zalsabex.Broker.Api.KKBoxStreamFormat[] array, int arrayIndex)
	{
		// Populate puts a new list in place instead of editing the old one, so a list taken from
		// Read stays unchanged while it is copied or enumerated outside Read.
		Read(self => self._backing).CopyTo(array, arrayIndex);
	}
	public int Count { get { return Read(self => self._backing.Count); } }
	public bool IsReadOnly {
		get { return true; }
	}
	public int IndexOf(Zalsabex.Broker.Api.KKBoxStreamFormat item)
	{
		return Read(self => self._backing.IndexOf(item));
	}
	public Zalsabex.Broker.Api.KKBoxStreamFormat this[int index] { get { return Read(self => self._backing[index]); } set { throw new System.NotSupportedException(); } }
	public bool Contains(Zalsabex.Broker.Api.KKBoxStreamFormat item)
	{
		return Read(self => self._backing.Contains(item));
	}
	public IEnumerator<Zalsabex.Broker.Api.KKBoxStreamFormat> GetEnumerator()
	{
		return ((IEnumerator<Zalsabex.Broker.Api.KKBoxStreamFormat>)Read(self => self._backing).GetEnumerator());
	}
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Read(self => self._backing).GetEnumerator();
	}
	object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

	public int property_count { get { return Count; } }
    /// <summary>
    /// An out-of-range idx returns null instead of throwing as the indexer does. With two items, an
    /// idx of 2 or -1 gives null.
    /// </summary>
    public object subscript_get(int idx) { return Read<object>(self => { if(idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }); }
}
