/*
 * Fetches light track, performer, work and album objects from the metadata service proxy and turns
 * the replies into objects owned by a metadata context. Most public methods queue their work with
 * Post, where a client context is handed in. They await a proxy request there and send the outcome
 * back through that context's Post, so callbacks run on the caller's side. Single-item getters
 * call the list getters and turn an empty list into NotFound, and the Task-returning variants wrap
 * a callback in a TaskCompletionSource. Track-object translation splits ids into batches fetched
 * with limited concurrency, going through a translate cache in Optional mode and straight to the
 * service otherwise.
 */
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Runtime.CompilerServices;

using TranslateMode = Zalsabex.ServiceProxies.MetadataService2.TranslateMode;
using DependencyMode = Zalsabex.ServiceProxies.MetadataService2.DependencyMode;
using ExplicitContent = Zalsabex.ServiceProxies.MetadataService2.ExplicitContent;

namespace Zalsabex.Broker.Metadata
{
    public partial class Module : SharedObject<Module, MediaThread>, Api.Metadata
    {
        /// <summary>
        /// Calls the list variant with a one-element array and maps its reply: a failure is wrapped
        /// into a PerformerLite result, an empty list becomes NotFound, and otherwise the first
        /// element is returned. The callback runs wherever GetPerformerLites delivers, which is the
        /// client context.
        /// </summary>
        public void GetPerformerLite(Sooid performerid, Context metacx, ResultCallback<PerformerLite> cb_result)
        {
            GetPerformerLites(new[] { performerid }, metacx, result =>
            {
                if (!result.IsSuccess)
                {
                    cb_result(new Result<PerformerLite>(result));
                    return;
                }

                // The list is empty when the id was a broker performer, because those are filtered
                // out before the request, or when the service returned nothing for it.
                if (result.Value.Count == 0)
                {
                    cb_result(Status.NotFound);
                    return;
                }

                // Only index 0 is read, because exactly one id went into the request.
                cb_result(new Result<PerformerLite>(result.Value[0]));
            });
        }

