/*
 * Adapts a DataList of this file's element type for remoting. It wraps object ids in proxies that
 * read their own state, and it writes local lists as a count followed by each element via the
 * context. Method calls are not supported.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        // A wrong object type fails at this cast with InvalidCastException.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.SonarworksSRProfile> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.SonarworksSRProfile>)obj;
        // With four elements this writes 4 and then issues four PutObject calls.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.SonarworksSRProfile sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method id is valid here; every call ends in this exception.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
