/*
 * Implements the Broker.Library interface on the proxy by turning each call into an encoded
 * request and, where a callback is given, decoding the reply. Every interface method except the
 * Broker property passes its work to Post. Inside that work it writes its arguments into a
 * MemoryStream in a fixed order and hands the bytes to _cx.CallMethod along with _oid and a
 * method-specific constant. Collections are written as a back-patched length prefix that encloses
 * an element count and then the elements, and list replies start with a count followed by that
 * many encoded objects. Callback methods wrap the decoded value in a Result built from the raw
 * reply and post it back through clientcx, while the AddToLibrary and DeleteHistory overloads pass
 * CallMethod no reply handler.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Broker = Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>,
                    IReferenceTypeProxy, Broker.Library
{
    // Synchronous service for looking up small display records in volume by id
    void Broker.Library.GetPerformerLites(
               IEnumerable<Broker.PerformerBase> performerids,
               ResultCallback<IList<Broker.PerformerLite>> cb_result
           )
    {
        // Post receives a lambda that takes clientcx, and all encoding and the remote call happen
        // inside it; clientcx is captured so that the reply handler can post the decoded result
        // back through it.
        Post(clientcx =>
        {
            // The request buffer is needed only while encoding; ToArray copies its contents, so
            // disposing the stream at the end of the using block leaves the bytes already handed
            // to CallMethod untouched.
            using (MemoryStream cx = new MemoryStream())
            {
                // The returned offset marks the reserved prefix slot, and EndLengthPrefix(cx,
                // off_0) patches that slot once the count and elements are written, so nothing may
                // be written between here and the patch except the list itself.
                int off_0 = RemotingUtils.BeginLengthPrefix(cx);

                // Count() and the foreach below each enumerate performerids, so the sequence must
                // yield the same items both times; for performers [a, b] the block holds count 2,
                // then a, then b.
                RemotingUtils.WriteInteger(performerids.Count(), cx);
                // Elements are encoded one after another through _cx.PutObject, in the order the
                // enumeration yields them.
                foreach (var elt_2 in performerids) _cx.PutObject(elt_2, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_0);

                // The request bytes are sent with _oid and this method's constant; the lambda runs
                // with the reply as result, and it only schedules work instead of decoding on the
                // spot.
                _cx.CallMethod(_oid, 169, cx.ToArray(), result =>
                {
                    // When cb_result is null the reply is dropped, though the call has still been
                    // made; otherwise decoding is posted through clientcx, so the CallMethod
                    // callback never calls cb_result directly.
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        // A list reply begins with an element count; a count of 0 produces an
                        // empty array, not null, so the callback always receives a list.
                        int ntot_1 = RemotingUtils.ReadInteger(cx2);
                        Broker.PerformerLite[] array_1 = new Broker.PerformerLite[ntot_1];
                        // Each ReadObject yields a per-element wrapper that is cast to
                        // GetPerformerLites.result, and only its performerlites field is kept; a
                        // wrapper of another type throws InvalidCastException inside the posted
                        // lambda before cb_result runs.
                        for (int i_1 = 0; i_1 < ntot_1; ++i_1) array_1[i_1] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetPerformerLites.result)_cx.ReadObject(cx2)).performerlites;

                        // The Result pairs the raw reply with a lambda that returns the already
                        // decoded array, so decoding is finished before the callback sees the
                        // Result.
                        cb_result(new Result<IList<Broker.PerformerLite>>(result, ()=> array_1 ));
                    });
                });
            }
        });
    }


    // Synchronous service for looking up small display records in volume by id
    void Broker.Library.GetWorkLite(
               long workid,
               ResultCallback<Broker.WorkLite> cb_result
           )
    {
        // A scalar argument needs no length prefix: the id goes straight into the stream as a
        // long, and the call uses constant 170.
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                RemotingUtils.WriteLong(workid, cx);
                _cx.CallMethod(_oid, 170, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        // The reply holds one wrapper object rather than a count; its worklite
                        // field becomes the result value.
                        Broker.WorkLite worklite_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetWorkLite.result)_cx.ReadObject(cx2)).worklite;

                        cb_result(new Result<Broker.WorkLite>(result, ()=> worklite_1 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// This overload takes a Broker.WorkBase instead of a raw id: the object is encoded with
    /// PutObject, sent with constant 172, and the reply is read as GetWorkLite_2.result instead of
    /// GetWorkLite.result.
    /// </summary>
    void Broker.Library.GetWorkLite(
               Broker.WorkBase workid,
               ResultCallback<Broker.WorkLite> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The WorkBase is written without a prefix, since it is the only argument.
                _cx.PutObject(workid, cx);
                _cx.CallMethod(_oid, 172, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.WorkLite worklite_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetWorkLite_2.result)_cx.ReadObject(cx2)).worklite;

                        cb_result(new Result<Broker.WorkLite>(result, ()=> worklite_1 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// Bulk lookup over raw ids: ids [5, 9] are encoded as the prefix slot, count 2, long 5 and
    /// long 9, and the slot is patched afterwards; the reply is a count followed by
    /// GetWorkLites.result wrappers.
    /// </summary>
    void Broker.Library.GetWorkLites(
               IEnumerable<long> workids,
               ResultCallback<IList<Broker.WorkLite>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                int off_1 = RemotingUtils.BeginLengthPrefix(cx);

                // workids is enumerated once by Count() and once by the foreach, so a lazily
                // generated sequence must produce the same ids both times, or the count will not
                // match the longs written.
                RemotingUtils.WriteInteger(workids.Count(), cx);
                foreach (var elt_3 in workids) RemotingUtils.WriteLong(elt_3, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_1);

                _cx.CallMethod(_oid, 175, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_2 = RemotingUtils.ReadInteger(cx2);
                        Broker.WorkLite[] array_2 = new Broker.WorkLite[ntot_2];
                        // For each of the ntot_2 reply entries one wrapper is read and its
                        // worklites field is stored at the same index, so the reply order is kept
                        // in the array.
                        for (int i_2 = 0; i_2 < ntot_2; ++i_2) array_2[i_2] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetWorkLites.result)_cx.ReadObject(cx2)).worklites;

                        cb_result(new Result<IList<Broker.WorkLite>>(result, ()=> array_2 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// Same layout as the long-id bulk overload, but each element is a WorkBase written through
    /// PutObject, the constant is 177 and the reply wrappers are GetWorkLites_2.result.
    /// </summary>
    void Broker.Library.GetWorkLites(
               IEnumerable<Broker.WorkBase> workids,
               ResultCallback<IList<Broker.WorkLite>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                int off_2 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(workids.Count(), cx);
                foreach (var elt_4 in workids) _cx.PutObject(elt_4, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_2);

                _cx.CallMethod(_oid, 177, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_3 = RemotingUtils.ReadInteger(cx2);
                        Broker.WorkLite[] array_3 = new Broker.WorkLite[ntot_3];
                        for (int i_3 = 0; i_3 < ntot_3; ++i_3) array_3[i_3] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetWorkLites_2.result)_cx.ReadObject(cx2)).worklites;

                        cb_result(new Result<IList<Broker.WorkLite>>(result, ()=> array_3 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// The request is a length-prefixed list of Sooid values, each written with WriteSooid, and the
    /// reply is a counted list of pairs.
    /// </summary>
    void Broker.Library.GetAlbumIdsForTrackIds(
               IEnumerable<Sooid> trackids,
               ResultCallback<IList<Tuple<Sooid, long>>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                int off_3 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(trackids.Count(), cx);
                // Sooid values use their own writer, WriteSooid, rather than PutObject or
                // WriteLong.
                foreach (var elt_5 in trackids) RemotingUtils.WriteSooid(elt_5, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_3);

                _cx.CallMethod(_oid, 179, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_4 = RemotingUtils.ReadInteger(cx2);
                        Tuple<Sooid, long>[] array_4 = new Tuple<Sooid, long>[ntot_4];
                        // Pairs are read inline rather than as wrapper objects, Sooid first and
                        // then long; C# evaluates constructor arguments left to right, so the
                        // reads happen in that order. For a count of 2 the stream holds Sooid,
                        // long, Sooid, long.
                        for (int i_4 = 0; i_4 < ntot_4; ++i_4) array_4[i_4] = new Tuple<Sooid, long>(RemotingUtils.ReadSooid(cx2), RemotingUtils.ReadLong(cx2));

                        cb_result(new Result<IList<Tuple<Sooid, long>>>(result, ()=> array_4 ));
                    });
                });
            }
        });
    }


    // Synchronous service for looking up small display records in volume by id
    void Broker.Library.GetAlbumTrackLites(
               Broker.AlbumBase album,
               ResultCallback<IList<Broker.TrackLite>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The album is the only argument, so it is written without a length prefix, and
                // the reply is a counted list of wrappers.
                _cx.PutObject(album, cx);
                _cx.CallMethod(_oid, 180, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_5 = RemotingUtils.ReadInteger(cx2);
                        Broker.TrackLite[] array_5 = new Broker.TrackLite[ntot_5];
                        // Each TrackLite comes from the tracklites field of a
                        // GetAlbumTrackLites.result wrapper; an album whose reply count is 0
                        // yields an empty array.
                        for (int i_5 = 0; i_5 < ntot_5; ++i_5) array_5[i_5] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetAlbumTrackLites.result)_cx.ReadObject(cx2)).tracklites;

                        cb_result(new Result<IList<Broker.TrackLite>>(result, ()=> array_5 ));
                    });
                });
            }
        });
    }


    // Synchronous service for looking up small display records in volume by id
    void Broker.Library.GetAlbumTrackLitesIncludingHidden(
               Broker.AlbumBase album,
               ResultCallback<IList<Broker.TrackLite>> cb_result
           )
    {
        // Encoding and decoding match GetAlbumTrackLites except for constant 181 and the wrapper
        // type GetAlbumTrackLitesIncludingHidden.result, so the two must be changed together if
        // the layout changes.
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                _cx.PutObject(album, cx);
                _cx.CallMethod(_oid, 181, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_6 = RemotingUtils.ReadInteger(cx2);
                        Broker.TrackLite[] array_6 = new Broker.TrackLite[ntot_6];
                        for (int i_6 = 0; i_6 < ntot_6; ++i_6) array_6[i_6] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetAlbumTrackLitesIncludingHidden.result)_cx.ReadObject(cx2)).tracklites;

                        cb_result(new Result<IList<Broker.TrackLite>>(result, ()=> array_6 ));
                    });
                });
            }
        });
    }


    // Synchronous service that returns all library items that match a Apache Solr syntax query
    void Broker.Library.UnifiedSearch(
               Broker.SearchParameters p,
               ResultCallback<Broker.UnifiedSearchResults> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The search parameters travel as a single encoded object with constant 182.
                _cx.PutObject(p, cx);
                _cx.CallMethod(_oid, 182, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        // The reply is one UnifiedSearch.result wrapper, and its
                        // unifiedsearchresults field is the returned value.
                        Broker.UnifiedSearchResults unifiedsearchresults_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.UnifiedSearch.result)_cx.ReadObject(cx2)).unifiedsearchresults;

                        cb_result(new Result<Broker.UnifiedSearchResults>(result, ()=> unifiedsearchresults_1 ));
                    });
                });
            }
        });
    }


    // Synchronous service that returns unified search results as the user begins to enter any possible search string.  Useful for producing a suggestion dropdown or displaying personalized results.
    void Broker.Library.UnifiedAutocomplete(
               Broker.AutocompleteParameters p,
               ResultCallback<Broker.UnifiedAutocompleteSearchResults> callbackResult
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Autocomplete uses the same single-object request and single-wrapper reply as
                // UnifiedSearch, with constant 183.
                _cx.PutObject(p, cx);
                _cx.CallMethod(_oid, 183, cx.ToArray(), result =>
                {
                    // The callback parameter is named callbackResult here, but a null value is
                    // handled the same way: the reply is ignored.
                    if (callbackResult != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.UnifiedAutocompleteSearchResults unifiedautocompletesearchresults_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.UnifiedAutocomplete.result)_cx.ReadObject(cx2)).unifiedautocompletesearchresults;

                        callbackResult(new Result<Broker.UnifiedAutocompleteSearchResults>(result, ()=> unifiedautocompletesearchresults_1 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// The voice query is encoded as one object and sent with constant 187; the reply's
    /// voicesearchresults field is returned through callbackResult.
    /// </summary>
    void Broker.Library.VoiceSearch(
               Broker.VoiceSearchParameters p,
               ResultCallback<Broker.VoiceSearchResults> callbackResult
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                _cx.PutObject(p, cx);
                _cx.CallMethod(_oid, 187, cx.ToArray(), result =>
                {
                    if (callbackResult != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.VoiceSearchResults voicesearchresults_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.VoiceSearch.result)_cx.ReadObject(cx2)).voicesearchresults;

                        callbackResult(new Result<Broker.VoiceSearchResults>(result, ()=> voicesearchresults_1 ));
                    });
                });
            }
        });
    }


    // Get information from various track identifiers for a track
    void Broker.Library.GetExtendedTrackInfo(
               Broker.TrackBase track,
               ResultCallback<Broker.ExtendedTrackInfo> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The GetExtendedTrackInfo overloads differ only in argument encoding, constant
                // and wrapper type; this TrackBase form uses 191 and reads
                // GetExtendedTrackInfo.result.
                _cx.PutObject(track, cx);
                _cx.CallMethod(_oid, 191, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.ExtendedTrackInfo extendedtrackinfo_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo.result)_cx.ReadObject(cx2)).extendedtrackinfo;

                        cb_result(new Result<Broker.ExtendedTrackInfo>(result, ()=> extendedtrackinfo_1 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// The long-id form writes the id with WriteLong, uses constant 192 and reads the
    /// GetExtendedTrackInfo_2.result wrapper.
    /// </summary>
    void Broker.Library.GetExtendedTrackInfo(
               long trackid,
               ResultCallback<Broker.ExtendedTrackInfo> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                RemotingUtils.WriteLong(trackid, cx);
                _cx.CallMethod(_oid, 192, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.ExtendedTrackInfo extendedtrackinfo_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_2.result)_cx.ReadObject(cx2)).extendedtrackinfo;

                        cb_result(new Result<Broker.ExtendedTrackInfo>(result, ()=> extendedtrackinfo_1 ));
                    });
                });
            }
        });
    }


    // Bulk version of the single track information lookup
    void Broker.Library.GetExtendedTrackInfo(
               IEnumerable<Broker.TrackBase> tracks,
               ResultCallback<IList<Broker.ExtendedTrackInfo>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The bulk TrackBase form wraps count and tracks in a patched prefix; the constant
                // is 194.
                int off_4 = RemotingUtils.BeginLengthPrefix(cx);

                // tracks is enumerated twice, by Count() and by the foreach, and the count written
                // must equal the number of objects that follow.
                RemotingUtils.WriteInteger(tracks.Count(), cx);
                foreach (var elt_6 in tracks) _cx.PutObject(elt_6, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_4);

                _cx.CallMethod(_oid, 194, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_7 = RemotingUtils.ReadInteger(cx2);
                        Broker.ExtendedTrackInfo[] array_7 = new Broker.ExtendedTrackInfo[ntot_7];
                        // Bulk replies read the etracks field of each wrapper, not the
                        // extendedtrackinfo field that the single-item overloads read.
                        for (int i_7 = 0; i_7 < ntot_7; ++i_7) array_7[i_7] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_3.result)_cx.ReadObject(cx2)).etracks;

                        cb_result(new Result<IList<Broker.ExtendedTrackInfo>>(result, ()=> array_7 ));
                    });
                });
            }
        });
    }


    void Broker.Library.GetExtendedTrackInfo(
               IEnumerable<long> trackids,
               ResultCallback<IList<Broker.ExtendedTrackInfo>> cb_result
           )
    {
        // The bulk long-id form writes the ids as longs inside the prefix, uses constant 195 and
        // reads GetExtendedTrackInfo_4.result wrappers.
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                int off_5 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(trackids.Count(), cx);
                foreach (var elt_7 in trackids) RemotingUtils.WriteLong(elt_7, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_5);

                _cx.CallMethod(_oid, 195, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_8 = RemotingUtils.ReadInteger(cx2);
                        Broker.ExtendedTrackInfo[] array_8 = new Broker.ExtendedTrackInfo[ntot_8];
                        for (int i_8 = 0; i_8 < ntot_8; ++i_8) array_8[i_8] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_4.result)_cx.ReadObject(cx2)).etracks;

                        cb_result(new Result<IList<Broker.ExtendedTrackInfo>>(result, ()=> array_8 ));
                    });
                });
            }
        });
    }


    // Get information from various track identifiers for a track w/ an extended intent
    void Broker.Library.GetExtendedTrackInfo(
               Broker.TrackBase track,
               Broker.ExtendedTrackInfoIntent intent,
               ResultCallback<Broker.ExtendedTrackInfo> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The payload is only a run of consecutive writes with no field tags, so order
                // defines the layout: the track comes first and the intent second, and swapping
                // the two writes changes the request.
                _cx.PutObject(track, cx);
                _cx.PutObject(intent, cx);
                _cx.CallMethod(_oid, 196, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.ExtendedTrackInfo extendedtrackinfo_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_5.result)_cx.ReadObject(cx2)).extendedtrackinfo;

                        cb_result(new Result<Broker.ExtendedTrackInfo>(result, ()=> extendedtrackinfo_1 ));
                    });
                });
            }
        });
    }


    void Broker.Library.GetExtendedTrackInfo(
               long trackid,
               Broker.ExtendedTrackInfoIntent intent,
               ResultCallback<Broker.ExtendedTrackInfo> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The id is written as a long before the intent object; the constant is 197 and
                // the reply wrapper is GetExtendedTrackInfo_6.result.
                RemotingUtils.WriteLong(trackid, cx);
                _cx.PutObject(intent, cx);
                _cx.CallMethod(_oid, 197, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.ExtendedTrackInfo extendedtrackinfo_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_6.result)_cx.ReadObject(cx2)).extendedtrackinfo;

                        cb_result(new Result<Broker.ExtendedTrackInfo>(result, ()=> extendedtrackinfo_1 ));
                    });
                });
            }
        });
    }


    // Bulk version of the single track information lookup w/ an extended intent
    void Broker.Library.GetExtendedTrackInfo(
               IEnumerable<Broker.TrackBase> tracks,
               Broker.ExtendedTrackInfoIntent intent,
               ResultCallback<IList<Broker.ExtendedTrackInfo>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                int off_6 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(tracks.Count(), cx);
                foreach (var elt_8 in tracks) _cx.PutObject(elt_8, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_6);

                // The intent is written after EndLengthPrefix, so it lies outside the prefixed
                // block; moving it above the patch would put it inside the list's length.
                _cx.PutObject(intent, cx);
                _cx.CallMethod(_oid, 199, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_9 = RemotingUtils.ReadInteger(cx2);
                        Broker.ExtendedTrackInfo[] array_9 = new Broker.ExtendedTrackInfo[ntot_9];
                        for (int i_9 = 0; i_9 < ntot_9; ++i_9) array_9[i_9] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_7.result)_cx.ReadObject(cx2)).etracks;

                        cb_result(new Result<IList<Broker.ExtendedTrackInfo>>(result, ()=> array_9 ));
                    });
                });
            }
        });
    }


    void Broker.Library.GetExtendedTrackInfo(
               IEnumerable<long> trackids,
               Broker.ExtendedTrackInfoIntent intent,
               ResultCallback<IList<Broker.ExtendedTrackInfo>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                int off_7 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(trackids.Count(), cx);
                foreach (var elt_9 in trackids) RemotingUtils.WriteLong(elt_9, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_7);

                // As in the TrackBase bulk form, the intent follows the patched id list; the
                // constant here is 201 and the reply wrappers are GetExtendedTrackInfo_8.result.
                _cx.PutObject(intent, cx);
                _cx.CallMethod(_oid, 201, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_10 = RemotingUtils.ReadInteger(cx2);
                        Broker.ExtendedTrackInfo[] array_10 = new Broker.ExtendedTrackInfo[ntot_10];
                        for (int i_10 = 0; i_10 < ntot_10; ++i_10) array_10[i_10] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetExtendedTrackInfo_8.result)_cx.ReadObject(cx2)).etracks;

                        cb_result(new Result<IList<Broker.ExtendedTrackInfo>>(result, ()=> array_10 ));
                    });
                });
            }
        });
    }


    // Get all performers who match the given prefix of a key name (performer name with whitespace removed)
    void Broker.Library.GetPerformersByKeyNameMatchRequest(
               string keyname,
               ResultCallback<IList<Broker.PerformerLite>> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The key name is the only argument and is written with WriteString, with no
                // length prefix around it.
                RemotingUtils.WriteString(keyname, cx);
                _cx.CallMethod(_oid, 203, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        int ntot_11 = RemotingUtils.ReadInteger(cx2);
                        Broker.PerformerLite[] array_11 = new Broker.PerformerLite[ntot_11];
                        // The matches come back as a counted list; each element is the
                        // performerlites field of a GetPerformersByKeyNameMatchRequest.result
                        // wrapper.
                        for (int i_11 = 0; i_11 < ntot_11; ++i_11) array_11[i_11] = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetPerformersByKeyNameMatchRequest.result)_cx.ReadObject(cx2)).performerlites;

                        cb_result(new Result<IList<Broker.PerformerLite>>(result, ()=> array_11 ));
                    });
                });
            }
        });
    }


    // Add a track from the system for inclusion in the library
    void Broker.Library.AddToLibrary(
               Broker.Profile profile,
               Broker.TrackBase track
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The profile is written before the track, and the layout depends on that order.
                _cx.PutObject(profile, cx);
                _cx.PutObject(track, cx);

                // No reply handler is passed, so the caller gets no completion or error from this
                // overload.
                _cx.CallMethod(_oid, 748, cx.ToArray());
            }
        });
    }


    // Add an album from the system for inclusion in the library
    void Broker.Library.AddToLibrary(
               Broker.Profile profile,
               Broker.AlbumBase album
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                _cx.PutObject(profile, cx);
                // The profile comes first and then the album; constant 749, with no reply handler.
                _cx.PutObject(album, cx);

                _cx.CallMethod(_oid, 749, cx.ToArray());
            }
        });
    }


    // Add a track that is embedded into the system ("Embedded" media appears like a normal track to the api)
    void Broker.Library.AddToLibrary(
               Broker.Profile profile,
               long mediaid
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                _cx.PutObject(profile, cx);
                // The media id follows the profile as a raw long; constant 750, with no reply
                // handler.
                RemotingUtils.WriteLong(mediaid, cx);

                _cx.CallMethod(_oid, 750, cx.ToArray());
            }
        });
    }


    // Add a collection of tracks to the library
    void Broker.Library.AddToLibrary(
               Broker.Profile profile,
               IEnumerable<Broker.TrackBase> track
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The profile is written outside the prefix, so only the count and the tracks fall
                // inside the patched block.
                _cx.PutObject(profile, cx);

                // Reserve a 4 byte length prefix
                int off_8 = RemotingUtils.BeginLengthPrefix(cx);

                // Count() and the foreach each enumerate track; with two tracks the block holds
                // count 2 and the two encoded tracks.
                RemotingUtils.WriteInteger(track.Count(), cx);
                foreach (var elt_10 in track) _cx.PutObject(elt_10, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_8);

                _cx.CallMethod(_oid, 751, cx.ToArray());
            }
        });
    }


    // Add a collection of albums to the library
    void Broker.Library.AddToLibrary(
               Broker.Profile profile,
               IEnumerable<Broker.AlbumBase> album
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The album bulk form uses the same layout as the track bulk form: profile, then a
                // prefixed count and albums, sent with constant 752.
                _cx.PutObject(profile, cx);

                // Reserve a 4 byte length prefix
                int off_9 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(album.Count(), cx);
                foreach (var elt_11 in album) _cx.PutObject(elt_11, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_9);

                _cx.CallMethod(_oid, 752, cx.ToArray());
            }
        });
    }


    // Add a 'list' of tracks from the system - i.e. fire and forget
    void Broker.Library.AddToLibrary(
               Broker.Profile profile,
               IEnumerable<long> mediaid
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The profile comes first, then a prefixed block of raw longs written with
                // WriteLong, sent with constant 753.
                _cx.PutObject(profile, cx);

                // Reserve a 4 byte length prefix
                int off_10 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(mediaid.Count(), cx);
                foreach (var elt_12 in mediaid) RemotingUtils.WriteLong(elt_12, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_10);

                _cx.CallMethod(_oid, 753, cx.ToArray());
            }
        });
    }


    // Batch deletion of plays from the history
    void Broker.Library.DeleteHistory(
               IEnumerable<Broker.HistoryPlayBase> plays
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Reserve a 4 byte length prefix
                int off_11 = RemotingUtils.BeginLengthPrefix(cx);

                // The whole payload is the prefixed list, and plays is enumerated twice, by
                // Count() and by the foreach.
                RemotingUtils.WriteInteger(plays.Count(), cx);
                foreach (var elt_13 in plays) _cx.PutObject(elt_13, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_11);

                // The call is sent with no reply handler, so the caller cannot tell when the plays
                // are gone.
                _cx.CallMethod(_oid, 754, cx.ToArray());
            }
        });
    }


    /// <summary>
    /// This overload takes HistoryPlay elements but writes exactly the same layout as the
    /// HistoryPlayBase overload; only the constant differs, 755 instead of 754.
    /// </summary>
    void Broker.Library.DeleteHistory(
               IEnumerable<Broker.HistoryPlay> plays
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Reserve a 4 byte length prefix
                int off_12 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(plays.Count(), cx);
                foreach (var elt_14 in plays) _cx.PutObject(elt_14, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_12);

                _cx.CallMethod(_oid, 755, cx.ToArray());
            }
        });
    }


    void Broker.Library.DeleteHistory(
               Sooid profileid
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The profile id is written alone with WriteSooid, and the call uses constant 756
                // with no reply handler.
                RemotingUtils.WriteSooid(profileid, cx);

                _cx.CallMethod(_oid, 756, cx.ToArray());
            }
        });
    }


    // Clear the entire history log
    void Broker.Library.DeleteHistory()
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Nothing is written, so ToArray returns a zero-length array and the call carries
                // only _oid and constant 757.
                _cx.CallMethod(_oid, 757, cx.ToArray());
            }
        });
    }


    // Move the given plays into the given profiles timeline (preserving the earliest timestamp), or of the profile is set to null then the throw in play.
    void Broker.Library.MoveHistory(
               IEnumerable<Broker.HistoryPlayBase> plays,
               Broker.Profile profile,
               ResultCallback cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Reserve a 4 byte length prefix
                int off_13 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(plays.Count(), cx);
                foreach (var elt_15 in plays) _cx.PutObject(elt_15, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_13);

                // The profile is written after the patched plays block, outside the prefix.
                _cx.PutObject(profile, cx);
                _cx.CallMethod(_oid, 758, cx.ToArray(), result =>
                {
                    // The non-generic Result carries only the raw reply, with nothing decoded, so
                    // the callback learns the outcome but receives no value.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }


    // Return a DiscoverResult object that represents a set of albums to discover
    void Broker.Library.GetDiscoverData(
               Broker.GetDiscoverDataParameters ps,
               ResultCallback<Broker.DiscoverResult> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The parameters object is the whole request, sent with constant 215.
                _cx.PutObject(ps, cx);
                _cx.CallMethod(_oid, 215, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        // The reply is one GetDiscoverData.result wrapper, and its discoverresult
                        // field is returned.
                        Broker.DiscoverResult discoverresult_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.GetDiscoverData.result)_cx.ReadObject(cx2)).discoverresult;

                        cb_result(new Result<Broker.DiscoverResult>(result, ()=> discoverresult_1 ));
                    });
                });
            }
        });
    }


    // Dump the entire collection
    void Broker.Library.Dump(
               ResultCallback<Eldelin.Msg.Music.Dump.Collection> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The request is empty, and the reply alone carries the collection.
                _cx.CallMethod(_oid, 250, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        // Unlike most replies here, the decoded object is cast straight to
                        // Collection, with no per-method result wrapper in between.
                        Eldelin.Msg.Music.Dump.Collection collection_1 = (Eldelin.Msg.Music.Dump.Collection)_cx.ReadObject(cx2);

                        cb_result(new Result<Eldelin.Msg.Music.Dump.Collection>(result, ()=> collection_1 ));
                    });
                });
            }
        });
    }


    // Dump the track list as a CSV
    void Broker.Library.DumpTracksCSV(
               ResultCallback<string> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The request is empty; the reply is a single string read with ReadString.
                _cx.CallMethod(_oid, 251, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        string string_1 = RemotingUtils.ReadString(cx2);

                        cb_result(new Result<string>(result, ()=> string_1 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// Same as DumpTracksCSV except for constant 253; both read a single string from the reply.
    /// </summary>
    void Broker.Library.DumpAlbumsCSV(
               ResultCallback<string> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                _cx.CallMethod(_oid, 253, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        string string_2 = RemotingUtils.ReadString(cx2);

                        cb_result(new Result<string>(result, ()=> string_2 ));
                    });
                });
            }
        });
    }


    // Dump a subset of the library to excel, based on the provided DumpToExcelSpec object.
    void Broker.Library.DumpToExcel(
               Broker.DumpToExcelSpec spec,
               ResultCallback<byte[]> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // The spec object is the only argument and is sent with constant 255.
                _cx.PutObject(spec, cx);
                _cx.CallMethod(_oid, 255, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);

                        // The reply is a byte count followed by the raw bytes; a count of 4, for
                        // example, allocates a 4-byte array and reads into it from the stream's
                        // current position.
                        int ntot_12 = RemotingUtils.ReadInteger(cx2);
                        byte[] array_12 = new byte[ntot_12];
                        cx2.Read(array_12, 0, ntot_12);

                        cb_result(new Result<byte[]>(result, ()=> array_12 ));
                    });
                });
            }
        });
    }


    // Dump a subset of the library to excel, based on the provided DumpToExcelSpec object.
    void Broker.Library.DumpToExcel2(
               Broker.DumpToExcelSpec spec,
               ResultCallback<Broker.DumpToExcelResult> cb_result
           )
    {
        // This variant sends the same spec but with constant 257, and returns a decoded
        // DumpToExcelResult instead of a raw byte array.
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                _cx.PutObject(spec, cx);
                _cx.CallMethod(_oid, 257, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.DumpToExcelResult dumptoexcelresult_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.DumpToExcel2.result)_cx.ReadObject(cx2)).dumptoexcelresult;

                        cb_result(new Result<Broker.DumpToExcelResult>(result, ()=> dumptoexcelresult_1 ));
                    });
                });
            }
        });
    }


    // Dumps the list of given tracks to a soundiiz-compatible csv file, includes the csv data in the return result.
    void Broker.Library.DumpTracksSoundiiz(
               IList<Broker.TrackBase> tracks,
               ResultCallback<Broker.DumpToExcelResult> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Even though tracks is an IList, the list is still written as a prefix, a count
                // and then the elements.
                int off_14 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(tracks.Count(), cx);
                foreach (var elt_16 in tracks) _cx.PutObject(elt_16, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_14);

                _cx.CallMethod(_oid, 259, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        // The wrapper's field is named tracktransferresult but is typed as
                        // DumpToExcelResult, and the value is passed on unchanged.
                        Broker.DumpToExcelResult dumptoexcelresult_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.DumpTracksSoundiiz.result)_cx.ReadObject(cx2)).tracktransferresult;

                        cb_result(new Result<Broker.DumpToExcelResult>(result, ()=> dumptoexcelresult_1 ));
                    });
                });
            }
        });
    }


    // Dumps the list of given albums to a soundiiz-compatible csv file, includes the csv data in the return result.
    void Broker.Library.DumpAlbumsSoundiiz(
               IList<Broker.AlbumBase> albums,
               ResultCallback<Broker.DumpToExcelResult> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Same layout as DumpTracksSoundiiz with albums as elements; constant 261 and the
                // DumpAlbumsSoundiiz.result wrapper.
                int off_15 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(albums.Count(), cx);
                foreach (var elt_17 in albums) _cx.PutObject(elt_17, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_15);

                _cx.CallMethod(_oid, 261, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.DumpToExcelResult dumptoexcelresult_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.DumpAlbumsSoundiiz.result)_cx.ReadObject(cx2)).tracktransferresult;

                        cb_result(new Result<Broker.DumpToExcelResult>(result, ()=> dumptoexcelresult_1 ));
                    });
                });
            }
        });
    }


    // Dumps the list of given performers to a soundiiz-compatible csv file, includes the csv data in the return result.
    void Broker.Library.DumpPerformersSoundiiz(
               IList<Broker.PerformerBase> performers,
               ResultCallback<Broker.DumpToExcelResult> cb_result
           )
    {
        Post(clientcx =>
        {
            using (MemoryStream cx = new MemoryStream())
            {
                // Same layout again with performers as elements; constant 263 and the
                // DumpPerformersSoundiiz.result wrapper.
                int off_16 = RemotingUtils.BeginLengthPrefix(cx);

                RemotingUtils.WriteInteger(performers.Count(), cx);
                foreach (var elt_18 in performers) _cx.PutObject(elt_18, cx);

                // Back patch length
                RemotingUtils.EndLengthPrefix(cx, off_16);

                _cx.CallMethod(_oid, 263, cx.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() =>
                    {
                        MemoryStream cx2 = new MemoryStream(result.Value);
                        Broker.DumpToExcelResult dumptoexcelresult_1 = ((Zalsabex.Broker.Remoting.Publishers.Api.Library.DumpPerformersSoundiiz.result)_cx.ReadObject(cx2)).tracktransferresult;

                        cb_result(new Result<Broker.DumpToExcelResult>(result, ()=> dumptoexcelresult_1 ));
                    });
                });
            }
        });
    }


    /// <summary>
    /// Unlike the methods, this property issues no remote call and is not passed to Post; its value
    /// comes through Read.
    /// </summary>
    Broker.Broker Broker.Library.Broker
    {
        // The value Read hands to the lambda is cast to Broker.Broker, and the cast throws
        // InvalidCastException if the object is of another type.
        get { return Read(cx => (Broker.Broker)cx.OA); }
    }
}
