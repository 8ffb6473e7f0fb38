/*
 * Converts AudezePreset objects for the remoting layer. Create wraps an object id in a proxy, and
 * Populate passes incoming bytes to that proxy. Serialize writes the preset as tagged fields
 * closed by a zero tag. No remote methods are dispatched, so every Call throws.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Base;
using Base;
using ResultCallback = Base.ResultCallback;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_AudezePreset_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AudezePreset_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_AudezePreset_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_AudezePreset_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.AudezePreset)obj;
        // Tag 1 carries PresetKey. A null key writes no tag at all, so the output is just the
        // closing 0.
        if (h.PresetKey != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(h.PresetKey, stream); }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var m = (Zalsabex.Broker.Api.AudezePreset)obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
