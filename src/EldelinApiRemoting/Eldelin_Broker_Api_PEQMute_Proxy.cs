/*
 * Local proxy for a remote mute setting with one list of channels, built on the same pattern as
 * the phase-inversion proxy. Populate decodes a tagged payload, and the Channels getter reads the
 * list through Read. Updates after the first fill reset the list, reload it and raise Changed.
 * Every incoming event id is rejected.
 */
#nullable disable
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using RemotingThread = Zalsabex.Broker.RemotingThread;
using System;
using static Zalsabex.Broker.Remoting.RemotingUtils;

public class Eldelin_Broker_Api_PEQMute_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQMute_Proxy, RemotingThread>,
    IReferenceTypeProxy,
    PEQMute
{
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_PEQMute_Proxy (IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Shallow copy, so _cx, _oid and the channel list reference are shared with the original.
    /// </summary>
    protected override Eldelin_Broker_Api_PEQMute_Proxy Copy ()
    {
        var p = (Eldelin_Broker_Api_PEQMute_Proxy)MemberwiseClone();
        return p;
    }

    /// <summary>
    /// Static, so all instances share one event, and each Changed passes the updated instance.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<PEQMute>> Eldelin_Broker_Api_PEQMute_ChangedEvent
        = new Eldelin.Concurrency.Event<Action<PEQMute>>();
    event Action<PEQMute> PEQMute.Changed
    {
        add { AddHandler (Eldelin_Broker_Api_PEQMute_ChangedEvent, value); }
        remove { RemoveHandler (Eldelin_Broker_Api_PEQMute_ChangedEvent, value); }
    }

    DataList<PEQChannel> _backing__Eldelin_Broker_Api_PEQMute_channels = null;

    internal void Reset ()
    {
        _backing__Eldelin_Broker_Api_PEQMute_channels = null;
    }

    internal void Populate (
        PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Only later fills run the barrier and clear channels, so a list omitted from an update
        // becomes null.
        if (!initial) {
            WriteBarrier (false);
            Reset ();
        }
        int tag;
        while ((tag = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props[tag];
            switch (p.LocalId) {
            case 1: {
                _backing__Eldelin_Broker_Api_PEQMute_channels = (DataList<PEQChannel>)_cx.GetObject ((byte[])r, ref pos);
            } break;
            // Skip moves pos past a value whose LocalId this proxy does not store.
            default: p.Skip (r, ref pos); break;
            }
        }
        if (!initial) {
            FireEvent (Eldelin_Broker_Api_PEQMute_ChangedEvent, h => h ((PEQMute)this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default: throw new MissingEventException ("unknown event id: " + eid);
        }
    }

    DataList<PEQChannel> PEQMute.Channels { get { return Read (self => self._backing__Eldelin_Broker_Api_PEQMute_channels); } }
}
