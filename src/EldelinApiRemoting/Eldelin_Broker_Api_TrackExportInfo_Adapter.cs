/*
 * Serializes TrackExportInfo, the richest of these shapes. It holds an id, a nested TrackLite, a
 * format enum, two path strings, a list of nested TrackExportInfo, a list of string pairs, and an
 * optional integer. Each field has a local id from 1 to 8 and is written only when it is not at
 * its default, and a zero id closes the object. List fields use a length prefix followed by a
 * count, and each string pair carries its own prefix. Populate reads each frame back in the same
 * order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using System.Collections.Generic;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_TrackExportInfo_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TrackExportInfo_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.TrackExportInfo();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.TrackExportInfo)obj;
        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                // The id is read with the Sooid reader that matches WriteSooid in Serialize.
                v.TrackId = RemotingUtils.ReadSooid(r, ref pos);
                break;
            case 2:
                // The nested track is decoded by the remoting context and cast to TrackLite.
                v.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                break;
            case 3:
                // The integer is cast straight to FileFormat, so a number with no named member is
                // kept as is.
                v.Format = (Zalsabex.Broker.Api.FileFormat)RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 4:
                v.FilePath = RemotingUtils.ReadString(r, ref pos);
                break;
            case 5:
                v.HttpPath = RemotingUtils.ReadString(r, ref pos);
                break;
            case 6:
                {
                    // This integer sits where the outer length prefix goes and is not kept; the
                    // count follows it.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var v2 = RemotingUtils.ReadInteger(r, ref pos);
                    // The list holds this same type, so each element is a nested object decoded
                    // through the context. The starting capacity is capped by the remaining bytes,
                    // and a negative count gives capacity 0.
                    v.DuplicateTracks = new List<TrackExportInfo>(Math.Max(0, Math.Min(v2, r.Length - pos)));
                    for(var i2 = 0; i2 < v2; ++i2)
                    {
                        var v3 = (Zalsabex.Broker.Api.TrackExportInfo)_cx.GetObject(r, ref pos);
                        v.DuplicateTracks.Add(v3);
                    }
                }
                break;
            case 7:
                {
                    // The tag list uses the same prefix, count and capped-capacity pattern.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var v2 = RemotingUtils.ReadInteger(r, ref pos);
                    v.FileTags = new List<Tuple<string, string>>(Math.Max(0, Math.Min(v2, r.Length - pos)));
                    for(var i2 = 0; i2 < v2; ++i2)
                    {
                        // Each pair has its own length prefix, which is read and not kept before
                        // the two strings.
                        RemotingUtils.ReadInteger(r, ref pos);
                        Tuple<string, string> v3;
                        var v4 = RemotingUtils.ReadString(r, ref pos);
                        var v5 = RemotingUtils.ReadString(r, ref pos);
                        // The first string read becomes Item1 and the second becomes Item2,
                        // matching the order Serialize writes them.
                        v3 = Tuple.Create(v4, v5);
                        v.FileTags.Add(v3);
                    }
                }
                break;
            case 8:
                // MQAOriginalSampleRate is nullable, so it is read with the optional integer
                // reader.
                v.MQAOriginalSampleRate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.TrackExportInfo) obj;
        
        
        // A TrackId equal to default(Sooid) is not written, and the reader keeps its own default.
        if (v.TrackId != default(Sooid))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(v.TrackId, stream);
        }
        if (v.Track != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(v.Track, stream, false);
        }
        if (v.Format != default(FileFormat))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger((int)v.Format, stream);
        }
        if (v.FilePath != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(v.FilePath, stream);
        }
        if (v.HttpPath != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(v.HttpPath, stream);
        }
        // A null list is not written. An empty list is still sent with count 0, so the reader gets
        // an empty list.
        if (v.DuplicateTracks != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            var length_message_pos = RemotingUtils.BeginLengthPrefix(stream);
            
            RemotingUtils.WriteInteger(v.DuplicateTracks.Count, stream);
            foreach(var v2 in v.DuplicateTracks)
            {
                _cx.PutObject(v2, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, length_message_pos);
        }
        if (v.FileTags != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            var length_message_pos = RemotingUtils.BeginLengthPrefix(stream);
            
            RemotingUtils.WriteInteger(v.FileTags.Count, stream);
            // Each pair is bracketed by its own prefix inside the outer one, which matches the
            // extra integer Populate reads per pair.
            foreach(var v2 in v.FileTags)
            {
                var length_message_pos2 = RemotingUtils.BeginLengthPrefix(stream);
                
                RemotingUtils.WriteString(v2.Item1, stream);
                RemotingUtils.WriteString(v2.Item2, stream);
                RemotingUtils.EndLengthPrefix(stream, length_message_pos2);
            }
            // The outer frame closes only after every pair's inner frame has closed.
            RemotingUtils.EndLengthPrefix(stream, length_message_pos);
        }
        // The sample rate is written only when it has a value.
        if (v.MQAOriginalSampleRate.HasValue)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteOptionalInteger(v.MQAOriginalSampleRate, stream);
        }
        // The zero id ends the object for Populate.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    #region Unused methods
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
    #endregion

}
