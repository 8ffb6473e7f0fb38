/*
 * Converts SwimPerformanceDescription, a nested work description plus a list of main performers,
 * to and from the remoting layer's tagged binary form. Serialize writes each non-null property
 * after its key and ends with 0. Populate reads pairs until that 0 and dispatches on the mapping's
 * LocalId. The work is handled through the remoting context and the performers as a
 * length-prefixed string list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_SwimPerformanceDescription_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SwimPerformanceDescription_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new SwimPerformanceDescription ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        SwimPerformanceDescription h = (SwimPerformanceDescription)obj;
        {int k; 
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        var p = props[k];
        switch (p.LocalId)
        {
            case  1:
                // The nested work is decoded by the remoting context and cast; a null result
                // passes the cast.
                h.Work = (SwimWorkDescription)(Object)_cx.GetObject(r, ref pos);
                break;
            case  2:
                {
                    // The first integer is dropped and the second is the element count. The
                    // capacity is clamped to the bytes left and to at least 0, so count 300 with
                    // 20 bytes left starts at 20, and a negative count gives an empty list.
                    RemotingUtils.ReadInteger(r, ref pos); var  count = RemotingUtils.ReadInteger(r, ref pos); h.MainPerformers = new List<string>(Math.Max(0, Math.Min(count, r.Length - pos))); for (var i = 0; i < count; i++) { var e  = RemotingUtils.ReadString(r, ref pos);
                         
                        h.MainPerformers.Add(e); }

                }

                break;
            default:
                p.Skip(r, ref pos);
                break;
        }
        }

        
    }
    }
    public void Serialize(object obj, Stream stream)
    {
        SwimPerformanceDescription h = (SwimPerformanceDescription)obj;
        // Null members are skipped, so the reader leaves those fields at their defaults.
        if (h.Work != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Work, stream, false);
        }
        if (h.MainPerformers != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int offset_3 = RemotingUtils.BeginLengthPrefix (stream);
            RemotingUtils.WriteInteger(h.MainPerformers.Count, stream);
            foreach (var p in h.MainPerformers)
            {
                RemotingUtils.WriteString(p, stream);
            }

            RemotingUtils.EndLengthPrefix (stream, offset_3);
        }
        // The final 0 key ends Populate's read loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result (Status.NotSupported);
    }
}
