/*
 * Converts CatalogNumber values to and from the remoting wire format as a tagged property stream.
 * Serialize writes a local id and a value for each field that differs from its default, then ends
 * with a zero id. Populate reads ids until that zero and uses the caller's mapping table to route
 * each one to a field. Create supplies the blank object that Populate fills, so a field that was
 * left out keeps its constructed value.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_CatalogNumber_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_CatalogNumber_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.CatalogNumber();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.CatalogNumber)obj;
        int propid;
        // A zero id ends the object. Any other id indexes props, and that entry's LocalId picks
        // the field, so the sender's ids need not match the local ids 1 to 3.
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                v.SystemName = RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                v.Number = RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                v.IsPartial = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                // Skip moves pos past a value whose LocalId this adapter does not know, which
                // keeps the next id aligned.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.CatalogNumber) obj;
        
        
        if (v.SystemName != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(v.SystemName, stream);
        }
        if (v.Number != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(v.Number, stream);
        }
        // IsPartial is sent only when true; a false value is not written.
        if (v.IsPartial)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(v.IsPartial, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    #region Unused methods
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Remote calls end with NotSupported through the callback instead of an exception.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
    #endregion

}