        public void GetPerformerLites(IEnumerable<Sooid> performerids, Context metacx,
            ResultCallback<IList<PerformerLite>> cb_result)
        {
            // The lambda receives clientcx, the caller's context, which is later used to post the
            // callback back to the caller.
            Post(async clientcx =>
            {
                // A null context falls back to GenericContext. This reassigns the captured
                // parameter, so the lambdas below see the fallback.
                metacx = metacx ?? GenericContext;

                // Broker performer ids are filtered out, so GetPerformerLite on one of them
                // reports NotFound. The enumerable is read inside Post, so it must stay valid
                // until then.
                var request = _proxy.TranslatePerformers(
                    performerids.Where(x => x.Type != SooidType.BrokerPerformer)
                        .Select(x => x.ToString())
                        .ToList(),
                    dependency_mode: DependencyMode.Optional, collections: metacx.Collections);

                var result = await request;

                if (result.IsSuccess)
                {
                    // Results are turned into lite objects on this side before the hop, so the
                    // callback only receives objects that already exist in metacx.
                    var performerlites = metacx.GetOrCreatePerformerLites(result.Value);
                    // UNLOCKED RESULT!
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<IList<PerformerLite>>(performerlites));
                    });
                }
                else
                {
                    // The failure path is also posted back, so the caller always gets its callback
                    // through clientcx whatever the outcome.
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<IList<PerformerLite>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Turns the callback form into a Task. The callback completes the TaskCompletionSource
        /// with whatever result GetPerformerLites delivers, including failures, so a failure does
        /// not make the task throw.
        /// </summary>
        public async Task<Result<IList<PerformerLite>>> GetPerformerLitesAsync(
            IEnumerable<Sooid> performerids, Context metacx)
        {
            var tcs = new TaskCompletionSource<Result<IList<PerformerLite>>>();
            GetPerformerLites(performerids, metacx, res => tcs.SetResult(res));
            return await tcs.Task;
        }

        /// <summary>
        /// This is the track counterpart of GetPerformerLite, with the same mapping: failure passed
        /// through, empty list as NotFound, otherwise the first element. Broker track ids are
        /// dropped by the internal call and therefore report NotFound.
        /// </summary>
        public void GetTrackLite(Sooid trackid, Context metacx, string contentPreferences,
            ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
        {
            GetTrackLites(new[] { trackid }, metacx, contentPreferences, result =>
            {
                if (!result.IsSuccess)
                {
                    cb_result(new Result<TrackLite>(result));
                    return;
                }

                if (result.Value.Count == 0)
                {
                    cb_result(Status.NotFound);
                    return;
                }

                cb_result(new Result<TrackLite>(result.Value[0]));
            });
        }

        /// <summary>
        /// Forwards to the partitioned overload with TranslateMode.Optional.
        /// </summary>
        public async void GetTrackLitesInternalPartitioned(IEnumerable<Sooid> trackids, Context metacx,
            string contentPreferences,
            ResultCallback<IList<TrackLite>> cb_result) => GetTrackLitesInternalPartitioned(trackids, metacx, contentPreferences, TranslateMode.Optional, cb_result);

        /// <summary>
        /// Does not go through Post, so it runs on the calling thread and invokes cb_result
        /// directly. The ids are split with Partition(2000) and each chunk is requested through
        /// GetTrackLitesInternal one after another. The chunk results are concatenated in chunk
        /// order.
        /// </summary>
        public async void GetTrackLitesInternalPartitioned(IEnumerable<Sooid> trackids, Context metacx, string contentPreferences,
            TranslateMode mode, ResultCallback<IList<TrackLite>> cb_result)
        {
            metacx = metacx ?? GenericContext;

            var tracklites = new List<Zalsabex.Broker.Api.TrackLite>();
            // ToList reads the enumerable once before partitioning, so a lazy sequence is not
            // evaluated again per chunk.
            foreach (var c in trackids.ToList().Partition(2000))
            {
                var tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
                // The next chunk is not requested until this one's result is awaited, so only one
                // request is ever in flight.
                this.GetTrackLitesInternal(c, metacx, contentPreferences, mode, res => tcs.SetResult(res));

                var result = await tcs.Task;
                if (result.IsSuccess)
                {
                    tracklites.AddRange(result.Value);
                }
                else
                {
                    // The first failing chunk ends the whole call. Lite objects gathered from
                    // earlier chunks are discarded, and the caller sees only the failure.
                    cb_result(result);
                    Log.WriteWarning($"[metadata_module] failed to get track list with status: {result.Status}");
                    return;
                }
            }
            cb_result(new Result<IList<TrackLite>>(tracklites));
        }

        public async void GetTrackLitesInternal(IEnumerable<Sooid> trackids, Context metacx, string contentPreferences,
            ResultCallback<IList<TrackLite>> cb_result) => GetTrackLitesInternal(trackids, metacx, contentPreferences, TranslateMode.Optional, cb_result);

        /// <summary>
        /// Unlike GetTrackLites, this method does not Post. Whatever thread calls it also receives
        /// the callback, so GetTrackLites wraps it to move onto the module thread and back.
        /// </summary>
        public async void GetTrackLitesInternal(IEnumerable<Sooid> trackids, Context metacx, string contentPreferences,
            TranslateMode mode,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            metacx = metacx ?? GenericContext;

            // Broker track ids are dropped before the request. The result can therefore be
            // shorter than the input, and its positions do not line up with trackids.
            var request = _proxy.TranslateTracks(trackids.Where(x => x.Type != SooidType.BrokerTrack).Select(x => x.ToString()).ToList(), mode,
                ExplicitContent.Prefer, DependencyMode.Optional, false, false, true,
                content_preferences: contentPreferences,
                collections: metacx.Collections);

            var result = await request;
            if (result.IsSuccess)
            {
                // Successful service results become lite objects held by metacx, and the list is
                // passed on as is.
                var tracklites = metacx.GetOrCreateTrackLites(result.Value, null);
                cb_result(new Result<IList<TrackLite>>(tracklites));
            }
            else
            {
                cb_result(new Result<IList<TrackLite>>(result));
            }
        }

        /// <summary>
        /// Public entry point that runs with a concurrency of 1, no cancellation and no completion
        /// timing callback. perfBatch, when given, still gets per-batch timings.
        /// </summary>
        public void GetTranslatedTrackObjects(IEnumerable<Sooid> trackids, Context metacx, string contentPreferences,
            TranslateMode mode,
            ResultCallback<IList<ServiceProxies.MetadataService2.Track>> cb_result,
            Action<double, double> perfBatch = null)
        {
            this.GetTranslatedTrackObjectsInternal(trackids, metacx, contentPreferences, mode, cb_result, 1, default(CancellationToken), perfBatch, null);
        }

        /// <summary>
        /// Same path as the public method, but allows up to 4 batch requests in flight. It also
        /// honours ctok and reports total time and track count through perfComplete.
        /// </summary>
        internal void GetTranslatedTrackObjectsForPlaylistImprover(
            IEnumerable<Sooid> trackids,
            Context metacx,
            string contentPreferences,
            TranslateMode mode,
            CancellationToken ctok,
            ResultCallback<IList<ServiceProxies.MetadataService2.Track>> cb_result,
            Action<double, double> perfBatch,
            Action<double, int> perfComplete)
        {
            this.GetTranslatedTrackObjectsInternal(trackids, metacx, contentPreferences, mode, cb_result, 4, ctok, perfBatch, perfComplete);
        }

        /// <summary>
        /// Builds the request id strings and defines one fetch function that both the cached and
        /// uncached paths use for full loads. It chooses the path by mode, posts the result back to
        /// the client, and then reports total timing.
        /// </summary>
        private void GetTranslatedTrackObjectsInternal(IEnumerable<Sooid> trackids, Context metacx, string contentPreferences,
            TranslateMode mode, ResultCallback<IList<ServiceProxies.MetadataService2.Track>> cb_result,
            int maxConcurrency, CancellationToken ctok,
            Action<double, double> perfBatch, Action<double, int> perfComplete)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                // The stopwatch covers the whole translation, including cache work and every
                // batch.
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                // Broker tracks are removed and the rest are turned into strings once, here,
                // before any batching.
                var requestids = trackids
                    .Where(x => x.Type != SooidType.BrokerTrack)
                    .Select(x => x.ToString())
                    .ToList();

                // fetch receives a list of id batches and a visit callback. Each successful batch
                // is passed to visit with its index, so callers can store results by position even
                // when batches finish out of order.
                TranslateCache.FetchFn fetch = async (parts, visit) =>
                {
                    // The semaphore starts with maxConcurrency free slots, which limits how many
                    // TranslateTracks calls run at once. With 1, batches run strictly one at a
                    // time. The using block disposes it only after WhenAll, once every Release has
                    // happened.
                    using (var gate = new SemaphoreSlim(maxConcurrency))
                    {
                        // Select creates one task per batch, and ToList forces them all to start
                        // at once. Each task then waits for a semaphore slot before calling the
                        // service.
                        var batches = parts.Select(async (part, index) =>
                        {
                            // WaitAsync is given no token, so ctok only reaches the proxy call
                            // itself.
                            await gate.WaitAsync();
                            try
                            {
                                var batchsw = System.Diagnostics.Stopwatch.StartNew();
                                var res = await _proxy.TranslateTracks(part, mode, ExplicitContent.Prefer,
                                    DependencyMode.Optional, false, false, true, contentPreferences, null,
                                    metacx.Collections, null, null, null, ctok);
                                if (res.IsSuccess)
                                {
                                    // visit runs only for successful batches, before the timing
                                    // callback, and receives the batch's index within parts.
                                    visit(index, res.Value, null);
                                    perfBatch?.Invoke(batchsw.Elapsed.TotalMilliseconds, res.Value.tracks.Count());
                                }
                                // The cast to the base Result lets WhenAll produce one array type
                                // for all batches.
                                return (Result)res;
                            }
                            finally
                            {
                                // The slot is released in finally, so a throwing or cancelled
                                // request does not block the batches still waiting.
                                gate.Release();
                            }
                        }).ToList();

                        var results = await Task.WhenAll(batches);
                        // Returns the first failure in batch order, not in completion order, or
                        // else a Result<int> holding the batch count. With three batches where the
                        // second fails, that failure is returned; if all succeed, the value is 3.
                        return results.FirstOrDefault(r => !r.IsSuccess) ?? new Result<int>(results.Length);
                    }
                };

                // Only Optional mode goes through the translate cache; every other mode fetches
                // everything directly.
                var result = mode == TranslateMode.Optional
                    ? await this.TranslateTrackObjectsCached(requestids, metacx, metacx.Collections,
                        contentPreferences, mode, fetch, ctok)
                    : await this.TranslateTrackObjectsUncached(requestids, metacx, fetch);

                // The count is taken here because result is handed to the client callback just
                // below.
                var trackcount = result.IsSuccess ? result.Value.Count : 0;
                // UNLOCKED RESULT!
                clientcx.Post(() =>
                {
                    cb_result(result);
                });
                // Runs on this side right after the result is posted, so the time is measured up
                // to the post.
                perfComplete?.Invoke(sw.Elapsed.TotalMilliseconds, trackcount);
            });
        }

