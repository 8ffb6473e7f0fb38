/*
 * Converts PlayParameters to and from the remoting layer's tagged binary form. Serialize writes a
 * key and value for each property not at its default, then a 0 key. Populate reads pairs until
 * that 0, picks the field by the mapping's LocalId and skips unknown ones. LanguagePreferences
 * travels as a length-prefixed list of strings.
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
using PlayParameters = Zalsabex.Broker.Api.PlayParameters;

public class Eldelin_Broker_Api_PlayParameters_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PlayParameters_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new PlayParameters ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        PlayParameters h = (PlayParameters)obj;
        {int k; 
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        var p = props[k];
        switch (p.LocalId)
        {
            case  1:
                // The integer is cast straight to PlayPriority, so a number with no matching enum
                // member is stored as it is.
                h.Priority = (PlayPriority)RemotingUtils.ReadInteger(r, ref pos);
                break;
            case  2:
                h.Shuffle = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case  3:
                h.IsFromHere = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case  4:
                {
                    // The first integer, at the spot where Serialize puts its length prefix, is
                    // read and dropped; the element count comes next. The capacity is the count
                    // clamped to the bytes left and to at least 0. With count 1000 and 40 bytes
                    // remaining the list starts at 40, while the loop still reads 1000 strings. A
                    // negative count gives an empty list because the loop never runs.
                    RemotingUtils.ReadInteger(r, ref pos); var  count = RemotingUtils.ReadInteger(r, ref pos); h.LanguagePreferences = new List<string>(Math.Max(0, Math.Min(count, r.Length - pos))); for (var i = 0; i < count; i++) { var e  = RemotingUtils.ReadString(r, ref pos);
                         
                        h.LanguagePreferences.Add(e); }

                }

                break;
            case  5:
                h.ClickSource = RemotingUtils.ReadString(r, ref pos);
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
        PlayParameters h = (PlayParameters)obj;
        // Priority 0, false flags and null references are omitted, so after a round trip they keep
        // a fresh instance's defaults.
        if ((int)h.Priority != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)h.Priority, stream);
        }
        if (h.Shuffle != false)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(h.Shuffle, stream);
        }
        if (h.IsFromHere != false)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.IsFromHere, stream);
        }
        if (h.LanguagePreferences != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            // The offset returned here goes back into EndLengthPrefix once the count and every
            // string are written; the two calls must stay paired around the list data.
            int offset_3 = RemotingUtils.BeginLengthPrefix (stream);
            RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
            foreach (var p in h.LanguagePreferences)
            {
                RemotingUtils.WriteString(p, stream);
            }

            RemotingUtils.EndLengthPrefix (stream, offset_3);
        }
        if (h.ClickSource != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.ClickSource, stream);
        }
        // The 0 key closes the property list that Populate reads.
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
