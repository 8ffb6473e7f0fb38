/*
 * Transfers Instrumentation's two lists of InstrumentationElement, Summary and Details, as tagged
 * fields closed by a zero id. Each list is framed as a length prefix, an element count, and then
 * each element written through the remoting context, which encodes the element itself. Populate
 * reverses this framing. It reads an integer it does not keep, then the count, then that many
 * elements through GetObject, and builds a new list for each list field it receives.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using System.Collections.Generic;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_Instrumentation_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Instrumentation_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.Instrumentation();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.Instrumentation)obj;
        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                {
                    // This first integer is read and not kept; it occupies the place where
                    // Serialize's length prefix goes, and the element count comes next.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var v2 = RemotingUtils.ReadInteger(r, ref pos);
                    // The starting capacity is capped by the bytes left. For example, a count of
                    // 1000 with 40 bytes remaining gives capacity 40, and a count of -3 gives 0.
                    v.Summary = new List<InstrumentationElement>(Math.Max(0, Math.Min(v2, r.Length - pos)));
                    // The loop uses the uncapped count, so it runs exactly that many times, and a
                    // negative count runs it zero times.
                    for(var i2 = 0; i2 < v2; ++i2)
                    {
                        var v3 = (Zalsabex.Broker.Api.InstrumentationElement)_cx.GetObject(r, ref pos);
                        v.Summary.Add(v3);
                    }
                }
                break;
            case 2:
                {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var v2 = RemotingUtils.ReadInteger(r, ref pos);
                    // Details uses the same framing and capacity bound as Summary.
                    v.Details = new List<InstrumentationElement>(Math.Max(0, Math.Min(v2, r.Length - pos)));
                    for(var i2 = 0; i2 < v2; ++i2)
                    {
                        var v3 = (Zalsabex.Broker.Api.InstrumentationElement)_cx.GetObject(r, ref pos);
                        v.Details.Add(v3);
                    }
                }
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.Instrumentation) obj;
        
        
        // A null list is not written, but an empty list is still sent with count 0, so the reader
        // gets an empty list rather than null.
        if (v.Summary != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The marker returned here must go to the matching EndLengthPrefix after the last
            // element, so that the pair brackets the count and every element.
            var length_message_pos = RemotingUtils.BeginLengthPrefix(stream);
            
            RemotingUtils.WriteInteger(v.Summary.Count, stream);
            foreach(var v2 in v.Summary)
            {
                _cx.PutObject(v2, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, length_message_pos);
        }
        if (v.Details != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            var length_message_pos = RemotingUtils.BeginLengthPrefix(stream);
            
            RemotingUtils.WriteInteger(v.Details.Count, stream);
            foreach(var v2 in v.Details)
            {
                _cx.PutObject(v2, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, length_message_pos);
        }
        // The zero id closes the object for Populate's loop.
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
