/*
 * Mirrors two remote lists of audio device objects as read-only local collections, one class per
 * element type with otherwise identical code. A list's contents arrive only through Populate,
 * which decodes a count and that many objects from a byte buffer through the remoting context and
 * swaps in a fresh backing list. After the initial fill, Populate also calls WriteBarrier and
 * raises the Changed event. Every reading member goes through the base class's Read, and every
 * mutating member throws NotSupportedException, so callers only see the latest decoded snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Proxy for a remote list of GalvelinAudioDevice, exposed as IList, as the DataList API type and
/// as an IDataSource whose Changed event reports each replacement of the contents.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy, RemotingThread>,
    IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice>,
    IList<Zalsabex.Broker.Api.GalvelinAudioDevice>,
    ICollection<Zalsabex.Broker.Api.GalvelinAudioDevice>,
    IEnumerable<Zalsabex.Broker.Api.GalvelinAudioDevice>,
    IEnumerable,
    System.IDataSource
{
    /// <summary>
    /// Returned through IReferenceTypeProxy.Context and also used by Populate to decode each
    /// element.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Starts empty, so Count is 0 and enumeration yields nothing until Populate runs. It is only
    /// ever replaced by a new list, never edited in place, which is what lets readers keep using a
    /// reference after Read returns.
    /// </summary>
    private List<Zalsabex.Broker.Api.GalvelinAudioDevice> _backing = new List<Zalsabex.Broker.Api.GalvelinAudioDevice>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy)base.MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.GalvelinAudioDevice>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return this._cx; } }

    long IReferenceTypeProxy.ObjectId { get { return this._oid; } }

    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The buffer begins with the element count. pos is passed by ref, so each read advances it
        // and after the loop it sits just past the last element. Example: a count of 2 followed by
        // two encoded objects gives two GetObject calls and a two-element list.
        int k = RemotingUtils.ReadInteger(r, ref pos);
        // The new list is built separately so the backing list is swapped in one assignment rather
        // than filled item by item.
        var p = new List<Zalsabex.Broker.Api.GalvelinAudioDevice>(k);
        for (int v = 0; v < k; v++)
        {
            // Cast through object because GetObject's static return type isn't the element type.
            var x = (Zalsabex.Broker.Api.GalvelinAudioDevice)(object)_cx.GetObject(r, ref pos);
            p.Add(x);
        }

        // The initial fill assigns directly, with no barrier and no event. Later fills call
        // WriteBarrier first and raise Changed after the swap, so handlers already see the new
        // contents.
        if (initial)
        {
            _backing = p;
        }
        else
        {
            WriteBarrier(false);
            _backing = p;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// Static, so one Event object serves every instance of this class; it is the key passed to
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    void NotifyChanged(DataSourceChangedDelegate h) { h(this); }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This list declares no remote events, so any event id reaching it is rejected.
        throw new MissingEventException("unknown event id: " + eid);
    }

    event DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Always false, since the contents arrive whole in a single Populate call.
    /// </summary>
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// IsReadOnly is true, and Insert, RemoveAt, Add, Clear, Remove and the indexer setter all
    /// throw NotSupportedException.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.GalvelinAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.GalvelinAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.GalvelinAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.GalvelinAudioDevice[] array, int arrayIndex)
    {
        // Read hands back the list reference, and the copy happens after Read returns. This is
        // sound only because Populate swaps lists rather than editing one.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return Read(self => self._backing.Count); }
    }

    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.GalvelinAudioDevice item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.GalvelinAudioDevice this[int index]
    {
        get
        {
            // An out-of-range index throws from List's indexer, unlike subscript_get.
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public bool Contains(Zalsabex.Broker.Api.GalvelinAudioDevice item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.GalvelinAudioDevice> GetEnumerator()
    {
        // The enumerator walks the list that was current at the call; a later Populate swaps in a
        // new list and leaves it undisturbed.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
        // Unlike subscript_get, an out-of-range index throws here.
        get { return Read(self => self._backing)[index]; }
    }

    public int property_count { get { return Count; } }

    /// <summary>
    /// Returns null instead of throwing for any out-of-range index: with 3 items, idx 3 or -1 gives
    /// null and idx 2 gives the last item. The bounds check and the indexing run inside one Read,
    /// so both see the same list.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read(self =>
        {
            if (idx < 0 || idx >= self._backing.Count)
                return null;
            return (object)self._backing[idx];
        });
    }
}

/// <summary>
/// Same proxy as the GalvelinAudioDevice list, with RaatAudioDevice as the element type.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy, RemotingThread>,
    IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice>,
    IList<Zalsabex.Broker.Api.RaatAudioDevice>,
    ICollection<Zalsabex.Broker.Api.RaatAudioDevice>,
    IEnumerable<Zalsabex.Broker.Api.RaatAudioDevice>,
    IEnumerable,
    System.IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private List<Zalsabex.Broker.Api.RaatAudioDevice> _backing = new List<Zalsabex.Broker.Api.RaatAudioDevice>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy)base.MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.RaatAudioDevice>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return this._cx; } }

    long IReferenceTypeProxy.ObjectId { get { return this._oid; } }

    /// <summary>
    /// Same protocol as the GalvelinAudioDevice list: a count, then that many encoded objects, with
    /// pos left just past the last one.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int k = RemotingUtils.ReadInteger(r, ref pos);
        var p = new List<Zalsabex.Broker.Api.RaatAudioDevice>(k);
        for (int v = 0; v < k; v++)
        {
            var x = (Zalsabex.Broker.Api.RaatAudioDevice)(object)_cx.GetObject(r, ref pos);
            p.Add(x);
        }

        // The initial fill stores the list silently. Later fills are preceded by
        // WriteBarrier(false) and followed by a Changed event.
        if (initial)
        {
            _backing = p;
        }
        else
        {
            WriteBarrier(false);
            _backing = p;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// One static Event object shared by all instances of this class and used as the key for
    /// Changed subscriptions.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    void NotifyChanged(DataSourceChangedDelegate h) { h(this); }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No remote events are declared for this list, so every event id is rejected.
        throw new MissingEventException("unknown event id: " + eid);
    }

    event DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    public bool IsLoading { get { return false; } }

    public void Insert(int index, Zalsabex.Broker.Api.RaatAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.RaatAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.RaatAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.RaatAudioDevice[] array, int arrayIndex)
    {
        // Copies from the list reference taken inside Read; later swaps by Populate don't affect
        // it.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return Read(self => self._backing.Count); }
    }

    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.RaatAudioDevice item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.RaatAudioDevice this[int index]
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

    public bool Contains(Zalsabex.Broker.Api.RaatAudioDevice item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.RaatAudioDevice> GetEnumerator()
    {
        // Enumerates the snapshot current at the call.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
        get { return Read(self => self._backing)[index]; }
    }

    public int property_count { get { return Count; } }

    public object subscript_get(int idx)
    {
        return Read(self =>
        {
            // Out-of-range indexes, negative or at least Count, yield null rather than an
            // exception.
            if (idx < 0 || idx >= self._backing.Count)
                return null;
            return (object)self._backing[idx];
        });
    }
}
