/*
 * Keeps client-side copies of remote broker objects. Each proxy is tied to a remoting context and
 * an object id, and Populate decodes that object's property values from a byte buffer into private
 * backing fields. The interface getters read those fields through the base class's Read. Updates
 * after the first population clear every field before decoding, so a property left out of an
 * update reads as null afterwards. Only the place proxy raises a Changed event after an update,
 * and none of the three proxies accepts any remote event id.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using AlbumLiteVersions = Zalsabex.Broker.Api.AlbumLiteVersions;
using TrackLiteVersions = Zalsabex.Broker.Api.TrackLiteVersions;

/// <summary>
/// Place proxy holding a name and a sort key, both decoded as strings.
/// </summary>
public class Eldelin_Broker_Api_PlaceLite_Proxy : SharedObject<Eldelin_Broker_Api_PlaceLite_Proxy, RemotingThread>, IReferenceTypeProxy, PlaceLite {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private String _backing__Eldelin_Broker_Api_PlaceLite_name;
    private String _backing__Eldelin_Broker_Api_PlaceLite_sortkey;
    internal Eldelin_Broker_Api_PlaceLite_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the context and the same string
    /// references as the source.
    /// </summary>
    protected override Eldelin_Broker_Api_PlaceLite_Proxy Copy() { Eldelin_Broker_Api_PlaceLite_Proxy n = (Eldelin_Broker_Api_PlaceLite_Proxy)MemberwiseClone(); return n; }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Sets every backing field to null; Populate calls it only when initial is false.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_PlaceLite_name = null;
        _backing__Eldelin_Broker_Api_PlaceLite_sortkey = null;
    }
    /// <summary>
    /// Reads records until a key of zero. Each nonzero key indexes props, and that mapping's
    /// LocalId picks the field: if props[3].LocalId is 2, a key of 3 is followed by a string stored
    /// as the sort key. A key outside the bounds of props throws IndexOutOfRangeException.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // On an update, WriteBarrier(false) runs before Reset, so it comes before any field
        // changes.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int k;
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1: _backing__Eldelin_Broker_Api_PlaceLite_name = RemotingUtils.ReadString(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_PlaceLite_sortkey = RemotingUtils.ReadString(r, ref pos); break;
            // Skip receives pos by reference, so the next key is read from wherever Skip leaves
            // pos.
            default: p.Skip(r, ref pos); break;
            }
        }
        // Changed fires only for updates, after all records are decoded, and each handler receives
        // this proxy.
        if (!initial) {
            FireEvent<Action<PlaceLite>>(Eldelin_Broker_Api_PlaceLite_ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// The switch has no cases, so every event id ends in MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        }
        throw new MissingEventException("unknown event id: " + eid);
    }
    event Action<PlaceLite> PlaceLite.Changed {
        add { AddHandler(Eldelin_Broker_Api_PlaceLite_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_PlaceLite_ChangedEvent, value); }
    }
    String PlaceLite.Name { get { return Read(x => x._backing__Eldelin_Broker_Api_PlaceLite_name); } }
    String PlaceLite.SortKey { get { return Read(x => x._backing__Eldelin_Broker_Api_PlaceLite_sortkey); } }
    /// <summary>
    /// Static, so one Event object serves as the key for AddHandler, RemoveHandler and FireEvent in
    /// all place proxies.
    /// </summary>
    static Event<Action<PlaceLite>> Eldelin_Broker_Api_PlaceLite_ChangedEvent = new Event<Action<PlaceLite>>();
}

/// <summary>
/// Album versions proxy with one property, a list of albums.
/// </summary>
public class Eldelin_Broker_Api_AlbumLiteVersions_Proxy : SharedObject<Eldelin_Broker_Api_AlbumLiteVersions_Proxy, RemotingThread>, IReferenceTypeProxy, AlbumLiteVersions {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private DataList<AlbumLite> _backing__Eldelin_Broker_Api_AlbumLiteVersions_albums;
    internal Eldelin_Broker_Api_AlbumLiteVersions_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
    protected override Eldelin_Broker_Api_AlbumLiteVersions_Proxy Copy() { Eldelin_Broker_Api_AlbumLiteVersions_Proxy n = (Eldelin_Broker_Api_AlbumLiteVersions_Proxy)MemberwiseClone(); return n; }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    internal void Reset() {
        _backing__Eldelin_Broker_Api_AlbumLiteVersions_albums = null;
    }
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int k;
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[k];
            switch (p.LocalId) {
            // The value is resolved through the context's GetObject and cast; an object of another
            // type throws InvalidCastException.
            case 1: _backing__Eldelin_Broker_Api_AlbumLiteVersions_albums = (DataList<AlbumLite>)_cx.GetObject(r, ref pos); break;
            default: p.Skip(r, ref pos); break;
            }
        }
        // Updates to this proxy raise no event, unlike the place proxy.
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        }
        throw new MissingEventException("unknown event id: " + eid);
    }
    DataList<AlbumLite> AlbumLiteVersions.Albums { get { return Read(x => x._backing__Eldelin_Broker_Api_AlbumLiteVersions_albums); } }
}

/// <summary>
/// Uses the same decoding as the album versions proxy, holding a list of tracks instead.
/// </summary>
public class Eldelin_Broker_Api_TrackLiteVersions_Proxy : SharedObject<Eldelin_Broker_Api_TrackLiteVersions_Proxy, RemotingThread>, IReferenceTypeProxy, TrackLiteVersions {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private DataList<TrackLite> _backing__Eldelin_Broker_Api_TrackLiteVersions_tracks;
    internal Eldelin_Broker_Api_TrackLiteVersions_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
    protected override Eldelin_Broker_Api_TrackLiteVersions_Proxy Copy() { Eldelin_Broker_Api_TrackLiteVersions_Proxy n = (Eldelin_Broker_Api_TrackLiteVersions_Proxy)MemberwiseClone(); return n; }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    internal void Reset() {
        _backing__Eldelin_Broker_Api_TrackLiteVersions_tracks = null;
    }
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int k;
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1: _backing__Eldelin_Broker_Api_TrackLiteVersions_tracks = (DataList<TrackLite>)_cx.GetObject(r, ref pos); break;
            default: p.Skip(r, ref pos); break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        }
        throw new MissingEventException("unknown event id: " + eid);
    }
    /// <summary>
    /// Returns the list last decoded, or null if no value for local id 1 has arrived yet or the
    /// latest update omitted it.
    /// </summary>
    DataList<TrackLite> TrackLiteVersions.Tracks { get { return Read(x => x._backing__Eldelin_Broker_Api_TrackLiteVersions_tracks); } }
}
