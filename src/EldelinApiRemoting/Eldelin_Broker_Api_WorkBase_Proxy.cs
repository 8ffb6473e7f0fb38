/*
 * Caches the state of a remote work object in a local proxy identified by _cx and _oid. Populate
 * reads member ids and values from a byte stream into three backing fields, stopping at id 0. The
 * WorkBase getters return those fields through Read. Apart from the first fill, each Populate call
 * runs WriteBarrier and Reset before decoding, so absent properties revert to their defaults.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_WorkBase_Proxy: SharedObject<Eldelin_Broker_Api_WorkBase_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, WorkBase
{
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_WorkBase_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// The copy is shallow; _cx and the cached Broker are the same references in both objects.
    /// </summary>
    protected override Eldelin_Broker_Api_WorkBase_Proxy Copy()
    {
        var dst = (Eldelin_Broker_Api_WorkBase_Proxy)this.MemberwiseClone();
        return dst;
    }

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    long _backing__Eldelin_Broker_Api_WorkBase_workid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_WorkBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_WorkBase_source;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_WorkBase_workid = 0;
        _backing__Eldelin_Broker_Api_WorkBase_broker = null;
        _backing__Eldelin_Broker_Api_WorkBase_source = default(Zalsabex.Broker.Api.MediaSource);
    }

    /// <summary>
    /// props maps each wire member id to a mapping whose LocalId selects the field. An id of 0 ends
    /// the loop, so props[0] is never looked up. Values for unhandled LocalIds are skipped by the
    /// mapping so decoding resumes at the next id.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int mid;

        // Reset clears the old values before new ones are read. For example, an update with only
        // WorkId leaves Broker null.
        if(!initial) {
            WriteBarrier(false);
            Reset();
        }

        while((mid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var m = props[mid];

            switch(m.LocalId) {
            case 1: /* WorkId */
                _backing__Eldelin_Broker_Api_WorkBase_workid = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2: /* Broker */
                _backing__Eldelin_Broker_Api_WorkBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;

            case 3: /* Source */
                _backing__Eldelin_Broker_Api_WorkBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                break;

            default:
                m.Skip(r, ref pos);
                break;
            }
        }
    }


    /// <summary>
    /// Because there are no cases, every event id throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: "+ eid);
        }
    }



    long WorkBase.WorkId { get { return Read(_ => _._backing__Eldelin_Broker_Api_WorkBase_workid); } }

    Broker WorkBase.Broker { get { return Read(_ => _._backing__Eldelin_Broker_Api_WorkBase_broker); } }

    MediaSource WorkBase.Source { get { return Read(_ => _._backing__Eldelin_Broker_Api_WorkBase_source); } }

}
