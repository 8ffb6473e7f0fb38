/*
 * Client-side proxy for one remote HistoryPlay object, known by a remoting context and an object
 * id. It caches nine property values in backing fields, and the explicit interface getters return
 * them through Read. Populate decodes a byte stream of property indexes and values into those
 * fields. On an update, as opposed to the first fill, it calls WriteBarrier(false), clears every
 * field with Reset, decodes, and then raises Changed. Server events are not supported: every event
 * id is rejected.
 */
using System;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// HistoryPlay and HistoryPlayBase are implemented explicitly, so the properties and the Changed
/// event are reachable only through a reference of one of those interface types.
/// </summary>
public class Eldelin_Broker_Api_HistoryPlay_Proxy : SharedObject<Eldelin_Broker_Api_HistoryPlay_Proxy, RemotingThread>, IReferenceTypeProxy, HistoryPlay, HistoryPlayBase
{
    /// <summary>
    /// Used to resolve object-valued properties from the stream and exposed as
    /// IReferenceTypeProxy.Context; Reset and Populate never change it.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    //
    // HistoryPlay properties
    //
    private TrackLite _backing__Eldelin_Broker_Api_HistoryPlay_track;
    private int _backing__Eldelin_Broker_Api_HistoryPlay_secondsplayed;
    private DateTime _backing__Eldelin_Broker_Api_HistoryPlay_time;
    private bool _backing__Eldelin_Broker_Api_HistoryPlay_isfromswim;
    private bool _backing__Eldelin_Broker_Api_HistoryPlay_isfrommix;

    //
    // HistoryPlayBase properties
    //
    private Guid _backing__Eldelin_Broker_Api_HistoryPlayBase_brokerid;
    private long _backing__Eldelin_Broker_Api_HistoryPlayBase_historyplayid;
    private Broker _backing__Eldelin_Broker_Api_HistoryPlayBase_broker;
    private TrackBase _backing__Eldelin_Broker_Api_HistoryPlayBase_trackbase;

    internal Eldelin_Broker_Api_HistoryPlay_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone gives a shallow copy: the clone shares the context and the same TrackLite,
    /// Broker and TrackBase instances, while the value-typed fields are copied.
    /// </summary>
    protected override Eldelin_Broker_Api_HistoryPlay_Proxy Copy()
    {
        var clone = (Eldelin_Broker_Api_HistoryPlay_Proxy) MemberwiseClone();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every cached property to its default: null for references, 0, DateTime.MinValue,
    /// false and Guid.Empty.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_HistoryPlay_track = null;
        _backing__Eldelin_Broker_Api_HistoryPlay_secondsplayed = default(int);
        _backing__Eldelin_Broker_Api_HistoryPlay_time = default(DateTime);
        _backing__Eldelin_Broker_Api_HistoryPlay_isfromswim = default(bool);
        _backing__Eldelin_Broker_Api_HistoryPlay_isfrommix = default(bool);
        _backing__Eldelin_Broker_Api_HistoryPlayBase_brokerid = default(Guid);
        _backing__Eldelin_Broker_Api_HistoryPlayBase_historyplayid = default(long);
        _backing__Eldelin_Broker_Api_HistoryPlayBase_broker = null;
        _backing__Eldelin_Broker_Api_HistoryPlayBase_trackbase = null;
    }

    /// <summary>
    /// Reads from r starting at pos and leaves pos just past the terminating zero index. Each wire
    /// index is looked up in props, and its LocalId picks the field. For example, if
    /// props[5].LocalId is 2, wire index 5 reads an integer into the seconds-played field. An index
    /// outside props throws before anything is read for it.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            WriteBarrier(false);

            // always reset 'dirty' member variables on an update, in case
            // server doesn't send a property in its unilateral update.

            Reset();
        }

        int property;
        // Index 0 ends the list, so no property can use wire index 0.
        while ((property = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var propertyMap = props[property];
            switch (propertyMap.LocalId)
            {
                case 1:
                    // Object-valued properties are decoded by the context, and the result is cast.
                    // A stream object of another type makes the cast throw.
                    _backing__Eldelin_Broker_Api_HistoryPlay_track = (TrackLite) _cx.GetObject(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_HistoryPlay_secondsplayed = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_HistoryPlay_time = RemotingUtils.ReadDateTime(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_HistoryPlay_isfromswim = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_HistoryPlay_isfrommix = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_HistoryPlayBase_brokerid = RemotingUtils.ReadGuid(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_HistoryPlayBase_historyplayid = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_HistoryPlayBase_broker = (Broker) _cx.GetObject(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_HistoryPlayBase_trackbase = (TrackBase) _cx.GetObject(r, ref pos);
                    break;
                // Skip has to consume exactly the value's bytes; otherwise pos would be misaligned
                // and the next index would be read from the wrong place.
                default:
                    // many of the user defined client properties may not be
                    // understood by this client. We are not required to
                    // hold on to any values, so just skip it.
                    propertyMap.Skip(r, ref pos);
                    break;
            }
        }

        // Raised only after the whole list is decoded, so handlers see a consistent set of values;
        // the first fill raises nothing.
        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_HistoryPlay_ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// No event ids are defined for this type, so any id, including 0, throws MissingEventException
    /// with the id in its message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    //
    // HistoryPlay implementation
    //

    private static readonly Event<Action<HistoryPlay>> Eldelin_Broker_Api_HistoryPlay_ChangedEvent = new Event<Action<HistoryPlay>>();

    /// <summary>
    /// Subscriptions are stored through AddHandler and RemoveHandler under a static Event key
    /// shared by all instances of this proxy.
    /// </summary>
    event Action<HistoryPlay> HistoryPlay.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_HistoryPlay_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_HistoryPlay_ChangedEvent, value); }
    }

    // Broker.Api.TrackLite HistoryPlay.Track property
    TrackLite HistoryPlay.Track
    {
        // Each getter goes through Read. It returns what Populate last stored, or the Reset
        // defaults if an update left the property out.
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlay_track); }
    }

    // Int32 HistoryPlay.SecondsPlayed property
    int HistoryPlay.SecondsPlayed
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlay_secondsplayed); }
    }

    // DateTime HistoryPlay.Time property
    DateTime HistoryPlay.Time
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlay_time); }
    }

    // Boolean HistoryPlay.IsFromSwim property
    bool HistoryPlay.IsFromSwim
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlay_isfromswim); }
    }

    // Boolean HistoryPlay.IsFromMix property
    bool HistoryPlay.IsFromMix
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlay_isfrommix); }
    }

    // Guid HistoryPlayBase.BrokerId property
    Guid HistoryPlayBase.BrokerId
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlayBase_brokerid); }
    }

    // Int64 HistoryPlayBase.HistoryPlayId property
    long HistoryPlayBase.HistoryPlayId
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlayBase_historyplayid); }
    }

    // Broker.Api.Broker HistoryPlayBase.Broker property
    Broker HistoryPlayBase.Broker
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlayBase_broker); }
    }

    // Broker.Api.TrackBase HistoryPlayBase.TrackBase property
    TrackBase HistoryPlayBase.TrackBase
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HistoryPlayBase_trackbase); }
    }
}
