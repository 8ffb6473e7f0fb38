/*
 * Turns search-service responses into broker API search results and runs three searches against
 * the legacy metadata proxy. FetchSearchResultMetadata first maps every result id to its score,
 * then inflates the response's dependencies into the context, builds lite objects for each result
 * type, pairs each with its score, and copies the optional timing trace. AutomaticSearch and
 * UserSearch build a request, send it from a posted client context, re-fetch album lites for the
 * album ids that come back, and report to the callback on that same context. GetMatchingEditions
 * sends file tags for one album, fetches album and track lites concurrently, and keeps only
 * editions whose album and tracks all resolved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Eldelin;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Modules;
using Eldelin.Msg.Metadata;
using AlbumLite = Zalsabex.Broker.Api.AlbumLite;
using TrackLite = Zalsabex.Broker.Api.TrackLite;
using PerformerLite = Zalsabex.Broker.Api.PerformerLite;
using WorkLite = Zalsabex.Broker.Api.WorkLite;

namespace Zalsabex.Broker.Metadata
{
    public partial class Module
    {
        /// <summary>
        /// Expects a result whose Value is set, since it reads result.Value directly. Each lite
        /// object is paired with its score by looking up its own id in the map built first, so a
        /// lite whose id is not in the map makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        static Result<MetadataSearchResults> FetchSearchResultMetadata(Context metadataContext, Result<Zalsabex.ServiceProxies.SearchService.SearchResultsContainer> result)
        {
            var r = new MetadataSearchResults();

            var scoreByResultId = MapSearchScoreByResultId(result);

            // Dependencies are inflated before the GetOrCreate calls so those calls can build
            // lites from data the context already holds.
            metadataContext.InflateDependencies(result.Value.deps);

            // All five lists follow the same pattern. Composers reuse the performer lite path and
            // are keyed by PerformerId, just as performers are.
            r.Albums = metadataContext.GetOrCreateAlbumLites(result.Value.albums.Select(x => x.album), null).Select(x => new MetadataSearchResult<AlbumLite>(x, scoreByResultId[x.AlbumId])).ToList();
            r.Tracks = metadataContext.GetOrCreateTrackLites(result.Value.tracks.Select(x => x.track), null).Select(x => new MetadataSearchResult<TrackLite>(x, scoreByResultId[x.TrackId])).ToList();
            r.Performers = metadataContext.GetOrCreatePerformerLites(result.Value.performers.Select(x => x.performer), null).Select(x => new MetadataSearchResult<PerformerLite>(x, scoreByResultId[x.PerformerId])).ToList();
            r.Works = metadataContext.GetOrCreateWorkLites(result.Value.works.Select(x => x.work), null).Select(x => new MetadataSearchResult<WorkLite>(x, scoreByResultId[x.WorkId])).ToList();
            r.Composers = metadataContext.GetOrCreatePerformerLites(result.Value.composers.Select(x => x.performer), null).Select(x => new MetadataSearchResult<PerformerLite>(x, scoreByResultId[x.PerformerId])).ToList();

            var trace = result.Value.trace;
            // The trace is optional. Without it, r.Trace stays unset. With it, each numeric field
            // is cast to long and each of the six per-type traces goes through
            // ToSearchCloudTypeTrace.
            if (trace != null)
            {
                r.Trace = new Zalsabex.Broker.Api.SearchCloudTrace
                {
                    RequestedSize = (long)trace.requestedSize,
                    MetadataFetchingMs = (long)trace.metadataFetchingMs,
                    ResultBuildingMs = (long)trace.resultBuildingMs,
                    TotalRequestTimeInMs = (long)trace.totalRequestTimeInMs,
                    ElasticResultParsingMs = (long)trace.elasticResultParsingMs,
                    ElasticInternalTimeMs = (long)trace.elasticInternalTimeMs,
                    IsCacheHit = trace.isCacheHit,
                    CacheResponseTimeMs = (long)trace.cacheResponseTimeMs,
                    TrackTrace = ToSearchCloudTypeTrace(trace.tracks),
                    AlbumTrace = ToSearchCloudTypeTrace(trace.albums),
                    WorkTrace = ToSearchCloudTypeTrace(trace.works),
                    PerformerTrace = ToSearchCloudTypeTrace(trace.performers),
                    ComposerTrace = ToSearchCloudTypeTrace(trace.composers),
                    GenreTrace = ToSearchCloudTypeTrace(trace.genre),
                };
            }

            return r;
        }

        /// <summary>
        /// Copies the three per-type counters, casting each to long. It is called once for each of
        /// tracks, albums, works, performers, composers and genre.
        /// </summary>
        static Zalsabex.Broker.Api.SearchCloudTypeTrace ToSearchCloudTypeTrace(Zalsabex.ServiceProxies.SearchService.SearchCloudTypeTrace typeTrace)
        {
            return new Zalsabex.Broker.Api.SearchCloudTypeTrace
            {
                ElasticTimeInMs = (long)typeTrace.elasticTimeInMs,
                MetadataFetchingTimeInMs = (long)typeTrace.metadataFetchingTimeInMs,
                TotalResults = (long)typeTrace.totalResults,
            };
        }

        /// <summary>
        /// One map holds the ids of all five result types. The loops run in the order albums,
        /// tracks, performers, composers, works, and use indexer assignment, so a repeated id never
        /// throws and the later loop's score wins. For example, a performer that also appears among
        /// composers keeps its composer score.
        /// </summary>
        static Dictionary<long, double> MapSearchScoreByResultId(Result<Zalsabex.ServiceProxies.SearchService.SearchResultsContainer> result)
        {
            var scoreByResultId = new Dictionary<long, double>();

            foreach (var a in result.Value.albums)
            {
                // The raw id is wrapped in System.Sooid and reduced by TinySooid.Get to the long
                // key that FetchSearchResultMetadata later matches against each lite's id.
                var id = TinySooid.Get(new System.Sooid(a.album.albumId));
                scoreByResultId[id] = a.score;
            }

            foreach (var t in result.Value.tracks)
            {
                var id = TinySooid.Get(new System.Sooid(t.track.trackId));
                scoreByResultId[id] = t.score;
            }

            foreach (var p in result.Value.performers)
            {
                var id = TinySooid.Get(new System.Sooid(p.performer.performerId));
                scoreByResultId[id] = p.score;
            }

            foreach (var c in result.Value.composers)
            {
                var id = TinySooid.Get(new System.Sooid(c.performer.performerId));
                scoreByResultId[id] = c.score;
            }

            foreach (var w in result.Value.works)
            {
                var id = TinySooid.Get(new System.Sooid(w.work.workId));
                scoreByResultId[id] = w.score;
            }

            return scoreByResultId;
        }

        internal async Task<Result<IList<MetadataSearchResult<TrackLite>>>> InternetRadioSearch(Context metacx, string terms, int? count)
        {
            // When no count is given, the search asks for 100 results. The search service answers
            // with the tracks and their dependencies in one call; SearchInternetRadio inflates
            // them into metacx and keeps the order and score the cloud returned.
            return await SearchInternetRadio(terms, count ?? 100, metacx);
        }

        /// <summary>
        /// Search the cloud metadata using a tag, delegating the search results to the provided callback
        /// </summary>
        /// <param name="tocs">The table of contents for each disc</param>
        /// <param name="files">Any additional file information that may be helpful</param>
        /// <param name="cb_result">A continuation delegate for the search results</param>
        public void AutomaticSearch(IEnumerable<IList<int>> tocs, IEnumerable<IDictionary<string, string>> files, ResultCallback<Zalsabex.Broker.Api.MetadataSearchResult> cb_result)
        {
            // Each inner list of tocs becomes one CdToc, with its entries copied in order. An
            // empty tocs sequence gives a request with no tables of contents.
            var request = new AutomaticSearchRequest();
            foreach (var toc in tocs)
            {
                var cdToc = new CdToc();
                foreach (var o in toc)
                {
                    cdToc.Toc.Add(o);
                }
                request.Tocs.Add(cdToc);
            }

            // Each dictionary is parsed through MusicTags. The Tidal and Qobuz track ids are sent
            // as their string data, or as null when the tag has no such id.
            foreach (var file in files.Select(o => new MusicTags(o, null)))
            {
                request.Files.Add(new Eldelin.Msg.Metadata.FileInfo
                {
                    Tags = new Eldelin.Msg.Metadata.Tags
                    {
                        OriginalPath = file.OriginalPath,
                        Album = file.Album,
                        Artist = file.Artist,
                        Title = file.Title,
                        MediaNumber = file.MediaNumber,
                        TrackNumber = file.TrackNumber,
                        LengthMs = file.BestEffortLengthMs,
                        TidalTrackId = file.TidalTrackId?.StringData,
                        QobuzTrackId = file.QobuzTrackId?.StringData,
                    }
                });
            }

            // The request is built on the caller's thread. Post supplies clientcx, and both the
            // proxy callback and the GetAlbumLites callback report through clientcx.Post, so
            // cb_result is invoked on that context rather than on the thread the proxy answers on.
            Post(
                clientcx => _legacymdproxy.AutomaticSearch(request, (Result<LiteMetadata> result) =>
                {
                    // sr starts with an empty album list and receives the fetched albums only on
                    // success. A failed search forwards just its status.
                    var sr = new Zalsabex.Broker.Api.MetadataSearchResult { Albums = new List<AlbumLite>() };

                    if (!result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(result.Status));
                        return;
                    }

                    // Only the album ids from the legacy response are used. Full lites are fetched
                    // again through GetAlbumLites with GenericContext. The Select is lazy, so the
                    // ids are enumerated inside GetAlbumLites.
                    var albumids = result.Value.Albums.Select(x => x.AlbumId);

                    GetAlbumLites(albumids, GenericContext, null,
                        (Result<System.Collections.Generic.IList<AlbumLite>> result2) =>
                            {
                                if (result2.IsSuccess)
                                {
                                    sr.Albums = result2.Value;
                                    clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.MetadataSearchResult>(sr)));
                                }
                                else
                                {
                                    // A failed album fetch is turned into a result of the search
                                    // type that carries result2's failure, so the caller sees one
                                    // error shape for both stages.
                                    clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.MetadataSearchResult>(result2)));
                                }
                            });
                }));
        }

        /// <summary>
        /// Search the cloud metadata using artist name and album name, delegating the search results to the provided callback
        /// </summary>
        public void UserSearch(string album, string artist, ResultCallback<Zalsabex.Broker.Api.MetadataSearchResult> cb_result)
        {
            // Follows the same flow as AutomaticSearch. The only difference is that the request
            // carries the album and artist strings as given.
            var request = new UserSearchRequest
            {
                Album = album,
                Artist = artist,
            };

            Post(
                clientcx => _legacymdproxy.UserSearch(request, (Result<LiteMetadata> result) =>
                {
                    var sr = new Zalsabex.Broker.Api.MetadataSearchResult { Albums = new List<AlbumLite>() };

                    if (!result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(result.Status));
                        return;
                    }

                    var albumids = result.Value.Albums.Select(x => x.AlbumId);

                    GetAlbumLites(albumids, GenericContext, null,
                        (Result<System.Collections.Generic.IList<AlbumLite>> result2) =>
                        {
                            if (result2.IsSuccess)
                            {
                                sr.Albums = result2.Value;
                                clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.MetadataSearchResult>(sr)));
                            }
                            else
                            {
                                clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.MetadataSearchResult>(result2)));
                            }
                        });
                }));
        }

        /// <summary>
        /// Asks the legacy service which editions of albumid match the given files. It then
        /// resolves the albums and tracks those editions refer to and returns one MatchingEdition
        /// for each fully resolved edition.
        /// </summary>
        public void GetMatchingEditions(long albumid, IEnumerable<IDictionary<string, string>> files, ResultCallback<IList<Zalsabex.Broker.Api.MatchingEdition>> cb_result)
        {
            var request = new GetMatchingEditionsRequest
            {
                AlbumId = TinySooid.Get(albumid)
            };

            // Uses the same tag mapping as AutomaticSearch, with AlbumArtist also sent.
            foreach (var file in files.Select(o => new MusicTags(o, null)))
            {
                request.Files.Add(new Eldelin.Msg.Metadata.FileInfo
                {
                    Tags = new Eldelin.Msg.Metadata.Tags
                    {
                        OriginalPath = file.OriginalPath,
                        Album = file.Album,
                        AlbumArtist = file.AlbumArtist,
                        Artist = file.Artist,
                        Title = file.Title,
                        MediaNumber = file.MediaNumber,
                        TrackNumber = file.TrackNumber,
                        LengthMs = file.BestEffortLengthMs,
                        TidalTrackId = file.TidalTrackId?.StringData,
                        QobuzTrackId = file.QobuzTrackId?.StringData,
                    }
                });
            }

            Post(_ =>
            {
                var metacx = GenericContext;
                // The proxy callback is async so it can await both fetches. Every outcome is
                // reported through _.Post, so cb_result runs on the posted context.
                _legacymdproxy.GetMatchingEditions(request, async (Result<GetMatchingEditionsResponse> result) =>
                {
                    if (!result.IsSuccess)
                    {
                        _.Post(() => cb_result(result.Status));
                        return;
                    }

                    var response = result.Value;
                    // Distinct removes ids shared by several editions, so each track or album is
                    // requested once.
                    var trackids = response.Dependencies.Tracks.Select(x => x.TrackId).Distinct();
                    var albumids = response.Dependencies.Albums.Select(x => x.AlbumId).Distinct();

                    var albums_tcs = new TaskCompletionSource<Result<IList<AlbumLite>>>();
                    var tracks_tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();

                    // Both fetches start before either is awaited, so they run concurrently. Each
                    // completion source is completed by its own callback, so each callback must
                    // fire exactly once for the awaits to finish.
                    GetAlbumLites(albumids, GenericContext, null, r => albums_tcs.SetResult(r));
                    GetTrackLites(trackids, GenericContext, null, r => tracks_tcs.SetResult(r));

                    await albums_tcs.Task;
                    await tracks_tcs.Task;

                    // The album result is checked first, so when both fetches fail, the album
                    // failure is the one reported.
                    var albumresult = albums_tcs.Task.Result;
                    if(!albumresult.IsSuccess)
                    {
                        _.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.MatchingEdition>>(albumresult)));
                        return;
                    }

                    var trackresult = tracks_tcs.Task.Result;
                    if(!trackresult.IsSuccess)
                    {
                        _.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.MatchingEdition>>(trackresult)));
                        return;
                    }

                    // The fetched lites are indexed by TinySooid.Get of their ids, so the
                    // edition's album and track ids can be looked up directly.
                    var albums = albumresult.Value.ToDictionary(o => TinySooid.Get(o.AlbumId), o => o);
                    var tracks = trackresult.Value.ToDictionary(o => TinySooid.Get(o.TrackId), o => o);

                    var ret = new List<Zalsabex.Broker.Api.MatchingEdition>();
                    // An edition is kept only if every one of its track ids resolved and its album
                    // resolved. Others are dropped without an error, so the list can be shorter
                    // than response.Editions, or empty.
                    foreach (var me in response.Editions.Where(x => x.TrackIds.All(tracks.ContainsKey)))
                    {
                        if(albums.ContainsKey(me.AlbumId))
                        {
                            // When exactly one album was fetched, it is used for every edition.
                            // Otherwise the album is looked up by the edition's album id. Tracks
                            // keep the order of the edition's track ids.
                            var medition = new Zalsabex.Broker.Api.MatchingEdition
                            {
                                AlbumEditionId = TinySooid.Get(me.AlbumId),
                                Album = albums.Count == 1 ? albums.Values.First() : albums[me.AlbumId],
                                Tracks = me.TrackIds.Select(o => tracks[o]).ToList(),
                                // Hundredths keep the order of fractional confidences in the integer field.
                                Confidence = (int)Math.Round((me.Confidence ?? 0) * 100),
                                ReleaseDate = me.ReleaseDate?.ToNullDate(),
                                ReleaseTitle = me.ReleaseTitle,
                                ReleaseLabels = me.ReleaseLabels,
                            };
                            // A format left null, or one not listed in the switch (cassette, other),
                            // leaves the result's ReleaseMediaFormat at its default.
                            if (me.ReleaseMediaFormat.HasValue)
                            {
                                // Each listed source format maps to the API value of the same
                                // name.
                                switch (me.ReleaseMediaFormat)
                                {
                                    case Eldelin.Msg.Metadata.ReleaseMediaFormat.CD:
                                        medition.ReleaseMediaFormat = Zalsabex.Broker.Api.ReleaseMediaFormat.CD;
                                        break;
                                    case Eldelin.Msg.Metadata.ReleaseMediaFormat.DigitalDownload:
                                        medition.ReleaseMediaFormat = Zalsabex.Broker.Api.ReleaseMediaFormat.DigitalDownload;
                                        break;
                                    case Eldelin.Msg.Metadata.ReleaseMediaFormat.DVD:
                                        medition.ReleaseMediaFormat = Zalsabex.Broker.Api.ReleaseMediaFormat.DVD;
                                        break;
                                    case Eldelin.Msg.Metadata.ReleaseMediaFormat.SACD:
                                        medition.ReleaseMediaFormat = Zalsabex.Broker.Api.ReleaseMediaFormat.SACD;
                                        break;
                                    case Eldelin.Msg.Metadata.ReleaseMediaFormat.BluRay:
                                        medition.ReleaseMediaFormat = Zalsabex.Broker.Api.ReleaseMediaFormat.BluRay;
                                        break;
                                    case Eldelin.Msg.Metadata.ReleaseMediaFormat.Vinyl:
                                        medition.ReleaseMediaFormat = Zalsabex.Broker.Api.ReleaseMediaFormat.Vinyl;
                                        break;
                                }
                            }

                            ret.Add(medition);
                        }
                    }

                    // The collected editions are reported as a success even when none survived the
                    // filtering.
                    _.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.MatchingEdition>>(ret)));
                });
            });
        }
    }
}
