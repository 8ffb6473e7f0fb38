/*
 * Local proxy for a remote phase-inversion setting that holds one list of channels. Populate fills
 * the list from a tagged payload by resolving it as an object through the remoting context, and
 * the Channels getter reads it through Read. Every update after the first fill resets the list,
 * reloads it and raises Changed. Every incoming event id is rejected.
 */
#nullable disable
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using RemotingThread = Zalsabex.Broker.RemotingThread;
using System;
using static Zalsabex.Broker.Remoting.RemotingUtils;

public class Eldelin_Broker_Api_PEQInvertPhase_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQInvertPhase_Proxy, RemotingThread>,
    IReferenceTypeProxy,
    PEQInvertPhase
{
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_PEQInvertPhase_Proxy (IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_PEQInvertPhase_Proxy Copy ()
    {
        var p = (Eldelin_Broker_Api_PEQInvertPhase_Proxy)MemberwiseClone();
        return p;
    }

    static Eldelin.Concurrency.Event<Action<PEQInvertPhase>> Eldelin_Broker_Api_PEQInvertPhase_ChangedEvent
        = new Eldelin.Concurrency.Event<Action<PEQInvertPhase>>();
    event Action<PEQInvertPhase> PEQInvertPhase.Changed
    {
        add { AddHandler (Eldelin_Broker_Api_PEQInvertPhase_ChangedEvent, value); }
        remove { RemoveHandler (Eldelin_Broker_Api_PEQInvertPhase_ChangedEvent, value); }
    }

    /// <summary>
    /// Null until a payload with LocalId 1 arrives, and set back to null by any later update that
    /// omits it.
    /// </summary>
    DataList<PEQChannel> _backing__Eldelin_Broker_Api_PEQInvertPhase_channels = null;

    internal void Reset ()
    {
        _backing__Eldelin_Broker_Api_PEQInvertPhase_channels = null;
    }

    internal void Populate (
        PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The initial fill skips both the barrier and Reset and raises no event.
        if (!initial) {
            WriteBarrier (false);
            Reset ();
        }
        int tag;
        // The loop stops at a zero tag; LocalId 1 casts the object from GetObject to a channel
        // list, while any other LocalId is skipped so pos stays aligned.
        while ((tag = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props[tag];
            switch (p.LocalId) {
            case 1: {
                _backing__Eldelin_Broker_Api_PEQInvertPhase_channels = (DataList<PEQChannel>)_cx.GetObject ((byte[])r, ref pos);
            } break;
            default: p.Skip (r, ref pos); break;
            }
        }
        if (!initial) {
            FireEvent (Eldelin_Broker_Api_PEQInvertPhase_ChangedEvent, h => h ((PEQInvertPhase)this));
        }
    }
    /// <summary>
    /// With only a default branch, every event id throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default: throw new MissingEventException ("unknown event id: " + eid);
        }
    }

    DataList<PEQChannel> PEQInvertPhase.Channels { get { return Read (self => self._backing__Eldelin_Broker_Api_PEQInvertPhase_channels); } }
}
