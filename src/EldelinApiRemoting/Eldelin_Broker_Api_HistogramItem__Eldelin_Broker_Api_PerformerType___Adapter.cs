/*
 * Converts a HistogramItem<PerformerType> to and from a tagged binary form, with the enum carried
 * as its Int32 value. Serialize writes each non-default property as a key and a value, then a zero
 * key. Populate reads keys until that zero and sets the property each key maps to. Create supplies
 * the empty object that Populate fills, and Call refuses every method.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;


    public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(Int64 oid)
    {
        return new Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>();
    }

    public void Populate(PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos)
    {
        var h = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>)obj;

        Int32 k;
        // A zero key ends the loop, so any property missing from the payload keeps its current
        // value.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire key indexes props, and the switch chooses the property by the mapping's
            // LocalId, not by the raw key.
            var p = props[k];

            switch (p.LocalId)
            {
                case 1:
                    // The integer is cast directly to the enum, so an integer that matches no
                    // named member is stored as it is.
                    h.Value = (Zalsabex.Broker.Api.PerformerType)RemotingUtils.ReadInteger(r,ref pos);
                    break;

                case 2:
                    h.Count = RemotingUtils.ReadInteger(r,ref pos);
                    break;

                case 3:
                    h.IsPriority = RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                default:
                    // Unrecognised ids are handed to the mapping's Skip, which keeps pos on the
                    // next key.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>)obj;

        // The test uses the underlying integer, so a Value equal to 0 is omitted. For example,
        // Value 3, Count 0 and IsPriority true write key 1 with 3, key 3 with true, then key 0.
        if ((Int32)h.Value != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((Int32)h.Value,stream);
        }

        if (h.Count != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(h.Count,stream);
        }

        if (h.IsPriority)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.IsPriority,stream);
        }

        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    public void Call(Object obj, Int32 methodid, Byte[] args,
                        ref Int32 pos, Base.ResultCallback<Byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}
