/*
 * Fetches home-screen recommendation data (daily picks boxes, profile mixes, single mixes and
 * profile playlists) and delivers each result through a callback posted on the caller's
 * ClientContext. Each method first checks the discovery feature flag in the library config. All
 * methods except DailyPicks also return early when the recommendation context has no collections.
 * The methods then await a DiscoverService proxy call and convert the reply into broker objects.
 * DailyPicks also sends an age-filtered per-profile blacklist and recently added album ids,
 * inflates seed albums and performers into metadata before converting boxes, and afterwards feeds
 * the processed ids back into that blacklist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Playlist = Eldelin.Broker.Api.Playlist;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>,
        Eldelin.Broker.Api.LocalLibrary, Eldelin.Broker.Api.Library
    {
        // ---------------------------------------------------------------------
        // HomeRecommendations
        // ---------------------------------------------------------------------
        public async void DailyPicks(DailyPicksRequest parameters, Sooid profileid, ResultCallback<DataList<DailyPicksBox>> cb_result, ClientContext clientcx)
        {
            // Both the config-wide discovery flag and the instance's _supports_daily_picks flag
            // must be set. This method reports NotSupported, while the other methods in this class
            // report NotFound when discovery is off.
            if (!_library.State.Config.DiscoveryFeaturesSupported || !_supports_daily_picks)
            {
                clientcx.Post(() => cb_result(Status.NotSupported));
                return;
            }

            var localTime = parameters.LocalTime;
            var overrideCache = parameters.OverrideCache;
            var recentlyAddedOnly = parameters.RecentlyAddedOnly;
            var newReleasesOnly = parameters.NewReleasesOnly;

            // Only the DateTime part of the parsed offset is kept, so the offset is dropped. A
            // value carrying +02:00 reaches the service as the same wall-clock time with no
            // offset.
            var localtime = DateTimeOffset.Parse(localTime).DateTime;

            var profile_id = profileid.GuidData;

            // Runs before the next statement indexes _homeRecommendationBlacklists by this profile
            // id.
            EnsureBlacklist(profile_id);
            var recentlyAddedIds = _library.GetRecentlyAddedAlbumIdsFromCache(30);
            // Each blacklist entry maps a key to the time it was added, and only entries younger
            // than _blacklistDuration are sent. For example, with a 7-day duration, an entry added
            // 3 days ago is sent and one added 8 days ago is not. Keys are turned into strings
            // through TinySooid.
            var blacklistedIds = _homeRecommendationBlacklists[profile_id]
                .Where(kv => (DateTime.Now - kv.Value) < _blacklistDuration)
                .Select(kv => TinySooid.Get(kv.Key).ToString())
                .ToArray();
            Log.WriteDebug(
                $"[dailypicks] sending request: profile={profile_id} local_time={localTime} force_refresh={overrideCache} "
                + $"blacklist_count={blacklistedIds.Length} blacklist_sample=[{string.Join(",", blacklistedIds.Take(3))}] "
                + $"recently_added_count={recentlyAddedIds.Length} recently_added_last5=[{string.Join(",", recentlyAddedIds.TakeLast(5))}]");

            // The arguments are positional, and their order must match the proxy signature.
            var result = await new Zalsabex.ServiceProxies.DiscoverService.Proxy()
                .DailyPicksAsync(profile_id.ToString(), localtime, blacklistedIds, overrideCache,
                                 recentlyAddedIds,
                                 recentlyAddedOnly, newReleasesOnly,
                                _library.State.Metadata.RecommendationContext.Collections,
                                ContentPreferencesString);
            // Success alone is not enough: a successful reply with null or zero boxes falls
            // through to the empty-list completion below.
            if (result.IsSuccess && result.Value?.Boxes != null && result.Value.Boxes.Length > 0)
            {
                // Inflate server-side seed albums/performers.
                if (result.Value.SeedAlbums?.albums is { Count: > 0 } seedAlbums)
                {
                    var seedAlbumIds = string.Join(",", seedAlbums.Select(a => a.albumId));
                    Log.WriteDebug($"[dailypicks] inflating top-level seed albums: count={seedAlbums.Count} ids=[{seedAlbumIds}]");
                    // Seed albums are inflated into metadata under the same RecommendationContext
                    // that the box conversion below uses, and this happens before that conversion.
                    _library.State.Metadata.GetAlbumLites(_library.State.Metadata.RecommendationContext, result.Value.SeedAlbums);
                }
                else
                {
                    Log.WriteDebug("[dailypicks] no top-level seed albums in response");
                }
                if (result.Value.SeedPerformers?.performers is { Count: > 0 } seedPerformers)
                {
                    var seedPerformerIds = string.Join(",", seedPerformers.Select(p => p.performerId));
                    Log.WriteDebug($"[dailypicks] inflating top-level seed performers: count={seedPerformers.Count} ids=[{seedPerformerIds}]");
                    // Seed performers are handled the same way as seed albums, under the same
                    // context and before conversion.
                    _library.State.Metadata.GetPerformerLites(_library.State.Metadata.RecommendationContext, result.Value.SeedPerformers);
                }
                else
                {
                    Log.WriteDebug("[dailypicks] no top-level seed performers in response");
                }

                // Boxes that convert to null are dropped. The box_count logged next counts the raw
                // server boxes, so it can exceed the number actually delivered.
                var boxes = result.Value.Boxes.Select(b => b.ConvertToBroker(_library.State.Metadata.RecommendationContext)).Where(box => box != null).ToDataList();

                Log.WriteDebug(
                    $"[dailypicks] response: profile={profile_id} box_count={result.Value.Boxes.Length} "
                    + $"types=[{string.Join(",", result.Value.Boxes.Select(b => b.BoxType))}] "
                    + $"timestamp={result.Value.Timestamp}");

                // Update local blacklist from the processed ids of this request.
                UpdateBlacklistFromProcessedIds(profile_id, result.Value.ProcessedZalsabexIds);

                clientcx.Post(() => cb_result(boxes));
                return;
            }

            // The three branches differ only in log level and text. Every one of them ends in the
            // same empty-list completion.
            if (!result.IsSuccess)
                Log.WriteWarning(
                    $"[dailypicks] discover request failed: profile={profile_id} status={result.Status} force_refresh={overrideCache}");
            else if (result.Value?.Boxes == null)
                Log.WriteWarning(
                    $"[dailypicks] discover succeeded but returned null Boxes: profile={profile_id} status={result.Status}");
            else
                Log.WriteDebug(
                    $"[dailypicks] discover returned zero boxes: profile={profile_id} force_refresh={overrideCache}");

            // Failure, null response, or no boxes — complete with an empty list.
            clientcx.Post(() => cb_result((DataList<DailyPicksBox>)EmptyDataList<DailyPicksBox>.Instance));
        }

        public async void GetProfileMixes(Sooid profileid, DateTime localtime, IList<string> languagePreferences, ResultCallback<DataList<Eldelin.Broker.Api.Mix>> cb_result, ClientContext clientcx)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }
            // With no collections, the caller gets an empty list rather than an error status.
            // GetMix returns NotFound in the same case.
            if (_library.State.Metadata.RecommendationContext!.Collections.Count==0)
            {
                clientcx.Post(() => cb_result((DataList<Eldelin.Broker.Api.Mix>)EmptyDataList<Eldelin.Broker.Api.Mix>.Instance));
                return;
            }

            // The background mix fetch starts before the awaited request and does not depend on
            // its outcome.
            StartBackgroundGetMixes(profileid, localtime, null);

            var result = await new Zalsabex.ServiceProxies.DiscoverService.Proxy().ProfileMixes(profileid.GuidData.ToString(), localtime, _library.State.Metadata.RecommendationContext!.Collections, languagePreferences);
            if (result.IsSuccess)
            {
                // Each server mix is wrapped in a Music.Mix bound to _library and upcast to the
                // API Mix type.
                var ret = result.Value.mixes.Select(x => (Eldelin.Broker.Api.Mix)new Mix(_library, x)).ToDataList();
                clientcx.Post(() => cb_result(ret));
            }
            else
                clientcx.Post(() => cb_result(result));
        }

        public async void GetMix(Sooid mixid, IList<string> languagePreferences, ResultCallback<Eldelin.Broker.Api.Mix> cb_result, ClientContext clientcx)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }

            if (_library.State.Metadata.RecommendationContext!.Collections.Count == 0)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }

            // Mix ids whose Type is 165 are resolved through _library.State.Tidal.GetMix instead
            // of the discover service. The method returns at once, and the callback posts the
            // result later.
            if (mixid.Type == 165)
            {
                _library.State.Tidal.GetMix(mixid, (tidalResult) =>
                {
                    if (tidalResult.IsSuccess)
                    {
                        var mix = new Eldelin.Broker.Music.Mix(_library, tidalResult.Value);
                        clientcx.Post(() => cb_result(mix));
                    }
                    else
                        clientcx.Post(() => cb_result(tidalResult));
                });
                return;
            }

            // Mix ids of every other type are looked up by their StringData, together with the
            // context collections and content and language preferences.
            var result = await new Zalsabex.ServiceProxies.DiscoverService.Proxy().Mix(mixid.StringData, _library.State.Metadata.RecommendationContext!.Collections, ContentPreferencesString, languagePreferences);
            if (result.IsSuccess)
            {
                // Track lites are first fetched through the recommendation context, then mapped
                // onto library tracks before the Mix is built from them.
                var tracks = _library.MapToLibrary(_library.State.Metadata.GetTrackLites(_library.State.Metadata.RecommendationContext!, result.Value));
                var mix = new Mix(_library, result.Value, tracks);
                clientcx.Post(() => cb_result(mix));
            }
            else
                clientcx.Post(() => cb_result(result));
        }

        public async void GetProfilePlaylists(Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<Playlist>> cb_result, ClientContext clientcx)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }

            if (_library.State.Metadata.RecommendationContext!.Collections.Count == 0)
            {
                clientcx.Post(() => cb_result((DataList<Playlist>)EmptyDataList<Playlist>.Instance));
                return;
            }

            // Unlike the mix calls, this request sends only the profile id, with no collections or
            // preferences.
            var result = await new Zalsabex.ServiceProxies.DiscoverService.Proxy()
                .ProfilePlaylists(profileid.GuidData.ToString());
            if (result.IsSuccess)
            {
                // Each returned item becomes a ZalsabexEditorialPlaylist whose third constructor
                // argument is null.
                var ret = result.Value.Select(x => (Playlist)new ZalsabexEditorialPlaylist(_library, x, null)).ToDataList();
                clientcx.Post(() => cb_result(ret));
            }
            else
                clientcx.Post(() => cb_result(result));
        }
    }

}
