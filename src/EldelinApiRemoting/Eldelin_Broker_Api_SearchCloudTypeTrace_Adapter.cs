/*
 * Encodes SearchCloudTypeTrace as three long counters under ids 1 to 3, closed by a zero id.
 * Serialize writes a counter only when it is nonzero. Populate maps each incoming id through props
 * to a local field, reads a long for the three known fields, and skips any other value. Counters
 * that were not sent keep the values from Create.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_SearchCloudTypeTrace_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SearchCloudTypeTrace_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.SearchCloudTypeTrace();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.SearchCloudTypeTrace)obj;
        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                // Each of the three fields is read as a long, which matches WriteLong in
                // Serialize.
                v.ElasticTimeInMs = RemotingUtils.ReadLong(r, ref pos);
                break;
            case 2:
                v.TotalResults = RemotingUtils.ReadLong(r, ref pos);
                break;
            case 3:
                v.MetadataFetchingTimeInMs = RemotingUtils.ReadLong(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.SearchCloudTypeTrace) obj;
        
        
        // Zero counters are not written. For example, ElasticTimeInMs 0, TotalResults 12 and
        // MetadataFetchingTimeInMs 5 give id 2 with 12, id 3 with 5, and then 0.
        if (v.ElasticTimeInMs != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteLong(v.ElasticTimeInMs, stream);
        }
        if (v.TotalResults != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteLong(v.TotalResults, stream);
        }
        if (v.MetadataFetchingTimeInMs != 0)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteLong(v.MetadataFetchingTimeInMs, stream);
        }
        // The final zero id stops Populate's loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    #region Unused methods
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
    #endregion

}
