/*
 * Moves ProfileListeningDetails between objects and the broker remoting stream. The type holds a
 * time-span label, first and last days, three histogram lists (performers, albums and genres) and
 * two maximum play-time counts in minutes. Serialize emits only fields differing from their
 * defaults, each as id 1 to 8 followed by its value, and ends with a 0 id. Populate reads the ids
 * in whatever order they arrive and assigns each to the matching field on an object from Create.
 * The histogram lists are encoded by the shared remoting context.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_ProfileListeningDetails_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ProfileListeningDetails_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new ProfileListeningDetails();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        ProfileListeningDetails target = (ProfileListeningDetails)obj;

        int localid;
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props maps the wire id to a PropertyMapping. The switch uses its LocalId, and
            // unmapped cases fall to Skip so the following id is read from the right position.
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                    target.TimeSpanType = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: 
                    // Both day fields use the remoting DateTime encoding; a missing id leaves them
                    // at default(DateTime), the same value Serialize treats as unset.
                    target.FirstDay = RemotingUtils.ReadDateTime(r, ref pos);
                    break;
                case 3: 
                    target.LastDay = RemotingUtils.ReadDateTime(r, ref pos);
                    break;
                case 4: 
                    // The cast fixes the element type to HistogramItem of PerformerLite; a
                    // differently typed object at this point throws InvalidCastException.
                    target.TopPerformers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 5: 
                    // The minute counts are plain integers, so a missing id 5 or 7 reads back as
                    // 0.
                    target.MaxPerformerPlayTimeMinutes = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 6: 
                    target.TopAlbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 7: 
                    target.MaxAlbumPlayTimeMinutes = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 8: 
                    target.Genres = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.BrowserGenre>>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        ProfileListeningDetails target = (ProfileListeningDetails)obj;

        if (target.TimeSpanType != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(target.TimeSpanType, stream);
        }
        // default(DateTime) stands for unset, so a real value of exactly DateTime.MinValue is not
        // sent and reads back the same way.
        if (target.FirstDay != default(System.DateTime))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteDateTime(target.FirstDay, stream);
        }
        if (target.LastDay != default(System.DateTime))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteDateTime(target.LastDay, stream);
        }
        if (target.TopPerformers != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(target.TopPerformers, stream, false);
        }
        // A zero count is omitted, and since Populate's object starts at 0, the round trip still
        // yields 0.
        if (target.MaxPerformerPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(target.MaxPerformerPlayTimeMinutes, stream);
        }
        if (target.TopAlbums != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(target.TopAlbums, stream, false);
        }
        if (target.MaxAlbumPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(target.MaxAlbumPlayTimeMinutes, stream);
        }
        if (target.Genres != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(target.Genres, stream, false);
        }
        // Always ends the property sequence, even when nothing else was written.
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
        switch ((methodid))
        { 
            default: 
                // Every method id is answered with NotSupported through the callback.
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
