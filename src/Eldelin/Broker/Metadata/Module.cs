/*
 * Resolves track, album, work and performer ids into metadata through the `_proxy` service calls
 * and reports each outcome through a `ResultCallback`. The public entry points run their work on
 * the module's own thread via `Post`, where `clientcx` is the caller's context. They call the
 * proxy directly or through an `Internal` helper, and they post the callback back through
 * `clientcx`. The `Internal` methods do neither hop: they invoke the callback wherever their await
 * resumes. The `Async` methods wrap the callback versions in a `TaskCompletionSource`. A null
 * `Context` is replaced by `GenericContext` before any proxy call that uses its `Collections`.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Metadata
{
    public partial class Module : SharedObject<Module, MediaThread>, Api.Metadata
    {
        #region public methods

        /// <summary>
        /// Convenience overload that forwards to the partitioned lookup with
        /// `TranslateMode.UserPreferredTitle`.
        /// </summary>
        public async void GetTrackLitesInternalPartitioned(IEnumerable<Sooid> trackids, Context metacx,
                string contentPreferences,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            GetTrackLitesInternalPartitioned(trackids, metacx, contentPreferences, TranslateMode.UserPreferredTitle, cb_result);
        }

        /// <summary>
        /// Splits the ids with `Partition(2000)` and resolves the groups one after another through
        /// `GetTrackLitesInternal`, waiting for each group before starting the next. Successful
        /// groups are appended in request order, so the combined list keeps the order in which the
        /// groups were sent. The first failing group ends the whole call, and none of the earlier
        /// successes are reported.
        /// </summary>
        public async void GetTrackLitesInternalPartitioned(IEnumerable<Sooid> trackids, Context metacx,
                string contentPreferences, TranslateMode mode,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            // Resolved here so every partition uses the same context rather than each resolving
            // the fallback separately.
            metacx = metacx ?? GenericContext;
            var tracklites = new List<TrackLite>();

            // Materialises the ids once, so a lazily computed sequence is enumerated a single time
            // before partitioning.
            var list = trackids.ToList();
            foreach (var sublist in list.Partition(2000))
            {
                // Turns the callback of `GetTrackLitesInternal` into an awaitable task so the
                // partitions run strictly one at a time.
                var tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
                GetTrackLitesInternal(sublist, metacx, contentPreferences, mode,
                        result => tcs.SetResult(result));
                var res = await tcs.Task;
                // On failure the callback receives the failed group's result unchanged, and the
                // warning logs that same status after the callback has already run.
                if (!res.IsSuccess)
                {
                    cb_result.Invoke(res);
                    Log.WriteWarning($"[metadata_module] failed to get track list with status: {res.Status}");
                    return;
                }
                tracklites.AddRange(res.Value);
            }
            // Reached only when no group failed; the list holds the concatenated lites of all
            // groups.
            cb_result.Invoke(new Result<IList<TrackLite>>(tracklites));
        }

        /// <summary>
        /// Convenience overload that forwards to the single-request lookup with
        /// `TranslateMode.UserPreferredTitle`.
        /// </summary>
        public async void GetTrackLitesInternal(IEnumerable<Sooid> trackids, Context metacx,
                string contentPreferences,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            GetTrackLitesInternal(trackids, metacx, contentPreferences, TranslateMode.UserPreferredTitle, cb_result);
        }

        /// <summary>
        /// Sends all ids in one `TranslateTracks` request and converts the reply into lites through
        /// the context. The callback is invoked directly after the await, with no `Post`, so
        /// callers such as `GetTrackLites` are responsible for moving it to their own thread.
        /// </summary>
        public async void GetTrackLitesInternal(IEnumerable<Sooid> trackids, Context metacx,
                string contentPreferences, TranslateMode mode,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            metacx = metacx ?? GenericContext;

            // Ids whose `Type` equals 50 are dropped here and never reach the service. The rest
            // are sent in their string form.
            var songids_json = trackids
                                .Where(x => x.Type != 50)
                                .Select(x => x.ToString())
                                .ToList();

            var result = await _proxy.TranslateTracks(
                songids_json,
                mode,
                ExplicitContent.UserPreferenced,
                DependencyMode.Shallow,
                loadTrackLite: false,
                preferPreferredLibrary: false,
                translateTrackName: true,
                contentPreferences: contentPreferences,
                collections: metacx.Collections
            );
            // A failed proxy call is re-wrapped as the callback's result type, and the method
            // returns without touching the context.
            if (!result.IsSuccess)
            {
                cb_result.Invoke(new Result<IList<TrackLite>>(result));
                return;
            }

            // The context builds, or reuses, `TrackLite` objects for the translated tracks, and
            // that list is what the caller receives.
            IList<TrackLite> tracklites = metacx.GetOrCreateTrackLites(result.Value);
            cb_result.Invoke(new Result<IList<TrackLite>>(tracklites));
        }

        /// <summary>
        /// Like the lite lookup, but it returns the full `Track` objects from the service instead
        /// of context lites, and it runs on the module thread. It filters the ids the same way,
        /// then requests them in groups via `Partition(1000)`, one awaited request per group.
        /// </summary>
        public void GetTranslatedTrackObjects(IEnumerable<Sooid> trackids, Context metacx,
                string contentPreferences, TranslateMode mode,
                ResultCallback<IList<Track>> cb_result)
        {
            // `clientcx` is the caller's context; every outcome of this method is delivered by
            // posting to it.
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;
                var track_results = new List<Track>();

                var songids_json = trackids
                    .Where(x => x.Type != 50)
                    .Select(x => x.ToString())
                    .ToList();

                foreach (var songids_partition in songids_json.Partition(1000))
                {
                    var result = await _proxy.TranslateTracks(
                        songids_partition,
                        mode,
                        ExplicitContent.UserPreferenced,
                        DependencyMode.Shallow,
                        loadTrackLite: false,
                        preferPreferredLibrary: false,
                        translateTrackName: true,
                        contentPreferences: contentPreferences,
                        collections: metacx.Collections
                    );
                    // The first failing group stops the loop. Any dependencies already inflated
                    // from earlier groups stay in the context, but their tracks are not returned.
                    if (!result.IsSuccess)
                    {
                        Log.WriteWarning($"[metadata_module] failed to get track object list with status: {result.Status}");
                        clientcx.Post(() => cb_result.Invoke(new Result<IList<Track>>(result)));
                        return;
                    }
                    // Dependencies are inflated into the context before the group's tracks are
                    // added, so the context holds them by the time the callback runs.
                    metacx.InflateDependencies(result.Value.deps);
                    track_results.AddRange(result.Value.tracks);
                }

                // Reached only when every group succeeded; the tracks are listed in group order.
                clientcx.Post(() => cb_result.Invoke(new Result<IList<Track>>(track_results)));
            });
        }

        // resolve and build a set of tracklites from a list of trackids
        public void GetTrackLites(IEnumerable<Sooid> trackids, Context metacx,
                string contentPreferences,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            // Hops onto the module thread to run the single-request lookup, then posts the result
            // back to the caller's context. This path does not use the partitioned variant, so all
            // ids go out in one request.
            Post(clientcx =>
            {
                GetTrackLitesInternal(trackids, metacx, contentPreferences, result =>
                {
                    clientcx.Post(() => cb_result.Invoke(result));
                });
            });
        }

        /// <summary>
        /// Bridges the callback API into a task. The task completes when the callback fires on the
        /// caller's context.
        /// </summary>
        public async Task<Result<IList<TrackLite>>> GetTrackLitesAsync(IEnumerable<Sooid> trackids,
                Context metacx, string contentPreferences)
        {
            var tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            GetTrackLites(trackids, metacx, contentPreferences, res => tcs.SetResult(res));
            return await tcs.Task;
        }

        /// <summary>
        /// Tries the ids in order and stops at the first result whose status is not `NotFound`,
        /// whether that result is a success or another error. Example: for ids A, B and C, A
        /// returns `NotFound`, B succeeds, so `cb_result` gets B's result and C is never requested.
        /// If every id returns `NotFound`, or there are no ids, the caller gets `NotFound`.
        /// </summary>
        private static void Looper<T>(IEnumerable<Sooid> ids,
            Func<Sooid, Task<Result<T>>> cb, ResultCallback<T> cb_result) 
        {

            // Snapshot of the ids; each recursion step removes one, so the loop ends once the
            // queue is drained.
            Queue<Sooid> q = new Queue<Sooid>(ids);
            // Declared as null first so the lambda below can refer to itself; the recursion goes
            // through `loop()`.
            Action loop = null;
            loop = async () =>
            {
                // One check covers both an empty input and running out of ids after a run of
                // `NotFound` results.
                if (q.Count == 0)
                {
                    cb_result.Invoke(Status.NotFound);
                    return;
                }

                // Each step awaits one proxy call before deciding, so the requests go out strictly
                // one after another.
                Result<T> result = await cb(q.Dequeue());
                if (result.Status == Status.NotFound)
                {
                    loop();
                    return;
                } 

                cb_result.Invoke(result);
            };

            loop();
        }

        /// <summary>
        /// Returns the works of the first performer id whose lookup does not report `NotFound`,
        /// using `Looper` on the module thread. On success the works become context lites;
        /// otherwise the failing result is passed on. Either way the callback is posted to the
        /// caller's context.
        /// </summary>
        public void GetPerformerWorkLites(IEnumerable<Sooid> performerids,
                Context metacx,
                ResultCallback<IList<WorkLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(
                    performerids,
                    performerid => _proxy.GetPerformerWorks(
                        performerid.ToString(),
                        metacx.Collections
                    ),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            // The context builds or reuses the `WorkLite` objects that are handed
                            // back.
                            IList<WorkLite> worklites = metacx.GetOrCreateWorkLites(result.Value);
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<WorkLite>>(worklites)));
                            return;
                        }
                        else
                        {
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<WorkLite>>(result)));
                            return;
                        }
                    }
                );
            });
        }

        /// <summary>
        /// Same first-match lookup as `GetPerformerWorkLites`, using the performer's produced-by
        /// albums and returning `AlbumLite` objects from the context.
        /// </summary>
        public void GetPerformerProductionAlbumLites(IEnumerable<Sooid> performerids,
                Context metacx,
                ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(
                    performerids,
                    performerid => _proxy.GetPerformerProducedByAlbums(
                        performerid.ToString(),
                        metacx.Collections
                    ),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            IList<AlbumLite> albumlites = metacx.GetOrCreateAlbumLites(result.Value);
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(albumlites)));
                            return;
                        }
                        else
                        {
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(result)));
                            return;
                        }
                    }
                );
            });
        }

        /// <summary>
        /// Same first-match lookup as `GetPerformerWorkLites`, using the albums the performer
        /// appears on.
        /// </summary>
        public void GetPerformerAppearsOnAlbumLites(IEnumerable<Sooid> performerids,
                Context metacx,
                ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(
                    performerids,
                    performerid => _proxy.GetPerformerAppearsOnAlbums(
                        performerid.ToString(),
                        metacx.Collections
                    ),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            IList<AlbumLite> albumlites = metacx.GetOrCreateAlbumLites(result.Value);
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(albumlites)));
                            return;
                        }
                        else
                        {
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(result)));
                            return;
                        }
                    }
                );
            });
        }

        /// <summary>
        /// Same first-match lookup as `GetPerformerWorkLites`, using `GetPerformerNonMainAlbums`.
        /// </summary>
        public void GetPerformerOtherAlbumLites(IEnumerable<Sooid> performerids,
                Context metacx,
                ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(
                    performerids,
                    performerid => _proxy.GetPerformerNonMainAlbums(
                        performerid.ToString(),
                        metacx.Collections
                    ),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            IList<AlbumLite> albumlites = metacx.GetOrCreateAlbumLites(result.Value);
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(albumlites)));
                            return;
                        }
                        else
                        {
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(result)));
                            return;
                        }
                    }
                );
            });
        }

        /// <summary>
        /// Same first-match lookup as `GetPerformerWorkLites`, using `GetPerformerMainAlbums`.
        /// </summary>
        public void GetPerformerMainAlbumLites(IEnumerable<Sooid> performerids,
                Context metacx,
                ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(
                    performerids,
                    performerid => _proxy.GetPerformerMainAlbums(
                        performerid.ToString(),
                        metacx.Collections
                    ),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            IList<AlbumLite> albumlites = metacx.GetOrCreateAlbumLites(result.Value);
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(albumlites)));
                            return;
                        }
                        else
                        {
                            clientcx.Post(() => cb_result.Invoke(new Result<IList<AlbumLite>>(result)));
                            return;
                        }
                    }
                );
            });
        }

        /// <summary>
        /// Sends the numeric id, converted through `TinySooid`, to `TranslateWorks`, then converts
        /// the first returned work id back to a number the same way. Only the first work is used,
        /// even if the service returns more than one.
        /// </summary>
        public void TranslateWorkId(long id, Context metacx,
                ResultCallback<long?> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                var result = await _proxy.TranslateWorks(
                    new[] { TinySooid.Get(id).ToString() },
                    DependencyMode.Shallow,
                    metacx.Collections
                );
                // A successful reply with an empty works list takes the else branch, which hands
                // the proxy result to the `Result<long?>` constructor just as a failure would.
                if (result.IsSuccess && result.Value.works.Count > 0)
                {
                    clientcx.Post(() => cb_result.Invoke(
                                new Result<long?>(TinySooid.Get(new Sooid(result.Value.works[0].workId)))));
                    return;
                }
                else
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<long?>(result)));
                    return;
                }
            });
        }

        /// <summary>
        /// Same round trip as `TranslateWorkId`, using `TranslatePerformers` and the first returned
        /// performer id.
        /// </summary>
        public void TranslatePerformerId(long id, Context metacx,
                ResultCallback<long?> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                var result = await _proxy.TranslatePerformers(
                    new[] { TinySooid.Get(id).ToString() },
                    DependencyMode.Shallow,
                    metacx.Collections
                );
                if (result.IsSuccess && result.Value.performers.Count > 0)
                {
                    clientcx.Post(() => cb_result.Invoke(
                                new Result<long?>(TinySooid.Get(
                                        new Sooid(result.Value.performers[0].performerId)))));
                    return;
                }
                else
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<long?>(result)));
                    return;
                }
            });
        }

        /// <summary>
        /// Same round trip as `TranslateWorkId`, using `TranslateAlbums` with
        /// `TranslateMode.AlbumArt` and the caller's content preferences; only the first returned
        /// album id is used.
        /// </summary>
        public void TranslateAlbumId(long id, Context metacx, string contentPreferences,
                ResultCallback<long?> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                var result = await _proxy.TranslateAlbums(
                    new[] { TinySooid.Get(id).ToString() },
                    TranslateMode.AlbumArt, ExplicitContent.UserPreferenced, DependencyMode.Shallow,
                    loadAlbumLite: false, preferPreferredLibrary: false, translateAlbumName: true,
                    contentPreferences: contentPreferences,
                    collections: metacx.Collections
                );
                if (result.IsSuccess && result.Value.albums.Count > 0)
                {
                    clientcx.Post(() => cb_result.Invoke(
                                new Result<long?>(TinySooid.Get(
                                        new Sooid(result.Value.albums[0].albumId)))));
                    return;
                }
                else
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<long?>(result)));
                    return;
                }
            });
        }

        /// <summary>
        /// Fetches the tracks of one performance on the module thread and turns them into context
        /// lites. The outcome is posted to the caller's context.
        /// </summary>
        public void GetPerformanceTrackLites(
                Sooid performanceid,
                Context metacx,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                var result = await _proxy.GetPerformanceTracks(performanceid.ToString(), metacx.Collections);
                if (result.IsSuccess)
                {
                    IList<TrackLite> tracklites = metacx.GetOrCreateTrackLites(result.Value);
                    clientcx.Post(() => cb_result.Invoke(new Result<IList<TrackLite>>(tracklites)));
                    return;
                }
                else
                {
                    clientcx.Post(() => cb_result.Invoke(new Result<IList<TrackLite>>(result)));
                    return;
                }
            });
        }

        /// <summary>
        /// Fetches an album's tracks and converts them through the context. As with the other
        /// `Internal` methods, there is no thread hop: the callback runs wherever the await
        /// resumes.
        /// </summary>
        public async void GetAlbumTrackLitesInternal(
                Sooid albumid,
                Context metacx,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            metacx = metacx ?? GenericContext;

            var result = await _proxy.GetAlbumTracks(albumid.ToString(),
                metacx.Collections);
            if (result.IsSuccess)
            {
                IList<TrackLite> tracklites = metacx.GetOrCreateTrackLites(result.Value);
                cb_result.Invoke(new Result<IList<TrackLite>>(tracklites));
                return;
            }
            else
            {
                cb_result.Invoke(new Result<IList<TrackLite>>(result));
                return;
            }
        }

        /// <summary>
        /// Runs the internal album lookup on the module thread and posts its result to the caller's
        /// context.
        /// </summary>
        public void GetAlbumTrackLites(
                Sooid albumid,
                Context metacx,
                ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                GetAlbumTrackLitesInternal(albumid, metacx, result =>
                {
                    clientcx.Post(() => cb_result.Invoke(result));
                });
            });
        }

        /// <summary>
        /// Task form of `GetAlbumTrackLites`. It completes when the posted callback runs on the
        /// caller's context.
        /// </summary>
        public async Task<Result<IList<TrackLite>>> GetAlbumTrackLitesAsync(Sooid albumid, Context metacx)
        {
            var tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            GetAlbumTrackLites(albumid, metacx, res => tcs.SetResult(res));
            return await tcs.Task;
        }

        #endregion
    }
}
