/*
 * Converts LyricsResult values to and from the remoting format. A result holds a track, its
 * lyrics, and two optional integers for the start and length of the longest match. Populate reads
 * id-value pairs until id 0 and routes them by local id, skipping unknown ones. Serialize writes
 * each set field with its local id and then a 0. Method calls are answered with NotSupported.
 */
using System.IO;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_LyricsResult_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LyricsResult_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The object id is not used. Results are plain values, created empty and then filled by
    /// Populate.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin.Broker.Api.LyricsResult();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.LyricsResult target = (Eldelin.Broker.Api.LyricsResult)obj;
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping mapping = props[id];
            switch (mapping.LocalId) {
                case 1: {
                    target.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                    break;
                }
                case 2: {
                    target.Lyrics = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                case 3: {
                    // Both match fields are optional integers, so a result without a match can
                    // leave them null.
                    target.StartOfLongestMatch = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                }
                case 4: {
                    target.LengthOfLongestMatch = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                }
                default: {
                    mapping.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        Eldelin.Broker.Api.LyricsResult target = (Eldelin.Broker.Api.LyricsResult)obj;
        if (target.Track != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(target.Track, stream, false);
        }
        if (target.Lyrics != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(target.Lyrics, stream, false);
        }
        // Null match fields are omitted. For example, Start 4 and Length null with no track or
        // lyrics gives 3, the optional value 4, then 0, and the reader leaves Length as created.
        if (target.StartOfLongestMatch.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalInteger(target.StartOfLongestMatch, stream);
        }
        if (target.LengthOfLongestMatch.HasValue) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalInteger(target.LengthOfLongestMatch, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
