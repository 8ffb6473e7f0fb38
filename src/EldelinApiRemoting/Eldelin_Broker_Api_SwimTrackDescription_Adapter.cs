/*
 * Converts SwimTrackDescription to and from the remoting layer's tagged binary form. Serialize
 * writes Title, the nested Album and the MainPerformers list when they are non-null, each after
 * its key, then a 0 key. Populate reads pairs until that 0 and sends each one by the mapping's
 * LocalId. The album goes through the remoting context, and the performers go as a length-prefixed
 * string list.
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

public class Eldelin_Broker_Api_SwimTrackDescription_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SwimTrackDescription_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new SwimTrackDescription ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        SwimTrackDescription h = (SwimTrackDescription)obj;
        {int k; 
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        var p = props[k];
        // The wire key picks a mapping whose LocalId selects the field; unknown LocalIds are
        // skipped so the next key still lines up.
        switch (p.LocalId)
        {
            case  1:
                h.Title = RemotingUtils.ReadString(r, ref pos);
                break;
            case  2:
                // The album is decoded by the remoting context and cast to SwimAlbumDescription;
                // an object of another type throws InvalidCastException.
                h.Album = (SwimAlbumDescription)(Object)_cx.GetObject(r, ref pos);
                break;
            case  3:
                {
                    // The value in the length-prefix position is discarded and the count follows.
                    // The capacity is min(count, bytes left) and at least 0: count 50 with 8 bytes
                    // left starts the list at 8.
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
        SwimTrackDescription h = (SwimTrackDescription)obj;
        if (h.Title != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Title, stream);
        }
        if (h.Album != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Album, stream, false);
        }
        if (h.MainPerformers != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            // BeginLengthPrefix and EndLengthPrefix must bracket the count and the strings,
            // sharing this offset.
            int offset_3 = RemotingUtils.BeginLengthPrefix (stream);
            RemotingUtils.WriteInteger(h.MainPerformers.Count, stream);
            foreach (var p in h.MainPerformers)
            {
                RemotingUtils.WriteString(p, stream);
            }

            RemotingUtils.EndLengthPrefix (stream, offset_3);
        }
        // The 0 key closes the list for Populate.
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