        /// <summary>
        /// Splits the ids into parts of 1000 and lets fetch fill one array slot per part by index.
        /// Joining the slots in array order then restores the request order, even with 4 batches
        /// completing out of order.
        /// </summary>
        private async Task<Result<IList<ServiceProxies.MetadataService2.Track>>> TranslateTrackObjectsUncached(
            List<string> requestids, Context metacx, TranslateCache.FetchFn fetch)
        {
            var parts = requestids.Partition(1000).Select(part => part.ToList()).ToList();
            var batches = new List<ServiceProxies.MetadataService2.Track>[parts.Count];

            var status = await fetch(parts, (index, container, _) =>
            {
                // The dependencies in each reply go into metacx before the batch's tracks are
                // stored.
                metacx.InflateDependencies(container.deps);
                batches[index] = container.tracks.ToList();
            });
            // Any failed batch discards all batches, including those that succeeded.
            if (!status.IsSuccess) return new Result<IList<ServiceProxies.MetadataService2.Track>>(status);

            var result = new List<ServiceProxies.MetadataService2.Track>();
            // Reached only when fetch reported success, which with the fetch above means every
            // batch succeeded and every slot was filled by visit.
            foreach (var r in batches) result.AddRange(r);
            return new Result<IList<ServiceProxies.MetadataService2.Track>>(result);
        }

