/*
 * Fetches per-profile top tracks and genre suggestions from the discovery service, and translates
 * track ids into full track objects, optionally through the translate cache. The discovery methods
 * turn a failed proxy result into a failed typed Result and convert successful payloads into lite
 * objects. The translation method sends id batches to the metadata proxy through a
 * concurrency-limited scheduler, runs each finished batch's callback on this module's thread, and
 * posts the final result onto the caller's client context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;
using Track = Zalsabex.ServiceProxies.MetadataService2.Track;

namespace Zalsabex.Broker.Metadata
{
    public partial class Module : SharedObject<Module,MediaThread>, Api.Metadata
    {
        /// <summary>
        /// Read with a default of true, so the translate cache is on unless this bit says
        /// otherwise.
        /// </summary>
        private static readonly Bit _bit_translate_cache = BitsManagement.Bits.Get("zalsabex.broker.core.metadata_translate_cache");
        private static readonly Bit _bit_translate_cache_verify_percent = BitsManagement.Bits.Get("zalsabex.broker.core.metadata_translate_cache_verify_percent");

        /// <summary>
        /// Top tracks for a work: the profile is sent as its GUID string and the work as its
        /// TinySooid string. A failed proxy result is passed through unchanged as the typed
        /// failure; otherwise the payload becomes TrackLite objects.
        /// </summary>
        internal async Task<Result<IList<TrackLite>>> Discover_WorkTopTracks(Context metacx, long workid, Sooid profileid, string contentPreferences, int? count = null)
        {
            var proxy = _discoverproxy;
            var result = await proxy.WorkTopTracks(profileid.GuidData.ToString(), TinySooid.Get(workid).ToString(), count, metacx.Collections, contentPreferences: contentPreferences);

            if (!result.IsSuccess)
                return new Result<IList<TrackLite>>(result);

            return new Result<IList<TrackLite>>(GetTrackLites(metacx, result.Value));
        }

        /// <summary>
        /// Same flow as the work variant, keyed by performer id.
        /// </summary>
        internal async Task<Result<IList<TrackLite>>> Discover_PerformerTopTracks(Context metacx, long performerid, Sooid profileid, string contentPreferences, int? count = null)
        {
            var proxy = _discoverproxy;
            var result = await proxy.PerformerTopTracks(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections, contentPreferences: contentPreferences);

            if (!result.IsSuccess)
                return new Result<IList<TrackLite>>(result);

            return new Result<IList<TrackLite>>(GetTrackLites(metacx, result.Value));
        }

        internal async Task<Result<DataList<OneBox_GenreForYou>>> Discover_GenresForYou(Context metacx, Sooid profileid, int? count = null)
        {
            var result = await _discoverproxy.GenresForYou(profileid.GuidData.ToString(), count, metacx.Collections);
            if (!result.IsSuccess)
                return new Result<DataList<OneBox_GenreForYou>>(result);

            // Performers from the whole response are deduplicated and indexed by PerformerId, so
            // each genre below can look up its performers by id.
            var performers = GetPerformerLites(metacx, result.Value)
                .Distinct()
                .ToDictionaryDupsOk(x => x.PerformerId);
            
            return new Result<DataList<OneBox_GenreForYou>>(
                (from x in result.Value.genres
                 select new OneBox_GenreForYou
                 {
                     // Each raw performer id is wrapped as a Sooid and then a TinySooid so it
                     // matches the dictionary key.
                     Genre = _state.Music.Library.GetGenre(x.genre),
                     Performers = (from a in x.performerIds
                                   select performers[TinySooid.Get(new Sooid(a))]).ToDataList()
                 }).ToDataList());
        }

        /// <summary>
        /// Every outcome reaches cb_result through clientcx: the translated list, a proxy or batch
        /// failure, Canceled, or UnexpectedError if an exception escapes.
        /// </summary>
        private async Task GetTranslatedTrackObjectsInternal(ClientContext clientcx, Context metacx, IEnumerable<Sooid> trackids, TranslateMode mode, CancellationToken ctok, ResultCallback<IList<Track>> cb_result, string contentPreferences, int maxConcurrency, Action<double,int> perfComplete, Action<double,double> perfBatch)
        {
            var wall_sw = Stopwatch.StartNew();
            metacx = metacx ?? GenericContext;
            var collections = metacx.Collections;

            // Ids whose Type is 50 are dropped, and the rest are turned into strings because the
            // proxy takes string ids.
            var trackids_list = trackids.Where(x => x.Type != 50).Select(x => x.ToString()).ToList();

            var translate_cache_enabled = _bit_translate_cache.GetBool(true);
            // Clearing while the bit is off means entries stored earlier cannot be served once it
            // is turned back on.
            if (!translate_cache_enabled && _translatecache.Count > 0)
                _translatecache.Clear();

            var use_cache = translate_cache_enabled && TranslateScope.IsCacheable(mode);
            // Set by FetchParts and read by Complete; it stays 0 if no batch schedule ran.
            int maxInFlight = 0;

            try
            {
                Result<IList<Track>> result;
                if (use_cache)
                {
                    result = await TranslateTrackObjectsCached(
                        trackids_list,
                        metacx,
                        collections,
                        contentPreferences,
                        mode,
                        FetchParts,
                        ctok);
                }
                else
                {
                    result = await TranslateTrackObjectsUncached(trackids_list, metacx, FetchParts);
                }

                // Posting means cb_result runs on the client's context, not on the thread that
                // finished the awaits.
                clientcx.Post(() => Complete(result));

                // Shared by both translate paths: it runs every part through the scheduler with at
                // most maxConcurrency requests at once, treats a non-success batch as a failure
                // and stops early when ctok is cancelled.
                async Task<Result> FetchParts(IReadOnlyList<List<string>> parts, Action<int, TracksContainer, string> onBatch)
                {
                    var schedule = await TranslateTrackBatchScheduler.RunAsync<List<string>, (Result<TracksContainer> result, string content_prefs, double network_ms)>(
                        parts,
                        async (List<string> part) => {
                            // Times only the proxy round trip, which perfBatch receives as
                            // network_ms.
                            var network_sw = Stopwatch.StartNew();
                            var r = await _proxy.TranslateTracksConditional(
                                trackids: part,
                                ifNoneMatch: null,
                                mode: mode,
                                explicitContent: ExplicitContent.Prefer,
                                deps: DependencyMode.Optional,
                                rightsfilter: false,
                                freeonly: false,
                                fullfilter: true,
                                contentPreferences: contentPreferences,
                                collections: collections,
                                ctok: ctok).ConfigureAwait(false);
                            return (result: r.Item1, content_prefs: r.Item2, network_ms: network_sw.Elapsed.TotalMilliseconds);
                        },
                        maxConcurrency,
                        batch => !batch.result.IsSuccess,
                        () => ctok.IsCancellationRequested,
                        null,
                        batch => Log.WriteWarning($"[metadata_module] failed to get track object list with status: {batch.result.Status}"),
                        (index, batch, accepted) => {
                            // Times the onBatch work so perfBatch can report it apart from network
                            // time; only batches the scheduler accepts are forwarded.
                            var post_sw = Stopwatch.StartNew();
                            if (accepted)
                                onBatch(index, batch.result.Value, batch.content_prefs);
                            perfBatch?.Invoke(batch.network_ms, post_sw.Elapsed.TotalMilliseconds);
                        },
                        PostAsync);

                    maxInFlight = schedule.MaxInFlight;

                    // Cancellation is checked before failure, so a cancelled run reports Canceled
                    // even if a batch also failed.
                    if (schedule.IsCancelled)
                        return new Result(Status.Canceled);

                    return schedule.HasFailure
                        ? schedule.Failure.Item1
                        : new Result(Status.Success);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("GetTranslatedTrackObjectsInternal", ex);

                // Even after an exception the caller is answered, and Complete still reports
                // timing.
                clientcx.Post(() => Complete(Status.UnexpectedError));
            }

            // perfComplete gets the total elapsed time and peak concurrency. If ctok is cancelled
            // by now, Canceled replaces the result, even a successful one.
            void Complete(Result<IList<Track>> result)
            {
                perfComplete?.Invoke(wall_sw.Elapsed.TotalMilliseconds, maxInFlight);

                if (ctok.IsCancellationRequested) {
                    cb_result(Status.Canceled);
                    return;
                }
                cb_result(result);
            }

            // Runs action on this module's thread through Post and returns a task that finishes
            // when the action has run or fails with its exception. RunContinuationsAsynchronously
            // keeps the scheduler's continuation from running inline on the posted thread.
            Task PostAsync(Action action)
            {
                var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Post(() => {
                    try
                    {
                        action();
                        completion.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        completion.TrySetException(ex);
                    }
                });
                return completion.Task;
            }
        }
    }
}
