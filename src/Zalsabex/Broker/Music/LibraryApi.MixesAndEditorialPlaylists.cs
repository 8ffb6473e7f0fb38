/*
 * Turns discover-service answers into daily-picks boxes, mixes and editorial playlists for a
 * profile, and keeps a per-profile blacklist of processed ids. Public entry points queue their
 * work with Post and answer through clientcx.Post, so callbacks run on the caller's context.
 * ReplayDailyPicksRow fills the metadata cache with seed albums and performers, then builds one
 * box per response entry through CreateDailyPicksBoxFromBox and ComputeDailyPicksDisplay. The
 * blacklist map, its load gate, the set of profiles with a background mix fetch, and the editorial
 * playlist map are state shared by these methods. The blacklist for a profile must go through
 * EnsureBlacklist before any step that indexes it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Base;

using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Exceptions;

using Zalsabex.Media;




using SharedResult = System.UInt32;
using Zalsabex.Metadata;

using Meltelio;

using Zalsabex.Http;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.DiscoverService;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.Broker.Music;


using ZoneChangeResult = System.Sooid;
using Result = Base.Result;
using Status = Base.Status;
using UserId = System.Sooid;
using Zalsabex.Kv;
#pragma warning disable 0168 // variable declared but not used.

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>,
                                      LocalLibrary,
                                      Api.Library
    {
        /// <summary>
        /// Builds the API boxes for one daily-picks row. Boxes that CreateDailyPicksBoxFromBox
        /// rejects as null are left out, so the result can be shorter than row.Boxes. Each kept box
        /// is then stamped with the row's GeneratedForDate. The profile id drives the recommendable
        /// filter, and the profile Guid is used only in the log.
        /// </summary>
        DataList<Api.DailyPicksBox> ReplayDailyPicksRow(
            Zalsabex.ServiceProxies.DiscoverService.DailyPicksBoxesContainer row,
            Sooid profileid,
            Guid profileGuid)
        {
            // Inflate the top-level seeds first so the per-box lookups below find them cached.
            if (row.SeedAlbums?.albums?.Count > 0)
            {
                // The ids are joined only for the debug line, for example "a1,a2" for two seed
                // albums.
                var albumIds = string.Join(",", row.SeedAlbums.albums.Select(a => a.albumId));
                Log.WriteDebug($"[dailypicks] inflating top-level seed albums: count={row.SeedAlbums.albums.Count} ids=[{albumIds}]");
                // The return value is not kept. The call runs for its effect of loading the seed
                // albums through the recommendation context.
                _library.State.Metadata.GetAlbumLites(_library.State.Metadata.RecommendationContext, row.SeedAlbums);
            }
            else
            {
                Log.WriteDebug("[dailypicks] no top-level seed albums in response");
            }

            if (row.SeedPerformers?.performers?.Count > 0)
            {
                // As with albums, the ids are joined only so the log line can show them.
                var performerIds = string.Join(",", row.SeedPerformers.performers.Select(p => p.performerId));
                Log.WriteDebug($"[dailypicks] inflating top-level seed performers: count={row.SeedPerformers.performers.Count} ids=[{performerIds}]");
                // The result is discarded here as well. The later seed-performer lookups read from
                // the metadata cache.
                _library.State.Metadata.GetPerformerLites(_library.State.Metadata.RecommendationContext, row.SeedPerformers);
            }
            else
            {
                Log.WriteDebug("[dailypicks] no top-level seed performers in response");
            }

            // A box is mapped to null when it has no discover response or no renderable content.
            // The Where drops those before the list is built.
            var boxes = row.Boxes
                .Select(box => CreateDailyPicksBoxFromBox(box, profileid))
                .Where(box => box != null)
                .ToDataList();
            // The date is copied onto each kept box after construction, because
            // CreateDailyPicksBoxFromBox has no access to the row.
            foreach (var box in boxes)
                box.GeneratedForDate = row.GeneratedForDate;

            // box_count is row.Boxes.Length, so it includes boxes dropped above. A null entry
            // shows as "null" in the types list.
            Log.WriteDebug($"[dailypicks] response: profile={profileGuid} box_count={row.Boxes.Length} types=[{string.Join(",", row.Boxes.Select(b => b?.BoxType ?? "null"))}] generated_for_date={row.GeneratedForDate} timestamp={row.Timestamp}");

            return boxes;
        }

        /// <summary>
        /// Indexes the blacklist map directly, so EnsureBlacklist must have run for the profile
        /// first. DailyPicksBlacklist.MaxStamp then reduces that profile's entries to a single
        /// date.
        /// </summary>
        DateOnly MaxBlacklistStamp(Guid profileGuid) =>
            DailyPicksBlacklist.MaxStamp(_homeRecommendationBlacklists[profileGuid]);

        /// <summary>
        /// Gives the profile a usable blacklist entry. The gate decides, from whether an entry
        /// already exists, if the stored copy is read. If nothing was loaded, an empty dictionary
        /// is added so later direct indexing works.
        /// </summary>
        void EnsureBlacklist(Guid profileGuid)
        {
            // ShouldLoad receives the current presence flag. The load decision therefore rests
            // with _blacklistGate and not with this method.
            if (_blacklistGate.ShouldLoad(profileGuid, _homeRecommendationBlacklists.ContainsKey(profileGuid)))
                LoadBlacklistFromRegistry(profileGuid);
            // This still runs after a load, and covers a profile with no stored blacklist.
            if (!_homeRecommendationBlacklists.ContainsKey(profileGuid))
                _homeRecommendationBlacklists[profileGuid] = new Dictionary<long, DateOnly>();
        }
        /// <summary>
        /// Empties a profile's blacklist, records the explicit clear on the gate, writes the empty
        /// list out, and deletes that profile's stored daily-picks rows. It answers Success, or
        /// NotSupported when discovery or daily picks are off.
        /// </summary>
        public void ClearDailyPicksBlacklist(
            Sooid profileid,
            ResultCallback cb_result)
        {
            Post(clientcx =>
                 {
                     // Both the discovery config flag and _supports_daily_picks must be true.
                     // Otherwise nothing is changed.
                     if (!_library.State.Config.DiscoveryFeaturesSupported ||
                         !_supports_daily_picks)
                     {
                         clientcx.Post(() => cb_result(Base.Status.NotSupported));
                         return;
                     }
                     var guid = profileid.GuidData;
                     var removedCount = 0;
                     // removedCount stays 0 for a profile with no entry, and is used only in the
                     // log line.
                     if (_homeRecommendationBlacklists.TryGetValue(guid, out var entries))
                         removedCount = entries.Count;
                     // The map entry is replaced before saving, so SaveBlacklistToRegistry writes
                     // an empty list rather than the old one.
                     _homeRecommendationBlacklists[guid] = new Dictionary<long, DateOnly>();
                     _blacklistGate.MarkExplicitClear(guid);
                     SaveBlacklistToRegistry(guid);
                     // Rows are deleted only after the blacklist has been saved. rowsDeleted is
                     // used only for logging.
                     var rowsDeleted = DeleteDailyPicksRowsForProfile(guid);

                     Log.WriteDebug($"[dailypicks] blacklist cleared: profile={guid} entries_removed={removedCount} rows_deleted={rowsDeleted}");

                     clientcx.Post(() => cb_result(Base.Status.Success));
                 }
                 );
        }
        /// <summary>
        /// Answers the number of blacklisted ids for a profile. It reads stored data first when
        /// needed, and answers NotSupported under the same feature checks as the clear call.
        /// </summary>
        public void GetDailyPicksBlacklistCount(Sooid profileid, ResultCallback<int> cb_result)
        {
            Post(clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported ||
                    !_supports_daily_picks)
                {
                    clientcx.Post(() => cb_result((Base.Status)Base.Status.NotSupported));
                    return;
                }
                var guid = profileid.GuidData;
                EnsureBlacklist(guid); // make sure the registry has been read for this profile
                // Safe to index here because EnsureBlacklist has just put an entry in place. A
                // profile with nothing stored answers 0.
                var count = _homeRecommendationBlacklists[guid].Count;
                clientcx.Post(() => cb_result(new Result<int>(count)));
            });
        }
        /// <summary>
        /// Adds each processed id to the profile's blacklist with a date stamp, then saves it. Its
        /// caller must have run EnsureBlacklist, because the map is indexed directly further down.
        /// </summary>
        void UpdateBlacklistFromProcessedIds(Guid profileGuid, string[] processedIds, DateOnly localDate)
        {
            // A null array leaves the blacklist and the stored copy untouched.
            if (processedIds == null)
            {
                Log.WriteDebug($"[dailypicks] blacklist update skipped: processed_ids=null profile={profileGuid}");
                return;
            }
            // The Select below increments this counter while ToList runs, so the count is complete
            // by the time of the log line.
            var unparseable = 0;
            // Example: ["12", "", "abc", "0"] gives parsed = 1 (id 12) and unparseable = 1. The
            // empty string is filtered out first, and "0" parses but is dropped as 0 without being
            // counted.
            var ids = processedIds
                .Where(id => !string.IsNullOrEmpty(id))
                .Select(id =>
                {
                    if (long.TryParse(id, out var parsed))
                        return parsed;
                    unparseable++;
                    return 0L;
                })
                .Where(id => id != 0)
                .ToList();

            // count is the raw array length, including empty and dropped entries. The sample shows
            // at most the first three raw strings.
            Log.WriteDebug($"[dailypicks] processed ids received: count={processedIds.Length} parsed={ids.Count} unparseable={unparseable} sample=[{string.Join(",", processedIds.Take(3))}]");

            // When no usable id remains, nothing is saved.
            if (ids.Count == 0)
            {
                return;
            }

            var blacklist = _homeRecommendationBlacklists[profileGuid];
            foreach (var id in ids)
            {
                // For a new id, existing is the default DateOnly. StampFor gets that value, or the
                // id's current stamp, together with the local date.
                blacklist.TryGetValue(id, out var existing);
                blacklist[id] = DailyPicksLocalTime.StampFor(localDate, existing);
            }
            // "added" counts the parsed ids, including ones that were already present. Only total
            // reflects the real map size.
            Log.WriteDebug($"[dailypicks] blacklist after update: profile={profileGuid} added={ids.Count} total={_homeRecommendationBlacklists[profileGuid].Count}");

            // Saving happens once after all ids are stamped, not once per id.
            SaveBlacklistToRegistry(profileGuid);
        }
        /// <summary>
        /// Builds one API box from a service box, or returns null when it has no discover response
        /// or nothing renderable. It fills albums and genres, keeps only items IsRecommendable
        /// accepts for the profile, resolves a seed album or performer, and computes the display
        /// lists.
        /// </summary>
        Api.DailyPicksBox CreateDailyPicksBoxFromBox(Zalsabex.ServiceProxies.DiscoverService.DailyPicksBox box, Sooid profileid)
        {
            if (box?.DiscoverResponse == null)
            {
                // box may itself be null here. The ?. keeps the warning from throwing, and then
                // logs an empty type.
                Log.WriteWarning("No discover response found for box type: " + box?.BoxType);
                return null;
            }
            // A box with nothing renderable is dropped rather than emitted blank.
            if (!DailyPicksRowCache.HasRenderableContent(box))
            {
                // The seed shown in the log is AlbumId when present, otherwise PerformerId.
                Log.WriteDebug("[dailypicks] dropping a box with no MD2 content: type=" + box.BoxType + " seed=" + (box.AlbumId ?? box.PerformerId));
                return null;
            }
            // AlbumId takes precedence over PerformerId when both are set. The chosen one becomes
            // the box's ObjectId.
            var objid = Sooid.Parse(box.AlbumId ?? box.PerformerId);
            // Shared empty instances stand in until a source fills a list. The Count checks below
            // can then read them without null checks.
            DataList<AlbumLite> albums = EmptyDataList<AlbumLite>.Instance;
            DataList<PerformerLite> performers = EmptyDataList<PerformerLite>.Instance;
            DataList<TrackLite> tracks = EmptyDataList<TrackLite>.Instance;
            var db_daily_picks_response = box.DiscoverResponse;

            // Albums come from the plain albums container when the response carries one.
            if (db_daily_picks_response.AlbumsContainer != null)
            {
                // Seed from whichever MD2 source the daily-picks response actually carried.
                albums = _library.State.Metadata.GetAlbumLites(_library.State.Metadata.RecommendationContext, db_daily_picks_response.AlbumsContainer).ToDataList();
            }

            DataList<string> genres = null;
            // When a genre response is present, its albums replace any set from the container
            // above, and its genre names become the box's Genres.
            if (db_daily_picks_response.AlbumMoreFromGenreResponse != null)
            {
                albums = _library.State.Metadata.GetAlbumLites(
                    _library.State.Metadata.RecommendationContext,
                    (Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer)db_daily_picks_response.AlbumMoreFromGenreResponse).ToDataList();
                var genreSource = db_daily_picks_response.AlbumMoreFromGenreResponse.genres;
                // Null genre names are skipped. Genres remains null when the response has no genre
                // list at all.
                genres = genreSource?.Select(g => g.genre).Where(g => g != null).ToDataList();
            }

            // MapToLibrary resolves the lites back to their library objects
            // before the recommendable filter is applied.
            if (albums.Count > 0)
                albums = _library.MapToLibrary(albums).Where(x => IsRecommendable(profileid, x)).ToDataList();

            // IsRecommendable is checked per item with the profile id, the same way as for albums.
            if (performers.Count > 0)
                performers = _library.MapToLibrary(performers).Where(x => IsRecommendable(profileid, x)).ToDataList();

            if (tracks.Count > 0)
                tracks = _library.MapToLibrary(tracks).Where(x => IsRecommendable(profileid, x)).ToDataList();

            // itemType starts as "album" and is overwritten below according to the kind of objid.
            var itemType = "album";
            AlbumLite seedAlbum = null;
            PerformerLite seedPerformer = null;

            // An objid equal to Sooid.Empty skips the seed lookup, so both seeds stay null.
            if (objid != Sooid.Empty)
            {
                // Api.Utils.IsAlbumId decides the kind. Anything it rejects is looked up as a
                // performer.
                var id = TinySooid.Get(objid);
                if (Api.Utils.IsAlbumId(id))
                {
                    itemType = "album";
                    string resolvedFrom = null;
                    // Seed lookup order: visible library album, then by service id among visible
                    // albums, then the metadata cache.
                    seedAlbum = _library.GetAlbumById(id, quiet: true, require_has_references: true);
                    // resolvedFrom records which source answered, and is used only in the debug
                    // line.
                    if (seedAlbum != null)
                    {
                        resolvedFrom = "library";
                    }
                    else
                    {
                        // require_has_references is passed here too, as in the first lookup, so
                        // this path follows the same references requirement.
                        seedAlbum = _library.GetAlbumByServiceId(id, require_has_references: true);
                        if (seedAlbum != null)
                        {
                            resolvedFrom = "service_id";
                        }
                        else
                        {
                            // The metadata cache is the last resort. It is filled in part by the
                            // seed inflation that ReplayDailyPicksRow does before building boxes.
                            seedAlbum = _state.Metadata.GetCachedAlbumLite(id);
                            if (seedAlbum != null) resolvedFrom = "metadata_cache";
                        }
                    }
                    if (seedAlbum != null)
                    {
                        Log.WriteDebug($"[dailypicks] seed album found via {resolvedFrom}: album_id={box.AlbumId} box_type={box.BoxType}");
                    }
                    else
                    {
                        // A missing seed does not drop the box. It goes on with a null SeedAlbum,
                        // and the display step then excludes only by seed performer, if any.
                        Log.WriteWarning($"[dailypicks] seed album not found: album_id={box.AlbumId} box_type={box.BoxType}");
                    }
                }
                else
                {
                    itemType = "performer";
                    string resolvedFrom = null;
                    // Performer lookup order: visible library performer, then library lite, then
                    // the metadata cache.
                    seedPerformer = _library.GetPerformerById(id, quiet: true, require_has_references: true);
                    if (seedPerformer != null)
                    {
                        resolvedFrom = "library";
                    }
                    else
                    {
                        // GetPerformerLite is the second source, used after the full library
                        // performer lookup fails.
                        seedPerformer = _library.GetPerformerLite(id);
                        if (seedPerformer != null)
                        {
                            resolvedFrom = "library_lite";
                        }
                        else
                        {
                            seedPerformer = _state.Metadata.GetCachedPerformerLite(id);
                            if (seedPerformer != null) resolvedFrom = "metadata_cache";
                        }
                    }
                    if (seedPerformer != null)
                    {
                        Log.WriteDebug($"[dailypicks] seed performer found via {resolvedFrom}: performer_id={box.PerformerId} box_type={box.BoxType}");
                    }
                    else
                    {
                        // The box is still returned with SeedPerformer left null.
                        Log.WriteWarning($"[dailypicks] seed performer not found: performer_id={box.PerformerId} box_type={box.BoxType}");
                    }
                }
            }
            if(Api.Utils.IsAlbumId(TinySooid.Get(objid)))
            { itemType = "album"; }
            else
            { itemType = "performer"; }


            // The display lists depend on the reason and the resolved seeds, but never change
            // albums itself. The box carries both the full and the display lists.
            var (displayAlbums, displayArtists) = ComputeDailyPicksDisplay(
                box.Reason, albums, seedAlbum, seedPerformer);

            var return_box = new Api.DailyPicksBox
            {
                ObjectId = objid,
                OneBoxType = box.BoxType,
                Reason = box.Reason,
                ItemType = itemType,
                Albums = albums,
                Performers = performers,
                Tracks = tracks,
                SeedAlbum = seedAlbum,
                SeedPerformer = seedPerformer,
                Genres = genres,
                DisplayAlbums = displayAlbums,
                DisplayArtists = displayArtists,
            };

            return return_box;
        }

        /// <summary>
        /// Compute the "More like " display set and the Artists list. New
        /// releases are shown as they are; otherwise albums by the seed's
        /// performers are excluded.
        /// </summary>
        static (DataList<AlbumLite> displayAlbums, DataList<string> displayArtists) ComputeDailyPicksDisplay(
            string reason,
            DataList<AlbumLite> albums,
            AlbumLite seedAlbum,
            PerformerLite seedPerformer)
        {
            // Distinct "Artists" list: one per album by its stripped
            // "Artist1;;Artist2" credit.
            DataList<string> DedupeArtists(IEnumerable<AlbumLite> src)
            {
                // The list keeps the order of first appearance, while the HashSet only tracks
                // which names were already seen.
                var uniq = new List<string>();
                var seen = new HashSet<string>(StringComparer.Ordinal);
                foreach(var a in src)
                {
                    // The credit is stripped of links before comparison. Albums whose credit is
                    // empty after stripping add no artist.
                    var p = LibraryUtils.StripLinks(a.PerformedBy);
                    if(string.IsNullOrEmpty(p)) continue;
                    if(seen.Add(p)) uniq.Add(p);
                }
                return uniq.ToDataList();
            }

            // "New Release" is displayed as-is. Excluding the seed's performers here would
            // wipe the whole list, since those albums are by the same artist.
            if(reason == "new_release")
                return (albums, DedupeArtists(albums));

            // Seed names for exclusion: the seed album's main performers.
            var seedNames = new HashSet<string>(StringComparer.Ordinal);
            // A seed album's null or unnamed performers are skipped. seedNames is ordinal, but the
            // exclusion below compares ignoring case.
            var seedMain = seedAlbum?.MainPerformers;
            if(seedMain != null)
                foreach(var p in seedMain)
                    if(!string.IsNullOrEmpty(p?.Name))
                        seedNames.Add(p.Name);
            // Seed performer is joined on so a seed album with no resolved
            // performers still has something to exclude against.
            if(!string.IsNullOrEmpty(seedPerformer?.Name)) seedNames.Add(seedPerformer.Name);

            // Seed exclusion is best-effort. If we have no usable seed name, the seed's own
            // albums are not excluded — log it so a blank row is easy to triage.
            if(seedNames.Count == 0)
                Log.WriteInfo($"[dailypicks] no usable seed name (seed_album.MainPerformers + seed_performer empty), seed exclusion disabled reason={reason}");

            // An album is kept only if none of its split credits matches a seed name, ignoring
            // case. Example: seed name "A" removes an album credited "a;;B" and keeps one credited
            // "C". An empty seedNames keeps every album.
            var myLibAlbums = albums
                .Where(a => LibraryUtils.ContainsNone(
                    LibraryUtils.SplitAndTrimPerformedBy(a.PerformedBy).ToArray(),
                    seedNames.ToArray(),
                    StringComparison.OrdinalIgnoreCase))
                .ToDataList();
            // Artists are taken from the filtered albums, so an excluded seed artist does not show
            // up in the Artists list.
            return (myLibAlbums, DedupeArtists(myLibAlbums));
        }

        #region IMixesApi Members -----------------------------------------------

        /// <summary>
        /// Mix support follows only the discovery config flag.
        /// </summary>
        public bool SupportsMixes { get
            {
                return _state.Config.DiscoveryFeaturesSupported;
            }
        }
        /// <summary>
        /// Schedules a daily prefetch of a profile's mixes on the calling thread's timers, at most
        /// once per profile.
        /// </summary>
        void StartBackgroundGetMixes(
            Sooid profileid,
            DateTime localtime,
            IList<string> languagePreferences = null)
        {
            // Add reports false for a profile already started, so a second call adds no timers.
            if (!_mixes_started_bgfetch.Add(profileid))
                return;

            var now = localtime;
            // The fetch day is today when the hour is 5 or earlier, otherwise tomorrow. Example:
            // at 22:00 the day is tomorrow, and a jitter of 2.5 gives nextget at 02:30 tomorrow, a
            // wait of 4.5 hours. nextlocaltime is 05:00:01 of that day.
            var today = now.Hour <= 5
                ? now
                : (now + TimeSpan.FromDays(1));

            // we want to do the next get randomly between midnight and 5 am
            var jitter = Eldelin.Utils.Random.NextDouble() * 5;
            var nextget = (new DateTime(today.Year, today.Month, today.Day, 0, 0, 0) + TimeSpan.FromHours(jitter));
            var nextlocaltime = new DateTime(nextget.Year, nextget.Month, nextget.Day, 5, 0, 1);

            Log.WriteDebug($"[mixes] starting background fetch, now={now} nextget={nextget} nextlocaltime={nextlocaltime}");

            // When nextget is not after now, no timer is added.
            if (nextget > now)
            {
                var wait = nextget - now;
                CallingThread.Current.AddOneShotTimer(wait, () =>
                {
                    Log.WriteDebug($"[mixes] background fetching (first) for {nextlocaltime}");
                    BackgroundGetMixes(profileid, nextlocaltime, languagePreferences);

                    // After the first prefetch, a one-day periodic timer moves nextlocaltime
                    // forward a day on each tick and prefetches again.
                    CallingThread.Current.AddPeriodicTimer(TimeSpan.FromDays(1), () =>
                    {
                        // nextlocaltime is captured by the closure, so each tick adds one more day
                        // to the same variable.
                        nextlocaltime += TimeSpan.FromDays(1);

                        Log.WriteDebug($"[mixes] background fetching (subseq) for {nextlocaltime}");
                        BackgroundGetMixes(profileid, nextlocaltime, languagePreferences);

                        return false;
                    });
                });
            }
        }

        // Has the discover service make the profile's mixes for that local time ahead of the
        // client's request; the answer is not used here.
        void BackgroundGetMixes(Sooid profileid, DateTime localtime, IList<string> languagePreferences)
        {
            // The returned task is discarded with _.
            _ = new Zalsabex.ServiceProxies.DiscoverService.Proxy().PrefetchProfileMixes(profileid.GuidData.ToString(), localtime, _library.State.Metadata.RecommendationContext.Collections, languagePreferences);
        }

        /// <summary>
        /// The short overloads pass null preferences, so a stored language preference on the
        /// library is left unchanged.
        /// </summary>
        public void GetMixes(Sooid profileid, string localtime,
                             ResultCallback<DataList<Api.Mix>> cb_result)
        {
            GetMixes(profileid, localtime, cb_result, null);
        }
        public void GetMixes(Sooid profileid, DateTime localtime,
                             ResultCallback<DataList<Api.Mix>> cb_result)
        {
            GetMixes(profileid, localtime, cb_result, null);
        }
        public void GetMix(Sooid mixid, ResultCallback<Api.Mix> cb_result)
        {
            GetMix(mixid, cb_result, null);
        }

        public void GetMixes(Sooid profileid, string localtime,
                             ResultCallback<DataList<Api.Mix>> cb_result,
                             IList<string> languagePreferences)
        {
            // DateTimeOffset.Parse accepts an offset, but .DateTime keeps the written clock time
            // without converting it. For example, 08:00+02:00 becomes 08:00.
            DateTime dt = DateTimeOffset.Parse(localtime).DateTime;
            GetMixes(profileid, dt, cb_result, languagePreferences);
        }
        /// <summary>
        /// Fetches a profile's mixes on the library thread and retries failures by timer. The
        /// callback may fire more than once: Pending for each scheduled retry, then once with the
        /// final list or status.
        /// </summary>
        public void GetMixes(Sooid profileid, DateTime localtime,
                             ResultCallback<DataList<Api.Mix>> cb_result,
                             IList<string> languagePreferences)
        {
            Post(clientcx =>
                 {
                    // A non-null list is saved on the library, and also passed on to the service
                    // for this request.
                    if (languagePreferences != null)
                        _library._ContentLanguagePreferences = languagePreferences;
                    bool desperate = false;
                    // retry and desperate live outside _DoGetMixes, so every retry scheduled by
                    // timer sees and raises the same counter.
                    int retry = 0;
                    void _DoGetMixes(
                        Sooid profileid,
                        DateTime localtime,
                        ResultCallback<DataList<Api.Mix>> cb_result,
                        IList<string> languagePreferences)
                    {
                        Action doget = null;
                        // Retry delay: a failed first attempt is retried immediately; each retry
                        // comes back here, so a later failure waits retry × 15 s, e.g. 30 s after
                        // the second call, or 15, 30 or 45 minutes when desperate is set.
                        int delay = ++retry == 1 ? 0
                                  : desperate ? Eldelin.Utils.Random.Next(1, 4) * 15 * 60 * 1000
                                  : retry * 15 * 1000;

                        // The answer is handled back on this thread, which also holds the retry
                        // timers.
                        var thread = CallingThread.Current;
                        // doget only builds and starts the request. The actual call happens when
                        // it is invoked at the end of _DoGetMixes.
                        doget = () =>
                            new Zalsabex.ServiceProxies.DiscoverService.Proxy().ProfileMixes(profileid.GuidData.ToString(), localtime, _library.State.Metadata.RecommendationContext.Collections, languagePreferences)
                                    .ContinueWith(t => thread.Post(() =>
                                    {
                                        var r = t.Result;
                                        System.Threading.Timer res = null;
                                        if (r.IsSuccess)
                                        {
                                            // Each service mix is wrapped in a Mix bound to
                                            // _library and cast to the API type.
                                            var mixes = r.Value.mixes.Select(x => (Api.Mix)new Mix(_library, x)).ToDataList();
                                            clientcx.Post(() => cb_result(new Result<DataList<Api.Mix>>(mixes)));
                                            return;
                                        }
                                        else
                                        if (r.Status == Status.NotSupported)
                                        {
                                            // These statuses end the retries at once, with no
                                            // Pending sent first.
                                            clientcx.Post(() => cb_result(Status.NotSupported));
                                            return;
                                        }
                                        else
                                        if (r.Status == Status.NotFound)
                                        {
                                            clientcx.Post(() => cb_result(Status.NotSupported));
                                            return;
                                        }
                                        else
                                        if (r.Status == Status.ServiceUnavailable)
                                        {
                                            Log.WriteDebug("[mixes] GetMixes failed, retry in {0}ms (no proxy)", delay);
                                            // Each retry calls _DoGetMixes again, which raises
                                            // retry and works out a new delay before the next
                                            // request.
                                            res = thread.AddOneShotTimer(TimeSpan.FromMilliseconds(delay),
                                                                           () => _DoGetMixes(profileid, localtime, cb_result, languagePreferences));
                                        }
                                        else if (r.Status == Status.NetworkError || r.Status == Status.NetworkTimeout)
                                        {
                                            Log.WriteDebug($"[mixes] GetMixes failed, retry in {delay}ms (Status={r.Status})", delay);
                                            res = thread.AddOneShotTimer(TimeSpan.FromMilliseconds(delay),
                                                                           () => _DoGetMixes(profileid, localtime, cb_result, languagePreferences));
                                        }
                                        else
                                        {
                                            Log.WriteDebug($"[mixes] GetMixes returned '{r.Status}', retry in {delay}ms", delay);
                                            res = thread.AddOneShotTimer(TimeSpan.FromMilliseconds(delay),
                                                                           () => _DoGetMixes(profileid, localtime, cb_result, languagePreferences));
                                        }

                                        // Every retry branch sets res, so the caller is told
                                        // Pending each time a retry is scheduled, and is called
                                        // back again later with the final result.
                                        if (res != null) clientcx.Post(() => cb_result(Status.Pending));
                                    }));

                        // delay here is the value the next failure would wait for, not a pause
                        // before this fetch, which starts right away.
                        Log.WriteInfo($"Fetching mixes, delay={delay}, retry={retry}");

                        doget();
                    }
                     Log.WriteInfo("GetMixes");
                     _DoGetMixes(profileid, localtime, cb_result, languagePreferences);
                 });
        }
        /// <summary>
        /// Fetches one mix by id and answers exactly once. There is no retry: transient network and
        /// availability statuses are passed back unchanged.
        /// </summary>
        public void GetMix(Sooid mixid, ResultCallback<Api.Mix> cb_result,
                           IList<string> languagePreferences)
        {
            Post(clientcx =>
                 {
                    
                     // A null preference list is passed as null, not as an empty list.
                     new Zalsabex.ServiceProxies.DiscoverService.Proxy().Mix(
                         mixid.ToString(),
                         _library.State.Metadata.RecommendationContext.Collections,
                         ContentPreferencesString,
                         languagePreferences)
                         .ContinueWith(t => {
                             var r = t.Result;

                             // A success with no mix answers with a successful result holding
                             // null, not NotFound.
                             if (r.IsSuccess && r.Value.mix != null)
                             {
                                 // This continuation posts straight to the client context instead
                                 // of going back to the library thread.
                                 clientcx.Post(() => cb_result(new Result<Api.Mix>(new Mix(_library, r.Value.mix))));
                             }
                             else if (r.IsSuccess)
                             {
                                 clientcx.Post(() => cb_result(new Result<Api.Mix>((Zalsabex.Broker.Api.Mix)null)));
                             }
                             else
                             if (r.Status == Status.NotSupported)
                             {
                                 clientcx.Post(() => cb_result(Status.NotSupported));
                             }
                             else
                             if (r.Status == Status.NotFound)
                             {
                                 clientcx.Post(() => cb_result(Status.NotFound));
                             }
                             else
                             if (r.Status == Status.NetworkError || r.Status == Status.NetworkTimeout || r.Status == Status.ServiceUnavailable)
                             {
                                 clientcx.Post(() => cb_result(r.Status));
                             }
                             else
                             if (r.Status == Status.UnexpectedError)
                             {
                                 clientcx.Post(() => cb_result(Status.UnexpectedError));
                             }
                             else 
                             {   // some error (not transient)
                                 clientcx.Post(() => cb_result(Status.NotSupported));
                             }
                             ;
                         });
                 });
        }
        #endregion IMixesApi Members --------------------------------------------

        #region ZalsabexEditorialPlaylists Members ----------------------------------

        /// <summary>
        /// Editorial playlists are always reported as supported. The calls below still check the
        /// discovery config and collections.
        /// </summary>
        public bool SupportsZalsabexEditorialPlaylists { get { return true; } }

        /// <summary>
        /// Calls OnThreadExit on every cached editorial playlist when a mutation ends.
        /// </summary>
        void ZalsabexEditorialPlaylistsEndMutation()
        {
            foreach(var p in _zalsabexEditorialPlaylists.Values)
                p.OnThreadExit();
        }
        /// <summary>
        /// Fetches the profile's editorial playlists, stores each under its id, and answers with
        /// every playlist in the map. It answers NotFound when discovery is off or there are no
        /// recommendation collections.
        /// </summary>
        public void GetZalsabexEditorialPlaylists(
            UserId profileid,
            ResultCallback<DataList<Api.Playlist>> cb_result)
        {
            Post(clientcx =>
                 {
                     if (!_library.State.Config.DiscoveryFeaturesSupported ||
                         _library.State.Metadata.RecommendationContext.Collections.Count == 0)
                     {
                         clientcx.Post(() => cb_result((Status)Base.Status.NotFound));
                         return;
                     }

                     new Zalsabex.ServiceProxies.DiscoverService.Proxy().ZalsabexEditorialPlaylists(
                         profileid.GuidData.ToString(),
                         _library.State.Metadata.RecommendationContext.Collections,
                         ContentPreferencesString)
                             .ContinueWith(t => Post(() =>
                                   {
                                       var r = t.Result;
                                       // The answered playlists are kept by id, so a mutation's end
                                       // reaches them.
                                       if (r.Status == Status.Success)
                                           foreach (var playlist in r.Value.playlists)
                                               _zalsabexEditorialPlaylists[new Sooid(playlist.playlistId)] = new ZalsabexEditorialPlaylist(_library, playlist);
                                       // On success, the answer lists every cached playlist,
                                       // including any kept from earlier calls that this response
                                       // did not contain. On failure it carries only the status.
                                       clientcx.Post(() => cb_result(r.Status == Status.Success
                                                                    ? new Result<DataList<Api.Playlist>>(_zalsabexEditorialPlaylists.Values
                                                                          .Select(x => (Api.Playlist)x)
                                                                          .ToDataList())
                                                                    : new Result<DataList<Api.Playlist>>(r.Status)));
                                   }));
                 });
        }

        /// <summary>
        /// Fetches one editorial playlist by id and returns a new object that is not added to the
        /// cached map. It answers NotFound when discovery is off or there are no collections.
        /// </summary>
        internal void GetZalsabexEditorialPlaylist(
            Sooid playlistid,
            ResultCallback<Api.Playlist> cb_result)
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

                // No cancellation is possible because CancellationToken.None is passed.
                var result = await new Zalsabex.ServiceProxies.DiscoverService.Proxy().Playlist(
                    playlistid.ToString(),
                    _library.State.Metadata.RecommendationContext.Collections,
                    ContentPreferencesString,
                    System.Threading.CancellationToken.None);
                if (result.IsSuccess)
                {
                    // Construct a new ZalsabexEditorialPlaylist, somewhat independent of the db
                    // version. Client re-request will replace this version.
                    var playlist = new ZalsabexEditorialPlaylist(_library, result.Value.playlist, null);
                    clientcx.Post(() => cb_result(new Base.Result<Api.Playlist>(playlist)));
                }
                else
                {
                    // A failed result is wrapped as-is, so the caller receives the proxy's status.
                    clientcx.Post(() => cb_result(new Base.Result<Api.Playlist>(result)));
                }
            });
        }
        /// <summary>
        /// Fetches a playlist's tracks under the same checks as GetZalsabexEditorialPlaylist. The
        /// playlist answer is read as a tracks container and mapped back to library tracks.
        /// </summary>
        internal void GetZalsabexEditorialPlaylistTracks(Sooid playlistid, ResultCallback<IList<Api.TrackLite>> cb_result)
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

                var result = await new Zalsabex.ServiceProxies.DiscoverService.Proxy().Playlist(
                             playlistid.ToString(),
                             _library.State.Metadata.RecommendationContext.Collections,
                             ContentPreferencesString,
                             System.Threading.CancellationToken.None);
                if (result.IsSuccess)
                {
                    // The whole result value is cast to a tracks container, turned into track
                    // lites through the recommendation context, and then mapped to library
                    // objects.
                    var tracks = _library.MapToLibrary(_library.State.Metadata.GetTrackLites(_library.State.Metadata.RecommendationContext, (Zalsabex.ServiceProxies.MetadataService2.TracksContainer)result.Value));
                    clientcx.Post(() => cb_result(new Base.Result<IList<Api.TrackLite>>(tracks)));
                }
                else
                {
                    clientcx.Post(() => cb_result(new Base.Result<IList<Api.TrackLite>>(result)));
                }
            });
        }

        #endregion ZalsabexEditorialPlaylists Members -------------------------------
    }
}