        /// <summary>
        /// Hands the translate cache several things. The scope is built from mode, content
        /// preferences and collections. There is a conditional request that passes ifNoneMatch to
        /// TranslateTracksConditional, and the shared fetch for full loads. A lookup reads stored
        /// tracks from _metadb, and a store step fills metacx and _metadb from returned containers.
        /// It also passes the batch size 1000 and the verify fraction.
        /// </summary>
        private Task<Result<IList<ServiceProxies.MetadataService2.Track>>> TranslateTrackObjectsCached(
            List<string> requestids, Context metacx, IList<string> collections,
            string contentPreferences, TranslateMode mode,
            TranslateCache.FetchFn fetch,
            CancellationToken ctok)
        {
            // The value read is divided by 100 before being passed on, so a reading of 1.0 gives
            // the cache 0.01.
            var verifyPercent = _bit_translate_cache_verify_percent.GetDouble(
                1.0, 0.0, 100.0) / 100.0;

            return _translatecache.TranslateAsync(
                TranslateScope.Create(mode, contentPreferences, collections),
                requestids,
                (ids, ifNoneMatch) => _proxy.TranslateTracksConditional(
                    ids, ifNoneMatch, mode, ServiceProxies.MetadataService2.ExplicitContent.Prefer,
                    ServiceProxies.MetadataService2.DependencyMode.Optional, false, false, true,
                    contentPreferences, null, collections, null, null, null, ctok),
                fetch,
                tid =>
                {
                    // Returns the Track stored in _metadb for this id, or null when TryGetValue
                    // finds nothing.
                    return _metadb.TryGetValue(new Sooid(tid), out _, out ServiceProxies.MetadataService2.Track obj, out _) ? obj : null;
                },
                container =>
                {
                    // As in the uncached path, dependencies are inflated before the tracks are
                    // put, and each track is stored in _metadb under metacx.
                    metacx.InflateDependencies(container.deps);
                    foreach (var track in container.tracks)
                    {
                        _metadb.Put(metacx, track);
                    }
                },
                1000,
                verifyPercent,
                null);
        }

