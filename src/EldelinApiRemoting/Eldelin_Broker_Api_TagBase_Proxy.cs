/*
 * A client-side proxy for one remote TagBase object, identified by a remoting context and an
 * object id, that keeps local copies of the object's two properties. Populate decodes a stream of
 * id-tagged values into those copies. The explicit interface getters return the copies through the
 * base class's Read. NotifyEvent rejects every event id, because none are defined.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_TagBase_Proxy : SharedObject<Eldelin_Broker_Api_TagBase_Proxy,Zalsabex.Broker.RemotingThread>,IReferenceTypeProxy,TagBase
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    
    private System.Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;
    private Broker _backing__Eldelin_Broker_Api_TagBase_broker;
    
    internal Eldelin_Broker_Api_TagBase_Proxy(IRemotingContext cx, long oid)
    {
	    _cx = cx;
	    _oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the original's context and Broker
    /// reference.
    /// </summary>
    protected override Eldelin_Broker_Api_TagBase_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_TagBase_Proxy) MemberwiseClone();
        return p;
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
    /// Puts both cached properties back to their defaults. Populate calls this on every non-initial
    /// update, so a property missing from the new stream does not keep its old value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_TagBase_tagid = new System.Sooid();
        _backing__Eldelin_Broker_Api_TagBase_broker = null;
    }
    
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
    	if(!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // Each entry starts with a wire id read as a flex int, and an id of 0 ends the stream. The
        // id indexes props, so it must be within that array's bounds. The mapping's LocalId, not
        // the wire id, picks the field.
        while((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[id];
            switch(p.LocalId)
            {
                case 1:
                    {
                        _backing__Eldelin_Broker_Api_TagBase_tagid = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos);
                        break;
                    }
                case 2:
                    {
                        _backing__Eldelin_Broker_Api_TagBase_broker = (Broker)_cx.GetObject(r, ref pos);
                        break;
                    }
                default:
                    {
                        // For an unknown local id, the mapping skips the value so that pos lines
                        // up with the next entry.
                        p.Skip(r, ref pos);
                        break;
                    }
            }
        }
    }
    
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        int id = eid;
        switch(id)
        {
            default:
                {
                    // This type declares no events, so every id reaches this branch.
                    throw new MissingEventException("unknown event id: " + eid);
                }
        }
    }
    
    System.Sooid TagBase.TagId
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_tagid); }
    }
    
    Broker TagBase.Broker
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_broker); }
    }
}
