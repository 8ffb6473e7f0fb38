/*
 * Two proxy classes expose remote lists as read-only IList views, one holding RaatServer items and
 * one holding SqueezeboxAudioDevice items, and are otherwise identical. Populate decodes a count
 * followed by that many objects from the remoting buffer and swaps the result in as a whole new
 * list. A non-initial update calls WriteBarrier(false) before the swap and fires the Changed event
 * after it. Every read goes through the base class's Read with a lambda on the instance. Every
 * mutator throws NotSupportedException, and any incoming event id is rejected with
 * MissingEventException.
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
/// Proxy for a remote DataList of RaatServer, identified by the context and object id given to the
/// constructor.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer>, IList<Zalsabex.Broker.Api.RaatServer>, ICollection<Zalsabex.Broker.Api.RaatServer>, IEnumerable<Zalsabex.Broker.Api.RaatServer>, IEnumerable, IDataSource {
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    /// <summary>
    /// Never mutated in place, only replaced, so a list handed out by Read keeps its contents after
    /// a later Populate.
    /// </summary>
    private List<Zalsabex.Broker.Api.RaatServer> _backing = new List<Zalsabex.Broker.Api.RaatServer>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy Copy() {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.RaatServer>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Reads n, then n objects through _cx.GetObject, advancing pos past all of them; for example a
    /// buffer holding 2 and two encoded servers leaves a two-item list. An n of zero yields an
    /// empty list and still fires Changed on a non-initial call. A negative n makes the List
    /// constructor throw ArgumentOutOfRangeException.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int n = RemotingUtils.ReadInteger(r, ref pos);
        var list = new List<Zalsabex.Broker.Api.RaatServer>(n);
        for (int i = 0; i < n; i++) {
            var item = (Zalsabex.Broker.Api.RaatServer)_cx.GetObject(r, ref pos);
            list.Add(item);
        }
        // The initial fill only assigns; later updates need the barrier first and the Changed
        // notification afterwards.
        if ( initial ) {
            _backing = list;
        } else {
            WriteBarrier(false);
            _backing = list;
            FireEvent(ChangedEvent, (DataSourceChangedDelegate h) => h.Invoke(this));
        }
    }

    /// <summary>
    /// This list has no events, so every event id ends in an exception.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    public bool     IsLoading { get { return false; } }
    public void     Insert (int index, Zalsabex.Broker.Api.RaatServer item) { throw new NotSupportedException(); }
    public void     RemoveAt (int index) { throw new NotSupportedException(); }
    public void     Add (Zalsabex.Broker.Api.RaatServer item) { throw new NotSupportedException(); }
    public void     Clear () { throw new NotSupportedException(); }
    public bool     Remove (Zalsabex.Broker.Api.RaatServer item) { throw new NotSupportedException(); }
    /// <summary>
    /// Fails when array is too small from arrayIndex, with the standard List.CopyTo exceptions.
    /// </summary>
    public void     CopyTo (Zalsabex.Broker.Api.RaatServer[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int      Count { get { return Read(self => self._backing.Count); } }
    public bool     IsReadOnly { get { return true; } }
    public int      IndexOf (Zalsabex.Broker.Api.RaatServer item) { return Read(self => self._backing.IndexOf(item)); }

    public Zalsabex.Broker.Api.RaatServer this[int index] {
        // Out-of-range indexes throw from List; subscript_get is the variant that returns null
        // instead.
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains (Zalsabex.Broker.Api.RaatServer item) {
        return Read(self => self._backing.Contains(item));
    }

    /// <summary>
    /// Enumerates the list current at the time of the call; a later Populate swaps in a new list
    /// without disturbing it.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.RaatServer> GetEnumerator () {
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator () {
        return Read(self => self._backing).GetEnumerator();
    }

    object IDataSource.this [int index] { get { return Read(self => self._backing)[index]; } }

    /// <summary>
    /// Static, so one Event object per class serves as the key passed to AddHandler, RemoveHandler
    /// and FireEvent.
    /// </summary>
    static Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event                                   System.DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

    /// <summary>
    /// Reports the element count, not a number of properties.
    /// </summary>
    public int property_count { get { return Count; } }

    /// <summary>
    /// Bounds-checked read: with three items, idx 2 returns the last item, while idx 3 or -1
    /// returns null.
    /// </summary>
    public object subscript_get (int idx) {
        return Read(self => (idx >= 0 && idx < self._backing.Count) ? self._backing[idx] : null);
    }
}

/// <summary>
/// Same proxy as the RaatServer list, for SqueezeboxAudioDevice items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice>, IList<Zalsabex.Broker.Api.SqueezeboxAudioDevice>, ICollection<Zalsabex.Broker.Api.SqueezeboxAudioDevice>, IEnumerable<Zalsabex.Broker.Api.SqueezeboxAudioDevice>, IEnumerable, IDataSource {
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    private List<Zalsabex.Broker.Api.SqueezeboxAudioDevice> _backing = new List<Zalsabex.Broker.Api.SqueezeboxAudioDevice>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy Copy() {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.SqueezeboxAudioDevice>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Decodes count-prefixed items exactly as the RaatServer Populate does, including the initial
    /// versus update split.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int n = RemotingUtils.ReadInteger(r, ref pos);
        var list = new List<Zalsabex.Broker.Api.SqueezeboxAudioDevice>(n);
        for (int i = 0; i < n; i++) {
            var item = (Zalsabex.Broker.Api.SqueezeboxAudioDevice)_cx.GetObject(r, ref pos);
            list.Add(item);
        }
        if ( initial ) {
            _backing = list;
        } else {
            // Runs before the swap so that a non-initial update goes through the barrier before
            // _backing changes.
            WriteBarrier(false);
            _backing = list;
            FireEvent(ChangedEvent, (DataSourceChangedDelegate h) => h.Invoke(this));
        }
    }

    /// <summary>
    /// No event ids are known here either.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    public bool     IsLoading { get { return false; } }
    public void     Insert (int index, Zalsabex.Broker.Api.SqueezeboxAudioDevice item) { throw new NotSupportedException(); }
    public void     RemoveAt (int index) { throw new NotSupportedException(); }
    public void     Add (Zalsabex.Broker.Api.SqueezeboxAudioDevice item) { throw new NotSupportedException(); }
    public void     Clear () { throw new NotSupportedException(); }
    public bool     Remove (Zalsabex.Broker.Api.SqueezeboxAudioDevice item) { throw new NotSupportedException(); }
    public void     CopyTo (Zalsabex.Broker.Api.SqueezeboxAudioDevice[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int      Count { get { return Read(self => self._backing.Count); } }
    public bool     IsReadOnly { get { return true; } }
    public int      IndexOf (Zalsabex.Broker.Api.SqueezeboxAudioDevice item) { return Read(self => self._backing.IndexOf(item)); }

    public Zalsabex.Broker.Api.SqueezeboxAudioDevice this[int index] {
        // Throws for indexes outside 0 to Count-1.
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains (Zalsabex.Broker.Api.SqueezeboxAudioDevice item) {
        return Read(self => self._backing.Contains(item));
    }

    /// <summary>
    /// Iterates a list that is never changed afterwards, because updates replace it instead of
    /// editing it.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.SqueezeboxAudioDevice> GetEnumerator () {
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator () {
        return Read(self => self._backing).GetEnumerator();
    }

    object IDataSource.this [int index] { get { return Read(self => self._backing)[index]; } }

    /// <summary>
    /// One static key per class, shared by every instance through the handler helpers.
    /// </summary>
    static Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event                                   System.DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

    public int property_count { get { return Count; } }

    /// <summary>
    /// Returns null for any index outside 0 to Count-1 and does not throw.
    /// </summary>
    public object subscript_get (int idx) {
        return Read(self => (idx >= 0 && idx < self._backing.Count) ? self._backing[idx] : null);
    }
}
