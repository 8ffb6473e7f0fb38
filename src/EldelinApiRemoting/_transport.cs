/*
 * Two proxy classes hold local copies of remote objects, each identified by a remoting context and
 * an object id. Populate fills their private fields from a byte buffer of tagged values, and the
 * interface properties return those fields through the base class's Read. When a later update
 * arrives, Populate calls WriteBarrier, clears all fields with Reset, reads the new values and
 * then raises Changed. An item's Tracks list is read from the same buffer through the context, and
 * NotifyEvent rejects every event id.
 */
using System;
using System.Linq;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

// ==========================================
//
//   Eldelin_Broker_Api_TransportItem_Proxy
//
// ==========================================

public class Eldelin_Broker_Api_TransportItem_Proxy : SharedObject<Eldelin_Broker_Api_TransportItem_Proxy,RemotingThread>, IReferenceTypeProxy,  TransportItem
{
    // fields
    
    private readonly IRemotingContext _cx;
    /// <summary>
    /// The object id and context are set only in the constructor and exposed through
    /// IReferenceTypeProxy.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Backing values that Populate fills, Reset clears and the TransportItem properties return.
    /// LocalId 1 to 5 selects them in the order they are declared.
    /// </summary>
    private long _backing__Eldelin_Broker_Api_TransportItem_transportitemid;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack> _backing__Eldelin_Broker_Api_TransportItem_tracks;
    private bool _backing__Eldelin_Broker_Api_TransportItem_iscurrent;
    private bool _backing__Eldelin_Broker_Api_TransportItem_isfromswim;
    private bool _backing__Eldelin_Broker_Api_TransportItem_isthumbsup;
    
    // constructor
    
    internal Eldelin_Broker_Api_TransportItem_Proxy(IRemotingContext cx, long oid)
    {
        _cx  = cx;
        _oid = oid;
    }
    
    // copier
    
    protected override Eldelin_Broker_Api_TransportItem_Proxy Copy()
    {
        // MemberwiseClone is shallow, so the copy shares the same tracks list reference, context
        // and id as this object.
        Eldelin_Broker_Api_TransportItem_Proxy others = (Eldelin_Broker_Api_TransportItem_Proxy)MemberwiseClone();
 
        return others;
    }
    
    // references
    
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }
    
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }
    
    // populate
    
    internal void Reset()
    {
        // Clearing every field means a field left out of an update stream reads as its default
        // afterwards instead of keeping its old value.
        _backing__Eldelin_Broker_Api_TransportItem_transportitemid = default(long);
        _backing__Eldelin_Broker_Api_TransportItem_tracks        = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack>);
        _backing__Eldelin_Broker_Api_TransportItem_iscurrent     = default(bool);
        _backing__Eldelin_Broker_Api_TransportItem_isfromswim    = default(bool);
        _backing__Eldelin_Broker_Api_TransportItem_isthumbsup    = default(bool);
    }
    
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The first population skips the barrier and the reset, because a new proxy's fields
        // already hold their defaults. On an update, WriteBarrier is called before any field
        // changes.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        
        int fld;
        // Each field starts with a flex-int tag, and a tag of 0 ends the record. The tag indexes
        // props, and that entry's LocalId picks the field. For example, tag 3 with
        // props[3].LocalId 5 reads the next value as a boolean into isthumbsup. A tag past the end
        // of props throws IndexOutOfRangeException.
        while ((fld = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping pm = props[fld];
            switch (pm.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_TransportItem_transportitemid = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 2:
                    // The context reads the referenced object from the same buffer and moves pos
                    // past it. The cast throws InvalidCastException if the result is not a
                    // TransportTrack list.
                    _backing__Eldelin_Broker_Api_TransportItem_tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack>)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_TransportItem_iscurrent = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_TransportItem_isfromswim = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_TransportItem_isthumbsup = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    // Skip moves pos past a value this proxy does not map, so the tags that follow
                    // stay aligned.
                    pm.Skip(r, ref pos);
                    break;
            }
        }
        
        // notify listeners of changes
        
        if (!initial)
        {
            // Changed fires once, after all fields of the update are read, so handlers see a
            // complete state. It never fires on initial population.
            FireEvent(Eldelin_Broker_Api_TransportItem_ChangedEvent, h => h(this));
        }
    }
    
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
                       // This type defines no events, so any id throws MissingEventException with
                       // the id in its message.
                       default:                                     throw new MissingEventException("unknown event id: " + eid);
        }
    }
    
    // properties
    
    event Action<TransportItem> TransportItem.Changed
    {
        // Subscriptions go through the base class, keyed by the static ChangedEvent field that all
        // instances share.
        add    { AddHandler(Eldelin_Broker_Api_TransportItem_ChangedEvent, value);    }
        remove { RemoveHandler(Eldelin_Broker_Api_TransportItem_ChangedEvent, value); }
    }
    
    long TransportItem.TransportItemId
    {
        // Each getter passes a lambda over self to Read instead of reading the field directly.
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportItem_transportitemid); }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack> TransportItem.Tracks
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportItem_tracks); }
    }
    
    bool TransportItem.IsCurrent
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportItem_iscurrent); }
    }
    
    bool TransportItem.IsFromSwim
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportItem_isfromswim); }
    }
    
    bool TransportItem.IsThumbsUp
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportItem_isthumbsup); }
    }
        
    /// <summary>
    /// The key object is static, so every TransportItem proxy uses the same instance to identify
    /// Changed.
    /// </summary>
    private static Event<Action<TransportItem>> Eldelin_Broker_Api_TransportItem_ChangedEvent = new Event<Action<TransportItem>>();
}

