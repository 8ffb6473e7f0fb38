/*
 * Mirrors a remote list of histogram items as a read-only local list, addressed by a remoting
 * context and object id. Populate decodes a count and then that many objects from a byte buffer
 * into a fresh list. On the first load it installs that list directly. On later loads it calls
 * WriteBarrier(false), swaps the list in and fires Changed. Every read goes through Read, and
 * every mutator throws NotSupportedException.
 */
using System;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy :
	Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy, Zalsabex.Broker.RemotingThread >, 
	Zalsabex.Broker.Remoting.IReferenceTypeProxy, 
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>>
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Populate never changes the current list in place; it builds a new list and replaces this
	/// reference.
	/// </summary>
	private System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>>();

	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy Copy()
	{
		var _c = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy)MemberwiseClone();
		_backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>>(_backing);
		return _c;
	}

	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// pos is advanced past the count and each decoded item, so the caller resumes reading after
    /// this list. For example, a count of 2 followed by two encoded objects yields a two-item list.
    /// A count of 0 yields an empty list. A negative count makes the List constructor throw before
    /// any item is read.
    /// </summary>
    internal void Populate( Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
	    int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
	
	    var backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>>(count);
		
		for (int i=0; i<count; i++)
		{
		    // Each item is decoded by the context and cast, so an object of another type throws
		    // InvalidCastException partway through. In that case _backing stays unchanged.
		    Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> v = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>)_cx.GetObject(r, ref pos);
			
			backing.Add(v);
		}

		// The initial load installs the list without a barrier or a Changed event.
		if (initial) _backing = backing;
		else
		{
			// The barrier comes before the swap, and the event comes after it, so handlers observe
			// the new list.
			WriteBarrier(false);

			_backing = backing;
		
			FireEvent(ChangedEvent, h=>h(this));
		}
		
	}

	/// <summary>
	/// No event ids are defined for this type, so every notification throws.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
	{
		throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
	}
	
	/// <summary>
	/// A single static event descriptor serves all instances. Handlers are attached through this
	/// instance's AddHandler and RemoveHandler.
	/// </summary>
	private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
	event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

	public bool IsLoading { get { return false; } }

	
	public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> item)
	{
		throw new System.NotSupportedException();
	}

	public void RemoveAt(int index)
	{
		throw new System.NotSupportedException();
	}

	public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> item)
	{
		throw new System.NotSupportedException();
	}

	public void Clear()
	{
		throw new System.NotSupportedException();
	}

	public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> item)
	{
		throw new System.NotSupportedException();
	}

	public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>[] array, int arrayIndex)
	{
	    // Read hands back the list reference itself, so the copy runs outside the lambda.
	    Read(self=>self._backing).CopyTo(array, arrayIndex);
	}

	public int Count { get { return Read(self=>self._backing.Count); } }

	public bool IsReadOnly { get { return true; } }

	public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> item)
	{
	    return Read(self=>self._backing.IndexOf(item));
	}

	public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> this[int index]
	{
		get { return Read(self=>self._backing[index]); }
		set { throw new System.NotSupportedException(); }
	}

	public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType> item)
	{
		return Read(self=>self._backing.Contains(item));
	}

	public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>> GetEnumerator()
	{
		// The enumerator walks the list reference that Read returns.
		return Read(self=>self._backing).GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Read(self=>self._backing).GetEnumerator();
	}

	/// <summary>
	/// Unlike subscript_get, this indexer throws ArgumentOutOfRangeException for a bad index.
	/// </summary>
	object System.IDataSource.this[int index] { get { return Read(self=>self._backing)[index]; } }

	public int property_count { get { return Count; } }
	public object subscript_get(int idx)
	{
		// Out-of-range indexes return null instead of throwing. For example, idx 3 on a three-item
		// list returns null.
		return Read(self=>{ if (idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; });
	}
}
