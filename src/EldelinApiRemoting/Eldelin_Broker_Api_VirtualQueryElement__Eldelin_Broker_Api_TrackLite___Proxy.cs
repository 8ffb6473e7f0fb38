/*
 * Mirrors a remote element, identified by a context and an object id, as a local object exposing a
 * selected flag and a TrackLite value. Populate decodes both values from a byte buffer into
 * backing fields, and the interface getters return them through Read. A non-initial Populate
 * clears the fields first and raises Changed with this proxy once decoding ends. No remote events
 * are defined, so every event notification is rejected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;



public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy, RemotingThread>, IReferenceTypeProxy, VirtualQueryElement<Zalsabex.Broker.Api.TrackLite> {




    readonly IRemotingContext _cx;
    readonly Int64 _oid;

    /// <summary>
    /// Only stores the context and id; the fields stay at their defaults until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy(IRemotingContext cx, Int64 oid) { _cx = cx; _oid = oid; }

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the context, the id and the same TrackLite
    /// reference.
    /// </summary>
    protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy Copy() {
        return (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy)MemberwiseClone();

    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }







bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___isselected;
Zalsabex.Broker.Api.TrackLite _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___data;


    internal void Reset() {
            _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___isselected = default(Boolean);
            _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___data = default(Zalsabex.Broker.Api.TrackLite);
    }

    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier(false);
            // Clearing before decoding means a property missing from an update buffer ends up at
            // its default instead of keeping its old value.
            Reset();
        }
        Int32 idx;
        // The buffer holds property indices, each followed by its value, and ends at a zero index.
        // Each index picks a PropertyMapping in props, and its LocalId picks the field: index 3
        // with LocalId 2 reads an object through the context.
        while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var prop = props[idx];
            switch (prop.LocalId) {
            case 1: _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___isselected = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___data = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos); break;
            // Unknown properties are skipped through their mapping, which keeps pos aligned with
            // the next index.
            default: prop.Skip(r, ref pos); break;
            }
        }
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos) {
        switch (eid) {
        default:
            // No event ids are handled, so any id reaching this proxy throws.
            throw new MissingEventException("unknown event id: " + eid);
        }
    }


    /// <summary>
    /// This one static Event object serves every proxy of this type, and handlers go through the
    /// base class's AddHandler and RemoveHandler.
    /// </summary>
    static Event<Action<VirtualQueryElement<Zalsabex.Broker.Api.TrackLite> > > Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___ChangedEvent = new Event<Action<VirtualQueryElement<Zalsabex.Broker.Api.TrackLite> > >();

    event Action<VirtualQueryElement<Zalsabex.Broker.Api.TrackLite> > VirtualQueryElement<Zalsabex.Broker.Api.TrackLite>.Changed {
        add { AddHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___ChangedEvent, value); }
    }

    bool VirtualQueryElement<Zalsabex.Broker.Api.TrackLite>.IsSelected { get { return (Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___isselected)); } }
Zalsabex.Broker.Api.TrackLite VirtualQueryElement<Zalsabex.Broker.Api.TrackLite>.Data { get { return (Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___data)); } }
}
