/*
 * Defines two read-only list proxies, one for DspPreset and one for ParametricEqualizerPreset,
 * that are identical apart from their element type. Each holds a remote context and object id,
 * plus a local list of elements. Populate is the only path that loads or replaces that list: it
 * decodes a count and that many objects from a byte buffer. Later calls also fire the class-wide
 * Changed event. Readers go through the SharedObject Read helper. Every mutating list member
 * throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy
    : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy, Zalsabex.Broker.RemotingThread>,
      Zalsabex.Broker.Remoting.IReferenceTypeProxy,
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.DspPreset>,
      IList<Zalsabex.Broker.Api.DspPreset>,
      ICollection<Zalsabex.Broker.Api.DspPreset>,
      IEnumerable<Zalsabex.Broker.Api.DspPreset>,
      IEnumerable,
      System.IDataSource
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Populate and Copy replace this list with a new one rather than changing it in place. A list
    /// reference handed out by Read therefore keeps its contents while a reader uses it.
    /// </summary>
    private List<Zalsabex.Broker.Api.DspPreset> _backing = new List<Zalsabex.Broker.Api.DspPreset>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.DspPreset>(_backing);
        return copy;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// The buffer holds a count followed by that many encoded objects, and pos is advanced past all
    /// of them. For example, with a count of 2, two GetObject calls each consume one element,
    /// leaving pos just after the second. The props argument is not read.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);
        // The new list is built in full before it is swapped in, so readers never see a
        // half-filled list.
        var nb = new List<Zalsabex.Broker.Api.DspPreset>(count);
        for (int ix = 0; ix < count; ++ix)
        {
            var el = (Zalsabex.Broker.Api.DspPreset)_cx.GetObject(r, ref pos);
            nb.Add(el);
        }
        // The first load only assigns the list. Later loads call WriteBarrier before the swap and
        // raise ChangedEvent once the new list is in place.
        if (initial)
        {
           _backing = nb;
        }
        else
        {
            WriteBarrier(false);
            _backing = nb;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// The type declares no events, so every event id is rejected; eid 7 throws with the message
    /// "unknown event id: 7".
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add{AddHandler(ChangedEvent, value);}
        remove{RemoveHandler(ChangedEvent, value);}
    }

    /// <summary>
    /// Static, so this single key is shared by every instance of the class. It is passed to
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    public bool IsLoading { get { return false; } }

    public void Insert(int index, Zalsabex.Broker.Api.DspPreset item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.DspPreset item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.DspPreset item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.DspPreset[] array, int arrayIndex)
    {
        // Read only fetches the list reference; the copy itself runs after Read returns, on the
        // list current at that moment.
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

    public int IndexOf(Zalsabex.Broker.Api.DspPreset item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.DspPreset this[int index]
    {
        get{return Read(self => self._backing[index]);}
        set{throw new NotSupportedException();}
    }

    public bool Contains(Zalsabex.Broker.Api.DspPreset item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.DspPreset> GetEnumerator()
    {
        // The enumerator walks the list fetched here. A later Populate installs a new list and
        // leaves this one untouched.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable)Read(self => self._backing)).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
        // Out-of-range indexes throw the List indexer's exception here, unlike subscript_get.
        get { return Read(self => self._backing)[index]; }
    }

    public int property_count { get { return Count; } }
    /// <summary>
    /// Bounds are checked inside one Read, so a bad index yields null instead of throwing. With
    /// three elements, idx 3 or -1 gives null and idx 2 gives the last element.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]); }
}

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy
    : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy, Zalsabex.Broker.RemotingThread>,
      Zalsabex.Broker.Remoting.IReferenceTypeProxy,
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ParametricEqualizerPreset>,
      IList<Zalsabex.Broker.Api.ParametricEqualizerPreset>,
      ICollection<Zalsabex.Broker.Api.ParametricEqualizerPreset>,
      IEnumerable<Zalsabex.Broker.Api.ParametricEqualizerPreset>,
      IEnumerable,
      System.IDataSource
{
    /// <summary>
    /// Remote context used to decode each element in Populate; also exposed through
    /// IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    private List<Zalsabex.Broker.Api.ParametricEqualizerPreset> _backing = new List<Zalsabex.Broker.Api.ParametricEqualizerPreset>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.ParametricEqualizerPreset>(_backing);
        return copy;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Same wire layout as the DspPreset proxy: an integer count, then count objects decoded by the
    /// context. The GetObject result is cast to ParametricEqualizerPreset, so an element of another
    /// type throws InvalidCastException.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);
        var nb = new List<Zalsabex.Broker.Api.ParametricEqualizerPreset>(count);
        for (int ix = 0; ix < count; ++ix)
        {
            var el = (Zalsabex.Broker.Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
            nb.Add(el);
        }
        // The initial load skips both the barrier and the event; updates do both, with the event
        // fired after the assignment.
        if (initial)
        {
           _backing = nb;
        }
        else
        {
            WriteBarrier(false);
            _backing = nb;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// No event ids are defined for this type, so every notification throws MissingEventException
    /// naming the id.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add{AddHandler(ChangedEvent, value);}
        remove{RemoveHandler(ChangedEvent, value);}
    }

    /// <summary>
    /// One shared key per proxy class, separate from the DspPreset proxy's key because each class
    /// declares its own static field.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// All mutators throw. Contents change only through Populate, which is consistent with
    /// IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.ParametricEqualizerPreset item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.ParametricEqualizerPreset item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.ParametricEqualizerPreset item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.ParametricEqualizerPreset[] array, int arrayIndex)
    {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get
        {
            // Each Read call sees the list current at that moment. Count followed by an index can
            // straddle a Populate and refer to different lists.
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

    public int IndexOf(Zalsabex.Broker.Api.ParametricEqualizerPreset item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.ParametricEqualizerPreset this[int index]
    {
        get{return Read(self => self._backing[index]);}
        set{throw new NotSupportedException();}
    }

    public bool Contains(Zalsabex.Broker.Api.ParametricEqualizerPreset item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.ParametricEqualizerPreset> GetEnumerator()
    {
        // Iterates a stable list reference, since updates swap the field instead of editing the
        // list.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable)Read(self => self._backing)).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
        // Fetches the list and then indexes it outside Read. A bad index throws, where
        // subscript_get would return null.
        get { return Read(self => self._backing)[index]; }
    }

    public int property_count { get { return Count; } }
    /// <summary>
    /// With an empty list, any idx returns null.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]); }
}
