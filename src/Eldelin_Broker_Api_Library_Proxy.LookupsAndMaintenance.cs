/*
 * Implements the library interface as a client-side proxy that turns each call into a byte payload
 * and hands it to _cx.CallMethod. Every method builds a fresh MemoryStream inside a lambda given
 * to the inherited Post, writes its arguments in parameter order, and sends the bytes together
 * with _oid and a per-method integer constant. Collections are written as an integer count
 * followed by one entry per item, persistent ids as their ToString text, and object arguments
 * through _cx.PutObject. All methods but NotifyLongNav wrap the reply in their declared result
 * type and deliver it by re-posting the callback through the client context that Post supplied.
 * The methods themselves return nothing, so results reach the caller only through those callbacks.
 */
using Base;
using Eldelin.Concurrency;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The interface members are explicit implementations, so they can be called only through an
/// Eldelin.Broker.Api.Library reference and not on the proxy type directly. No method keeps
/// per-call state in fields: each builds its own stream, and concurrent calls share only _cx and
/// _oid.
/// </summary>
public class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.Library 
{
    /// <summary>
    /// Both serializes object arguments, through PutObject, and sends every request, through
    /// CallMethod. Every method in this class goes through this single context.
    /// </summary>
    readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Passed as the first argument of every CallMethod in this class, so all requests from one
    /// proxy carry the same value. It is readonly and no method here assigns it.
    /// </summary>
    readonly long _oid;

