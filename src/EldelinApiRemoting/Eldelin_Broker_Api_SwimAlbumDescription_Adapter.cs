/*
 * Converts SwimAlbumDescription to and from the remoting layer's tagged binary form. Serialize
 * writes Title, PerformedBy and the MainPerformers list when they are non-null, each after its
 * key, and ends with a 0 key. Populate loops over key-value pairs until that 0 and sends each one
 * to a field by the mapping's LocalId, skipping LocalIds it does not know.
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

public class Eldelin_Broker_Api_SwimAlbumDescription_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SwimAlbumDescription_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new SwimAlbumDescription ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        SwimAlbumDescription h = (SwimAlbumDescription)obj;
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
                h.PerformedBy = RemotingUtils.ReadString(r, ref pos);
                break;
            case  3:
                {
                    // The leading integer, where Serialize's length prefix sits, is dropped, and
                    // the count is read next. The capacity is min(count, bytes left) and never
                    // below 0, so a count of 500 with 12 bytes left starts the list at 12. The
                    // loop still reads count strings.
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
        SwimAlbumDescription h = (SwimAlbumDescription)obj;
        // Null strings are left out, so the reader keeps whatever the instance holds for them.
        if (h.Title != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Title, stream);
        }
        if (h.PerformedBy != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.PerformedBy, stream);
        }
        if (h.MainPerformers != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            // The offset from BeginLengthPrefix must be handed back to EndLengthPrefix after the
            // count and strings are written.
            int offset_3 = RemotingUtils.BeginLengthPrefix (stream);
            RemotingUtils.WriteInteger(h.MainPerformers.Count, stream);
            foreach (var p in h.MainPerformers)
            {
                RemotingUtils.WriteString(p, stream);
            }

            RemotingUtils.EndLengthPrefix (stream, offset_3);
        }
        // The 0 key terminates the list that Populate reads.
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
