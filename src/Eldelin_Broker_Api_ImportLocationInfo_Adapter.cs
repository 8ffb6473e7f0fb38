/*
 * Converts Eldelin.Broker.Api.ImportLocationInfo objects for remoting. Serialize writes the two
 * space figures as tagged integers ended by tag 0, Create and Populate hand object ids and
 * property bytes to the matching proxy, and Call accepts no method ids.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// Remoting adapter for Eldelin.Broker.Api.ImportLocationInfo
/// </summary>
public class Eldelin_Broker_Api_ImportLocationInfo_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ImportLocationInfo_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ImportLocationInfo_Proxy(_cx, oid);
    }

    public void Populate(
        PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var inst = (Eldelin_Broker_Api_ImportLocationInfo_Proxy) obj;
        inst.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var inst = (Eldelin.Broker.Api.ImportLocationInfo) obj;
        // Zero values are skipped rather than written. A location reporting 0 MB total and 500 MB
        // free writes only tag 2, then 500, then 0.
        if (inst.TotalSpaceMb != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(inst.TotalSpaceMb, stream);
        }
        if (inst.FreeSpaceMb != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(inst.FreeSpaceMb, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }
    
    public void Unbind(object obj)
    {
    }
    
    public void Call(
       object obj, int methodid,
       byte[] r, ref int pos,
       Base.ResultCallback<byte[]> cb_result)
    {
        var inst = (Eldelin.Broker.Api.ImportLocationInfo) obj;
        switch (methodid) {
    }

        // With an empty switch, every methodid lands here.
        throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
