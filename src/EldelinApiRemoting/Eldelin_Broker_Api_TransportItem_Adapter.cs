/*
 * Connects the broker's TransportItem type to the remoting context. Proxies are created and filled
 * for remote object ids, local items are serialized as tag/value pairs, and no remote methods are
 * dispatched.
 */
using System;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_TransportItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TransportItem_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_TransportItem_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TransportItem_Proxy o = (Eldelin_Broker_Api_TransportItem_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Each field is written only when it differs from its default, so an id of 0 and any false
    /// flag produce no bytes. For example, an item with id 42 and only IsThumbsUp true writes tag 1
    /// with the long 42, tag 5 with true, then tag 0. Tracks is written as an object reference
    /// through PutObject.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.TransportItem o = (Zalsabex.Broker.Api.TransportItem)obj;
        if (o.TransportItemId != default(long))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteLong(o.TransportItemId, stream);
        }
        if (o.Tracks != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Tracks, stream, false);
        }
        if (o.IsCurrent != default(bool))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(o.IsCurrent, stream);
        }
        if (o.IsFromSwim != default(bool))
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(o.IsFromSwim, stream);
        }
        if (o.IsThumbsUp != default(bool))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(o.IsThumbsUp, stream);
        }
        
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Only the default branch exists, so every method id throws MissingMethodException after the
    /// cast.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.TransportItem o = (Zalsabex.Broker.Api.TransportItem)obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
