/*
 * Holds the locally cached state of a remote performance object, identified by _cx and _oid.
 * Populate walks a tagged byte stream and stores the id, broker and source values it finds. The
 * PerformanceBase getters hand these back through Read. On a non-initial call, WriteBarrier runs
 * and then Reset clears the fields before decoding, so properties left out of the stream do not
 * keep stale values. Incoming events are all rejected.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_PerformanceBase_Proxy: SharedObject<Eldelin_Broker_Api_PerformanceBase_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, PerformanceBase
{
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_PerformanceBase_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// Shallow copy: reference fields such as _cx and the cached Broker point to the same objects
    /// in the clone.
    /// </summary>
    protected override Eldelin_Broker_Api_PerformanceBase_Proxy Copy()
    {
        var dst = (Eldelin_Broker_Api_PerformanceBase_Proxy)this.MemberwiseClone();
        return dst;
    }

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    long _backing__Eldelin_Broker_Api_PerformanceBase_performanceid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_PerformanceBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_PerformanceBase_source;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_PerformanceBase_performanceid = 0;
        _backing__Eldelin_Broker_Api_PerformanceBase_broker = null;
        _backing__Eldelin_Broker_Api_PerformanceBase_source = default(Zalsabex.Broker.Api.MediaSource);
    }

    /// <summary>
    /// Each loop pass reads one flex-int member id and stops at 0. props[mid].LocalId chooses the
    /// field; 1 is read as a long and 2 is resolved through _cx.GetObject. 3 is read as an integer
    /// and cast to MediaSource, which accepts values that are not named members. Any other LocalId
    /// is consumed by m.Skip to keep pos in step.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int mid;

        // WriteBarrier is called before Reset, so it runs ahead of any field being cleared or
        // overwritten during an update.
        if(!initial) {
            WriteBarrier(false);
            Reset();
        }

        while((mid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var m = props[mid];

            switch(m.LocalId) {
            case 1: /* PerformanceId */
                _backing__Eldelin_Broker_Api_PerformanceBase_performanceid = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2: /* Broker */
                _backing__Eldelin_Broker_Api_PerformanceBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;

            case 3: /* Source */
                _backing__Eldelin_Broker_Api_PerformanceBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                break;

            default:
                m.Skip(r, ref pos);
                break;
            }
        }
    }


    /// <summary>
    /// No event ids are defined, so any eid throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: "+ eid);
        }
    }



    long PerformanceBase.PerformanceId { get { return Read(_ => _._backing__Eldelin_Broker_Api_PerformanceBase_performanceid); } }

    Broker PerformanceBase.Broker { get { return Read(_ => _._backing__Eldelin_Broker_Api_PerformanceBase_broker); } }

    MediaSource PerformanceBase.Source { get { return Read(_ => _._backing__Eldelin_Broker_Api_PerformanceBase_source); } }

}
