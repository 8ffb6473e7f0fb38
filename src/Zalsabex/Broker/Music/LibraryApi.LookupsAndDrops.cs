/*
 * Answers lookups against the local music library and builds drops page data for a performer,
 * posting every answer to the caller's ClientContext. Each method first calls EnsureLoaded and
 * stops when it reports false. Tracks and performers are looked up locally first; only what is
 * missing there goes to the streaming metadata service, while albums, works, track details and
 * import candidates come from the local library alone. For the drops page, the card fetch and the
 * drop-count request run while affinity tracks are computed from local index details. The drop
 * counts are then waited on only up to a time budget.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.DropsDiscovery;
using Zalsabex.ServiceProxies.MelveTro;
using Eldelin;
using Zalsabex.Kv;
using CalriRio;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Threading;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
    {
        // Serves the track from the local library when it is there, otherwise resolves it
        // through the streaming collections. cb_result runs exactly once, on clientcx.
        public void GetTrackLite(ClientContext clientcx, ResultCallback<TrackLite> cb_result, Sooid sooid, string zalsabexTrackId)
        {
            // When EnsureLoaded reports false this method returns without posting anything itself.
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // Only the first local track with this counter is used: the loop posts it and returns
            // at once, so the streaming lookup below runs only when no local track matches.
            foreach (LibraryTrack track in _library.GetTracksByZalsabexTrackId(TinySooid.Get(sooid), true))
            {
                LibraryTrack hit = track;
                clientcx.Post(() => cb_result(new Result<TrackLite>((TrackLite)hit)));
                return;
            }

            // No local match, so libraryFallback is false and no local candidate is handed in; an
            // id that does not parse as a sooid comes back as InvalidArgument from there.
            GetDropsStreamingTrack(clientcx, zalsabexTrackId, _DropsCollections(), false,
                res => clientcx.Post(() => cb_result(res)));
        }

        /// <summary>
        /// Resolves a track through each of the given collections in turn, first hit wins.
        /// With <paramref name="libraryFallback"/> a matching local track is handed in as the
        /// candidate to fall back on.
        /// </summary>
        public void GetDropsStreamingTrack(ClientContext clientcx, string zalsabexTrackId, IReadOnlyList<string> collections,
            bool libraryFallback, ResultCallback<TrackLite> cb_result)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // A malformed id is answered with InvalidArgument quoting the id, and no collection is
            // queried.
            if (!Sooid.TryParse(zalsabexTrackId, out Sooid sooid))
            {
                clientcx.Post(() => cb_result(new Result<TrackLite>(
                    Status.InvalidArgument, "'" + zalsabexTrackId + "' is not a sooid")));
                return;
            }

            // The same counter selects the local fallback track and decides which service answers
            // count as hits.
            long counter = TinySooid.Get(sooid);
            TrackLite libraryCandidate = null;
            if (libraryFallback)
            {
                // With the fallback on, the first local track with this counter becomes the
                // candidate, and the lookup goes on even when none is found.
                foreach (LibraryTrack track in _library.GetTracksByZalsabexTrackId(counter, false))
                {
                    libraryCandidate = track;
                    break;
                }
            }

            // Each collection is queried for this one sooid, with the service's answer passed to
            // answer through this object's Post; a returned track counts as a hit only when its
            // ZalsabexTrackId equals the counter.
            DropsLicensingResolve.FirstHit(collections,
                (collection, answer) =>
                    _state.Metadata.GetTrackLitesInternal(new[] { sooid }, _state.Metadata.GetContextByCollectionName(collection),
                        ContentPreferencesString, TranslateMode.IncludeCompanions, res =>
                            Post(() => answer(res))),
                (_, track) => track.ZalsabexTrackId == counter,
                libraryCandidate,
                res => clientcx.Post(() => cb_result(res)));
        }

        public void GetPerformerLites(ClientContext clientcx, ResultCallback<IList<PerformerLite>> cb_result, List<long> performerids)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // ret keeps one slot per requested id so that service answers can fill the gaps in
            // place; empty slots are dropped at the end. Example: ids [5, 9, 12] with 9 missing
            // locally gives remaining_ids [9], and a service performer with source ids {9, 40}
            // fills ret[1].
            var ret = new PerformerLite[performerids.Count];
            var remaining_ids = new List<long>();

            for (int i = 0; i < performerids.Count; ++i)
            {
                var performerid = performerids[i];
                var performerlite = _library.GetPerformerById(performerid, true, false);

                // A local performer without references is treated as missing and is looked up
                // remotely instead.
                if (performerlite != null && performerlite.HasReferences)
                {
                    ret[i] = performerlite;
                }
                else
                {
                    remaining_ids.Add(performerid);
                }
            }

            // The service is called only when there is at least one streaming collection and at
            // least one unresolved id.
            if (_state.Metadata.StreamingContext.Collections.Count > 0 && remaining_ids.Count > 0)
            {
                // Remaining ids are resolved against the streaming metadata service.
                _state.Metadata.GetPerformerLites(
                    remaining_ids,
                    _state.Metadata.StreamingContext,
                    new ResultCallback<IList<PerformerLite>>(
                        result =>
                        {
                            if (result.IsSuccess)
                            {
                                var ret2 = new Dictionary<long, PerformerLite>();

                                // Index the objects from the service call by their source id's for the returning of objects.
                                foreach (var performerlite in result.Value)
                                {
                                    // A merged performer can carry several source ids, so each of
                                    // them maps to the same object; if two performers share an id,
                                    // the later one wins.
                                    foreach (var id in performerlite.GetSourceIds())
                                    {
                                        ret2[id] = performerlite;
                                    }
                                }

                                for (int i = 0; i < performerids.Count; ++i)
                                {
                                    PerformerLite obj;
                                    // Only empty slots are filled, so performers found locally are
                                    // kept over service answers.
                                    if (ret[i] == null && ret2.TryGetValue(performerids[i], out obj))
                                    {
                                        ret[i] = obj;
                                    }
                                }

                                clientcx.Post(() => cb_result(ret.Where(x => x != null).ToList()));
                            }
                            else
                            {
                                // A failed service call is not passed on; the caller gets a
                                // success containing only the performers found locally.
                                clientcx.Post(() => cb_result(ret.Where(x => x != null).ToList()));
                            }
                        }
                  )
                );
            }
            else
            {
                clientcx.Post(() => cb_result(ret.Where(x => x != null).ToList()));
            }
        }

        public void GetAlbumLites(ClientContext clientcx, ResultCallback<IList<AlbumLite>> cb_result, IEnumerable<long> albumids)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // Unknown album ids are dropped silently, so the result can be shorter than the
            // request and its positions need not match it.
            var albums = albumids.Select(x => (AlbumLite)_library.GetAlbumById(x, false, false)).Where(x => x != null).ToArray();

            clientcx.Post(() => cb_result(albums));
        }

        public void GetWorkLites(ClientContext clientcx, ResultCallback<IList<WorkLite>> cb_result, IEnumerable<long> workids)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // Works not found are dropped the same way; the cast to WorkLite happens after the
            // null filter.
            var works = workids.Select(x => _library.GetWorkById(x, true, false)).Where(x => x != null).Select(x => (WorkLite)x).ToArray();

            clientcx.Post(() => cb_result(works));
        }

        public void GetTrackDetailsById(ClientContext clientcx, ResultCallback<IList<Tuple<Sooid, long>>> cb_result, IEnumerable<Sooid> trackids)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            var ret = new List<Tuple<Sooid, long>>();

            foreach (var trackid in trackids)
            {
                var counter = TinySooid.Get(trackid);
                // Tracks not found are left out, so each returned pair links a requested track id
                // to the album id of its local track.
                var track = _library.GetTrackById(counter, false, false);

                if (track != null)
                {
                    ret.Add(Tuple.Create(trackid, track.Album.AlbumId));
                }
            }

            clientcx.Post(() => cb_result(ret));
        }

        internal void GetPerformersByMergeKey(ClientContext clientcx, ResultCallback<IList<PerformerLite>> cb_result, string keyname)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // Performers match when their names reduce to the same default merge key, found by a
            // linear scan over every indexed performer.
            var mergekey = Zalsabex.KeyNameHelper.DefaultMergeKey(keyname);

            var ret = _library.Index.Performers
                .Where(x => mergekey == Zalsabex.KeyNameHelper.DefaultMergeKey(x.Name))
                .Select(x => (PerformerLite)(LibraryPerformer)x)
                .ToList();

            clientcx.Post(() => cb_result(ret));
        }

        public void GetImportCandidateStatus(ClientContext clientcx, ResultCallback<IList<ImportCandidateStatus>> cb_result, IEnumerable<ImportCandidate> candidates)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            var ret = new List<ImportCandidateStatus>();
            foreach (var candidate in candidates)
            {
                LibraryTrack foundTrack = null;
                // A candidate without a file signature is never checked and is reported with no
                // DuplicateOf.
                if (candidate.FileSignature != null)
                {
                    // The SHA-1 of the signature is the key into the stored file key data.
                    var sha1 = Base.SHA1Hash.Get(candidate.FileSignature).Value;

                    foreach (FileKeyData fileKeyData in _library.Database.GetFileKeyData(sha1))
                    {
                        // Only track entries count. A track without references is reset to null so
                        // that a later entry can still match; if none matches, the candidate is
                        // not a duplicate.
                        if (fileKeyData.IsTrack)
                        {
                            foundTrack = _library.GetTrackById(fileKeyData.ObjectId, false, false);
                            if (foundTrack != null && foundTrack.HasReferences)
                                break;
                            foundTrack = null;
                        }
                    }
                }

                // One status is added per candidate, in input order, whether or not a duplicate
                // was found.
                ret.Add(new ImportCandidateStatus()
                {
                    LocalFilePath = candidate.LocalFilePath,
                    DuplicateOf = (TrackLite)foundTrack
                });
            }

            clientcx.Post(() => cb_result(ret));
        }

        /// <summary>
        /// Drops page data for a library performer. The result is built from the local index; the drop-counts
        /// request is raced against <see cref="NudgeWaitBudgetMs"/> and its answer is used only when it arrives in time.
        /// </summary>
        internal async void ProcessDropsForPerformer(ClientContext clientcx, ResultCallback<ArtistDrops> cb_result, long performerId, string profileId)
        {
            if (!EnsureLoaded(clientcx, cb_result))
                return;

            // When artist drops are not supported, the answer is a success carrying an empty
            // ArtistDrops.
            if (!SupportsArtistDrops)
            {
                clientcx.Post(() => cb_result(new Result<ArtistDrops>(new ArtistDrops())));
                return;
            }

            // A stopwatch per stage of this call (null when timing is off).
            var tclk = DropsTiming.StartIfEnabled();
            // With timing off, tclk is null, the timestamps are 0 and every Record call is
            // skipped.
            var t0 = tclk?.NowMs ?? 0;

            var perf = _library.GetPerformerById(performerId, true, false);
            tclk?.Record("performer_row", t0);

            bool hasRefs = perf != null && perf.HasReferences;
            var collections = _DropsCollections();
            // The card fetch starts before the affinity work so that the two overlap.
            var cardsTask = _FetchCardsAndFeed(performerId, perf, collections, tclk);

            var affinity = new List<DropsHelpers.AffinityTrack>();
            // Details exist only for a performer with references. ReleaseOnceFor sits in finally,
            // so the details are released even when ComputeAffinityTracks throws.
            if (hasRefs && _library.Index.TryGetPerformerDetails(performerId, clientcx.OwnerToken, out LibraryPerformerDetails details))
            {
                var taff = tclk?.NowMs ?? 0;
                try { affinity = new List<DropsHelpers.AffinityTrack>(details.ComputeAffinityTracks(new Sooid(profileId), 40)); }
                finally { details.ReleaseOnceFor(clientcx.OwnerToken); }
                tclk?.Record("affinity", taff);
            }

            var trackIds = DropsResultBuilder.TrackIdsForCounts(affinity);
            // With no track ids there is no counts request, and the wait for drop counts below is
            // skipped entirely.
            var countsTask = trackIds.Count > 0 ? DropsProxy.GetDropCounts(trackIds, CancellationToken.None) : null;
            if (tclk != null && countsTask != null) countsTask = tclk.Track("counts_rpc", countsTask);

            var tresid = tclk?.NowMs ?? 0;
            // A failed card fetch is only logged; the failed result still goes into the builder.
            var (popularResult, feedResult) = await cardsTask;
            tclk?.Record("cards_residual_wait", tresid);
            if (!popularResult.IsSuccess)
                Log.WriteInfo("[drops] the cards for performer {0} could not be fetched ({1}): {2}", performerId,
                    popularResult.Status, popularResult.ErrorText);

            var tnudge = tclk?.NowMs ?? 0;
            var dropCounts = new DropCountsResponse();
            if (countsTask != null)
            {
                // The counts must never decide the response's latency.
                var finished = await Task.WhenAny(countsTask, Task.Delay(NudgeWaitBudgetMs));
                if (ReferenceEquals(finished, countsTask))
                {
                    var counts = await countsTask;
                    if (counts.IsSuccess) dropCounts = counts.Value;
                }
                else
                    Log.WriteInfo("[drops] drop-counts did not answer within {0}ms; serving the strip without the FOR YOU nudge", NudgeWaitBudgetMs);
            }
            tclk?.Record("nudge_residual_wait", tnudge);
            {
                // The response is built from the affinity tracks, whatever drop counts arrived in
                // time and the card and feed results.
                var result = DropsResultBuilder.BuildFromCards(affinity, dropCounts, popularResult, collections, _DropsCreateMaxTracks(), tclk, feedResult);
                // This runs after the build so that it acts on the finished result before it is
                // posted.
                _ForceForYouIfAsked(result);
                tclk?.Log("BROKER", performerId, _library.Index.Stats[1], affinity.Count, trackIds.Count);
                clientcx.Post(() => cb_result(new Result<ArtistDrops>(result)));
            }
        }
    }
}
