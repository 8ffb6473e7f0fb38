/*
 * Connects the broker's AudioInputMedia type to the remoting context held in _cx. Incoming objects
 * become proxies keyed by a long object id and are filled from a byte buffer at a shared read
 * position. Outgoing instances are written to a stream as numbered tag/value pairs. No remote
 * method is dispatched for this type.
 */
using System;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_AudioInputMedia_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AudioInputMedia_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudioInputMedia_Proxy(_cx, oid);
    }
    /// <summary>
    /// Casts obj to the proxy type and lets the proxy read the mapped properties from r, advancing
    /// pos. Passing an object that is not the proxy type throws InvalidCastException.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AudioInputMedia_Proxy o = (Eldelin_Broker_Api_AudioInputMedia_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Each property is written only when it is non-null, or for LengthSeconds only when it has a
    /// value, as its tag followed by its value. Strings go through WriteString, and Icon and Image
    /// go through the context's PutObject. An absent property produces no bytes, so an instance
    /// with only OneLine1 set yields tag 3, the string, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.AudioInputMedia o = (Zalsabex.Broker.Api.AudioInputMedia)obj;
        if (o.DisplayName != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.DisplayName, stream);
        }
        if (o.Icon != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Icon, stream, false);
        }
        if (o.OneLine1 != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(o.OneLine1, stream);
        }
        if (o.TwoLine1 != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(o.TwoLine1, stream);
        }
        if (o.TwoLine2 != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.TwoLine2, stream);
        }
        if (o.ThreeLine1 != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(o.ThreeLine1, stream);
        }
        if (o.ThreeLine2 != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(o.ThreeLine2, stream);
        }
        if (o.ThreeLine3 != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(o.ThreeLine3, stream);
        }
        if (o.Image != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(o.Image, stream, false);
        }
        if (o.LengthSeconds.HasValue)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteOptionalInteger(o.LengthSeconds, stream);
        }
        
        // Tag 0 closes the pair list, and it is written on every path, even when no property is
        // present.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// The switch holds only the default branch, so every method id ends in MissingMethodException
    /// and cb_result is never called.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.AudioInputMedia o = (Zalsabex.Broker.Api.AudioInputMedia)obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
