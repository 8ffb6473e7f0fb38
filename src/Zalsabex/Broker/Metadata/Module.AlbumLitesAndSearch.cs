/*
 * Bridges the broker's callback-style metadata API to the remote metadata and search proxies. Each
 * public lookup goes through Post, whose lambda receives a client context. There it replaces a
 * null Context with GenericContext, awaits a `_proxy` call, and turns the answer into lite objects
 * through the context's GetOrCreate helpers. The result, or the failed proxy result, is then
 * posted back onto that client context, so callbacks run there. Overloads taking long ids convert
 * them with TinySooid.Get and forward to the Sooid-based versions. The search methods call
 * `_searchproxy` directly, defaulting a missing count to 50, and may log the serialised request
 * first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Base;
using LevelDb;
using MessagePack;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex.FileSystem;
using CalriRio;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.SearchService;
using Zalsabex;
using Album = Zalsabex.Broker.Api.Album;
using Performer = Zalsabex.Broker.Api.Performer;
using Work = Zalsabex.Broker.Api.Work;

namespace Zalsabex.Broker.Metadata
{
    public partial class Module : SharedObject<Module, MediaThread>, Api.Metadata
    {
        /// <summary>
        /// Translates one performer id and reports the first translated performer's id, converted
        /// back to a long through TinySooid. If the call fails or comes back with no performers,
        /// the callback instead gets a result built from the proxy result.
        /// </summary>
        public void TranslatePerformerId(long id, Context metacx, ResultCallback<long?> cb_result)
        {
            Post(async clientcx =>
            {
                // Falls back to GenericContext so that metacx.Collections can be read for the
                // proxy call below.
                metacx = metacx ?? GenericContext;

                // Only one id is sent, so only the first element of the answer is ever read.
                var result = await _proxy.TranslatePerformers(
                    new string[] { TinySooid.Get(id).ToString() },
                    DependencyMode.WithTransientDependencies,
                    metacx.Collections);

                // Both checks are needed: indexing performers[0] on an empty list would throw
                // instead of reaching the callback.
                if (result.IsSuccess && result.Value.performers.Count > 0)
                {
                    // The callback is posted onto clientcx rather than called here, so it runs on
                    // the caller's context and not inside the awaited proxy continuation.
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<long?>(TinySooid.Get(new Sooid(result.Value.performers[0].performerId))));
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

        /// <summary>
        /// Translates one album id with TranslatePublisher mode, explicit content preferred, full
        /// filtering on, and no rights or free-only filtering. It reports the first translated
        /// album's id as a long, or a result built from the proxy result when the call fails or
        /// returns no albums.
        /// </summary>
        public void TranslateAlbumId(long id, Context metacx, string contentPreferences, ResultCallback<long?> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                var result = await _proxy.TranslateAlbums(
                    new string[] { TinySooid.Get(id).ToString() },
                    TranslateMode.TranslatePublisher,
                    ExplicitContent.Prefer,
                    DependencyMode.WithTransientDependencies,
                    rightsfilter: false,
                    freeonly: false,
                    fullfilter: true,
                    contentPreferences,
                    languages: null,
                    collections: metacx.Collections);

                // Guards the albums[0] read below against an empty answer.
                if (result.IsSuccess && result.Value.albums.Count > 0)
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<long?>(TinySooid.Get(new Sooid(result.Value.albums[0].albumId))));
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

        /// <summary>
        /// Fetches the tracks of one performance and maps them into TrackLite objects through the
        /// context. The list, or the failed result, is posted back to the caller's context.
        /// </summary>
        public void GetPerformanceTrackLites(
            Sooid performanceid,
            Context metacx,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                // The Sooid is sent in its string form, as every proxy call in this file expects.
                var result = await _proxy.GetPerformanceTracks(performanceid.ToString(), metacx.Collections);

                if (result.IsSuccess)
                {
                    var tracklites = metacx.GetOrCreateTrackLites(result.Value);

                    clientcx.Post(() =>
                    {
                        cb_result(new Result<IList<TrackLite>>(tracklites));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<IList<TrackLite>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Unlike the public lookups, this runs without Post and calls cb_result directly after the
        /// await, on whatever context the await resumes on. Callers that need the callback on their
        /// own context must wrap it, as GetAlbumTrackLites does. Being async void, it returns to
        /// its caller before the proxy answers.
        /// </summary>
        public async void GetAlbumTrackLitesInternal(
            Sooid albumid,
            Context metacx,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            metacx = metacx ?? GenericContext;

            var result = await _proxy.GetAlbumTracks(albumid.ToString(), metacx.Collections);

            if (result.IsSuccess)
            {
                // Successful track lists are mapped into TrackLites through the same context whose
                // collections scoped the request.
                var tracklites = metacx.GetOrCreateTrackLites(result.Value);

                cb_result(new Result<IList<TrackLite>>(tracklites));
            }
            else
            {
                cb_result(new Result<IList<TrackLite>>(result));
            }
        }

        /// <summary>
        /// Runs the internal album-track lookup from inside Post, then re-posts its result onto
        /// clientcx. The caller therefore gets the callback on its own context even though the
        /// internal method invokes it directly.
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
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Adapts the callback form to a Task. The TaskCompletionSource is completed by the
        /// callback once it has been posted back, so awaiting the task waits for that round trip.
        /// The callback is reached once per call, so SetResult is called once.
        /// </summary>
        public async Task<Result<IList<TrackLite>>> GetAlbumTrackLitesAsync(Sooid albumid, Context metacx)
        {
            TaskCompletionSource<Result<IList<TrackLite>>> tcs = new ();
            GetAlbumTrackLites(albumid, metacx, res => tcs.SetResult(res));
            return await tcs.Task;
        }

        /// <summary>
        /// Fetches a performer's top tracks and keeps the first count of them. With count 3 and ten
        /// tracks returned, three TrackLites are reported. A count of 0 or less yields an empty
        /// list, and a count above the list size returns the whole list.
        /// </summary>
        public void GetPerformerTopTrackLites(
            long performerid,
            int count,
            Context metacx,
            ResultCallback<DataList<TrackLite>> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                // The long performer id is converted to a Sooid string before the call.
                var result = await _proxy.GetPerformerTopTracks(TinySooid.Get(performerid).ToString(), metacx.Collections);

                if (result.IsSuccess)
                {
                    // The top-tracks proxy call is given no count, so count is applied here to
                    // the list the service returns.
                    var tracklites = metacx.GetOrCreateTrackLites(result.Value).Take(count).ToList().ToDataList();

                    clientcx.Post(() =>
                    {
                        cb_result(new Result<DataList<TrackLite>>(tracklites));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<DataList<TrackLite>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Looks up albums equivalent to the given ids with TranslateMode.TranslateNothing. Ids
        /// whose Type is 47 are dropped before the request, so the returned list need not line up
        /// one-to-one with the input. If every id is dropped, an empty id list is sent.
        /// </summary>
        public void GetEquivalentAlbumLites(
            IEnumerable<Sooid> albumids,
            Context metacx,
            string contentPreferences,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                // ToList runs the filter and projection once, here, before the ids are passed to
                // the proxy.
                var result = await _proxy.TranslateAlbums(
                    albumids.Where(x => x.Type != 47).Select(x => x.ToString()).ToList(),
                    TranslateMode.TranslateNothing,
                    ExplicitContent.Prefer,
                    DependencyMode.WithTransientDependencies,
                    rightsfilter: false,
                    freeonly: false,
                    fullfilter: true,
                    contentPreferences,
                    languages: null,
                    collections: metacx.Collections);

                if (result.IsSuccess)
                {
                    // Whatever the service returns is mapped through the context; the callback
                    // gets that list, not one indexed by the input ids.
                    var albumlites = metacx.GetOrCreateAlbumLites(result.Value);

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
        }

        /// <summary>
        /// Always true, since GetStreamingWorkLites below is served by the ordinary work lookup.
        /// </summary>
        public bool SupportsGetStreamingWorkLites { get { return true; } }

        /// <summary>
        /// Takes long ids and goes through the long overload of GetWorkLites, which converts them
        /// with TinySooid.Get.
        /// </summary>
        public void GetStreamingWorkLites(
            IEnumerable<long> workids,
            ResultCallback<IList<WorkLite>> cb_result)
        {
            // Streaming-only works are translated by the service like any other work, in the
            // generic context; the callback runs on the caller's context.
            GetWorkLites(workids, GenericContext, cb_result);
        }

        public void PerformerWorkQuery(
            Context metacx,
            long performerid,
            IList<long> sourceids,
            Sooid profileid,
            GetWorksMode mode,
            PerformerWorkQueryCriteria criteria,
            ResultCallback<Api.Query<WorkLite>> cb_result)
        {
            // The performer's works, wrapped in a live query for the profile; see
            // GetPerformerWorkLites.
            GetPerformerWorkLites(metacx, performerid, sourceids, profileid, mode, criteria, cb_result);
        }

        public void PerformerAlbumQuery(
            Context metacx,
            long performerid,
            IList<long> sourceids,
            Sooid profileid,
            GetAlbumsMode mode,
            PerformerAlbumQueryCriteria criteria,
            ResultCallback<Api.Query<AlbumLite>> cb_result)
        {
            // The performer's albums of the given mode, wrapped in a live query for the profile;
            // see GetPerformerAlbumLites.
            GetPerformerAlbumLites(metacx, performerid, sourceids, profileid, mode, criteria, cb_result);
        }

        /// <summary>
        /// This and the single-id overloads that follow only convert the long id with
        /// TinySooid.Get. Threading, context defaulting and error handling are those of the Sooid
        /// overload of the same name.
        /// </summary>
        public void GetAlbum(
            long albumid,
            GetAlbumMode mode,
            Context metacx,
            ResultCallback<Album> cb_result)
        {
            GetAlbum(TinySooid.Get(albumid), mode, metacx, cb_result);
        }

        public void GetPerformer(
            long performerid,
            GetPerformerMode mode,
            Context metacx,
            ResultCallback<Performer> cb_result)
        {
            GetPerformer(TinySooid.Get(performerid), mode, metacx, cb_result);
        }

        public void GetWork(
            long workid,
            GetWorkMode mode,
            Context metacx,
            ResultCallback<Work> cb_result)
        {
            GetWork(TinySooid.Get(workid), mode, metacx, cb_result);
        }

        public void GetAlbumLite(
            long albumid,
            Context metacx,
            string contentPreferences,
            ResultCallback<AlbumLite> cb_result)
        {
            GetAlbumLite(TinySooid.Get(albumid), metacx, contentPreferences, cb_result);
        }

        public void GetTrackLite(
            long trackid,
            Context metacx,
            string contentPreferences,
            ResultCallback<TrackLite> cb_result)
        {
            GetTrackLite(TinySooid.Get(trackid), metacx, contentPreferences, cb_result);
        }

        public void GetPerformerLite(
            long performerid,
            Context metacx,
            ResultCallback<PerformerLite> cb_result)
        {
            GetPerformerLite(TinySooid.Get(performerid), metacx, cb_result);
        }

        public void GetWorkLite(
            long workid,
            Context metacx,
            ResultCallback<WorkLite> cb_result)
        {
            GetWorkLite(TinySooid.Get(workid), metacx, cb_result);
        }

        /// <summary>
        /// The batch overloads convert ids lazily: the Select is only enumerated when the Sooid
        /// overload reads the sequence, so any conversion happens there.
        /// </summary>
        public void GetAlbumLites(
            IEnumerable<long> albumids,
            Context metacx,
            string contentPreferences,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            GetAlbumLites(
                albumids.Select(x => TinySooid.Get(x)),
                metacx,
                contentPreferences,
                cb_result);
        }

        public void GetEquivalentAlbumLites(IEnumerable<long> albumids, Context metacx, string contentPreferences, ResultCallback<IList<AlbumLite>> cb_result)
        {
            GetEquivalentAlbumLites(
                albumids.Select(x => TinySooid.Get(x)),
                metacx,
                contentPreferences,
                cb_result);
        }

        public void GetTrackLites(IEnumerable<long> trackids, Context metacx, string contentPreferences, ResultCallback<IList<TrackLite>> cb_result)
        {
            GetTrackLites(
                trackids.Select(x => TinySooid.Get(x)),
                metacx,
                contentPreferences,
                cb_result);
        }

        public void GetPerformerLites(
            IEnumerable<long> performerids,
            Context metacx,
            ResultCallback<IList<PerformerLite>> cb_result)
        {
            GetPerformerLites(
                performerids.Select(x => TinySooid.Get(x)),
                metacx,
                cb_result);
        }

        public void GetWorkLites(
            IEnumerable<long> workids,
            Context metacx,
            ResultCallback<IList<WorkLite>> cb_result)
        {
            GetWorkLites(
                workids.Select(x => TinySooid.Get(x)),
                metacx,
                cb_result);
        }

        /// <summary>
        /// Here the whole id sequence goes to TinySooid.Get in one call, rather than being
        /// converted per element with Select.
        /// </summary>
        public void GetPerformerMainAlbumLites(
            IEnumerable<long> performerids,
            Context metacx,
            ResultCallback<IList<AlbumLite>> cb_result)
        {
            GetPerformerMainAlbumLites(
                TinySooid.Get(performerids),
                metacx,
                cb_result);
        }

        public void GetAlbumTrackLites(
            long albumid,
            Context metacx,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            GetAlbumTrackLites(
                TinySooid.Get(albumid),
                metacx,
                cb_result);
        }

        public void GetPerformanceTrackLites(
            long performanceid,
            Context metacx,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            GetPerformanceTrackLites(
                TinySooid.Get(performanceid),
                metacx,
                cb_result);
        }

        /// <summary>
        /// Converts the performer ids as a sequence with TinySooid.Get, as
        /// GetPerformerMainAlbumLites does.
        /// </summary>
        public void GetPerformerWorkLites(
            IEnumerable<long> performerids,
            Context metacx,
            ResultCallback<IList<WorkLite>> cb_result)
        {
            GetPerformerWorkLites(
                TinySooid.Get(performerids),
                metacx,
                cb_result);
        }

        /// <summary>
        /// Internal long-id entry point; the converted ids go to the Sooid-based
        /// GetTrackLitesInternal, which keeps that method's callback behaviour.
        /// </summary>
        internal void GetTrackLitesInternal(IEnumerable<long> trackids, Context metacx, string contentPreferences, ResultCallback<IList<TrackLite>> cb_result)
        {
            GetTrackLitesInternal(trackids.Select(x => TinySooid.Get(x)), metacx, contentPreferences, cb_result);
        }

        /// <summary>
        /// Same partitioned lookup as the overload below, with TranslateMode.TranslatePerformance
        /// fixed as the mode.
        /// </summary>
        internal void GetTrackLitesInternalPartitioned(
            IEnumerable<long> trackids,
            Context metacx,
            string contentPreferences,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            GetTrackLitesInternalPartitioned(
                trackids.Select(x => TinySooid.Get(x)),
                metacx,
                contentPreferences,
                TranslateMode.TranslatePerformance,
                cb_result);
        }

        /// <summary>
        /// Lets the caller choose the TranslateMode; only the ids are converted before forwarding.
        /// </summary>
        internal void GetTrackLitesInternalPartitioned(
            IEnumerable<long> trackids,
            Context metacx,
            string contentPreferences,
            TranslateMode mode,
            ResultCallback<IList<TrackLite>> cb_result)
        {
            GetTrackLitesInternalPartitioned(
                trackids.Select(x => TinySooid.Get(x)),
                metacx,
                contentPreferences,
                mode,
                cb_result);
        }

        /// <summary>
        /// Long-id form of GetAlbumTrackLitesInternal, so its callback is likewise invoked without
        /// posting to a client context.
        /// </summary>
        internal void GetAlbumTrackLitesInternal(long albumid, Context metacx, ResultCallback<IList<TrackLite>> cb_result)
        {
            GetAlbumTrackLitesInternal(TinySooid.Get(albumid), metacx, cb_result);
        }

        /// <summary>
        /// Callback form of the unified search. It awaits the Task overload inside Post with a
        /// default, never-cancelled token, then posts the result to clientcx. Unlike the lookups
        /// above, it does not substitute GenericContext for a null context.
        /// </summary>
        internal void UnifiedSearch(Context metacx, string terms, int? count, string contentPreferences, ResultCallback<MetadataSearchResults> cb_result)
        {
            Post(async clientcx =>
            {
                var cont = await UnifiedSearch(metacx, terms, count, contentPreferences, default(CancellationToken));

                clientcx.Post(() =>
                {
                    cb_result(cont);
                });
            });
        }

        /// <summary>
        /// Runs the search with a default of 50 results: a null count sends 50, a count of 10 sends
        /// 10. A failed search is returned as a failure without further work. On success, the
        /// result comes from FetchSearchResultMetadata.
        /// </summary>
        internal async Task<Result<MetadataSearchResults>> UnifiedSearch(Context metacx, string terms, int? count, string contentPreferences, CancellationToken ctok)
        {

            var result = await _searchproxy.Search(terms, count: count ?? 50, metacx.Collections, contentPreferences, ctok);
            if (!result.IsSuccess)
                return new Result<MetadataSearchResults>(result);

            return FetchSearchResultMetadata(metacx, result);
        }

        /// <summary>
        /// Forwards a Search3 request to the search proxy and returns its result unchanged. If the
        /// "zalsabex.broker.search.requestlog" bit reads true, with false as the fallback, it first
        /// writes the request to the debug log. The same defaulted count of 50 is used for both the
        /// log and the call.
        /// </summary>
        internal async Task<Result<ApiSearchResponse>> Search3(ApiSearch3Request librarySearchResults, Context metacx, string terms, int? count, string contentPreferences, CancellationToken ctok)
        {
            if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.search.requestlog").GetBool(false))
            {
                TraceRequest(terms, count ?? 50, metacx.Collections, contentPreferences, librarySearchResults, nameof(Module.Search3));
            }

            var result = await _searchproxy.Search3(terms, count: count ?? 50, metacx.Collections, contentPreferences, librarySearchResults, ctok);
            return result;
        }

        /// <summary>
        /// Serialises the request parameters through MessagePack into JSON and writes them to the
        /// debug log under the given request name. Collections is copied into a list, or left null
        /// when null. RequestId is a fresh Guid made only for this log entry; none of the proxy
        /// calls here receive it.
        /// </summary>
        private void TraceRequest(string terms, int count, IList<string> collections, string contentPreferences, object apiSearchRequest, string requestName)
        {
            string content = MessagePackSerializer.SerializeToJson(new Search2RequestBrokerParam()
            {
                Query = terms,
                Count = count,
                Collections = collections != null ? collections.ToList() : null,
                Version = 1,
                ContentPreferences = contentPreferences,
                RequestBody = apiSearchRequest,
                RequestId = Guid.NewGuid()
            });

            Base.Log.WriteDebug($"[search-proxy] {requestName} request content: \n" + content);
        }

        /// <summary>
        /// Same flow as Search3 for the instant-search endpoint: optional request logging under the
        /// same bit, then the proxy result returned as is.
        /// </summary>
        internal async Task<Result<ApiInstantSearchResponse>> InstantSearch3(ApiSearch3Request librarySearchResults, Context metacx, string terms, int? count, string contentPreferences, CancellationToken ctok)
        {
            if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.search.requestlog").GetBool(false))
            {
                TraceRequest(terms, count ?? 50, metacx.Collections, contentPreferences, librarySearchResults, nameof(Module.InstantSearch3));
            }

            var result = await _searchproxy.InstantSearch3(terms, count: count ?? 50, metacx.Collections, contentPreferences, librarySearchResults, ctok);
            return result;
        }

        /// <summary>
        /// Unlike Search3, the voice-search request is logged at debug level on every call, with no
        /// bit check. The result count comes from voiceSearchParameters.ResultCount, with no
        /// default of 50. On success the response is also serialised and logged at trace level. A
        /// failed response is returned without being logged.
        /// </summary>
        internal async Task<Result<ApiInstantSearchResponse>> VoiceSearch(ApiVoiceSearchRequest apiVoiceSearchRequest, Context metacx, VoiceSearchParameters voiceSearchParameters, string contentPreferences, CancellationToken ctok)
        {
            string content = MessagePackSerializer.SerializeToJson(
                new
                {
                    Collections = metacx.Collections,
                    ContentPreferences = contentPreferences,
                    apiSearchRequest = apiVoiceSearchRequest,
                    RequestId = Guid.NewGuid()
                });

            Base.Log.WriteDebug($"[search-proxy-voice-search] request content: \n" + content);

            var voiceSearchResponse = await _searchproxy.VoiceSearch(apiVoiceSearchRequest, voiceSearchParameters.ResultCount, metacx.Collections, contentPreferences, ctok);

            if (voiceSearchResponse.IsSuccess)
            {
                string responseContent = MessagePackSerializer.SerializeToJson(voiceSearchResponse.Value);
                Base.Log.WriteTrace("[search-proxy-voice-search] response content: \n" + responseContent);
            }

            return voiceSearchResponse;
        }
    }
}