    /// <summary>
    /// Serializes one performer object and wraps the reply in a PersistentPerformerId. The
    /// performer is captured by the lambda and is serialized only when the posted body actually
    /// runs.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPersistentPerformerId(Eldelin.Broker.Api.PerformerBase performer, ResultCallback<Eldelin.Broker.Api.PersistentPerformerId> cb_result) 
    {
        // The posted body receives clientcx. Keeping it in the closure lets the completion below
        // route the user callback back through the same context instead of running it inside
        // CallMethod's completion.
        Post(clientcx => 
        {
            // Each call builds its own stream, so concurrent calls cannot mix payloads. ToArray
            // copies the bytes, so disposing the stream at the end of the using block leaves the
            // array passed to CallMethod intact, even if the reply arrives later.
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(performer, wstrm);
                // The integer constants in this class run consecutively from 568 to 605, one per
                // method. Nothing here derives them, so any edit must leave each one unchanged and
                // distinct.
                _cx.CallMethod(_oid, 568, wstrm.ToArray(), result =>
                {
                    // A null cb_result skips only the delivery: the request has already been sent
                    // and its reply is simply dropped. Otherwise the reply is wrapped and the
                    // callback is queued through clientcx.Post.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.PersistentPerformerId(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch form of the performer lookup, with replies returned as a ReadOnlyRemoteList. For three
    /// performers the payload is the integer 3 followed by three PutObject encodings. An empty
    /// sequence sends just 0.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPersistentPerformerIds(IEnumerable<Eldelin.Broker.Api.PerformerBase> performers, ResultCallback<IList<Eldelin.Broker.Api.PersistentPerformerId>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                // Count() and the foreach each enumerate the sequence. The count prefix therefore
                // matches the items written only if both passes yield the same elements. A null
                // sequence makes Count() throw inside the posted body rather than at the call
                // site.
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(performers.Count(), wstrm);
                foreach (var ix in performers) {
                    _cx.PutObject(ix, wstrm);
                }
                _cx.CallMethod(_oid, 569, wstrm.ToArray(), result =>
                {
                    // The reply is wrapped as a list as it stands. Nothing here compares its
                    // length with the count that was sent.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.PersistentPerformerId>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Same request shape as the single performer lookup, but for one work object, with the reply
    /// built into a PersistentWorkId.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPersistentWorkId(Eldelin.Broker.Api.WorkBase work, ResultCallback<Eldelin.Broker.Api.PersistentWorkId> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(work, wstrm);
                _cx.CallMethod(_oid, 570, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.PersistentWorkId(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch work lookup: a count, then each work through PutObject, in enumeration order. Replies
    /// arrive as a ReadOnlyRemoteList of PersistentWorkId.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPersistentWorkIds(IEnumerable<Eldelin.Broker.Api.WorkBase> works, ResultCallback<IList<Eldelin.Broker.Api.PersistentWorkId>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(works.Count(), wstrm);
                foreach (var ix in works) {
                    _cx.PutObject(ix, wstrm);
                }
                _cx.CallMethod(_oid, 571, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.PersistentWorkId>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Single performance object in, PersistentPerformanceId out. The payload is only the PutObject
    /// encoding of the argument.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPersistentPerformanceId(Eldelin.Broker.Api.PerformanceBase performance, ResultCallback<Eldelin.Broker.Api.PersistentPerformanceId> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(performance, wstrm);
                _cx.CallMethod(_oid, 572, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.PersistentPerformanceId(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch performance lookup with the same count-then-items layout as the other object batches.
    /// An empty sequence sends a zero count and no items.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPersistentPerformanceIds(IEnumerable<Eldelin.Broker.Api.PerformanceBase> performances, ResultCallback<IList<Eldelin.Broker.Api.PersistentPerformanceId>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(performances.Count(), wstrm);
                foreach (var ix in performances) {
                    _cx.PutObject(ix, wstrm);
                }
                _cx.CallMethod(_oid, 573, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.PersistentPerformanceId>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Id lookups send the id as text: albumid.ToString() goes out through WriteString, so the
    /// payload depends on that type's ToString. The reply becomes an AlbumLite.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetAlbumLite(Eldelin.Broker.Api.PersistentAlbumId albumid, ResultCallback<Eldelin.Broker.Api.AlbumLite> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(albumid.ToString(), wstrm);
                _cx.CallMethod(_oid, 574, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.AlbumLite(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch by id: a count, then one WriteString per id in enumeration order. Two ids send 2
    /// followed by the two strings. Duplicate ids are written as given, without any merging.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetAlbumLites(IEnumerable<Eldelin.Broker.Api.PersistentAlbumId> albumids, ResultCallback<IList<Eldelin.Broker.Api.AlbumLite>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(albumids.Count(), wstrm);
                foreach (var ix in albumids) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString(ix.ToString(), wstrm);
                }
                _cx.CallMethod(_oid, 575, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.AlbumLite>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Same request shape as GetAlbumLite but with its own constant. The reply is built into a full
    /// Album instead of an AlbumLite.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetAlbum(Eldelin.Broker.Api.PersistentAlbumId albumid, ResultCallback<Eldelin.Broker.Api.Album> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(albumid.ToString(), wstrm);
                _cx.CallMethod(_oid, 576, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.Album(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends the track id's ToString text and wraps the reply in a TrackLite.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetTrackLite(Eldelin.Broker.Api.PersistentTrackId trackid, ResultCallback<Eldelin.Broker.Api.TrackLite> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(trackid.ToString(), wstrm);
                _cx.CallMethod(_oid, 577, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.TrackLite(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch track lookup: a count, then each id as text. The count prefix and the foreach both
    /// enumerate trackids, so both passes must yield the same ids.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetTrackLites(IEnumerable<Eldelin.Broker.Api.PersistentTrackId> trackids, ResultCallback<IList<Eldelin.Broker.Api.TrackLite>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(trackids.Count(), wstrm);
                foreach (var ix in trackids) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString(ix.ToString(), wstrm);
                }
                _cx.CallMethod(_oid, 578, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.TrackLite>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends the performer id's text and builds a PerformerLite from the reply.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPerformerLite(Eldelin.Broker.Api.PersistentPerformerId performerid, ResultCallback<Eldelin.Broker.Api.PerformerLite> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(performerid.ToString(), wstrm);
                _cx.CallMethod(_oid, 579, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.PerformerLite(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch performer lookup by id text, with replies as a ReadOnlyRemoteList of PerformerLite.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPerformerLites(IEnumerable<Eldelin.Broker.Api.PersistentPerformerId> performerids, ResultCallback<IList<Eldelin.Broker.Api.PerformerLite>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(performerids.Count(), wstrm);
                foreach (var ix in performerids) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString(ix.ToString(), wstrm);
                }
                _cx.CallMethod(_oid, 580, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.PerformerLite>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Same payload as GetPerformerLite but with a different constant. The reply is built into a
    /// full Performer.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPerformer(Eldelin.Broker.Api.PersistentPerformerId performerid, ResultCallback<Eldelin.Broker.Api.Performer> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(performerid.ToString(), wstrm);
                _cx.CallMethod(_oid, 581, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.Performer(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends the work id's text and wraps the reply in a WorkLite.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetWorkLite(Eldelin.Broker.Api.PersistentWorkId workid, ResultCallback<Eldelin.Broker.Api.WorkLite> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(workid.ToString(), wstrm);
                _cx.CallMethod(_oid, 582, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.WorkLite(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch work lookup by id text: a count, then the strings. An empty sequence sends only the 0
    /// count.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetWorkLites(IEnumerable<Eldelin.Broker.Api.PersistentWorkId> workids, ResultCallback<IList<Eldelin.Broker.Api.WorkLite>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(workids.Count(), wstrm);
                foreach (var ix in workids) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString(ix.ToString(), wstrm);
                }
                _cx.CallMethod(_oid, 583, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.WorkLite>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Same payload as GetWorkLite, with its own constant. The reply becomes a full Work.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetWork(Eldelin.Broker.Api.PersistentWorkId workid, ResultCallback<Eldelin.Broker.Api.Work> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(workid.ToString(), wstrm);
                _cx.CallMethod(_oid, 584, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.Work(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends the performance id's text and builds a PerformanceLite from the reply.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPerformanceLite(Eldelin.Broker.Api.PersistentPerformanceId performanceid, ResultCallback<Eldelin.Broker.Api.PerformanceLite> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(performanceid.ToString(), wstrm);
                _cx.CallMethod(_oid, 585, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.PerformanceLite(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Batch performance lookup by id text, returning a ReadOnlyRemoteList of PerformanceLite.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetPerformanceLites(IEnumerable<Eldelin.Broker.Api.PersistentPerformanceId> performanceids, ResultCallback<IList<Eldelin.Broker.Api.PerformanceLite>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(performanceids.Count(), wstrm);
                foreach (var ix in performanceids) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString(ix.ToString(), wstrm);
                }
                _cx.CallMethod(_oid, 586, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.PerformanceLite>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Takes album objects rather than ids, so each item goes through PutObject after the count.
    /// The reply is a list of AlternateAlbumVersion.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetAlternateAlbumVersions(IEnumerable<Eldelin.Broker.Api.AlbumBase> albums, ResultCallback<IList<Eldelin.Broker.Api.AlternateAlbumVersion>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), wstrm);
                foreach (var ix in albums) {
                    _cx.PutObject(ix, wstrm);
                }
                _cx.CallMethod(_oid, 587, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.AlternateAlbumVersion>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Writes the search parameters first and count second; this order is part of the payload
    /// layout. count is written exactly as given, with no range check here, so zero or negative
    /// values pass through unchanged.
    /// </summary>
    void Eldelin.Broker.Api.Library.FileSearch(Eldelin.Broker.Api.FileSearchParameters ps, int count, ResultCallback<IList<Eldelin.Broker.Api.FileSearchResult>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(ps, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(count, wstrm);
                _cx.CallMethod(_oid, 588, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.FileSearchResult>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Unlike the lookups, the payload is bracketed by BeginLengthPrefix and EndLengthPrefix, and
    /// each album is written with the three-argument PutObject passing false. The reply is a plain
    /// Base.Result.
    /// </summary>
    void Eldelin.Broker.Api.Library.ReIdentify(IEnumerable<Eldelin.Broker.Api.AlbumBase> albums, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                // The value returned here is handed back to EndLengthPrefix after the count and
                // all items are written, so the pair brackets the whole payload.
                var lenpos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), wstrm);
                foreach (var ix in albums) {
                    _cx.PutObject(ix, wstrm, false);
                }
                // Must come after the last item and before ToArray, so that the bytes sent include
                // whatever this call writes into the stream.
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(wstrm, lenpos);
                _cx.CallMethod(_oid, 589, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Track overload of ReIdentify: the same length-prefixed layout of count plus items, with a
    /// different constant.
    /// </summary>
    void Eldelin.Broker.Api.Library.ReIdentify(IEnumerable<Eldelin.Broker.Api.TrackBase> tracks, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                var lenpos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(), wstrm);
                foreach (var ix in tracks) {
                    _cx.PutObject(ix, wstrm, false);
                }
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(wstrm, lenpos);
                _cx.CallMethod(_oid, 590, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Album form of ReAnalyze, with the same bracketed layout as ReIdentify. The callback receives
    /// only a Base.Result.
    /// </summary>
    void Eldelin.Broker.Api.Library.ReAnalyze(IEnumerable<Eldelin.Broker.Api.AlbumBase> albums, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                var lenpos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), wstrm);
                foreach (var ix in albums) {
                    _cx.PutObject(ix, wstrm, false);
                }
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(wstrm, lenpos);
                _cx.CallMethod(_oid, 591, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Track form of ReAnalyze. It is identical in shape to the album form apart from its element
    /// type and constant.
    /// </summary>
    void Eldelin.Broker.Api.Library.ReAnalyze(IEnumerable<Eldelin.Broker.Api.TrackBase> tracks, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                var lenpos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(), wstrm);
                foreach (var ix in tracks) {
                    _cx.PutObject(ix, wstrm, false);
                }
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(wstrm, lenpos);
                _cx.CallMethod(_oid, 592, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Album form of ReScan, again a length-prefixed count followed by PutObject items written with
    /// false.
    /// </summary>
    void Eldelin.Broker.Api.Library.ReScan(IEnumerable<Eldelin.Broker.Api.AlbumBase> albums, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                var lenpos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), wstrm);
                foreach (var ix in albums) {
                    _cx.PutObject(ix, wstrm, false);
                }
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(wstrm, lenpos);
                _cx.CallMethod(_oid, 593, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Track form of ReScan and the last of the six bracketed batch operations. The reply is
    /// wrapped as a Base.Result.
    /// </summary>
    void Eldelin.Broker.Api.Library.ReScan(IEnumerable<Eldelin.Broker.Api.TrackBase> tracks, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                var lenpos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(), wstrm);
                foreach (var ix in tracks) {
                    _cx.PutObject(ix, wstrm, false);
                }
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(wstrm, lenpos);
                _cx.CallMethod(_oid, 594, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Takes no arguments, so the stream stays empty and ToArray yields a zero-length array. That
    /// array is still sent, and the reply is built into a LibraryMaintenanceInfo.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetMaintenanceInfo(ResultCallback<Eldelin.Broker.Api.LibraryMaintenanceInfo> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.CallMethod(_oid, 595, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.LibraryMaintenanceInfo(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends a single maintenance object through the false-flag PutObject form, with no length
    /// prefix. The reply is a Base.Result.
    /// </summary>
    void Eldelin.Broker.Api.Library.PerformMaintenance(Eldelin.Broker.Api.LibraryMaintenance maintenance, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(maintenance, wstrm, false);
                _cx.CallMethod(_oid, 596, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Like GetMaintenanceInfo, this sends an empty payload and wraps the reply, here into a
    /// LibrarySettingsInfo.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetSettingsInfo(ResultCallback<Eldelin.Broker.Api.LibrarySettingsInfo> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.CallMethod(_oid, 597, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.LibrarySettingsInfo(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends one settings edit object and reports back only a Base.Result.
    /// </summary>
    void Eldelin.Broker.Api.Library.EditSettings(Eldelin.Broker.Api.LibrarySettingsEdit edit, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(edit, wstrm, false);
                _cx.CallMethod(_oid, 598, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Sends an empty payload and returns the reply as a ReadOnlyRemoteList of SkippedFile.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetSkippedFiles(ResultCallback<IList<Eldelin.Broker.Api.SkippedFile>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.CallMethod(_oid, 599, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Remoting.ReadOnlyRemoteList<Eldelin.Broker.Api.SkippedFile>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Writes album first and auxfile second, both with the false flag. Swapping the two writes
    /// would change the payload even though both are object encodings.
    /// </summary>
    void Eldelin.Broker.Api.Library.SetMainImage(Eldelin.Broker.Api.AlbumBase album, Eldelin.Broker.Api.AuxFileBase auxfile, ResultCallback cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(album, wstrm, false);
                _cx.PutObject(auxfile, wstrm, false);
                _cx.CallMethod(_oid, 600, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Writes profile through the two-argument PutObject, then mode as a string. The reply is
    /// wrapped as a DataList of RecentItem.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetRecents(Eldelin.Broker.Api.Profile profile, string mode, ResultCallback<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.RecentItem>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(profile, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(mode, wstrm);
                _cx.CallMethod(_oid, 601, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.RecentItem>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Extends the GetRecents payload by appending the language list after mode: a count, then each
    /// string. For the list "en", "fr" this writes 2, "en", "fr". A null list throws inside the
    /// posted body.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetRecentsv2(Eldelin.Broker.Api.Profile profile, string mode, IList<string> languageSettings, ResultCallback<Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.RecentItem>> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(profile, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(mode, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(languageSettings.Count(), wstrm);
                foreach (var ix in languageSettings) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString(ix, wstrm);
                }
                _cx.CallMethod(_oid, 602, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.RecentItem>(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// nowtime is supplied by the caller and written with WriteDateTime after the profile. This
    /// method does not read any clock itself.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetProfileListening(Eldelin.Broker.Api.Profile profile, DateTime nowtime, ResultCallback<Eldelin.Broker.Api.ProfileListening> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(profile, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteDateTime(nowtime, wstrm);
                _cx.CallMethod(_oid, 603, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.ProfileListening(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Writes profile, then the period string as given. The reply becomes a ProfileStats.
    /// </summary>
    void Eldelin.Broker.Api.Library.GetProfileStats(Eldelin.Broker.Api.Profile profile, string period, ResultCallback<Eldelin.Broker.Api.ProfileStats> cb_result) 
    {
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                _cx.PutObject(profile, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(period, wstrm);
                _cx.CallMethod(_oid, 604, wstrm.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Eldelin.Broker.Api.ProfileStats(result)));
                });
            }
        }); 
    }

    /// <summary>
    /// Has no callback parameter and uses the CallMethod overload without a completion, so the
    /// caller learns nothing about whether the request succeeded. Writes profileid, type and id in
    /// that order.
    /// </summary>
    void Eldelin.Broker.Api.Library.NotifyLongNav(Sooid profileid, string type, Sooid id) 
    {
        // clientcx goes unused here because there is no reply to route back.
        Post(clientcx => 
        {
            using (var wstrm = new MemoryStream()) 
            {
                Eldelin.Broker.Remoting.RemotingUtils.WriteSooid(profileid, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(type, wstrm);
                Eldelin.Broker.Remoting.RemotingUtils.WriteSooid(id, wstrm);
                _cx.CallMethod(_oid, 605, wstrm.ToArray());
            }
        }); 
    }

}
