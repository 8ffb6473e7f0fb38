/*
 * Converts a ListenLaterItem to and from the same key/value/0-terminated form, with ids 1 to 9 for
 * its fields. Scalars go through RemotingUtils, while the object-valued fields (Album, Track,
 * Performer, Image) are read and written through the remoting context supplied to the constructor.
 * Serialize omits any field equal to its type's default, and no remote methods are supported.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_ListenLaterItem_Adapter : ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Zalsabex_Broker_Api_ListenLaterItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid is ignored, and each call returns a new ListenLaterItem that Populate then fills.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.ListenLaterItem();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Zalsabex.Broker.Api.ListenLaterItem)obj;
        int k;
        // The loop runs until key 0. Each key indexes props and is switched on that mapping's
        // LocalId, and unknown ids are skipped via p.Skip.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[k];
            switch (p.LocalId)
            {
                case 1: h.ProfileId = RemotingUtils.ReadSooid(r, ref pos); break;
                case 2: h.MediaId = RemotingUtils.ReadLong(r, ref pos); break;
                // The state travels as a plain integer and is cast back to the enum. The cast
                // accepts any integer, including one with no named member.
                case 3: h.State = (Zalsabex.Broker.Api.ListenLaterState)RemotingUtils.ReadInteger(r, ref pos); break;
                case 4: h.Timestamp = RemotingUtils.ReadDateTime(r, ref pos); break;
                // The nested object is read through the context, not RemotingUtils. If a non-null
                // object of another type comes back, the cast throws InvalidCastException.
                case 5: h.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos); break;
                case 6: h.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos); break;
                case 7: h.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos); break;
                case 8: h.DataType = RemotingUtils.ReadString(r, ref pos); break;
                case 9: h.Image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    /// <summary>
    /// A field equal to its default (a default Sooid, 0, the zero enum value, default DateTime or
    /// null) is not written, so the receiver keeps its own value for it.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.ListenLaterItem)obj;
        if (h.ProfileId != default(Sooid))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(h.ProfileId, stream);
        }
        if (h.MediaId != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteLong(h.MediaId, stream);
        }
        if (h.State != default(Zalsabex.Broker.Api.ListenLaterState))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger((int)h.State, stream);
        }
        if (h.Timestamp != default(DateTime))
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteDateTime(h.Timestamp, stream);
        }
        if (h.Album != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            // Object fields are handed to the context with false as the third argument, in the
            // same order as ids 5, 6, 7 and 9 in Populate.
            _cx.PutObject(h.Album, stream, false);
        }
        if (h.Track != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Track, stream, false);
        }
        if (h.Performer != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.Performer, stream, false);
        }
        if (h.DataType != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(h.DataType, stream);
        }
        if (h.Image != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.Image, stream, false);
        }
        // Key 0 ends the object and stops the Populate loop on the receiving side.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Any method call is answered through the callback with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Result<byte[]>)Status.NotSupported);
    }
}
