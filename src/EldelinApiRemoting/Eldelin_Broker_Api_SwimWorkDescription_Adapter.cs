/*
 * Converts SwimWorkDescription, a title and a list of composers, to and from the remoting layer's
 * tagged binary form. Serialize writes each non-null property after its key and ends with a 0 key.
 * Populate reads pairs until that 0, assigns fields by the mapping's LocalId and skips the rest.
 * Composers travel as a length-prefixed list of strings.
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

public class Eldelin_Broker_Api_SwimWorkDescription_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SwimWorkDescription_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new SwimWorkDescription ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        SwimWorkDescription h = (SwimWorkDescription)obj;
        {int k; 
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        var p = props[k];
        switch (p.LocalId)
        {
            case  1:
                h.Title = RemotingUtils.ReadString(r, ref pos);
                break;
            case  2:
                {
                    // The first integer is read and dropped, and the next is the count. The
                    // capacity is clamped to the remaining bytes and to at least 0, so count 100
                    // with 30 bytes left starts at 30, and a negative count gives an empty list.
                    RemotingUtils.ReadInteger(r, ref pos); var  count = RemotingUtils.ReadInteger(r, ref pos); h.Composers = new List<string>(Math.Max(0, Math.Min(count, r.Length - pos))); for (var i = 0; i < count; i++) { var e  = RemotingUtils.ReadString(r, ref pos);
                         
                        h.Composers.Add(e); }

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
        SwimWorkDescription h = (SwimWorkDescription)obj;
        if (h.Title != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Title, stream);
        }
        // A null list is omitted, while an empty list is still written with count 0, so the reader
        // can tell the two apart.
        if (h.Composers != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            // The offset from BeginLengthPrefix goes back into EndLengthPrefix once every composer
            // is written.
            int offset_3 = RemotingUtils.BeginLengthPrefix (stream);
            RemotingUtils.WriteInteger(h.Composers.Count, stream);
            foreach (var p in h.Composers)
            {
                RemotingUtils.WriteString(p, stream);
            }

            RemotingUtils.EndLengthPrefix (stream, offset_3);
        }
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
        // The type carries data only, so every method call gets NotSupported.
        cb_result (Status.NotSupported);
    }
}
