/*
 * Writes and reads ExtendedTrackInfo, a track's technical and file details, over the broker.
 * Create and Populate route incoming data through a proxy keyed by object id. Serialize emits up
 * to 22 tagged fields and then a 0 terminator. Nested objects go through the remoting context's
 * PutObject and scalars through the RemotingUtils writers, while the tag pairs are the one
 * collection written inline. No events are bound, and Call rejects every method id.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_ExtendedTrackInfo_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ExtendedTrackInfo_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_ExtendedTrackInfo_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_ExtendedTrackInfo_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    // A field is omitted when it is null, false or its type's default. So a false IsCorrupt, or an
    // enum equal to its default, never appears in the stream, and the reader has to restore those
    // defaults itself.
    var target = (ExtendedTrackInfo) obj;
    if (target.Track != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
    _cx.PutObject(target.Track, stream, false);
    }
    // Enums travel as their int value. ContentSource is skipped when it equals
    // default(MediaSource), which is the value 0.
    if (target.ContentSource != default(MediaSource))
    {
      RemotingUtils.WriteFlexInt(2, stream);
    RemotingUtils.WriteInteger((int) target.ContentSource, stream);
    }
    if (target.ViewOnServiceUrl != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
    RemotingUtils.WriteString(target.ViewOnServiceUrl, stream);
    }
    if (target.Format != default(FileFormat))
    {
      RemotingUtils.WriteFlexInt(4, stream);
    RemotingUtils.WriteInteger((int) target.Format, stream);
    }
    if (target.SampleRate != null)
    {
      RemotingUtils.WriteFlexInt(5, stream);
    RemotingUtils.WriteOptionalInteger(target.SampleRate, stream);
    }
    if (target.BitsPerSample != null)
    {
      RemotingUtils.WriteFlexInt(6, stream);
    RemotingUtils.WriteOptionalInteger(target.BitsPerSample, stream);
    }
    if (target.Channels != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);
    RemotingUtils.WriteOptionalInteger(target.Channels, stream);
    }
    if (target.Bitrate != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);
    RemotingUtils.WriteOptionalInteger(target.Bitrate, stream);
    }
    if (target.MQASampleRate != null)
    {
      RemotingUtils.WriteFlexInt(9, stream);
    RemotingUtils.WriteOptionalInteger(target.MQASampleRate, stream);
    }
    // Booleans are written only when true, so the value written after the tag is always true.
    if (target.IsCorrupt)
    {
      RemotingUtils.WriteFlexInt(10, stream);
    RemotingUtils.WriteBoolean(target.IsCorrupt, stream);
    }
    if (target.IsLossless)
    {
      RemotingUtils.WriteFlexInt(11, stream);
    RemotingUtils.WriteBoolean(target.IsLossless, stream);
    }
    if (target.UserVisiblePath != null)
    {
      RemotingUtils.WriteFlexInt(12, stream);
    RemotingUtils.WriteString(target.UserVisiblePath, stream);
    }
    if (target.UserVisibleDirectory != null)
    {
      RemotingUtils.WriteFlexInt(13, stream);
    RemotingUtils.WriteString(target.UserVisibleDirectory, stream);
    }
    if (target.ImportDate != null)
    {
      RemotingUtils.WriteFlexInt(14, stream);
    RemotingUtils.WriteOptionalDateTime(target.ImportDate, stream);
    }
    if (target.FileMetadata != null)
    {
      RemotingUtils.WriteFlexInt(15, stream);
    _cx.PutObject(target.FileMetadata, stream, false);
    }
    if (target.FileImages != null)
    {
      RemotingUtils.WriteFlexInt(16, stream);
    _cx.PutObject(target.FileImages, stream, false);
    }
    if (target.FileTagsMulti != null)
    {
      RemotingUtils.WriteFlexInt(17, stream);
    // FileTagsMulti is written directly rather than through PutObject. An outer length-prefixed
    // block holds the count, and then each pair sits in its own length-prefixed block, Item1
    // before Item2. For example, two pairs give the outer prefix, the count 2, then two inner
    // blocks of two strings each.
    var pos8 = RemotingUtils.BeginLengthPrefix(stream);
    RemotingUtils.WriteInteger(target.FileTagsMulti.Count, stream);
    foreach (var e8 in target.FileTagsMulti)
    {
      // BeginLengthPrefix returns a position that the matching EndLengthPrefix is given back. Each
      // inner block is closed before the next one opens, and the outer block closes only after the
      // loop.
      var epos8 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteString(e8.Item1, stream);
      RemotingUtils.WriteString(e8.Item2, stream);
      RemotingUtils.EndLengthPrefix(stream, epos8);
    }
    RemotingUtils.EndLengthPrefix(stream, pos8);
    }
    if (target.PathInfo != null)
    {
      RemotingUtils.WriteFlexInt(18, stream);
    _cx.PutObject(target.PathInfo, stream, false);
    }
    if (target.ModificationTime != null)
    {
      RemotingUtils.WriteFlexInt(19, stream);
    RemotingUtils.WriteOptionalDateTime(target.ModificationTime, stream);
    }
    if (target.CreationTime != null)
    {
      RemotingUtils.WriteFlexInt(20, stream);
    RemotingUtils.WriteOptionalDateTime(target.CreationTime, stream);
    }
    if (target.VolumeNormalizationData != null)
    {
      RemotingUtils.WriteFlexInt(21, stream);
    _cx.PutObject(target.VolumeNormalizationData, stream, false);
    }
    if (target.LoudnessRange != null)
    {
      RemotingUtils.WriteFlexInt(22, stream);
    // LoudnessRange is the only double field and goes through the optional-double writer.
    RemotingUtils.WriteOptionalDouble(target.LoudnessRange, stream);
    }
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
    var target = (ExtendedTrackInfo) obj;
    switch(methodid)
    {
      default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
