/*
 * Keeps a local copy of a remote album object: its context, its object id and three cached
 * property values. Populate decodes a byte stream of tagged values into the backing fields, and
 * the AlbumBase getters return those fields through Read. A call with initial false runs
 * WriteBarrier and Reset before decoding, so each update replaces the whole cached state. No event
 * ids are handled.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_AlbumBase_Proxy: SharedObject<Eldelin_Broker_Api_AlbumBase_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, AlbumBase
{
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_AlbumBase_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares _cx and the same Broker reference.
    /// </summary>
    protected override Eldelin_Broker_Api_AlbumBase_Proxy Copy()
    {
        var dst = (Eldelin_Broker_Api_AlbumBase_Proxy)this.MemberwiseClone();
        return dst;
    }

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    long _backing__Eldelin_Broker_Api_AlbumBase_albumid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_AlbumBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AlbumBase_source;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_AlbumBase_albumid = 0;
        _backing__Eldelin_Broker_Api_AlbumBase_broker = null;
        _backing__Eldelin_Broker_Api_AlbumBase_source = default(Zalsabex.Broker.Api.MediaSource);
    }

    /// <summary>
    /// Reads wire member ids until a 0 terminator. props maps each id to a mapping whose LocalId
    /// selects the field, so props[0] is never read here. An id past the end of props throws
    /// IndexOutOfRangeException. For an unhandled LocalId, the mapping skips its value so pos lands
    /// on the next id.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int mid;

        // Clearing first means a property missing from an update falls back to 0, null or default.
        // For example, a stream carrying only AlbumId leaves Broker null.
        if(!initial) {
            WriteBarrier(false);
            Reset();
        }

        while((mid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var m = props[mid];

            switch(m.LocalId) {
            case 1: /* AlbumId */
                _backing__Eldelin_Broker_Api_AlbumBase_albumid = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2: /* Broker */
                _backing__Eldelin_Broker_Api_AlbumBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;

            case 3: /* Source */
                _backing__Eldelin_Broker_Api_AlbumBase_source = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                break;

            default:
                m.Skip(r, ref pos);
                break;
            }
        }
    }


    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // With no cases, every event id ends in MissingEventException.
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: "+ eid);
        }
    }



    long AlbumBase.AlbumId { get { return Read(_ => _._backing__Eldelin_Broker_Api_AlbumBase_albumid); } }

    Broker AlbumBase.Broker { get { return Read(_ => _._backing__Eldelin_Broker_Api_AlbumBase_broker); } }

    MediaSource AlbumBase.Source { get { return Read(_ => _._backing__Eldelin_Broker_Api_AlbumBase_source); } }

}