// ==========================================
//
//   Eldelin_Broker_Api_TransportTrack_Proxy
//
// ==========================================

public class Eldelin_Broker_Api_TransportTrack_Proxy : SharedObject<Eldelin_Broker_Api_TransportTrack_Proxy,RemotingThread>, IReferenceTypeProxy,  TransportTrack
{
    // fields
    
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Backing values for LocalId 1 to 6, in the order they are declared. The playlist item id and
    /// last played time are nullable, so a missing value is kept distinct from zero.
    /// </summary>
    private System.Sooid _backing__Eldelin_Broker_Api_TransportTrack_profileid;
    private Zalsabex.Broker.Api.TrackLite _backing__Eldelin_Broker_Api_TransportTrack_track;
    private bool _backing__Eldelin_Broker_Api_TransportTrack_iscurrent;
    private System.Nullable<long> _backing__Eldelin_Broker_Api_TransportTrack_playlistitemid;
    private System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_TransportTrack_lastplayed;
    private int _backing__Eldelin_Broker_Api_TransportTrack_secondsplayed;
    
    // constructor
    
    internal Eldelin_Broker_Api_TransportTrack_Proxy(IRemotingContext cx, long oid)
    {
        _cx  = cx;
        _oid = oid;
    }
    
    // copier
    
    protected override Eldelin_Broker_Api_TransportTrack_Proxy Copy()
    {
        // The copy shares this object's track reference, because MemberwiseClone does not
        // duplicate referenced objects.
        Eldelin_Broker_Api_TransportTrack_Proxy others = (Eldelin_Broker_Api_TransportTrack_Proxy)MemberwiseClone();
 
        return others;
    }
    
    // references
    
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }
    
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }
    
    // populate
    
    internal void Reset()
    {
        // Resetting sets both nullable fields back to null and secondsplayed to 0 before an update
        // refills them.
        _backing__Eldelin_Broker_Api_TransportTrack_profileid      = default(System.Sooid);
        _backing__Eldelin_Broker_Api_TransportTrack_track          = default(Zalsabex.Broker.Api.TrackLite);
        _backing__Eldelin_Broker_Api_TransportTrack_iscurrent      = default(bool);
        _backing__Eldelin_Broker_Api_TransportTrack_playlistitemid = default(System.Nullable<long>);
        _backing__Eldelin_Broker_Api_TransportTrack_lastplayed     = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_TransportTrack_secondsplayed  = default(int);
    }
    
    /// <summary>
    /// This follows the same protocol as the item proxy: skip the barrier and reset on first fill,
    /// read tagged fields until tag 0, then fire Changed only for updates.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        
        int fld;
        while ((fld = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping pm = props[fld];
            switch (pm.LocalId)
            {
                case 1:
                    // The profile id has its own reader in RemotingUtils, matching its Sooid type.
                    _backing__Eldelin_Broker_Api_TransportTrack_profileid = RemotingUtils.ReadSooid(r, ref pos);
                    break;
                case 2:
                    // The track is resolved through the context from the buffer, and the cast
                    // fails if the object is not a TrackLite.
                    _backing__Eldelin_Broker_Api_TransportTrack_track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_TransportTrack_iscurrent = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4:
                    // The optional readers return nullable values, so the field can be null after
                    // a populate.
                    _backing__Eldelin_Broker_Api_TransportTrack_playlistitemid = RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_TransportTrack_lastplayed = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 6:
                    // Seconds played is read as an int, unlike the long ids.
                    _backing__Eldelin_Broker_Api_TransportTrack_secondsplayed = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    // Unmapped LocalIds are skipped so that the following fields still parse.
                    pm.Skip(r, ref pos);
                    break;
            }
        }
        
        // notify listeners of changes
        
        if (!initial)
        {
            // Handlers run with this proxy as the argument after the whole update has been read.
            FireEvent(Eldelin_Broker_Api_TransportTrack_ChangedEvent, h => h(this));
        }
    }
    
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
                       // This type also defines no events, and any id raises
                       // MissingEventException.
                       default:                                     throw new MissingEventException("unknown event id: " + eid);
        }
    }
    
    // properties
    
    event Action<TransportTrack> TransportTrack.Changed
    {
        // Subscriptions use the static TransportTrack key that all instances share.
        add    { AddHandler(Eldelin_Broker_Api_TransportTrack_ChangedEvent, value);    }
        remove { RemoveHandler(Eldelin_Broker_Api_TransportTrack_ChangedEvent, value); }
    }
    
    System.Sooid TransportTrack.ProfileId
    {
        // Every getter goes through Read instead of returning the field directly.
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportTrack_profileid); }
    }
    
    Zalsabex.Broker.Api.TrackLite TransportTrack.Track
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportTrack_track); }
    }
    
    bool TransportTrack.IsCurrent
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportTrack_iscurrent); }
    }
    
    System.Nullable<long> TransportTrack.PlaylistItemId
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportTrack_playlistitemid); }
    }
    
    System.Nullable<System.DateTime> TransportTrack.LastPlayed
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportTrack_lastplayed); }
    }
    
    int TransportTrack.SecondsPlayed
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TransportTrack_secondsplayed); }
    }
        
    /// <summary>
    /// This static key identifies the Changed event for all TransportTrack proxies.
    /// </summary>
    private static Event<Action<TransportTrack>> Eldelin_Broker_Api_TransportTrack_ChangedEvent = new Event<Action<TransportTrack>>();
}
