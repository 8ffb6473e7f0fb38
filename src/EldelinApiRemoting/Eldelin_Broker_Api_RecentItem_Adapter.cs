/*
 * Encodes and decodes RecentItem, a record of one recent activity, for the broker remoting stream.
 * Its 16 optional properties fall into three groups: identifying fields (profile id, recent id,
 * type strings, time, count), one slot per kind of referenced object (album, track, performer,
 * work, channel, tag, playlist, genre), and two trailing strings. Serialize writes each field that
 * is non-null or non-default as its id and value, in id order, then a 0 id. Populate dispatches
 * each id it reads to the matching field on an object from Create. Nested objects go through the
 * shared remoting context.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_RecentItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_RecentItem_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid parameter is not used; identity is not carried into the new object, and ProfileId
    /// and RecentId arrive later through Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new RecentItem();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        RecentItem target = (RecentItem)obj;

        int localid;
        // The loop has no fixed length; it ends only at the 0 id, so the order of ids in the
        // stream does not matter to this reader.
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id selects a PropertyMapping, and its LocalId chooses the case; an id past
            // the end of props throws IndexOutOfRangeException.
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                    // ProfileId uses the Sooid encoding from RemotingUtils, matched by WriteSooid
                    // in Serialize.
                    target.ProfileId = RemotingUtils.ReadSooid(r, ref pos);
                    break;
                case 2: 
                    // RecentId is read as a long, not an int, matching WriteLong on the sending
                    // side.
                    target.RecentId = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 3: 
                    target.DataType = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: 
                    target.Type = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5: 
                    target.Time = RemotingUtils.ReadDateTime(r, ref pos);
                    break;
                case 6: 
                    target.Count = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 7: 
                    // Cases 7 to 14 each cast the context's decoded object to a fixed type; a
                    // mismatched type in the stream throws InvalidCastException.
                    target.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                    break;
                case 8: 
                    target.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                    break;
                case 9: 
                    target.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                case 10: 
                    target.Work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                    break;
                case 11: 
                    target.Channel = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                    break;
                case 12: 
                    target.Tag = (Zalsabex.Broker.Api.Tag)_cx.GetObject(r, ref pos);
                    break;
                case 13: 
                    target.Playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                    break;
                case 14: 
                    target.Genre = (Zalsabex.Broker.Api.BrowserGenre)_cx.GetObject(r, ref pos);
                    break;
                case 15: 
                    target.Text = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 16: 
                    target.ZalsabexMobileRecentId = RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    // Skip advances pos past a value this adapter does not assign, so one unknown
                    // property does not break the reading of the rest.
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        RecentItem target = (RecentItem)obj;

        // default(Sooid) acts as unset; such a ProfileId is left off the wire and reads back as
        // the new object's default.
        if (target.ProfileId != default(System.Sooid))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(target.ProfileId, stream);
        }
        // A RecentId of 0 is treated as absent; the same holds for Count below.
        if (target.RecentId != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteLong(target.RecentId, stream);
        }
        if (target.DataType != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(target.DataType, stream);
        }
        if (target.Type != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(target.Type, stream);
        }
        // A Time equal to default(DateTime) is not sent, so DateTime.MinValue and unset look the
        // same after a round trip.
        if (target.Time != default(System.DateTime))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteDateTime(target.Time, stream);
        }
        if (target.Count != 0)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(target.Count, stream);
        }
        // Each object-valued slot is written independently, so several of them may be set at once;
        // nothing here requires exactly one.
        if (target.Album != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(target.Album, stream, false);
        }
        if (target.Track != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(target.Track, stream, false);
        }
        if (target.Performer != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(target.Performer, stream, false);
        }
        if (target.Work != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(target.Work, stream, false);
        }
        if (target.Channel != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(target.Channel, stream, false);
        }
        if (target.Tag != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(target.Tag, stream, false);
        }
        if (target.Playlist != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(target.Playlist, stream, false);
        }
        if (target.Genre != null)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(target.Genre, stream, false);
        }
        if (target.Text != null)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteString(target.Text, stream);
        }
        if (target.ZalsabexMobileRecentId != null)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteString(target.ZalsabexMobileRecentId, stream);
        }
        // The closing 0 is required by Populate's loop condition; without it the reader would
        // treat the next bytes in the buffer as another id.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    { }

    public void Unbind(object obj)
    { }

    public void Call(object obj, 
                     int methodid, 
                     byte[] args, 
                     ref int pos, 
                     Base.ResultCallback<byte[]> cb_result)
    {
        // The switch has only a default branch, so every method id on a RecentItem gets
        // NotSupported through the callback.
        switch ((methodid))
        { 
            default: 
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
