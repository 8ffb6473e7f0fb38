/*
 * Moves PEQMute objects between code and the remoting stream. Serialize writes Channels as tag 1
 * when present and ends with tag 0. Create and Populate route through the PEQMute proxy, and Call
 * rejects every method id.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Base;
using Base;
using ResultCallback = Base.ResultCallback;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PEQMute_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PEQMute_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_PEQMute_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQMute_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.PEQMute)obj;
        // Channels is written through the context's PutObject. When it is null, no tag 1 appears.
        if (h.Channels != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(h.Channels, stream, false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var m = (Zalsabex.Broker.Api.PEQMute)obj;
        switch (methodid)
        {
            // No method ids exist for this type, so even a well-formed request throws, with the id
            // in the message.
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
