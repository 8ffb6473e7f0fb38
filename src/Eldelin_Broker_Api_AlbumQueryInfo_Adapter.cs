/*
 * Adapts AlbumQueryInfo objects to the broker's remoting layer: it makes proxies for remote object
 * ids, writes an object's fields to a stream and runs incoming method calls that arrive by number.
 * Serialize writes each count that is not zero and each object field that is not null as a
 * flex-int tag followed by its value, then ends with tag 0. Call reads one string argument from
 * the request buffer and starts the matching asynchronous query on the object. Its callback
 * encodes the returned list as a length-prefixed block and hands the bytes, or the failure, to
 * cb_result. The remoting context held in _cx is shared by all of these paths: proxy creation,
 * object-field encoding and reply encoding.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Remoting.Compressed;
using MusicDb;
using Zalsabex.Broker;
using System.Linq;

/// <summary>
/// Serves as the ITypeAdapter for AlbumQueryInfo. Every method casts the object it receives to the
/// type it expects, so passing a different type throws InvalidCastException.
/// </summary>
public class Eldelin_Broker_Api_AlbumQueryInfo_Adapter: ITypeAdapter {

    /// <summary>
    /// This is the context passed to each new proxy. PutObject on it encodes nested objects, both
    /// in Serialize and in the replies built by Call.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AlbumQueryInfo_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Performs no lookup or caching: each call builds a new proxy around the given oid and this
    /// adapter's context.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_AlbumQueryInfo_Proxy(_cx, oid);
    }

    /// <summary>
    /// Passes pos by ref so that the proxy's reads move the caller's read position forward in r.
    /// The initial flag is handed on unchanged.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var proxy = (Eldelin_Broker_Api_AlbumQueryInfo_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags 1 to 19 carry integer counts and tags 20 to 41 carry objects, always in ascending tag
    /// order. For example, if only IsLiveCount is 5 and Tags is set, the stream holds tag 4, the
    /// integer 5, tag 40, the encoded Tags object, and then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var api = (AlbumQueryInfo)obj;

        // A count of zero is not written at all. A reader therefore cannot tell a zero count apart
        // from a field that was never written.
        if ( api.IsPickCount != 0 ) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(api.IsPickCount, stream);
        }

        if ( api.NotIsPickCount != 0 ) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(api.NotIsPickCount, stream);
        }

        if ( api.FilteredTotalCount != 0 ) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(api.FilteredTotalCount, stream);
        }

        if ( api.IsLiveCount != 0 ) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(api.IsLiveCount, stream);
        }

        if ( api.NotIsLiveCount != 0 ) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(api.NotIsLiveCount, stream);
        }

        if ( api.IsCompilationCount != 0 ) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(api.IsCompilationCount, stream);
        }

        if ( api.NotIsCompilationCount != 0 ) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(api.NotIsCompilationCount, stream);
        }

        if ( api.IsBootlegCount != 0 ) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteInteger(api.IsBootlegCount, stream);
        }

        if ( api.NotIsBootlegCount != 0 ) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger(api.NotIsBootlegCount, stream);
        }

        if ( api.IsMQACount != 0 ) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger(api.IsMQACount, stream);
        }

        if ( api.NotIsMQACount != 0 ) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteInteger(api.NotIsMQACount, stream);
        }

        if ( api.HasBackCoverCount != 0 ) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteInteger(api.HasBackCoverCount, stream);
        }

        if ( api.NotHasBackCoverCount != 0 ) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteInteger(api.NotHasBackCoverCount, stream);
        }

        if ( api.HasAdditionalImagesCount != 0 ) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteInteger(api.HasAdditionalImagesCount, stream);
        }

        if ( api.NotHasAdditionalImagesCount != 0 ) {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteInteger(api.NotHasAdditionalImagesCount, stream);
        }

        if ( api.HasLinerNotesCount != 0 ) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteInteger(api.HasLinerNotesCount, stream);
        }

        if ( api.NotHasLinerNotesCount != 0 ) {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteInteger(api.NotHasLinerNotesCount, stream);
        }

        if ( api.HasPdfCount != 0 ) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteInteger(api.HasPdfCount, stream);
        }

        if ( api.NotHasPdfCount != 0 ) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteInteger(api.NotHasPdfCount, stream);
        }

        // From this point each field is an object, encoded through the context rather than as an
        // integer. All of them pass false as the third argument to PutObject.
        if ( api.LoudnessRange != null ) {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(api.LoudnessRange, stream, false);
        }

        if ( api.Ratings != null ) {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(api.Ratings, stream, false);
        }

        if ( api.Types != null ) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(api.Types, stream, false);
        }

        if ( api.Locations != null ) {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(api.Locations, stream, false);
        }

        if ( api.MainImageSizes != null ) {
            RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(api.MainImageSizes, stream, false);
        }

        if ( api.AllGenres != null ) {
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(api.AllGenres, stream, false);
        }

        if ( api.ToplevelGenres != null ) {
            RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(api.ToplevelGenres, stream, false);
        }

        if ( api.MediaCount != null ) {
            RemotingUtils.WriteFlexInt(27, stream);
            _cx.PutObject(api.MediaCount, stream, false);
        }

        if ( api.TrackCount != null ) {
            RemotingUtils.WriteFlexInt(28, stream);
            _cx.PutObject(api.TrackCount, stream, false);
        }

        if ( api.Years != null ) {
            RemotingUtils.WriteFlexInt(29, stream);
            _cx.PutObject(api.Years, stream, false);
        }

        if ( api.ImportDate != null ) {
            RemotingUtils.WriteFlexInt(30, stream);
            _cx.PutObject(api.ImportDate, stream, false);
        }

        if ( api.PlayDate != null ) {
            RemotingUtils.WriteFlexInt(31, stream);
            _cx.PutObject(api.PlayDate, stream, false);
        }

        if ( api.FileFormat != null ) {
            RemotingUtils.WriteFlexInt(32, stream);
            _cx.PutObject(api.FileFormat, stream, false);
        }

        if ( api.SampleRate != null ) {
            RemotingUtils.WriteFlexInt(33, stream);
            _cx.PutObject(api.SampleRate, stream, false);
        }

        if ( api.LossyBitRate != null ) {
            RemotingUtils.WriteFlexInt(34, stream);
            _cx.PutObject(api.LossyBitRate, stream, false);
        }

        if ( api.BitsPerSample != null ) {
            RemotingUtils.WriteFlexInt(35, stream);
            _cx.PutObject(api.BitsPerSample, stream, false);
        }

        if ( api.ChannelLayout != null ) {
            RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(api.ChannelLayout, stream, false);
        }

        if ( api.Composers != null ) {
            RemotingUtils.WriteFlexInt(37, stream);
            _cx.PutObject(api.Composers, stream, false);
        }

        if ( api.Performers != null ) {
            RemotingUtils.WriteFlexInt(38, stream);
            _cx.PutObject(api.Performers, stream, false);
        }

        if ( api.Production != null ) {
            RemotingUtils.WriteFlexInt(39, stream);
            _cx.PutObject(api.Production, stream, false);
        }

        if ( api.Tags != null ) {
            RemotingUtils.WriteFlexInt(40, stream);
            _cx.PutObject(api.Tags, stream, false);
        }

        if ( api.Labels != null ) {
            RemotingUtils.WriteFlexInt(41, stream);
            _cx.PutObject(api.Labels, stream, false);
        }

        // Tag 0 marks the end of the field list. It must come after every field, because any tag
        // written after it would follow the terminator.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind do nothing for this type, so objects need no setup or teardown when they are
    /// attached to or detached from the context.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Chooses a method by methodid. Ids 965 to 970 each read one string at pos and answer
    /// asynchronously through cb_result; id 971 disposes the object. Nothing is returned directly,
    /// and an unknown id throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {

        switch ( methodid ) {

            case 965: {
                // The argument is read before the call starts, so pos already points past the
                // string when Call returns, even though the reply comes later.
                var x = RemotingUtils.ReadString(r, ref pos);
                ((AlbumQueryInfo)obj).GetComposers(x, (Base.Result<IList<HistogramItem<PerformerLite>>> result)=>{
                    // On failure no payload is built. The failed result is wrapped as a
                    // Result<byte[]> and passed to cb_result, so the caller still gets exactly one
                    // callback.
                    if ( result.IsSuccess ) {
                        using ( var stream = new MemoryStream() ) {
                            // BeginLengthPrefix reserves room for a length and returns its
                            // position. EndLengthPrefix later fills that length in, so the count
                            // and every item must be written between the two calls. For three
                            // items the block is the integer 3 followed by three encoded items,
                            // with the length covering all of them.
                            var pos2 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach ( var item in result.Value )
                                _cx.PutObject(item, stream, false);
                            RemotingUtils.EndLengthPrefix(stream, pos2);
                            // The MemoryStream is turned into a byte array before the using block
                            // disposes it, so the callback receives bytes that do not depend on
                            // the stream.
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break; }

            // Works the same way as 965, but fills the reply from GetPerformers. The item type,
            // HistogramItem<PerformerLite>, is the same.
            case 966: {
                var x = RemotingUtils.ReadString(r, ref pos);
                ((AlbumQueryInfo)obj).GetPerformers(x, (Base.Result<IList<HistogramItem<PerformerLite>>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var stream = new MemoryStream() ) {
                            var pos2 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach ( var item in result.Value )
                                _cx.PutObject(item, stream, false);
                            RemotingUtils.EndLengthPrefix(stream, pos2);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break; }

            // Same encoding, filled from GetProduction, whose items are also
            // HistogramItem<PerformerLite>.
            case 967: {
                var x = RemotingUtils.ReadString(r, ref pos);
                ((AlbumQueryInfo)obj).GetProduction(x, (Base.Result<IList<HistogramItem<PerformerLite>>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var stream = new MemoryStream() ) {
                            var pos2 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach ( var item in result.Value )
                                _cx.PutObject(item, stream, false);
                            RemotingUtils.EndLengthPrefix(stream, pos2);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break; }

            // Same encoding, but the items are HistogramItem<TagLite>, each encoded through the
            // context.
            case 968: {
                var x = RemotingUtils.ReadString(r, ref pos);
                ((AlbumQueryInfo)obj).GetTags(x, (Base.Result<IList<HistogramItem<TagLite>>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var stream = new MemoryStream() ) {
                            var pos2 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach ( var item in result.Value )
                                _cx.PutObject(item, stream, false);
                            RemotingUtils.EndLengthPrefix(stream, pos2);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break; }

            // Same encoding, with HistogramItem<string> items produced by GetLabels.
            case 969: {
                var x = RemotingUtils.ReadString(r, ref pos);
                ((AlbumQueryInfo)obj).GetLabels(x, (Base.Result<IList<HistogramItem<string>>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var stream = new MemoryStream() ) {
                            var pos2 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach ( var item in result.Value )
                                _cx.PutObject(item, stream, false);
                            RemotingUtils.EndLengthPrefix(stream, pos2);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break; }

            // Same encoding, with HistogramItem<GenreLite> items produced by GetGenres.
            case 970: {
                var x = RemotingUtils.ReadString(r, ref pos);
                ((AlbumQueryInfo)obj).GetGenres(x, (Base.Result<IList<HistogramItem<GenreLite>>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var stream = new MemoryStream() ) {
                            var pos2 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach ( var item in result.Value )
                                _cx.PutObject(item, stream, false);
                            RemotingUtils.EndLengthPrefix(stream, pos2);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break; }

            // Reads no argument from r and does not call cb_result. The cast throws
            // InvalidCastException if the object does not implement IDisposable.
            case 971:
                ((IDisposable)obj).Dispose();
                break;

            // The exception message includes the id that was not recognised, so a caller with
            // mismatched ids sees which number failed.
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
        }
    }

}
