using Zalsabex.Broker.Remoting;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using Eldelin.Concurrency;
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_RadianceMeasurement_Proxy :
    SharedObject<Eldelin_Broker_Api_RadianceMeasurement_Proxy, RemotingThread>,
    IReferenceTypeProxy, RadianceMeasurement
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private Endpoint _backing__Eldelin_Broker_Api_RadianceMeasurement_endpoint;
    private Boolean _backing__Eldelin_Broker_Api_RadianceMeasurement_isplaying;
    private String _backing__Eldelin_Broker_Api_RadianceMeasurement_descriptionkey;
    private Double? _backing__Eldelin_Broker_Api_RadianceMeasurement_volume;
    private static Event<Action<RadianceMeasurement>>
        Eldelin_Broker_Api_RadianceMeasurement_ChangedEvent = new Event<Action<RadianceMeasurement>>();

    internal Eldelin_Broker_Api_RadianceMeasurement_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the same context and Endpoint
    /// reference as the original.
    /// </summary>
    protected override Eldelin_Broker_Api_RadianceMeasurement_Proxy Copy()
    {
        var cp = (Eldelin_Broker_Api_RadianceMeasurement_Proxy) MemberwiseClone();
        return cp;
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
    /// Restores every cached property to its default: null for references and the optional volume,
    /// false for IsPlaying.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_RadianceMeasurement_endpoint = null;
        _backing__Eldelin_Broker_Api_RadianceMeasurement_isplaying = false;
        _backing__Eldelin_Broker_Api_RadianceMeasurement_descriptionkey = null;
        _backing__Eldelin_Broker_Api_RadianceMeasurement_volume = null;
    }

    /// <summary>
    /// Reads flexible-int property ids until a 0 terminator. Each id indexes props, and its LocalId
    /// picks the field. Unknown local ids are skipped with p.Skip so pos stays aligned for the next
    /// id. For example, a buffer holding only the IsPlaying id, a true value and 0 sets just
    /// isplaying.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial,
            byte[] r, ref int pos) {
        // On updates, the barrier comes before Reset. Because Reset clears everything, a property
        // missing from an update goes back to its default rather than keeping its old value.
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            case 1: _backing__Eldelin_Broker_Api_RadianceMeasurement_endpoint = (Endpoint) _cx.GetObject(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_RadianceMeasurement_isplaying = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 3: _backing__Eldelin_Broker_Api_RadianceMeasurement_descriptionkey = RemotingUtils.ReadString(r, ref pos); break;
            case 4: _backing__Eldelin_Broker_Api_RadianceMeasurement_volume = RemotingUtils.ReadOptionalDouble(r, ref pos); break;
            default: p.Skip(r, ref pos); break;
            }
        }
        // Changed fires only after an update has been fully decoded, never on the initial
        // population.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_RadianceMeasurement_ChangedEvent,
                    h => h.Invoke(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid,
                byte[] r, ref int pos) {
        switch (eid) {
        default: throw new MissingEventException(
            "unknown event id: " + eid);
        }
    }

    event Action<RadianceMeasurement> RadianceMeasurement.Changed
    {
        add    { AddHandler(Eldelin_Broker_Api_RadianceMeasurement_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_RadianceMeasurement_ChangedEvent, value); }
    }

    void RadianceMeasurement.Cancel()
    {
        // The call runs later through Post, not on the caller's thread. The stream is never
        // written, so method 105 receives a zero-length argument array.
        Post(clientcx => {
            using (var sb = new MemoryStream()) {
                _cx.CallMethod(_oid, 105, sb.ToArray());
            }
        });
    }

    Endpoint RadianceMeasurement.Endpoint
    {
        // Each getter returns the last value decoded by Populate, or the Reset default, without
        // contacting the remote side.
        get { return Read(self => self._backing__Eldelin_Broker_Api_RadianceMeasurement_endpoint); }
    }

    Boolean RadianceMeasurement.IsPlaying
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_RadianceMeasurement_isplaying); }
    }

    String RadianceMeasurement.DescriptionKey
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_RadianceMeasurement_descriptionkey); }
    }

    Double? RadianceMeasurement.Volume
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_RadianceMeasurement_volume); }
    }
}
