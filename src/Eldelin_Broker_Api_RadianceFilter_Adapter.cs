/*
 * Lets the remoting layer handle RadianceFilter objects. Create and Populate build and fill
 * proxies for remote ids, Serialize writes a local filter's six properties as tag/value pairs
 * ending in tag 0, and Call exposes no methods.
 */
using System;
using Base;
using System.IO;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_RadianceFilter_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RadianceFilter_Adapter(IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RadianceFilter_Proxy(this._cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Eldelin_Broker_Api_RadianceFilter_Proxy)obj;
        x.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var x = (RadianceFilter)obj;
        // Tags are written in ascending order from 1 to 6, and each appears at most once. Tag 0 is
        // kept for the terminator, so no property can use it.
        if (x.FilterId != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(x.FilterId, stream);
        }

        // A timestamp equal to default(DateTime) is skipped like a null string, so it leaves no
        // entry in the stream, the same as a property that was never set.
        if (x.MeasureTimestamp != default(DateTime))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteDateTime(x.MeasureTimestamp, stream);
        }

        if (x.EndpointDisplayName != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(x.EndpointDisplayName, stream);
        }

        if (x.BrokerDisplayName != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(x.BrokerDisplayName, stream);
        }

        if (x.EndpointId != default(Sooid))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteSooid(x.EndpointId, stream);
        }

        if (x.BrokerId != default(Guid))
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteGuid(x.BrokerId, stream);
        }

        // End of properties
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// There are no cases besides default. The cast runs first, so a wrong object type throws
    /// InvalidCastException; any method id then throws MissingMethodException without calling
    /// cb_result.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var x = (RadianceFilter)obj;
        switch (methodid)
        {
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
