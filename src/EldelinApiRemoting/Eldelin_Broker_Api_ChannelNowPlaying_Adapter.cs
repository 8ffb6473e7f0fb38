/*
 * Converts ChannelNowPlaying objects to and from the tagged binary form used by the remoting
 * layer. Serialize writes each non-null property as a key followed by its value and ends with a 0
 * key. Populate reads key-value pairs until that 0 and picks the field from the mapping's LocalId.
 * The nested Image and TrackLite values are read and written through the shared remoting context.
 */
using System;
using System.Linq;
using System.IO;
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Image = Zalsabex.Broker.Api.Image;

public class Eldelin_Broker_Api_ChannelNowPlaying_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context that decodes and encodes the nested Image and TrackLite references; the
    /// adapter keeps no other state.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ChannelNowPlaying_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        // The object id is not used; a blank instance is returned for Populate to fill.
        return new ChannelNowPlaying ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        ChannelNowPlaying h = (ChannelNowPlaying)obj;
        {int k; 
        // A key of 0 ends the property list, so a stream holding only 0 sets no property and
        // leaves every field as Create made it.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        // The wire key indexes props, and that mapping's LocalId picks the field, so wire keys
        // need not equal the case numbers. A mapping with an unknown LocalId goes to Skip, which
        // moves pos past the value so the next key lines up.
        var p = props[k];
        switch (p.LocalId)
        {
            case  1:
                h.Image = (Image)(Object)_cx.GetObject(r, ref pos);
                break;
            case  2:
                // The optional reader pairs with WriteOptionalInteger, which Serialize calls only
                // when LengthSeconds is non-null.
                h.LengthSeconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case  3:
                h.Title = RemotingUtils.ReadString(r, ref pos);
                break;
            case  4:
                h.Subtitle = RemotingUtils.ReadString(r, ref pos);
                break;
            case  5:
                h.MainPerformerName = RemotingUtils.ReadString(r, ref pos);
                break;
            case  6:
                h.AlbumTitle = RemotingUtils.ReadString(r, ref pos);
                break;
            case  7:
                h.TrackTitle = RemotingUtils.ReadString(r, ref pos);
                break;
            case  8:
                h.Track = (TrackLite)(Object)_cx.GetObject(r, ref pos);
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
        ChannelNowPlaying h = (ChannelNowPlaying)obj;
        // Only non-null properties are written, each after its key. A null property is left out,
        // so the reader keeps the value a fresh instance has.
        if (h.Image != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Image, stream, false);
        }
        if (h.LengthSeconds != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger(h.LengthSeconds, stream);
        }
        if (h.Title != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(h.Title, stream);
        }
        if (h.Subtitle != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(h.Subtitle, stream);
        }
        if (h.MainPerformerName != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.MainPerformerName, stream);
        }
        if (h.AlbumTitle != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(h.AlbumTitle, stream);
        }
        if (h.TrackTitle != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(h.TrackTitle, stream);
        }
        if (h.Track != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.Track, stream, false);
        }
        // The 0 key ends the list that Populate loops over; without it the reader would go on
        // taking the next bytes as keys.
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
        // The type carries data only, so every method id is answered with NotSupported.
        cb_result (Status.NotSupported);
    }
}
