/*
 * Serves a profile's discovery panels and daily picks from the shared library object. Most public
 * getters queue their work with Post and check that discovery is enabled in _library.State.Config,
 * and most also check that the recommendation context has collections. They then await a Discover_
 * call on the metadata store, map the returned performers, tracks or albums onto library objects
 * where they do so, and hand the outcome back through clientcx.Post. The featured-performers
 * getter ranks the local performer index instead, and the album more-from-artist getter forwards
 * to AlbumMoreFromArtist. The private helpers keep per-profile daily-picks exclusions in
 * _homeRecommendationBlacklists, persist them to one "Core" registry row per profile under the
 * control of _blacklistGate, and delete, prune or replay cached daily-picks rows.
 */
using Messaging;
using MusicDb;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.DiscoverService;
using Eldelin;
using Zalsabex.Http;
using Sqlite.Schema;
using Sqlite.Kv;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.Json;

namespace Zalsabex.Broker.Music
{
    using PerformerWithExtras = Zalsabex.Broker.Api.PerformerWithExtras;
    using DailyPicksBox = Zalsabex.Broker.Api.DailyPicksBox;
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary
    {
        /// <summary>
        /// Reports NotFound when discovery is off or the recommendation context has no collections.
        /// Otherwise the discover result is posted as returned. On success its performer and tracks
        /// are first swapped for library-mapped versions, and a failed result is forwarded with its
        /// own status.
        /// </summary>
        public void GetOneBoxFeaturedCoveredPerformer(Sooid profileid, ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result)
        {
            // The callback is never invoked directly here; every exit path posts it once through
            // clientcx and then returns.
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count==0)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                    
                var result = await _library.State.Metadata.Discover_FeaturedCoveredPerformer(_library.State.Metadata.RecommendationContext, profileid, ContentPreferencesString);
                if (result.IsSuccess)
                {
                    // The mapping overwrites the fields of result.Value in place, so the posted
                    // result is the same object with library-backed members.
                    result.Value.Performer = _library.MapToLibrary(result.Value.Performer);
                    result.Value.Tracks = _library.MapToLibrary(result.Value.Tracks);
                }
                clientcx.Post(() => cb_result(result));
                return;
            });
        }

        public bool SupportsOneBoxFeaturedCollaboration => true;
        /// <summary>
        /// Same flow as the covered-performer panel, but both the collaboration's tracks and its
        /// performer list are mapped.
        /// </summary>
        public void GetOneBoxFeaturedCollaboration(Sooid profileid, ResultCallback<OneBox_FeaturedCollaboration> cb_result)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count == 0)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var result = await _library.State.Metadata.Discover_FeaturedCollaboration(_library.State.Metadata.RecommendationContext, profileid, ContentPreferencesString);
                if (result.IsSuccess)
                {
                    result.Value.Tracks = _library.MapToLibrary(result.Value.Tracks);
                    result.Value.Performers = _library.MapToLibrary(result.Value.Performers);
                }
                clientcx.Post(() => cb_result(result));
                return;
            });
        }

        public bool SupportsOneBoxPerformerFeaturedCoveredPerformer => true;
        /// <summary>
        /// Keys the query by the performer's first source id. GetSourceIds().FirstOrDefault()
        /// yields 0 when the performer has none, and that 0 is treated like an empty recommendation
        /// context, giving NotFound.
        /// </summary>
        public void GetOneBoxPerformerFeaturedCoveredPerformer(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                long performerId = performer.GetSourceIds().FirstOrDefault();

                if (_library.State.Metadata.RecommendationContext.Collections.Count>0 && performerId != 0)
                {
                    var result = await _library.State.Metadata.Discover_PerformerFeaturedCoveredPerformer(_library.State.Metadata.RecommendationContext, performerId, profileid, ContentPreferencesString);

                    if (result.IsSuccess)
                    {
                        result.Value.Tracks = _library.MapToLibrary(result.Value.Tracks);
                        result.Value.Performer = _library.MapToLibrary(result.Value.Performer);
                    }

                    // Both a successful and a failed discover result are posted from here; only a
                    // missing context or a zero id takes the else branch.
                    clientcx.Post(() => cb_result(result));
                }
                else
                    clientcx.Post(() => cb_result(Status.NotFound));
                return;
            });
        }

        public bool SupportsOneBoxPerformerFeaturedCollaboration => true;
        /// <summary>
        /// Returns NotFound for disabled discovery, an empty recommendation context, or a performer
        /// whose first source id is 0. On success the tracks and performers are mapped onto the
        /// library in place.
        /// </summary>
        public void GetOneBoxPerformerFeaturedCollaboration(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_FeaturedCollaboration> cb_result)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count==0)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                long performerId = performer.GetSourceIds().FirstOrDefault();

                if (_library.State.Metadata.RecommendationContext.Collections.Count>0 && performerId != 0)
                {
                    var result = await _library.State.Metadata.Discover_PerformerFeaturedCollaboration(_library.State.Metadata.RecommendationContext, performerId, profileid, ContentPreferencesString);
                    if (result.IsSuccess)
                    {
                        result.Value.Tracks = _library.MapToLibrary(result.Value.Tracks);
                        result.Value.Performers = _library.MapToLibrary(result.Value.Performers);
                    }
                    clientcx.Post(() => cb_result(result));
                }
                else
                    clientcx.Post(() => cb_result(Status.NotFound));

                return;
            });
        }

        public bool SupportsOneBoxPerformerNotableBandMembers => true;
        /// <summary>
        /// Unlike the other performer panels, this query does not pass ContentPreferencesString. On
        /// success the mapped list is posted in a new Result; a failure is rewrapped from the
        /// failed result into the list-typed Result.
        /// </summary>
        public void GetOneBoxPerformerNotableBandMembers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                long performerId = performer.GetSourceIds().FirstOrDefault();

                if (_library.State.Metadata.RecommendationContext.Collections.Count>0 && performerId != 0)
                {
                    var result = await _library.State.Metadata.Discover_PerformerNotableBandMembers(_library.State.Metadata.RecommendationContext, performerId, profileid);
                    if (result.IsSuccess)
                    {
                        DataList<PerformerLite> ret = _library.MapToLibrary(result.Value);
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(ret)));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(result)));
                }
                else
                    clientcx.Post(() => cb_result(Status.NotFound));
                return;
            });
        }

        public bool SupportsOneBoxAlbumNotableContributors => true;
        /// <summary>
        /// Forwards with languagePreferences set to null.
        /// </summary>
        public void GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            GetOneBoxAlbumNotableContributors(album, profileid, cb_result, null);
        }

        /// <summary>
        /// Keyed by the album's first source id, where 0 means none and gives NotFound. On success
        /// each entry's Albums and Performer are mapped onto the library in place before the list
        /// is posted.
        /// </summary>
        public void GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> languagePreferences)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                long albumId = album.GetSourceIds().FirstOrDefault();

                if (_library.State.Metadata.RecommendationContext.Collections.Count>0 && albumId != 0)
                {
                    var result = await _library.State.Metadata.Discover_AlbumNotableContributors(_library.State.Metadata.RecommendationContext, albumId, profileid, languagePreferences);
                    if (result.IsSuccess)
                    {
                        foreach (var perfResult in result.Value)
                        {
                            perfResult.Albums = _library.MapToLibrary(perfResult.Albums);
                            perfResult.Performer = _library.MapToLibrary(perfResult.Performer);
                        }
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result.Value)));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                }
                else
                    clientcx.Post(() => cb_result(Status.NotFound));
                return;
            });
        }

        public bool SupportsOneBoxTopPerformers => true;
        /// <summary>
        /// NotFound comes back when discovery is off or the context is empty; a failed discover
        /// call is rewrapped with its status and posted.
        /// </summary>
        public void GetOneBoxTopPerformers(Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
        {
            Post(async delegate(ClientContext clientcx)
            {
                bool config_discovery_features = _library.State.Config.DiscoveryFeaturesSupported;
                if (config_discovery_features && _library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // The profile's performers come from the discover service, mapped onto the
                    // library.
                    var found = await _library.State.Metadata.Discover_RecommendedPerformers(_library.State.Metadata.RecommendationContext, profileid, null);
                    Result<DataList<PerformerLite>> result;
                    if (found.IsSuccess)
                    {
                        // Seeding with the shared empty list means a successful query with no
                        // qualifying performer reports success with an empty list rather than
                        // NotFound.
                        result = new Result<DataList<PerformerLite>>(EmptyDataList<PerformerLite>.Instance);
                        foreach (PerformerWithExtras child in _library.MapToLibrary(found.Value))
                        {
                            // Only the first library performer with images, works and positive
                            // seconds played for this profile is returned. The list therefore
                            // holds at most one performer, and it stays empty when none
                            // qualifies.
                            if (child.Performer is not LibraryPerformer performer || !performer.HasImagesFalseNegativesOk() || performer.WorkCount <= 0 || performer.GetSecondsPlayed(profileid.GuidData) <= 0)
                                continue;
                            // The break stops at the first qualifier, so the order of the mapped
                            // recommendations decides which performer is shown.
                            result = new Result<DataList<PerformerLite>>(new PerformerLite[] { performer }.ToDataList());
                            break;
                        }
                    }
                    else
                        result = new Result<DataList<PerformerLite>>(found);
                    clientcx.Post(() => cb_result(result));
                }
                else
                    clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        public bool SupportsOneBoxGenresForYou => true;
        /// <summary>
        /// Only a successful query yields data. Any failure, as well as disabled discovery or an
        /// empty context, reaches the caller as NotFound; only failures other than NotFound are
        /// logged first.
        /// </summary>
        public void GetOneBoxGenresForYou(Sooid profileid, ResultCallback<DataList<OneBox_GenreForYou>> cb_result)
        {
            Post(async clientcx =>
            {
                bool config_discovery_features = _library.State.Config.DiscoveryFeaturesSupported;
                if (config_discovery_features && _library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // On success the genres are posted as a data list with no library mapping
                    // step.
                    var result = await _library.State.Metadata.Discover_GenresForYou(_library.State.Metadata.RecommendationContext, profileid);
                    if (result.IsSuccess)
                    {
                        DataList<OneBox_GenreForYou> ret = result.Value.ToDataList();
                        clientcx.Post(() => cb_result(new Result<DataList<OneBox_GenreForYou>>(ret)));
                        return;
                    }
                    else if (result.Status != Status.NotFound)
                    {
                        Log.WriteInfo($"Discover_GenresForYou : {result.Status} [query skipped for profile:{profileid}, profile library empty:{'?'}]");
                    }
                }
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            });
        }

        public bool SupportsOneBoxFeaturedPerformers => true;
        /// <summary>
        /// Built from the local performer index alone, with no discover call, so it works with an
        /// empty recommendation context as long as discovery is enabled; the work runs
        /// synchronously inside Post.
        /// </summary>
        public void GetOneBoxFeaturedPerformers(Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // Caps how many performers one call returns.
                int max = 5;

                // popularity sorted list, with certain things filtered out of result set.
                List<LibraryPerformer> sel = new List<LibraryPerformer>();

                // Ranks every indexed performer by seconds played for this profile, with ties
                // broken by PerformerPopularity and a missing popularity counted as 0.
                // OrderByDescending sorts the whole index before the loop can stop early.
                foreach (var x in _library.Index.Performers.OrderByDescending(x => x.GetSecondsPlayed(profileid.GuidData)).ThenByDescending(x => x.PerformerPopularity ?? 0))
                {
                    if (x.HasImagesFalseNegativesOk())
                    {
                        // perf_pop holds ComposerPopularity and composer_pop holds
                        // PerformerPopularity. The test therefore keeps performers whose
                        // PerformerPopularity is above 0.3 and more than 1.5 times their
                        // ComposerPopularity: 0.6 against 0.3 passes since 0.6 > 0.45, while 0.6
                        // against 0.5 fails since 0.6 < 0.75. A null ComposerPopularity counts as
                        // 0, so only the 0.3 floor applies.
                        var perf_pop = x.ComposerPopularity ?? 0;
                        var composer_pop = x.PerformerPopularity ?? 0;
                        if (composer_pop > 0.3 && composer_pop > perf_pop * 1.5)
                        {
                            sel.Add(x);
                        }
                        // The cap is checked right after an add, so sel never grows beyond 250,
                        // and the scan ends as soon as it reaches that size.
                        if (sel.Count == 250)
                            break;
                    }
                }

                // Picks up to max candidates at random without replacement; each chosen index is
                // removed from sel, so no performer repeats. With 3 candidates, all 3 come back in
                // random order; with none, the caller gets a successful empty list rather than
                // NotFound.
                var ret = new List<PerformerLite>();
                // A fresh Random per call means the selection can differ between calls even when
                // the index is unchanged.
                var r = new Random();
                while (ret.Count < max && sel.Count > 0)
                {
                    var next = r.Next(sel.Count);
                    var result = sel[next];
                    sel.RemoveAt(next);
                    ret.Add(result);
                }

                clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(ret.ToDataList())));

                return;
            });
        }

        public bool SupportsOneBoxRecommendedPerformers => true;
        /// <summary>
        /// Forwards with languagePreferences set to null.
        /// </summary>
        public void GetOneBoxRecommendedPerformers(Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            GetOneBoxRecommendedPerformers(profileid, cb_result, null);
        }

        /// <summary>
        /// Asks for at most limit (5) recommendations. A success is posted as the returned items
        /// turned into a data list, with no MapToLibrary step here. Every failure, and likewise
        /// disabled discovery or an empty context, reaches the caller as NotFound, with failures
        /// other than NotFound logged first.
        /// </summary>
        public void GetOneBoxRecommendedPerformers(Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> languagePreferences)
        {
            Post(async clientcx =>
            {
                //Preferences
                int limit = 5;

                bool config_discovery_features = _library.State.Config.DiscoveryFeaturesSupported;
                if (config_discovery_features && _library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_RecommendedPerformers(_library.State.Metadata.RecommendationContext, profileid, languagePreferences, limit);
                    if (result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result.Value.ToDataList())));
                        return;
                    }
                    else if (result.Status != Status.NotFound) // Don't warn for not found
                    {
                        Log.WriteInfo($"Discover_RecommendedPerformers : {result.Status} [query skipped for profile:{profileid}, unheard perf list empty:{'?'}]");
                    }
                }
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            });
        }

        public bool SupportsOneBoxWorkTopTracks => true;
        /// <summary>
        /// Unlike the other panels, an empty recommendation context or a zero work id returns
        /// success with an empty track list instead of NotFound; only disabled discovery gives
        /// NotFound.
        /// </summary>
        public void GetOneBoxWorkTopTracks(WorkLite work, Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // A library work is identified by its first source id and any other work by its
                // WorkId; a library work without source ids ends with 0.
                long work_id = 0;
                if (work is LibraryWork c_w)
                {
                    work_id = c_w.SourceIds.FirstOrDefault();
                }
                else
                {
                    work_id = work.WorkId;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count>0 && work_id != 0)
                {
                    var result = await _library.State.Metadata.Discover_WorkTopTracks(_library.State.Metadata.RecommendationContext, work_id, profileid, ContentPreferencesString);
                    if (result.IsSuccess)
                    {
                        DataList<TrackLite> ret = _library.MapToLibrary(result.Value);
                        clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(ret)));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(result)));
                }
                else
                    clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(EmptyDataList<TrackLite>.Instance)));
                return;
            });
        }

        public bool SupportsOneBoxPerformerTopTracks => true;

        public bool SupportsOneBoxPerformerTopTracksV2 => true;

        /// <summary>
        /// Requires a positive first source id, so a zero or negative id gives NotFound. On success
        /// the returned tracks are placed, as returned, in the Popular list of a new
        /// PerformerTopTracks; failures are rewrapped with their status.
        /// </summary>
        public void GetOneBoxPerformerTopTracksV2(PerformerLite performer, Sooid profileid, ResultCallback<PerformerTopTracks> cb_result)
        {
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(new Result<PerformerTopTracks>(Status.NotFound)));
                    return;
                }

                long performerId = performer.GetSourceIds().FirstOrDefault();

                if (_library.State.Metadata.RecommendationContext.Collections.Count>0 && performerId > 0)
                {
                    var result = await _library.State.Metadata.Discover_PerformerTopTracks(_library.State.Metadata.RecommendationContext, performerId, profileid, ContentPreferencesString, null);
                    if (result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(new Result<PerformerTopTracks>(new PerformerTopTracks { Popular = result.Value.ToDataList() })));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<PerformerTopTracks>(result)));

                }
                else
                    clientcx.Post(() => cb_result(new Result<PerformerTopTracks>(Status.NotFound)));
                return;
            });
        }

        public bool SupportsOneBoxAlbumMoreFromArtist => true;

        /// <summary>
        /// Delegates to AlbumMoreFromArtist with the same arguments and adds no discovery or
        /// context checks of its own.
        /// </summary>
        public void GetOneBoxAlbumMoreFromArtist(AlbumLite album, Sooid profileid, ResultCallback<AlbumMoreFromArtist> cb_result)
        {
            AlbumMoreFromArtist(album, profileid, cb_result);
        }

        /// <summary>
        /// Unlike the fixed true flags above, daily-picks support follows the _supports_daily_picks
        /// field.
        /// </summary>
        public bool SupportsDailyPicks => _supports_daily_picks;

        // Persists one profile's exclusions to its own registry row, keyed
        // independently per profile.
        private void SaveBlacklistToRegistry(Guid profileGuid)
        {
            // _blacklistGate decides per profile whether writing is allowed; only when it agrees
            // is the profile's in-memory set encoded and stored.
            if (!_blacklistGate.ShouldSave(profileGuid))
            {
                // The stored blob could not be decoded, so it is left as it is
                // rather than overwritten.
                Log.WriteDebug($"[dailypicks] blacklist save skipped, blob unreadable: profile={profileGuid}");
                return;
            }

            // The row name must match the one LoadBlacklistFromRegistry reads: one row per profile
            // GUID in the "Core" registry.
            string propertyName = $"home_daily_picks_blacklist_{profileGuid}";
            EldelinRegistry registry = new EldelinRegistry("Core", propertyName);

            // With no in-memory set for the profile nothing is written, so an existing row keeps
            // its old contents.
            if (_homeRecommendationBlacklists.TryGetValue(profileGuid, out var blacklist))
            {
                registry.String = DailyPicksBlacklist.Encode(blacklist);
            }
        }

        // Loads one profile's exclusions from its own registry row, falling back
        // to an empty set when the row cannot be read.
        private void LoadBlacklistFromRegistry(Guid profileGuid)
        {
            // Same per-profile row name as SaveBlacklistToRegistry, so a save and a later load
            // meet on one row.
            string propertyName = $"home_daily_picks_blacklist_{profileGuid}";
            try
            {
                EldelinRegistry registry = new EldelinRegistry("Core", propertyName);
                // A missing row leaves both the in-memory set and the gate untouched, so the
                // profile keeps whatever set it already had, or none.
                if (!registry.Exists)
                {
                    return;
                }

                // Decode is given today's local date. Any exception it or the registry read throws
                // lands in the catch below.
                Dictionary<long, DateOnly> decoded = DailyPicksBlacklist.Decode(registry.MultiLineString, DateOnly.FromDateTime(DateTime.Now));

                // After an earlier failed load, keep what was learned meanwhile.
                if (_blacklistGate.LoadFailed(profileGuid) && _homeRecommendationBlacklists.TryGetValue(profileGuid, out Dictionary<long, DateOnly> learned))
                {
                    decoded = DailyPicksBlacklist.Merge(decoded, learned);
                }

                // After a successful decode, the stored set replaces the in-memory one; entries
                // learned meanwhile are merged in only when the previous load had failed.
                _homeRecommendationBlacklists[profileGuid] = decoded;
                // Recording success here ends the current run of failures, so a later failure
                // warns again.
                _blacklistGate.MarkLoadSucceeded(profileGuid);
            }
            catch (Exception ex)
            {
                // Warn once per run of consecutive failures.
                if (_blacklistGate.MarkLoadFailed(profileGuid))
                {
                    Log.WriteWarning($"[dailypicks] blacklist unreadable, serving with none and leaving the blob intact: profile={profileGuid} err={ex.Message}");
                }
                // On failure an existing set is kept, so exclusions learned in memory survive;
                // otherwise an empty set is installed, so the profile then has an entry.
                if (!_homeRecommendationBlacklists.ContainsKey(profileGuid))
                {
                    _homeRecommendationBlacklists[profileGuid] = new Dictionary<long, DateOnly>();
                }
            }
        }

        public void GetDailyPicks(Sooid profileid, DailyPicksParameters parameters, ResultCallback<DataList<DailyPicksBox>> cb_result)
        {
            // The daily-picks work runs in the overload that takes the client context, queued
            // through Post like the panel getters.
            Post(clientcx => GetDailyPicks(clientcx, profileid, parameters, cb_result));
        }

        // Removes every cached daily-picks row that belongs to the profile and
        // returns how many were removed.
        private static int DeleteDailyPicksRowsForProfile(Guid profileGuid)
        {
            try
            {
                int removed = 0;
                // Keys come from the full "Core" property list, filtered to this profile by
                // DailyPicksRowCache.KeysForProfile, and each is deleted in turn.
                foreach (string key in DailyPicksRowCache.KeysForProfile(EldelinRegistry.GetProperties("Core"), profileGuid))
                {
                    new EldelinRegistry("Core", key).Delete();
                    removed++;
                }
                return removed;
            }
            catch (Exception ex)
            {
                // A failure partway through returns 0 even when some rows were already deleted, so
                // the returned count can be lower than the rows actually removed.
                Log.WriteWarning($"[dailypicks] failed to delete the local row cache entries: profile={profileGuid} error={ex.Message}");
                return 0;
            }
        }

        // Removes row-cache entries for days that have already passed.
        private static void PruneStaleDailyPicksRows(DateTime today)
        {
            try
            {
                int removed = 0;
                // Staleness is judged by DailyPicksRowCache.StaleKeys against the today value the
                // caller passes in.
                foreach (string key in DailyPicksRowCache.StaleKeys(EldelinRegistry.GetProperties("Core"), today))
                {
                    new EldelinRegistry("Core", key).Delete();
                    removed++;
                }
                // Only a nonzero prune is logged, so a run with nothing stale stays quiet.
                if (removed > 0)
                {
                    Log.WriteInfo($"[dailypicks] pruned stale local row cache entries: count={removed}");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so pruning never throws to the caller; rows
                // deleted before the failure stay deleted.
                Log.WriteWarning($"[dailypicks] failed to prune stale local row cache entries: {ex.Message}");
            }
        }

        // Replays a cached row to the callback. When the row cannot be replayed
        // an empty list is reported and false is returned.
        private bool TryReplayDailyPicksRow(DailyPicksBoxesContainer row, Sooid profileid, Guid profileGuid, string rowKey, ClientContext clientcx, ResultCallback<DataList<DailyPicksBox>> cb_result)
        {
            DataList<DailyPicksBox> boxes;
            try
            {
                // Any exception from turning the cached container into boxes for this profile is
                // caught here instead of reaching the caller.
                boxes = ReplayDailyPicksRow(row, profileid, profileGuid);
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"[dailypicks] failed to replay the row: profile={profileGuid} key={rowKey} error={ex}");
                // A row that cannot be replayed is reported as a successful empty list, not as an
                // error status.
                clientcx.Post(() => cb_result(new Result<DataList<DailyPicksBox>>(EmptyDataList<DailyPicksBox>.Instance)));
                return false;
            }

            clientcx.Post(() => cb_result(new Result<DataList<DailyPicksBox>>(boxes)));
            // Both outcomes post the callback exactly once, so false tells the caller the row
            // failed, not that a result is still owed.
            return true;
        }
    }
}
