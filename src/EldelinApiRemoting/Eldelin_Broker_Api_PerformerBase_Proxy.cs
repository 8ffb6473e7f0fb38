/*
 * Acts as a local proxy for a remote performer object, keyed by the context _cx and the object id
 * _oid. Populate fills three backing fields from a byte stream of member-id/value pairs ending in
 * 0. The PerformerBase getters read those fields via Read. Updates, unlike the initial fill, first
 * pass WriteBarrier and Reset, so the stream fully defines the new state.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_PerformerBase_Proxy: SharedObject<Eldelin_Broker_Api_PerformerBase_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, PerformerBase
{
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_PerformerBase_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// The clone is shallow and shares _cx and the Broker reference with the original.
    /// </summary>
    protected override Eldelin_Broker_Api_PerformerBase_Proxy Copy()
    {
        var dst = (Eldelin_Broker_Api_PerformerBase_Proxy)this.MemberwiseClone();
        return dst;
    }

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    long _backing__Eldelin_Broker_Api_PerformerBase_performerid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_PerformerBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_PerformerBase_source;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_PerformerBase_performerid = 0;
        _backing__Eldelin_Broker_Api_PerformerBase_broker = null;
        _backing__Eldelin_Broker_Api_PerformerBase_source = default(Zalsabex.Broker.Api.MediaSource);
    }

    /// <summary>
    /// Decodes pairs until a member id of 0. The id indexes props, and the mapping's LocalId picks
    /// the target field. Values with an unknown LocalId are skipped by the mapping itself so the
    /// next id is read from the right position.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int mid;

        // After Reset, a field with no entry in this stream ends as 0, null or default. For
        // example, an update holding only Source sets PerformerId back to 0.
        if(!initial) {
            WriteBarrier(false);
            Reset();
        }

        while((mid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var m = props[mid];

            switch(m.LocalId) {
            case 1: /* PerformerId */
                _backing__Eldelin_Broker_Api_PerformerBase_performerid = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2: /* Broker */
                _backing__Eldelin_Broker_Api_PerformerBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;

            case 3: /* Source */
                _backing__Eldelin_Broker_Api_PerformerBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                break;

            default:
                m.Skip(r, ref pos);
                break;
            }
        }
    }


    /// <summary>
    /// No case exists, so every eid throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: "+ eid);
        }
    }



    long PerformerBase.PerformerId { get { return Read(_ => _._backing__Eldelin_Broker_Api_PerformerBase_performerid); } }

    Broker PerformerBase.Broker { get { return Read(_ => _._backing__Eldelin_Broker_Api_PerformerBase_broker); } }

    MediaSource PerformerBase.Source { get { return Read(_ => _._backing__Eldelin_Broker_Api_PerformerBase_source); } }

}
