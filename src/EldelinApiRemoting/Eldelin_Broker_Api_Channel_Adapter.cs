/*
 * Encodes a channel for remoting and lets its proxy decode incoming data. Serialize writes only
 * the fields that differ from their default, each as a tag from 1 to 21 followed by its value, and
 * finishes with a 0 tag. The broker, the image, and each category and stream go through the
 * context's PutObject instead of being written inline. Create and Populate work on the proxy type,
 * using the same context that was given to the constructor.
 */
using System;
using System.Linq;
using System.IO;
using Base;
using Base;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using MusicDb;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Channel_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Channel_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Channel_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var dest = (Eldelin_Broker_Api_Channel_Proxy)obj;
        // pos is passed by reference, so any advance the proxy makes through r is visible to the
        // caller afterwards.
        dest.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var src = (Zalsabex.Broker.Api.Channel)obj;

        if (src.ChannelId != default(Sooid)) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(src.ChannelId, stream); }
        // The broker is handed to the context, as are Image, Categories and Streams. This adapter
        // writes only the tag in front of each of them.
        if (src.Broker != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(src.Broker, stream, false); }
        if (src.ContentLocation != default(Guid)) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteGuid(src.ContentLocation, stream); }
        // Plain booleans are sent only when true, so false and absent look the same on the wire.
        if (src.IsInLibrary) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(src.IsInLibrary, stream); }
        if (src.IsEditable) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteBoolean(src.IsEditable, stream); }
        if (src.IsDeletable) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteBoolean(src.IsDeletable, stream); }
        if (src.Name != null) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteString(src.Name, stream); }
        if (src.Type != null) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteString(src.Type, stream); }
        // A null ImportDate leaves out tag 9; any other value goes through the optional date
        // writer.
        if (src.ImportDate != null) { RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteOptionalDateTime(src.ImportDate, stream); }
        if (src.Description != null) { RemotingUtils.WriteFlexInt(10, stream); RemotingUtils.WriteString(src.Description, stream); }
        if (src.Image != null) { RemotingUtils.WriteFlexInt(11, stream); _cx.PutObject(src.Image, stream, false); }
        if (src.Website != null) { RemotingUtils.WriteFlexInt(12, stream); RemotingUtils.WriteString(src.Website, stream); }
        if (src.Languages != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            // Each list opens a length-prefixed block. The position returned here must be passed
            // to EndLengthPrefix so that it closes the same block. For two languages, the block
            // holds the count 2 and then two strings. A null list writes no tag, but an empty list
            // still writes tag 13 with count 0, so the two cases stay distinct.
            var idx = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(src.Languages.Count, stream);
            foreach (var i in src.Languages) { RemotingUtils.WriteString(i, stream); }
            RemotingUtils.EndLengthPrefix(stream, idx);
        }
        if (src.Location != null) { RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteString(src.Location, stream); }
        if (src.Frequency != null) { RemotingUtils.WriteFlexInt(15, stream); RemotingUtils.WriteString(src.Frequency, stream); }
        if (src.Band != null) { RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteString(src.Band, stream); }
        // Unlike the plain flags above, these values are written whenever they are not null, so a
        // false value is still sent.
        if (src.HasAdvertising != null) { RemotingUtils.WriteFlexInt(17, stream); RemotingUtils.WriteOptionalBoolean(src.HasAdvertising, stream); }
        if (src.IsExplicit != null) { RemotingUtils.WriteFlexInt(18, stream); RemotingUtils.WriteOptionalBoolean(src.IsExplicit, stream); }
        if (src.Categories != null)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            var idx = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(src.Categories.Count, stream);
            foreach (var i in src.Categories) { _cx.PutObject(i, stream, false); }
            RemotingUtils.EndLengthPrefix(stream, idx);
        }
        if (src.Keywords != null)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            var idx = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(src.Keywords.Count, stream);
            foreach (var i in src.Keywords) { RemotingUtils.WriteString(i, stream); }
            RemotingUtils.EndLengthPrefix(stream, idx);
        }
        if (src.Streams != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            var idx = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(src.Streams.Count, stream);
            foreach (var i in src.Streams) { _cx.PutObject(i, stream, false); }
            RemotingUtils.EndLengthPrefix(stream, idx);
        }

        // No field uses tag 0, so it marks the end of the sequence.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var o = (Zalsabex.Broker.Api.Channel)obj;

        // There is no case, so every id ends in the MissingMethodException below.
        switch (methodid)
        {
            // no interface methods
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
