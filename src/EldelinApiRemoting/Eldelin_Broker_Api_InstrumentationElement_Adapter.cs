/*
 * Encodes InstrumentationElement as tagged fields: an enum type, a name, a custom flag and an
 * optional count. Each field is written only when it is not at its default: a zero enum, a null
 * name, false, or no value. A zero id closes the stream. Populate reads ids until that zero, maps
 * each through props to a local field, and assigns the value to the object from Create. A field
 * that was not sent keeps its constructed value.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_InstrumentationElement_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_InstrumentationElement_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.InstrumentationElement();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.InstrumentationElement)obj;
        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                // The integer is cast straight to the enum, so a number with no named member is
                // kept as that raw value.
                v.Type = (Zalsabex.Broker.Api.InstrumentationElementType)RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 2:
                v.Name = RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                v.IsCustom = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                // The optional reader fills a nullable count, which pairs with
                // WriteOptionalInteger in Serialize.
                v.Count = RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.InstrumentationElement) obj;
        
        
        // A Type equal to the enum's zero value is not written, and the reader keeps its own
        // default for it.
        if (v.Type != default(InstrumentationElementType))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)v.Type, stream);
        }
        if (v.Name != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(v.Name, stream);
        }
        if (v.IsCustom)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(v.IsCustom, stream);
        }
        // The count is written only when it has a value. For example, Count = 4 gives id 4
        // followed by 4, and null gives nothing.
        if (v.Count.HasValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalInteger(v.Count, stream);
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

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
    #endregion

}