        /// <summary>
        /// Queues the internal call with Post and posts its result back through clientcx. A null
        /// metacx is replaced with GenericContext inside GetTrackLitesInternal.
        /// </summary>
        public void GetTrackLites(IEnumerable<Sooid> trackids, Context metacx, string contentPreferences,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                GetTrackLitesInternal(trackids, metacx, contentPreferences, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Task wrapper over GetTrackLites. The task completes with the delivered result,
        /// successful or not, and does not throw on a failure status.
        /// </summary>
        public async Task<Result<IList<TrackLite>>> GetTrackLitesAsync(
            IEnumerable<Sooid> trackids, Context metacx, string contentPreferences)
        {
            var tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            GetTrackLites(trackids, metacx, contentPreferences, res => tcs.SetResult(res));
            return await tcs.Task;
        }

        /// <summary>
        /// Calls cb for each id in turn until one yields a result other than NotFound.
        /// </summary>
        private static void Looper<T>(IEnumerable<Sooid> ids, Func<Sooid, Task<Result<T>>> cb, ResultCallback<T> cb_result)
        {
            // The ids are copied into a queue up front, so the enumerable is read once and each id
            // is tried at most once.
            Queue<Sooid> q = new Queue<Sooid>(ids);
            // loop is declared before it is assigned, so the lambda can call itself.
            Action loop = null;
            loop = async () =>
            {
                if (q.Count == 0)
                {
                    // Reached when the input is empty or every id came back NotFound. With ids a
                    // and b, if a is NotFound and b succeeds, b's result is delivered; if both are
                    // NotFound, this NotFound is.
                    cb_result(Status.NotFound);
                    return;
                }
                var d = await cb(q.Dequeue());
                // Only NotFound moves on to the next id. Any other failure stops the search and is
                // delivered as it is.
                if (d.Status == Status.NotFound)
                {
                    loop();
                }
                else
                {
                    cb_result(d);
                }
            };
            loop();
        }

        /// <summary>
        /// Asks the service for each performer's works in turn until one reply is not NotFound,
        /// then posts the outcome back through clientcx.
        /// </summary>
        public void GetPerformerWorkLites(IEnumerable<Sooid> performerids, Context metacx,
            ResultCallback<IList<WorkLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(performerids, performerid => _proxy.GetPerformerWorks(performerid.ToString(), metacx.Collections),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            // The works in a successful reply become lite objects in metacx before
                            // the hop to the client.
                            var workslites = metacx.GetOrCreateWorkLites(result.Value, null);
                            // UNLOCKED RESULT!
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<WorkLite>>(workslites));
                            });
                        }
                        else
                        {
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<WorkLite>>(result));
                            });
                        }
                    });
            });
        }

        /// <summary>
        /// Same search-in-order pattern as GetPerformerWorkLites, but for albums from
        /// GetPerformerProducedByAlbums.
        /// </summary>
        public void GetPerformerProductionAlbumLites(IEnumerable<Sooid> performerids, Context metacx,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(performerids,
                    performerid => _proxy.GetPerformerProducedByAlbums(performerid.ToString(), metacx.Collections),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            // Albums from the first reply that is not NotFound become lite objects
                            // in metacx.
                            var albumlites = metacx.GetOrCreateAlbumLites(result.Value, null);
                            // UNLOCKED RESULT!
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(albumlites));
                            });
                        }
                        else
                        {
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(result));
                            });
                        }
                    });
            });
        }

        /// <summary>
        /// Same pattern, using GetPerformerAppearsOnAlbums for each performer id.
        /// </summary>
        public void GetPerformerAppearsOnAlbumLites(IEnumerable<Sooid> performerids, Context metacx,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;
                Looper(performerids,
                    performerid => _proxy.GetPerformerAppearsOnAlbums(performerid.ToString(), metacx.Collections),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var albumlites = metacx.GetOrCreateAlbumLites(result.Value, null);
                            // UNLOCKED RESULT!
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(albumlites));
                            });
                        }
                        else
                        {
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(result));
                            });
                        }
                    });
            });
        }

        /// <summary>
        /// Same pattern, using GetPerformerNonMainAlbums for each performer id.
        /// </summary>
        public void GetPerformerOtherAlbumLites(IEnumerable<Sooid> performerids, Context metacx,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(performerids,
                    performerid => _proxy.GetPerformerNonMainAlbums(performerid.ToString(), metacx.Collections),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var albumlites = metacx.GetOrCreateAlbumLites(result.Value, null);
                            // UNLOCKED RESULT!
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(albumlites));
                            });
                        }
                        else
                        {
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(result));
                            });
                        }
                    });
            });
        }

        /// <summary>
        /// Same pattern, using GetPerformerMainAlbums for each performer id.
        /// </summary>
        public void GetPerformerMainAlbumLites(IEnumerable<Sooid> performerids, Context metacx,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                metacx = metacx ?? GenericContext;

                Looper(performerids,
                    performerid => _proxy.GetPerformerMainAlbums(performerid.ToString(), metacx.Collections),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var albumlites = metacx.GetOrCreateAlbumLites(result.Value, null);
                            // UNLOCKED RESULT!
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(albumlites));
                            });
                        }
                        else
                        {
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<IList<AlbumLite>>(result));
                            });
                        }
                    });
            });
        }

        /// <summary>
        /// Turns the numeric id into a string id through TinySooid, asks the service to translate
        /// it, and reports the first returned work's id as a long.
        /// </summary>
        public void TranslateWorkId(long id, Context metacx, ResultCallback<long?> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                var request = _proxy.TranslateWorks( new List<string>() { TinySooid.Get(id).ToString() },
                    dependency_mode: DependencyMode.Optional, collections: metacx.Collections);

                var result = await request;
                // A value is produced only when the call succeeded and returned at least one work.
                // If several come back, only index 0 is used.
                if (result.IsSuccess && result.Value.works.Count > 0)
                {
                    // UNLOCKED RESULT!
                    clientcx.Post(() =>
                    {
                        // The returned workId string goes through Sooid and TinySooid and is then
                        // cast to long, the reverse of the conversion used to build the request.
                        cb_result(new Result<long?>((long)TinySooid.Get( new Sooid(result.Value.works[0].workId))));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<long?>(result));
                    });
                }
            });
        }
    }
}
