/*
 * Answers a profile's discovery requests: recommended performers, a performer's top tracks, an
 * album's timeline of related albums, and daily picks. Each method first checks
 * DiscoveryFeaturesSupported. Most methods then combine local library data, filtered by banned and
 * hidden flags, with results from a Discover_* call on the metadata service. That service call is
 * made only when RecommendationContext has collections. Results go back through clientcx.Post to
 * the callback. GetDailyPicks serves a per-profile cache and calls GetDailyPicksLatest only when
 * the cache has expired; that method stores backoff entries on empty or failed results, and
 * GetDailyPicks filters boxes against an age-pruned blacklist before caching them.
 */
namespace Eldelin.Broker.Music
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Numerics;
    using Base;
    using Messaging;
    using ohNet.Av.Renderer;
    using ohNet.Av.Renderer.DvAvOpenhomeOrgRadio1;
    using Zalsabex.Audio.Upnp;
    using Zalsabex.Metadata.Interop;
    using Zalsabex.Search.Utils;
    using Zalsabex.ServiceProxies.AlbumReviewsService;
    using Zalsabex.ServiceProxies.AudioAnalysisService;
    using Zalsabex.ServiceProxies.AudioTranscodeService;
    using Zalsabex.ServiceProxies.AudioTranscodeService.Messages;
    using Zalsabex.ServiceProxies.BrowseService;
    using Zalsabex.ServiceProxies.DeezerService;
    using Zalsabex.ServiceProxies.DiscoverService;
    using Zalsabex.ServiceProxies.DiscoveryService;
    using Zalsabex.ServiceProxies.ExtrasService;
    using Zalsabex.ServiceProxies.ExtrasService.Messages;
    using Zalsabex.ServiceProxies.FanOutService;
    using Zalsabex.ServiceProxies.InternetRadioService;
    using Zalsabex.ServiceProxies.KKBOXService;
    using Zalsabex.ServiceProxies.LibraryImageService.Messages;
    using Zalsabex.ServiceProxies.MetadataService2;
    using Zalsabex.ServiceProxies.MetadataTextService;
    using Zalsabex.ServiceProxies.MruOutputsService;
    using Zalsabex.ServiceProxies.PerformerBiography;
    using Zalsabex.ServiceProxies.PerformersService;
    using Zalsabex.ServiceProxies.PhantomRadioService;
    using Zalsabex.ServiceProxies.QobuzService;
    using Zalsabex.ServiceProxies.SearchService;
    using Zalsabex.ServiceProxies.SharingService;
    using Zalsabex.ServiceProxies.TidalService;
    using Zalsabex.ServiceProxies.TracksService;

    using Zalsabex.ServiceProxies.TgzService;
    using Zalsabex.ServiceProxies.TgzService.Messages;
    using Zalsabex.ServiceProxies.YoutubeVideoImportService;
    using Eldelin.Broker.Api;
    using Eldelin.Broker.Api.ContentManager;
    using Zalsabex;
    using Zalsabex.Broker.Extensions;
    using Eldelin.Broker.Messaging.Core;
    using Eldelin.Broker.Music.Extras;
    using Eldelin.Broker.Music.Handlers;
    using Eldelin.Broker.Services.BrokerService;
    using Eldelin.Broker.Services.BrowseService;
    using Eldelin.Broker.Services.MetadataService;
    using Eldelin.Concurrency;
    using Eldelin.Core;
    using Eldelin.Remoting.Interfaces;

    #endregion

    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary
    {

        /// <summary>
        /// Being async void, the only way a result leaves is through cb_result. A disabled feature
        /// yields NotSupported, and a RecommendationContext without collections yields NotFound
        /// with an empty list.
        /// </summary>
        public async void GetRecommendedPerformers(ClientContext clientcx, SooId profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result((Status.NotSupported, DataList<PerformerWithExtras>.Instance)));
                return;
            }

            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
            {
                var result = await _library.State.Metadata.Discover_RecommendedPerformers(_library.State.Metadata.RecommendationContext, profileid, languagePreferences, null);
                if (result.IsSuccess)
                {
                    // Performers blacklisted for this profile are dropped before the service
                    // results are mapped onto library objects.
                    var ret = _library.MapToLibrary(result.Value.Where(x => !IsPerformerBlacklisted(profileid, x.PerformerId))).ToDataList();
                    clientcx.Post(() => cb_result(ret));
                    return;
                }
                else
                {
                    // The failing status is carried over into a result of the callback's type, so
                    // no partial list is sent.
                    clientcx.Post(() => cb_result(result.Failed<DataList<PerformerWithExtras>>()));
                    return;
                }
            }

            clientcx.Post(() => cb_result((Status.NotFound, DataList<PerformerWithExtras>.Instance)));
        }

        /// <summary>
        /// Fills InLibrary from the local collection and Popular from the service. Unlike
        /// GetRecommendedPerformers, a disabled feature reports NotFound here.
        /// </summary>
        public async void GetPopularPerformerTracks(ClientContext clientcx, SooId profileid, PerformerLite performer, Base.ResultCallback<PerformerTopTracks> cb_result)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }

            var ret = new PerformerTopTracks();
            //Step 1: Load the recommendations which reflect the most popular tracks (in the library).
            var libraryperformer = _library.GetPerformerById(performer.PerformerId, true, true);
            // Classical composers and performers absent from the library get an empty InLibrary
            // list.
            if (libraryperformer != null && !libraryperformer.IsClassicalComposer)
            {
                // Collected tracks are ranked by a made-up score and the top 20 are kept.
                // Favourite adds 1,000,000,000, each play adds 1000, and popularity (null counts
                // as 0) adds 1000 per point. For example, a non-favourite with 5 plays and
                // popularity 3 scores 8000, below every favourite.
                var tracksoi = new List<LibraryTrack>();
                // Distinct keeps a track that appears more than once in Tracks from being scored
                // twice.
                foreach (var track in _library.Tracks.Distinct())
                {
                    // Tracks banned for this profile, hidden tracks and tracks on hidden albums
                    // are skipped.
                    if (track.GetIsBanned(profileid.GuidData) || track.IsHidden || track.Album.IsHidden)
                        continue;

                    // A match on the album's main performers includes the track without inspecting
                    // its credits.
                    if (track.Album.MainPerformers.Any(x => x == libraryperformer))
                    {
                        tracksoi.Add(track);
                        continue;
                    }

                    foreach (var credit in track.Credits)
                    {
                        if (credit.Performer != libraryperformer)
                            continue;

                        // Only Artist, AlbumArtist and Composer credits count, and the break stops
                        // a track with several matching credits from being added again.
                        if (credit.Type == CreditType.Artist || credit.Type == CreditType.AlbumArtist || credit.Type == CreditType.Composer)
                        {
                            tracksoi.Add(track);
                            break;
                        }
                    }
                }

                // Make up a rating by looking at favourites and play counts:
                ret.InLibrary =
                    tracksoi.OrderByDescending(track => 0.0
                        + (track.GetIsFavorite(profileid.GuidData) ? 1000000000 : 0)
                        + track.GetPlayCount(profileid.GuidData) * 1000
                        + track.Popularity.GetValueOrDefault() * 1000)
                        .Take(20)
                        .Select(x => (TrackLite)x)
                        .ToDataList();
            }
            else
            {
                // An empty list rather than null keeps the later InLibrary.Count checks valid.
                ret.InLibrary = EmptyDataList<TrackLite>.Instance;
            }

            // Zero means no usable id and skips the service call below.
            long perfid = 0;

            if (performer is LibraryPerformer)
            {
                // For a LibraryPerformer the service is queried with its first source id, not the
                // library id; FirstOrDefault gives 0 when there are none.
                perfid = ((LibraryPerformer)performer).SourceIds.FirstOrDefault(); // Should have one, but protect ourselves...better to log issue but preserve functionality

            }
            else
            {
                perfid = performer.PerformerId;
            }

            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && perfid != 0L)
            {
                // Asks for 20 tracks, matching the local cap of 20.
                var result = await _library.State.Metadata.Discover_PerformerTopTracks(_library.State.Metadata.RecommendationContext, perfid , profileid, ContentPreferencesString, 20);
                if (result.IsSuccess)
                {
                    ret.Popular = _library.MapToLibrary(result.Value);
                    clientcx.Post(() => cb_result(ret));
                }
                else
                {
                    // A failed service call still succeeds when local tracks exist; the failure is
                    // passed on only when InLibrary is empty too.
                    if (ret.InLibrary.Count > 0)
                    {
                        ret.Popular = EmptyDataList<TrackLite>.Instance;
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(result.Failed<PerformerTopTracks>()));
                    }
                }
            }
            else
            {
                // Without collections or an id, the answer is a success with an empty Popular
                // list, even if InLibrary is empty as well.
                ret.Popular = EmptyDataList<TrackLite>.Instance;
                clientcx.Post(() => cb_result(ret));
            }
        }

        /// <summary>
        /// Same pattern as GetPopularPerformerTracks, but whenever both the local list and the
        /// timeline are empty the caller receives NotFound.
        /// </summary>
        public async void GetTimelineAlbums(ClientContext clientcx, SooId profileid, AlbumLite album, Base.ResultCallback<AlbumMoreFromArtist> cb_result)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }

            var ret = new AlbumMoreFromArtist();
            //Step 1: Load the recommendations which reflect the most popular tracks (in the library).
            var libraryalbum = _library.GetAlbumById(album.AlbumId, true, true);
            // Various-artists albums are skipped because the match below uses only the first main
            // performer.
            if (libraryalbum != null && !libraryalbum.IsVariousArtists)
            {
                // No need to include header as this is included in the Timeline data.
                var comparer = new AlbumDateOrdering(new SortEnv { AlbumDatePreference = AlbumDatePreference.OriginalReleaseDate }, true);
                // Every visible, non-banned album sharing that first main performer is kept,
                // including the requested album itself.
                var albums = _library.Albums.Where(x => x.MainPerformers.Contains(libraryalbum.MainPerformers.First()) && !x.IsHidden && !x.GetIsBanned(profileid.GuidData)).ToList();
                // Sorts by original release date using AlbumDateOrdering.
                albums.Sort(comparer);

                ret.InLibrary = albums.Select(x => (AlbumLite)x).ToDataList();
            }
            else
            {
                ret.InLibrary = EmptyDataList<AlbumLite>.Instance;
            }

            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
            {
                // The service is keyed by the album's first source id; 0 means the album has none.
                var foid = album.GetSourceIds().FirstOrDefault();
                if (foid != 0)
                {
                    var result = await _library.State.Metadata.Discover_AlbumTimelineAlbums(_library.State.Metadata.RecommendationContext, foid, profileid, ContentPreferencesString, null);
                    if (result.IsSuccess)
                    {
                        // The service's Timeline is kept, and its Albums list is replaced on the
                        // next line. Albums are mapped to library objects and filtered by
                        // IsRecommendable. Any album whose AlbumId equals one of the requested
                        // album's source ids is swapped for the passed album instance.
                        ret.Timeline = result.Value;

                        // map and filter
                        ret.Timeline.Albums = _library.MapToLibrary(ret.Timeline.Albums).Where(a => IsRecommendable(profileid, a)).Select(a => (!album.GetSourceIds().Any(x => (x == a.AlbumId)) ? a : album)).ToDataList();

                        // A successful call that leaves both lists empty still reports NotFound.
                        if (ret.InLibrary.Count > 0 || ret.Timeline.Albums.Count > 0)
                        {
                            clientcx.Post(() => cb_result(ret));
                            return;
                        }

                        clientcx.Post(() => cb_result(Status.NotFound));
                        return;
                    }
                    else
                    {
                        // On service failure the local list alone is returned when it has entries.
                        if (ret.InLibrary.Count > 0)
                        {
                            clientcx.Post(() => cb_result(ret));
                            return;
                        }

                        clientcx.Post(() => cb_result(Status.NotFound));
                        return;
                    }
                }
                else
                {
                    if (ret.InLibrary.Count > 0)
                    {
                        clientcx.Post(() => cb_result(ret));
                        return;
                    }

                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
            }
            // Reached only when RecommendationContext has no collections.
            if (ret.InLibrary.Count > 0)
            {
                clientcx.Post(() => cb_result(ret));
                return;
            }

            clientcx.Post(() => cb_result(Status.NotFound));
        }


        /// <summary>
        /// Not async; the result arrives through FanInCombine's completion callback. When the
        /// feature is disabled, cb_result is invoked directly rather than through clientcx.Post.
        /// </summary>
        public void GetDailyPicksLatest(ClientContext clientcx, SooId profileid, DailyPicksParameters parameters, Base.ResultCallback<DataList<DailyPicksBox>> cb_result)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                cb_result((Status.NotSupported, DataList<DailyPicksBox>.Instance));
                return;
            }

            // The key includes the language key, the box type and the hash of InteractionData, so
            // requests that differ in any of these get different keys. For example, box type 3
            // appends "-3".
            FanInCombine(
                "Discover_DailyPicksLatest" + GetLanguageKey() + (parameters.BoxType.HasValue ? "-" + parameters.BoxType.Value : "") + (parameters.InteractionData != null ? "-" + parameters.InteractionData.GetHashCode() : ""),
                (fan) => _library.State.Metadata.Discover_DailyPicksLatest(parameters, languagePreferences, accessSession, fan),
                (status, result, count) =>
                {
                    if (status == Status.Success)
                    {
                        // A non-empty result is converted per profile and posted; this path does
                        // not write the cache, leaving that to GetDailyPicks.
                        if (result.Value.Count > 0)
                        {
                            clientcx.Post(() => cb_result((Status.Success, result.Value.Select(box => CreateDailyPicksBoxFromBox(box, profileid)).ToDataList())));
                            return;
                        }
                        else
                        {
                            // Backoff until next day.
                            var endOfDay = DateTime.Now.Date.AddDays(1);
                            // Time left until local midnight; a call at 22:30 gives a backoff of
                            // 1.5 hours.
                            var backoff = endOfDay - DateTime.Now;
                            // Caching an empty list makes GetDailyPicks answer empty, without
                            // calling the service, until the backoff runs out.
                            DailyPicksCache[profileid].Set(new DailyPicksCacheValue { Boxes = EmptyDataList<DailyPicksBox>.Instance }, backoff);
                        }
                    }
                    else
                    {
                        // !!!: Shortish backoff for other(errors)
                        DailyPicksCache[profileid].Set(new DailyPicksCacheValue { Boxes = EmptyDataList<DailyPicksBox>.Instance }, TimeSpan.FromMinutes(5.0));
                    }

                    // Reached for empty or failed results; the status is copied from result into
                    // the callback's type.
                    clientcx.Post(() => cb_result(result.Copy<DataList<DailyPicksBox>>()));
                });
        }

        /// <summary>
        /// Serves the per-profile cache while it is fresh and otherwise refreshes through
        /// GetDailyPicksLatest.
        /// </summary>
        public async void GetDailyPicks(ClientContext clientcx, SooId profileid, DailyPicksParameters parameters, Base.ResultCallback<DataList<DailyPicksBox>> cb_result)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotSupported));
                return;
            }

            var cache = DailyPicksCache[profileid];
            // An unexpired entry is returned as is, including the empty backoff entries set by
            // GetDailyPicksLatest.
            if (!cache.IsExpired)
                clientcx.Post(() => cb_result(cache.Value.Boxes));
            else
                GetDailyPicksLatest(clientcx, profileid, parameters, (result) =>
                {
                    // The blacklist maps ids to the time they were added; entries at least
                    // _blacklistDuration old are removed on each refresh.
                    var diblacklist = DailyPicksBlackList[profileid];
                    diblacklist.RemoveAll(kv => DateTime.Now - kv.Value >= _blacklistDuration);

                    // On failure the caller gets whatever boxes the cache entry holds at this
                    // point, even though it had expired.
                    if (!result.IsSuccess)
                    {
                        // Use cached result..
                        clientcx.Post(() => cb_result(cache.Value.Boxes));
                        return;
                    }

                    // Save latest for cache usefulness - filtered (else shifting results din of choices)
                    var boxes = result.Value.Where(box => !diblacklist.ContainsKey(Convert.ToInt64(box.BlackListId))).ToDataList();
                    // The cache holds the filtered list, so hits within _dailyPicksCacheDuration
                    // do not bring blacklisted boxes back.
                    cache.Set(new DailyPicksCacheValue() { Boxes = boxes }, _dailyPicksCacheDuration);
                    clientcx.Post(() => cb_result((Status.Success, boxes)));
                });
        }
    }
}
