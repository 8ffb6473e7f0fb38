/*
 * Bridges the remoting layer and AlbumQueryInfo objects in both directions. Create builds a proxy
 * for a remote object id, and Populate passes incoming bytes on to that proxy. Serialize writes a
 * local AlbumQueryInfo as a run of numbered fields closed by a zero tag. Call decodes a method id
 * and its string argument from a request buffer, runs the method on the local object, and hands
 * the encoded reply, or the failure, to a callback. The only shared state is the remoting context,
 * which Create and the encoding code in Serialize and Call use.
 */
using System;
using System.IO;
using Base;
using MusicDb;
using Zalsabex;
using String = System.String;

/// <summary>
/// Type adapter for AlbumQueryInfo. It treats objects in two forms: proxies, which stand for remote
/// instances, and real AlbumQueryInfo instances, which it serializes and dispatches calls on.
/// </summary>
public class Eldelin_Broker_Api_AlbumQueryInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context handed to every proxy this adapter creates. Serialize and Call use it to encode
    /// nested objects and list items through PutObject.
    /// </summary>
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Stores the context as given. Every later method that touches _cx depends on it.
    /// </summary>
    public Eldelin_Broker_Api_AlbumQueryInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Creates a new proxy for each call, bound to the shared context and the given object id. The
    /// adapter keeps no cache of proxies.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AlbumQueryInfo_Proxy(_cx, oid);
    }

    /// <summary>
    /// Fills a proxy from the reply buffer r, starting at pos. Because pos is passed by ref, the
    /// caller sees it advanced past the bytes the proxy consumed.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // obj must be the proxy type that Create returns; any other type makes this cast throw
        // InvalidCastException.
        Eldelin_Broker_Api_AlbumQueryInfo_Proxy h = (Eldelin_Broker_Api_AlbumQueryInfo_Proxy) obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each set field as a tag number followed by its value, and ends with tag 0. Tags 1 to
    /// 18 carry integer counts and tags 19 to 40 carry objects, always in ascending tag order. For
    /// example, an instance with IsPickCount = 5 and every other field zero or null produces only
    /// tag 1, the integer 5, then tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        // Unlike Populate, this path expects the real AlbumQueryInfo and not a proxy, so passing a
        // proxy of an unrelated type would fail the cast.
        Zalsabex.Broker.Api.AlbumQueryInfo h = (Zalsabex.Broker.Api.AlbumQueryInfo) obj;
        // A count of zero is left out entirely rather than written as 0. A zero-valued count and
        // an absent one therefore produce the same bytes.
        if (h.IsPickCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.IsPickCount, stream);
        }
        if (h.NotIsPickCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotIsPickCount, stream);
        }
        if (h.IsLiveCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.IsLiveCount, stream);
        }
        if (h.NotIsLiveCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotIsLiveCount, stream);
        }
        if (h.IsCompilationCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.IsCompilationCount, stream);
        }
        if (h.NotIsCompilationCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotIsCompilationCount, stream);
        }
        if (h.IsBootlegCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.IsBootlegCount, stream);
        }
        if (h.NotIsBootlegCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotIsBootlegCount, stream);
        }
        if (h.IsMQACount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.IsMQACount, stream);
        }
        if (h.NotIsMQACount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotIsMQACount, stream);
        }
        if (h.HasBackCoverCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.HasBackCoverCount, stream);
        }
        if (h.NotHasBackCoverCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotHasBackCoverCount, stream);
        }
        if (h.HasAdditionalImagesCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.HasAdditionalImagesCount, stream);
        }
        if (h.NotHasAdditionalImagesCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotHasAdditionalImagesCount, stream);
        }
        if (h.HasLinerNotesCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.HasLinerNotesCount, stream);
        }
        if (h.NotHasLinerNotesCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotHasLinerNotesCount, stream);
        }
        if (h.HasPdfCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.HasPdfCount, stream);
        }
        if (h.NotHasPdfCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.NotHasPdfCount, stream);
        }
        // Object-valued fields from here on are skipped when null. Otherwise they go through the
        // context's PutObject, so their encoding depends on how the context handles their type.
        if (h.LoudnessRange != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(h.LoudnessRange, stream, false);
        }
        if (h.Ratings != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(h.Ratings, stream, false);
        }
        if (h.Types != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(h.Types, stream, false);
        }
        if (h.Locations != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(h.Locations, stream, false);
        }
        if (h.MainImageSizes != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(h.MainImageSizes, stream, false);
        }
        if (h.AllGenres != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(h.AllGenres, stream, false);
        }
        if (h.ToplevelGenres != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(h.ToplevelGenres, stream, false);
        }
        if (h.MediaCount != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(h.MediaCount, stream, false);
        }
        if (h.TrackCount != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, stream);
            _cx.PutObject(h.TrackCount, stream, false);
        }
        if (h.Years != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, stream);
            _cx.PutObject(h.Years, stream, false);
        }
        if (h.ImportDate != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, stream);
            _cx.PutObject(h.ImportDate, stream, false);
        }
        if (h.PlayDate != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, stream);
            _cx.PutObject(h.PlayDate, stream, false);
        }
        if (h.FileFormat != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, stream);
            _cx.PutObject(h.FileFormat, stream, false);
        }
        if (h.SampleRate != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, stream);
            _cx.PutObject(h.SampleRate, stream, false);
        }
        if (h.LossyBitRate != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33, stream);
            _cx.PutObject(h.LossyBitRate, stream, false);
        }
        if (h.BitsPerSample != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34, stream);
            _cx.PutObject(h.BitsPerSample, stream, false);
        }
        if (h.ChannelLayout != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(35, stream);
            _cx.PutObject(h.ChannelLayout, stream, false);
        }
        // Composers, Performers and Production are sent as separate tags 36, 37 and 38. Call reads
        // back the matching lists for these three through methods 957 to 959.
        if (h.Composers != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(h.Composers, stream, false);
        }
        if (h.Performers != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(37, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        if (h.Production != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(38, stream);
            _cx.PutObject(h.Production, stream, false);
        }
        if (h.Tags != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(39, stream);
            _cx.PutObject(h.Tags, stream, false);
        }
        if (h.Labels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(40, stream);
            _cx.PutObject(h.Labels, stream, false);
        }
        // Tag 0 closes the field list. Field tags start at 1, so the terminator cannot be mistaken
        // for a field.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind are no-ops here, so an AlbumQueryInfo needs no setup or teardown when
    /// attached to or detached from the remoting context.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Dispatches one incoming call on a local AlbumQueryInfo. Arguments are read from r starting
    /// at pos, and pos advances past them. Each method id from 957 to 962 reads exactly one string
    /// and forwards it with a callback. The reply may reach cb_result after Call has returned.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // Calls run on the real object, unlike Populate, which works on a proxy.
        Zalsabex.Broker.Api.AlbumQueryInfo k = (Zalsabex.Broker.Api.AlbumQueryInfo) obj;
        switch(methodid) {
        // Each of cases 957 to 962 reads its argument before invoking the method. A lambda cannot
        // capture the ref parameter pos, and the callback may run later, so the buffer must be
        // fully consumed first.
        case 957:
        {
            String arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            // The anonymous delegate converts the typed list result into the byte reply that
            // cb_result expects. It captures _cx and cb_result but not the request buffer.
            k.GetComposers(arg1, new Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>(
                delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>> result)
                {
                    // On success the reply body is a length prefix, then the item count, then each
                    // item written through PutObject.
                    if (result.IsSuccess) {
                        using (MemoryStream stream = new MemoryStream()) {
                            // The offset returned here is handed back to EndLengthPrefix after the
                            // body is written, so the prefix spans the count and every item. The
                            // order of these calls must stay as it is.
                            int len_offset = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                            // The count comes before the items so the reader knows how many to
                            // decode. An empty list gives a count of 0 and no item bytes.
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite> arity in result.Value) {
                                // Each histogram item is encoded by the context according to its
                                // runtime type, just as the object fields in Serialize are.
                                _cx.PutObject(arity, stream, false);
                            }
                            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, len_offset); // call result
                            // MemoryStream.ToArray returns the whole buffer whatever the stream
                            // position. The byte array therefore also holds the prefix written at
                            // len_offset.
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        // A failed result is wrapped into a byte-typed result from the original.
                        // No bytes are written for it, so the caller gets the failure in place of
                        // a body.
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
            ));
        }
        break;
        // Same shape as 957, but calls GetPerformers. The items carry the same PerformerLite
        // element type as composers and production.
        case 958:
        {
            String arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            k.GetPerformers(arg1, new Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>(
                delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>> result)
                {
                    if (result.IsSuccess) {
                        using (MemoryStream stream = new MemoryStream()) {
                            int len_offset = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite> arity in result.Value) {
                                _cx.PutObject(arity, stream, false);
                            }
                            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, len_offset); // call result
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
            ));
        }
        break;
        // Same shape as 957, for GetProduction. The reply is again a list of PerformerLite
        // histogram items.
        case 959:
        {
            String arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            k.GetProduction(arg1, new Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>(
                delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>> result)
                {
                    if (result.IsSuccess) {
                        using (MemoryStream stream = new MemoryStream()) {
                            int len_offset = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite> arity in result.Value) {
                                _cx.PutObject(arity, stream, false);
                            }
                            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, len_offset); // call result
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
            ));
        }
        break;
        // Same encoding as the cases above. Only the element type differs: TagLite histogram
        // items, from GetTags.
        case 960:
        {
            String arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            k.GetTags(arg1, new Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>(
                delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>> result)
                {
                    if (result.IsSuccess) {
                        using (MemoryStream stream = new MemoryStream()) {
                            int len_offset = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite> arity in result.Value) {
                                _cx.PutObject(arity, stream, false);
                            }
                            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, len_offset); // call result
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
            ));
        }
        break;
        // Labels are histogram items over plain strings, not a lite object type. Each item still
        // goes through PutObject rather than a string writer.
        case 961:
        {
            String arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            k.GetLabels(arg1, new Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<String>>>(
                delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<String>>> result)
                {
                    if (result.IsSuccess) {
                        using (MemoryStream stream = new MemoryStream()) {
                            int len_offset = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (Zalsabex.Broker.Api.HistogramItem<String> arity in result.Value) {
                                _cx.PutObject(arity, stream, false);
                            }
                            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, len_offset); // call result
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
            ));
        }
        break;
        // GetGenres reply, encoded like the other list replies, with GenreLite as the element
        // type.
        case 962:
        {
            String arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            k.GetGenres(arg1, new Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>>(
                delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>> result)
                {
                    if (result.IsSuccess) {
                        using (MemoryStream stream = new MemoryStream()) {
                            int len_offset = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> arity in result.Value) {
                                _cx.PutObject(arity, stream, false);
                            }
                            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, len_offset); // call result
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
            ));
        }
        break;
        // Method 963 reads no arguments and disposes the local object. It never invokes cb_result,
        // so the caller receives no reply bytes from this path.
        case 963:
        {
            k.Dispose();
        }
        break;
        // Any id outside 957 to 963 throws at once. cb_result is never called, and pos is left
        // where it was on entry.
        default:
        {
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }}
    }
}
