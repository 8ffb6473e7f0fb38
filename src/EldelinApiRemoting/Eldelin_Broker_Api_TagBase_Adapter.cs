/*
 * Remoting adapter for TagBase. Create and Populate go through the TagBase proxy. Serialize writes
 * only TagId as field 1 and Broker as field 2, then a zero terminator. There are no events and no
 * callable methods, so Bind and Unbind are empty and Call always throws.
 */
using System;
using System.IO;
using Base;
using MusicDb;
using MusicDb;
using Interval = System.Int64;
using VoiceDetail = System.Int32;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_TagBase_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context passed to each proxy and used to write the nested Broker object.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    
    public Eldelin_Broker_Api_TagBase_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_TagBase_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TagBase_Proxy @this = (Eldelin_Broker_Api_TagBase_Proxy)obj;
        @this.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// TagId is skipped at its default value and Broker is skipped when null, so a TagBase with
    /// neither set writes only the terminating 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.TagBase @this = (Zalsabex.Broker.Api.TagBase)obj;
        if (default != @this.TagId)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(@this.TagId, stream);
        }
        if (null != @this.Broker)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(@this.Broker, stream, false);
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
    /// Any methodid reaches the default branch and throws MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.TagBase @this = (Zalsabex.Broker.Api.TagBase)obj;
        switch (methodid)
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
