/*
 * Connects the broker's ChannelMedia type to the remoting context. Proxies are created and
 * populated for remote object ids, and local instances are serialized as tagged object references.
 */
using System;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_ChannelMedia_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ChannelMedia_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ChannelMedia_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ChannelMedia_Proxy o = (Eldelin_Broker_Api_ChannelMedia_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Channel and NowPlaying are each written as a tag plus an object reference through PutObject,
    /// and only when non-null. With both null, the output is just the closing tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ChannelMedia o = (Zalsabex.Broker.Api.ChannelMedia)obj;
        if (o.Channel != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Channel, stream, false);
        }
        if (o.NowPlaying != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.NowPlaying, stream, false);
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
    /// Once the cast to ChannelMedia succeeds, any method id reaches the default branch and throws
    /// MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ChannelMedia o = (Zalsabex.Broker.Api.ChannelMedia)obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
