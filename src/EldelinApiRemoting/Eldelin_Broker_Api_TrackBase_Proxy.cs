/*
 * Represents a remote track locally through _cx and _oid, with id, broker and source values cached
 * in backing fields. Populate parses a tagged byte stream into those fields, and the TrackBase
 * getters return them via Read. For non-initial data, WriteBarrier and Reset run first, so each
 * update is a full replacement. Event notifications always fail because no event ids are handled.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_TrackBase_Proxy: SharedObject<Eldelin_Broker_Api_TrackBase_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, TrackBase
{
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_TrackBase_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so _cx and the Broker object are shared rather than duplicated.
    /// </summary>
    protected override Eldelin_Broker_Api_TrackBase_Proxy Copy()
    {
        var dst = (Eldelin_Broker_Api_TrackBase_Proxy)this.MemberwiseClone();
        return dst;
    }

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    long _backing__Eldelin_Broker_Api_TrackBase_trackid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TrackBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_TrackBase_source;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_TrackBase_trackid = 0;
        _backing__Eldelin_Broker_Api_TrackBase_broker = null;
        _backing__Eldelin_Broker_Api_TrackBase_source = default(Zalsabex.Broker.Api.MediaSource);
    }

    /// <summary>
    /// Loops over flex-int member ids, ending at 0. Each id selects a mapping in props, and its
    /// LocalId chooses how the value is read. LocalIds other than 1 to 3 are consumed by m.Skip so
    /// pos stays aligned. An id beyond props' length throws IndexOutOfRangeException.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int mid;

        // Fields are reset before an update is decoded. For example, a stream naming only TrackId
        // leaves Broker null and Source at its default.
        if(!initial) {
            WriteBarrier(false);
            Reset();
        }

        while((mid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var m = props[mid];

            switch(m.LocalId) {
            case 1: /* TrackId */
                _backing__Eldelin_Broker_Api_TrackBase_trackid = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2: /* Broker */
                _backing__Eldelin_Broker_Api_TrackBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;

            case 3: /* Source */
                _backing__Eldelin_Broker_Api_TrackBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                break;

            default:
                m.Skip(r, ref pos);
                break;
            }
        }
    }


    /// <summary>
    /// No event ids are handled, so any eid throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: "+ eid);
        }
    }



    long TrackBase.TrackId { get { return Read(_ => _._backing__Eldelin_Broker_Api_TrackBase_trackid); } }

    Broker TrackBase.Broker { get { return Read(_ => _._backing__Eldelin_Broker_Api_TrackBase_broker); } }

    MediaSource TrackBase.Source { get { return Read(_ => _._backing__Eldelin_Broker_Api_TrackBase_source); } }

}
