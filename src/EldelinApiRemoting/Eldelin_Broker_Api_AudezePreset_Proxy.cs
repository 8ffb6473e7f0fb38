/*
 * Local proxy for a remote object, found by a remoting context and an object id, that holds one
 * string property. Populate decodes a tagged byte payload into the backing field, and the
 * PresetKey getter reads it through Read. Each update after the first fill clears the field,
 * reloads it and then raises Changed. Every incoming event id is rejected.
 */
#nullable disable
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using RemotingThread = Zalsabex.Broker.RemotingThread;
using System;
using static Zalsabex.Broker.Remoting.RemotingUtils;

public class Eldelin_Broker_Api_AudezePreset_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_AudezePreset_Proxy, RemotingThread>,
    IReferenceTypeProxy,
    AudezePreset
{
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_AudezePreset_Proxy (IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_AudezePreset_Proxy Copy ()
    {
        var p = (Eldelin_Broker_Api_AudezePreset_Proxy)MemberwiseClone();
        return p;
    }

    /// <summary>
    /// Static, so one event object serves every instance of this class; FireEvent passes the
    /// instance that was updated.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<AudezePreset>> Eldelin_Broker_Api_AudezePreset_ChangedEvent
        = new Eldelin.Concurrency.Event<Action<AudezePreset>>();
    event Action<AudezePreset> AudezePreset.Changed
    {
        add { AddHandler (Eldelin_Broker_Api_AudezePreset_ChangedEvent, value); }
        remove { RemoveHandler (Eldelin_Broker_Api_AudezePreset_ChangedEvent, value); }
    }

    string _backing__Eldelin_Broker_Api_AudezePreset_presetkey = null;

    internal void Reset ()
    {
        _backing__Eldelin_Broker_Api_AudezePreset_presetkey = null;
    }

    /// <summary>
    /// Reads tags until a zero tag; each tag indexes props, and its LocalId picks the target: 1
    /// reads a string into the key, and any other is skipped so pos stays aligned.
    /// </summary>
    internal void Populate (
        PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Updates call Reset first, so a key missing from the payload reverts to null instead of
        // keeping its old value.
        if (!initial) {
            WriteBarrier (false);
            Reset ();
        }
        int tag;
        while ((tag = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props[tag];
            switch (p.LocalId) {
            case 1: {
                _backing__Eldelin_Broker_Api_AudezePreset_presetkey = RemotingUtils.ReadString (r, ref pos);
            } break;
            default: p.Skip (r, ref pos); break;
            }
        }
        if (!initial) {
            FireEvent (Eldelin_Broker_Api_AudezePreset_ChangedEvent, h => h ((AudezePreset)this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default: throw new MissingEventException ("unknown event id: " + eid);
        }
    }

    string AudezePreset.PresetKey { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePreset_presetkey); } }
}
