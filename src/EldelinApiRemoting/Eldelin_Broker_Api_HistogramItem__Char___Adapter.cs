/*
 * Converts a HistogramItem<Char> to and from a tagged binary form. Serialize writes each
 * non-default property as a key followed by its value, then a zero key. Populate reads keys until
 * that zero and sets the property each key maps to. Create supplies the empty object that Populate
 * fills, and Call refuses every method.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_HistogramItem__char___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;


    public Eldelin_Broker_Api_HistogramItem__char___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(Int64 oid)
    {
        return new Zalsabex.Broker.Api.HistogramItem<Char>();
    }

    public void Populate(PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos)
    {
        var h = (Zalsabex.Broker.Api.HistogramItem<Char>)obj;

        Int32 k;
        // A zero key ends the loop, so any property missing from the payload keeps its current
        // value, which is its default on an object from Create.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire key indexes the props table, and the switch chooses the property by the
            // mapping's LocalId rather than by the key itself.
            var p = props[k];

            switch (p.LocalId)
            {
                case 1:
                    h.Value = RemotingUtils.ReadChar(r,ref pos);
                    break;

                case 2:
                    h.Count = RemotingUtils.ReadInteger(r,ref pos);
                    break;

                case 3:
                    h.IsPriority = RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                default:
                    // Unrecognised ids are passed to the mapping's Skip so that pos lands on the
                    // next key.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.HistogramItem<Char>)obj;

        // Default values are left out. For example, Value 'A' with Count 0 and IsPriority false
        // writes only key 1, the char and the closing key 0.
        if (h.Value != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteChar(h.Value,stream);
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
