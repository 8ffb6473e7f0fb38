/*
 * Encodes a channel stream for remoting and hands incoming data to its proxy. Serialize writes
 * each field that differs from its default as an integer tag from 1 to 5, followed by the value,
 * and ends with a 0 tag. Create builds a proxy from the shared remoting context and an object id,
 * and Populate passes the read buffer and position on to that proxy.
 */
using System;
using System.IO;
using Base;
using Base;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using MusicDb;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_ChannelStream_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ChannelStream_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ChannelStream_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var dest = (Eldelin_Broker_Api_ChannelStream_Proxy)obj;
        dest.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        // A false flag or a default StreamId writes nothing, so the receiving side can only read
        // such fields back as their default values.
        var src = (Zalsabex.Broker.Api.ChannelStream)obj;

        if (src.StreamId != default(Sooid)) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(src.StreamId, stream); }
        if (src.Format != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(src.Format, stream); }
        if (src.Url != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(src.Url, stream); }
        if (src.IsAvailable) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(src.IsAvailable, stream); }
        if (src.IsDefault) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteBoolean(src.IsDefault, stream); }

        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var o = (Zalsabex.Broker.Api.ChannelStream)obj;

        // There are no cases, so every method id, 0 included, reaches the throw below.
        switch (methodid)
        {
            // no interface methods
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
