/*
 * Resolves persistent ids for albums, tracks, works, performers and performances against the
 * in-memory library `_library`, and answers each request through a callback posted via the
 * caller's `ClientContext`. Each method first calls `EnsureLoaded` and returns at once if it is
 * false. Lookups try `_library` first. The album, track, work-detail and performer methods can
 * then fall back to an external id and fetch from `_state.Metadata` or other members; otherwise
 * they post `Status.NotFound`. Batch methods either filter synchronous lookups, or fan out to
 * single-item calls and join the answers with a shared countdown.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music;
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
    {
        /// <summary>
        /// Converts each performance to a numeric id with `SelectRefIds` and looks it up by id. Ids
        /// with no library performance are dropped rather than reported, so the posted list can be
        /// shorter than the input.
        /// </summary>
        private void GetLocalPerformerPerformances(ClientContext clientcx, IEnumerable<PerformanceBase> performances, ResultCallback<IList<PersistentPerformanceId>> cb_result)
        {
            if (!EnsureLoaded<IList<PersistentPerformanceId>>(clientcx, cb_result))
                return;

            var ret = SelectRefIds<PerformanceBase, long>(performances, x => x.PerformanceId)
                .Select(id => _library.GetPerformanceById(id, false))
                .Where(lp => lp != null)
                .Select(lp => lp.ToPersistentId())
                .ToList();

            clientcx.Post(() => cb_result(ret));
        }

        private void GetLocalAlbum(ClientContext clientcx, PersistentAlbumId albumid, ResultCallback<AlbumLite> cb_result)
        {
            if (!EnsureLoaded<AlbumLite>(clientcx, cb_result))
            {
                return;
            }

            // Any album already in the library is answered from there, with no external request.
            var libraryalbum = _library.GetAlbumByPersistentId(albumid);

            if (libraryalbum != null)
            {
                clientcx.Post(() => cb_result(libraryalbum));
                return;
            }

            // Only the first external id whose media source is service media is used. Once its
            // request starts, the method returns, and the metadata callback posts the result
            // later. Other id types are skipped, and if none qualify the answer is `NotFound`.
            foreach (var item in albumid.ExternalAlbumIds)
            {
                if (item.Type.GetMediaSource().IsServiceMedia())
                {
                    _state.Metadata.GetAlbumLite(TinySooid.Get(item), _state.Metadata.StreamingContext, ContentPreferencesString, (result) =>
                    {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }
            }

            clientcx.Post(() => cb_result((Result<AlbumLite>)Status.NotFound));
        }

        private void GetLocalAlbums(ClientContext clientcx, IEnumerable<PersistentAlbumId> albumids, ResultCallback<IList<AlbumLite>> cb_result)
        {

            if (!EnsureLoaded<IList<AlbumLite>>(clientcx, cb_result))
            {
                return;
            }

            // `left` starts at 1 as a guard, so the list cannot be posted while requests are still
            // being issued, even if a `GetAlbumLite` callback runs synchronously. For example,
            // with two ids `left` goes 1, 2, 3; the two callbacks bring it to 1, and the final
            // `finish()` makes it 0 and posts.
            var left = 1;
            var ret = new List<AlbumLite>();
            var finish = new Thunk(delegate
            {
                left -= 1;
                if (left == 0)
                    clientcx.Post(() => cb_result(ret));
            });
            foreach (var albumid in albumids)
            {
                left += 1;
                GetAlbumLite(albumid, result =>
                {
                    // Failed lookups are silently dropped. The list therefore can be shorter than
                    // `albumids`, and its order follows the order in which callbacks complete, not
                    // the input order.
                    if (result.IsSuccess)
                        ret.Add(result.Value);
                    finish();
                });
            }
            // Releases the guard count; with an empty albumids this call alone posts an empty
            // list. Each request adds a count, so the result is posted after the last.
            finish();
        }

        private void GetLocalAlbumDetails(ClientContext clientcx, PersistentAlbumId albumid, ResultCallback<Album> cb_result)
        {
            if (!EnsureLoaded<Album>(clientcx, cb_result))
                return;

            var libraryalbum = _library.GetAlbumByPersistentId(albumid);
            // Both the library album and its details for `clientcx.OwnerToken` must be found. An
            // album that is in the library but has no details for this owner falls through to the
            // external lookup.
            if (libraryalbum != null && _library.Index.TryGetAlbumDetails(libraryalbum.AlbumId, clientcx.OwnerToken, out var details))
            {
                clientcx.Post(() => cb_result(details));
                return;
            }

            // Same first-service-media-id rule as in `GetLocalAlbum`, but this fetches the full
            // album with `GetAlbumMode.Full` instead of the lite form.
            foreach (var item in albumid.ExternalAlbumIds)
            {
                if (item.Type.GetMediaSource().IsServiceMedia())
                {
                    _state.Metadata.GetAlbum(TinySooid.Get(item), GetAlbumMode.Full, _state.Metadata.StreamingContext, (result) =>
                    {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }
            }

            clientcx.Post(() => cb_result((Result<Album>)Status.NotFound));
        }

        private void GetLocalTrack(ClientContext clientcx, PersistentTrackId trackid, ResultCallback<TrackLite> cb_result)
        {

            if (!EnsureLoaded<TrackLite>(clientcx, cb_result))
            {
                return;
            }

            var librarytrack = _library.GetTrackByPersistentId(trackid);

            // A library hit is answered directly. Otherwise only the first service-media external
            // id is fetched, as for albums.
            if (librarytrack != null)
            {
                clientcx.Post(() => cb_result(librarytrack));
                return;
            }

            foreach (var item in trackid.ExternalTrackIds)
            {
                if (item.Type.GetMediaSource().IsServiceMedia())
                {
                    _state.Metadata.GetTrackLite(TinySooid.Get(item), _state.Metadata.StreamingContext, ContentPreferencesString, (result) =>
                    {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }
            }
            clientcx.Post(() => cb_result((Result<TrackLite>)Status.NotFound));
        }

        private void GetLocalTracks(ClientContext clientcx, IEnumerable<PersistentTrackId> trackids, ResultCallback<IList<TrackLite>> cb_result)
        {

            if (!EnsureLoaded<IList<TrackLite>>(clientcx, cb_result))
                return;

            // Same guarded countdown as `GetLocalAlbums`: one count per requested track plus the
            // initial guard. Failed tracks are dropped, and results are listed in completion
            // order.
            var left = 1;
            var ret = new List<TrackLite>();
            var finish = new Thunk(delegate
            {
                left -= 1;
                if (left == 0)
                    clientcx.Post(() => cb_result(ret));
            });
            foreach (var trackid in trackids)
            {
                left += 1;
                GetTrackLite(trackid, result =>
                {
                    if (result.IsSuccess)
                        ret.Add(result.Value);
                    finish();
                });
            }
            // Releases the guard count taken at initialisation.
            finish();
        }

        private void GetWork(ClientContext clientcx, PersistentWorkId workid, ResultCallback<WorkLite> cb_result)
        {
            if (!EnsureLoaded<WorkLite>(clientcx, cb_result))
                return;
            // Works are answered only from the library; unlike albums and tracks, there is no
            // external fallback.
            var librarywork = _library.GetWorkByPersistentId(workid);
            if (librarywork != null)
            {
                clientcx.Post(() => cb_result(librarywork));
                return;
            }
            clientcx.Post(() => cb_result((Result<WorkLite>)Status.NotFound));
        }

        private void GetWorks(ClientContext clientcx, IEnumerable<PersistentWorkId> workids, ResultCallback<IList<WorkLite>> cb_result)
        {
            if (!EnsureLoaded<IList<WorkLite>>(clientcx, cb_result))
                return;
            // Missing works are dropped, and the rest keep the input order because the whole
            // lookup is synchronous.
            var ret = workids.Select(x => (WorkLite)_library.GetWorkByPersistentId(x)).Where(lp => lp != null).ToList();
            clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(ret)));
        }

        private void GetWorkDetails(ClientContext clientcx, PersistentWorkId workid, ResultCallback<Work> cb_result)
        {

            if (!EnsureLoaded<Work>(clientcx, cb_result))
                return;
            var librarywork = _library.GetWorkByPersistentId(workid);
            LibraryWorkDetails details;
            // Details are used only when the work is in the library and the index has details for
            // its `WorkId`; no owner token is involved, unlike album and performer details.
            if (librarywork != null && _library.Index.TryGetWorkDetails(librarywork.WorkId, out details))
            {
                clientcx.Post(() => cb_result(details));
                return;
            }
            // Unlike the album and track paths, this takes the first external id without checking
            // its media source, and hands it to the `GetWork` overload that takes a `TinySooid`.
            if (workid.ExternalWorkIds.Count > 0)
            {
                GetWork(TinySooid.Get(workid.ExternalWorkIds.First()), result => clientcx.Post(() => cb_result(result)));
                return;
            }
            clientcx.Post(() => cb_result((Result<Work>)Status.NotFound));
        }

        private void GetPerformerLite(ClientContext clientcx, PersistentPerformerId performerid, ResultCallback<PerformerLite> cb_result)
        {
            if (!EnsureLoaded<PerformerLite>(clientcx, cb_result))
                return;

            // The persistent-id lookup is tried first, then each external id in turn through
            // `_library.GetPerformerLite`. The first non-null performer wins.
            var libraryperformer = _library.GetPerformerByPersistentId(performerid);
            if (libraryperformer != null)
            {
                clientcx.Post(() => cb_result(libraryperformer));
                return;
            }

            if (performerid.ExternalPerformerIds.Count > 0)
            {
                foreach (var epid in performerid.ExternalPerformerIds)
                {
                    var performer = _library.GetPerformerLite(TinySooid.Get(epid));
                    if (performer != null)
                    {
                        clientcx.Post(() => cb_result(new Result<PerformerLite>(performer)));
                        return;
                    }
                }
                // Both branches post `NotFound`: this one after every external id missed, the
                // other when there were no external ids at all.
                clientcx.Post(() => cb_result((Result<PerformerLite>)Status.NotFound));
            }
            else
            {
                clientcx.Post(() => cb_result((Result<PerformerLite>)Status.NotFound));
            }
        }

        private void GetPerformerLites(ClientContext clientcx, IEnumerable<PersistentPerformerId> performerids, ResultCallback<IList<PerformerLite>> cb_result)
        {
            if (!EnsureLoaded<IList<PerformerLite>>(clientcx, cb_result))
                return;

            // Same guarded countdown as the album and track batches. An empty `performerids` makes
            // the final `finish()` post an empty list.
            var left = 1;
            var ret = new List<PerformerLite>();
            var finish = new Thunk(() =>
            {
                left -= 1;
                if (left == 0)
                    clientcx.Post(() => cb_result(ret));
            });
            foreach (var performerid in performerids)
            {
                left += 1;
                GetPerformerLite(performerid, result =>
                {
                    if (result.IsSuccess)
                        ret.Add(result.Value);
                    finish();
                });
            }
            // Releases the initial guard count. Only after this can the last pending callback
            // bring `left` to zero.
            finish();
        }

        private void GetPerformer(ClientContext clientcx, PersistentPerformerId performerid, ResultCallback<Performer> cb_result)
        {
            if (!EnsureLoaded<Performer>(clientcx, cb_result))
                return;

            var libraryperformer = _library.GetPerformerByPersistentId(performerid);
            // Library details need the performer in the library and details for
            // `clientcx.OwnerToken`. `ActivateFull` is called on them only on this path, before
            // posting.
            if (libraryperformer != null && _library.Index.TryGetPerformerDetails(libraryperformer.PerformerId, clientcx.OwnerToken, out var details))
            {
                details.ActivateFull();
                clientcx.Post(() => cb_result(details));
                return;
            }

            if (performerid.ExternalPerformerIds.Count > 0)
            {
                // Only the first external id is used, and the request is completed in
                // `_CompleteGetPerformerOnMutator`. That method receives `clientcx` and
                // `cb_result`, so this method posts nothing on this path.
                _CompleteGetPerformerOnMutator(clientcx, TinySooid.Get(performerid.ExternalPerformerIds.First()), GetPerformerMode.Full, cb_result);
                return;
            }

            clientcx.Post(() => cb_result((Result<Performer>)Status.NotFound));
        }

        private void GetPerformance(ClientContext clientcx, PersistentPerformanceId performanceid, ResultCallback<PerformanceLite> cb_result)
        {
            if (!EnsureLoaded<PerformanceLite>(clientcx, cb_result))
                return;
            // Performances are looked up only in the library; a miss yields `NotFound` with no
            // external fallback.
            var libraryperformance = _library.GetPerformanceByPersistentId(performanceid);
            if (libraryperformance != null)
            {
                clientcx.Post(() => cb_result(libraryperformance));
                return;
            }
            clientcx.Post(() => cb_result((Result<PerformanceLite>)Status.NotFound));
        }

        private void GetPerformances(ClientContext clientcx, IEnumerable<PersistentPerformanceId> performanceids, ResultCallback<IList<PerformanceLite>> cb_result)
        {
            if (!EnsureLoaded<IList<PerformanceLite>>(clientcx, cb_result))
                return;
            // Synchronous lookup: performances that are not found are dropped, and the rest keep
            // the input order.
            var ret = performanceids.Select(x => (PerformanceLite)_library.GetPerformanceByPersistentId(x)).Where(lp => lp != null).ToList();
            clientcx.Post(() =>
            cb_result(ret));
        }
    }
