/*
 * Bridges PerformanceBase objects and the remoting layer. Create wraps an object id in a proxy
 * bound to the shared context, and Populate hands incoming bytes to that proxy. Serialize writes
 * the object's non-default fields as numbered tag/value pairs and ends with tag 0. Call accepts no
 * method id for this type.
 */
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_PerformanceBase_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformanceBase_Adapter (IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformanceBase_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PerformanceBase_Proxy b = (Eldelin_Broker_Api_PerformanceBase_Proxy) obj;
        b.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        PerformanceBase b = (PerformanceBase) obj;
        // Each field is written only when it differs from its default, as its tag followed by its
        // value. A PerformanceBase with only PerformanceId 5 set writes tag 1, the long 5, then
        // tag 0; a PerformanceId of 0 writes nothing for this field.
        if (b.PerformanceId != 0L)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteLong(b.PerformanceId, stream);
        }
        if (b.Broker != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(b.Broker, stream, false);
        }
        // The Source enum is sent as an integer, and only when it is not zero (no source).
        if (b.Source != default(MediaSource))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger((int) b.Source, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {

        PerformanceBase b = (PerformanceBase)obj;
        // Casting to uint turns negative ids into large values, so every id, -1 included, falls
        // through to the exception.
        switch (((uint)methodid))
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
