/*
 * Serves as the remoting adapter for a list of floats. Unlike the object lists, it writes each
 * value directly with WriteFloat after the count instead of passing elements to the context;
 * creation and population still go through its proxy.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__float___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__float___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__float___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__float___Proxy h = (Eldelin_Broker_Api_DataList__float___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<float> h = (Zalsabex.Broker.Api.DataList<float>)obj;
        // For values 1.5 and 2.0 this writes the count 2, then the two floats in order.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (float sobj in h)
            RemotingUtils.WriteFloat(sobj, stream);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The float list offers no remote methods either.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
