/*
 * Answers recently-added, listen-later and browse requests for performer albums, performer works
 * and work albums. Each public entry point posts its work to message_queue, returns early when
 * EnsureLoaded fails, builds its result, and posts the callback back through the client context.
 * Recents lists are added to _recents_lists, and listen-later lists are cached per profile id in
 * _listen_later_lists. The browse methods first collect local library items for the performer or
 * work. When the filters and streaming context allow, they also send those items to the browse
 * service. Whatever they have is then passed into a browser that the query manager manages.
 * UpdateListenLater adds played time to an album's listen-later entry and marks the album listened
 * once a configured threshold is crossed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Web;

using Meltelio;


using LevelDb;


using MessagePack;

using Msp = MessagePack.MessagePackSerializer;

using Zalsabex;
using Zalsabex.Audio;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Http;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;

using Zalsabex.ServiceProxies.BrowseService;
using AlbumBrowserSpec = Zalsabex.Broker.Api.AlbumBrowserSpec;
using WorkBrowserSpec = Zalsabex.Broker.Api.WorkBrowserSpec;

using SP = Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
    {
        public void GetRecentlyAdded (ResultCallback<SP.DataList<SP.RecentItem>> cb_result, Profile profile, Ooid zone_or_output_id)
        {
            // The mode is resolved on the calling thread, before the work is queued, so the queued
            // lambda only captures the resulting string.
            string mode = GetRecentsMode (zone_or_output_id);
            message_queue.Post (clientcx =>
            {
                // When EnsureLoaded returns false, this lambda returns without invoking cb_result
                // itself.
                if (!EnsureLoaded (clientcx, cb_result))
                    return;

                EnsureRecentsInitialized ();
                var ret = new RecentsList (_library, profile, 100, mode);
                // Every call creates and registers a new RecentsList, so repeated calls keep
                // adding entries instead of reusing one, unlike the per-profile cache in
                // GetListenLater.
                _recents_lists.Add (ret);

                // The callback is posted to the client context, so cb_result runs there rather
                // than on the message queue.
                clientcx.Post (() => cb_result (ret));
            });
        }

        /// <summary>
        /// Same flow as the overload above, except that langPreferences is passed through to the
        /// RecentsList constructor.
        /// </summary>
        public void GetRecentlyAdded (ResultCallback<SP.DataList<SP.RecentItem>> cb_result, Profile profile,
            Ooid zone_or_output_id, IList<string>? langPreferences)
        {
            string mode = GetRecentsMode (zone_or_output_id);
            message_queue.Post (clientcx =>
            {
                if (!EnsureLoaded (clientcx, cb_result))
                    return;

                EnsureRecentsInitialized ();
                var ret = new RecentsList (_library, profile, 100, mode, langPreferences);
                _recents_lists.Add (ret);
                clientcx.Post (() => cb_result (ret));
            });
        }

        public void GetListenLater (ResultCallback<SP.DataList<SP.ListenLaterItem>> cb_result, Profile profile, IList<string>? langPreferences)
            => message_queue.Post (clientcx =>
            {
                if (!EnsureLoaded (clientcx, cb_result))
                    return;

                ListenLaterList ret;
                // Lists are cached by profile id, so langPreferences only affects the first call
                // for a profile; later calls get the cached list whatever preferences they pass.
                if (!_listen_later_lists.TryGetValue (profile.ProfileId, out ret))
                {
                    ret = new ListenLaterList (_library, profile, langPreferences);
                    _listen_later_lists[profile.ProfileId] = ret;
                }

                clientcx.Post (() => cb_result (ret));
            });

        /// <summary>
        /// Runs only as many steps as needed: filtered plays return at once, and qualifying plays
        /// either mark the album listened or add deltaSeconds to its stored played duration.
        /// </summary>
        void UpdateListenLater(TrackLite track, Play play, int deltaSeconds)
        {
            // A null setting disables that rule entirely. If both settings are null, the
            // thresholds are never met and only the accumulated duration is updated.
            var seconds_is_never = BrokerConfig.ListenLaterUpdateSeconds == null;
            var seconds_threshold = seconds_is_never ? 0 : (int)BrokerConfig.ListenLaterUpdateSeconds;

            var percent_is_never = BrokerConfig.ListenLaterUpdatePercent == null;
            var percent_threshold = percent_is_never ? 0.0 : (double)BrokerConfig.ListenLaterUpdatePercent;

            var spotify    = track.IsSpotify();
            var roonradio  = track.IsGenerated();
            var playlist   = play.Origin == Origin.PlaylistRadio || play.Origin == Origin.PlaylistTrack;
            var radio      = track.Type == TrackType.Radio;
            var suppressed = play.Messages.Contains (PlayCritique.SuppressListenLaterIncrements);

            // Streaming-service tracks, generated tracks, playlist-originated plays, radio tracks
            // and plays flagged with SuppressListenLaterIncrements never count toward listen-later
            // progress.
            if (spotify || roonradio || playlist || radio || suppressed)
                return;

            try
            {
                var profile   = play.ProfileId;
                var album     = track.Album;
                // A null result means the profile has no listen-later entry for this album, so
                // nothing is recorded. A banned track is skipped the same way.
                var albumdata = QueryProfileListenLaterData (profile, album);
                if (albumdata != null && !track.GetIsBanned (albumdata.ProfileId))
                {
                    Lib.TracksByAlbumId (album.LibraryId, GetOrigin (play.Guid)).Then (result =>
                    {
                        if (result.IsSuccess)
                        {
                            // The album length used for the percentage rule sums only tracks not
                            // banned for the entry's profile, so banned tracks do not inflate the
                            // target.
                            var duration = result.Value.Where (x => !x.Track.GetIsBanned (albumdata.ProfileId))
                                                       .Select (x => x.Track.Details.Length)
                                                       .Sum();

                            // The new play's delta is added to the stored total before comparing.
                            // For example, 1000 stored plus 250 new gives 1250.
                            var total = albumdata.DurationPlayed + deltaSeconds;

                            // Either rule alone is enough. With duration 2400 and
                            // percent_threshold 0.5, a total of 1250 meets 1200 and marks the
                            // album listened even if the seconds threshold is higher.
                            if ((!seconds_is_never && total >= seconds_threshold) ||
                                (!percent_is_never && total >= duration * percent_threshold))
                            {
                                // A null IsFromMobile is treated as false.
                                SetListenLaterState (new Sooid (63, play.ProfileId), track.Album, ListenLaterState.ListenedTrue, null, play.IsFromMobile ?? false);
                            }
                            else
                            {
                                // Below both thresholds, only the stored played duration grows by
                                // deltaSeconds.
                                _UpdateListenLaterDuration (albumdata, deltaSeconds);
                            }
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Logs and swallows the exception, so a failure here does not propagate to the
                // caller recording the play.
                Log.Error (e, "Failed to determine track duration.");
            }
        }

        /// <summary>
        /// Builds local album items first, then optionally a service-side grouped browser. The
        /// callback receives either a PerformerAlbumsBrowser or the failed service result.
        /// </summary>
        public void GetPerformerAlbums(ResultCallback<PerformerAlbumsBrowser> cb_result, Profile profile, PerformerLite performer, AlbumBrowserSpec spec)
        {
            /* Put on queue */
            message_queue.Post(async clientcx =>
            {
                const string tag = "performer/albums";
                Log.WriteTrace($"[{tag}] Loading for {performer}");
                var sortenv = new SortEnv
                {
                    Language             = spec.UiLanguage,
                    LanguagePreferences  = spec.LanguagePreferences,
                    Library              = _library
                };

                var context = _library.State.Metadata.StreamingContext;
                // FirstOrDefault yields 0 when the performer has no source ids, and 0 disables
                // streaming below.
                var sid     = performer.GetSourceIds().FirstOrDefault();

                var perf = _library.GetPerformerById(performer);
                /* Null the library performer if it's doesn't exist, is VA, or is name-only. */
                if (perf != null && (perf.IsVariousArtists || perf.IsNameOnly))
                    perf = null;

                // Streaming is used only when no in-library, played or favorite requirement is
                // set, the performer has a nonzero source id, and the streaming context has
                // collections.
                var streaming = !spec.Filter.RequireInLibrary &&
                                !spec.Filter.RequireIsPlayed &&
                                !spec.Filter.RequireIsFavorite &&
                                sid != 0 && context.Collections.Count > 0;

                GroupedBrowser? streaming_browser = null;
                AlbumFilterInfo? filterinfo = null;
                PerformerAlbumsGroupKeyComputation? groupkey = null;

                var collections = LibraryItem.EmptyArray;
                // When perf is null, collections stays empty and groupkey stays null, and both
                // values flow into the browser unchanged.
                if (perf != null)
                {
                    groupkey = new PerformerAlbumsGroupKeyComputation(perf, spec.DisableEquivalenceBasedDuplicateHandling);
                    // This filter uses a fresh default spec rather than the caller's spec, so
                    // candidate selection ignores the request's user-facing filters.
                    var filter = new AlbumBrowserLibraryFilter(_library, profile, new AlbumBrowserSpec(), perf,
                        sortFunctionInfo: null,
                        groupKeyComputation: groupkey,
                        browserSpecificEnv: sortenv);

                    // Create count filter: clear limiting filters
                    var countSpec = spec.Clone();
                    // The count filter keeps the caller's other filters but drops the source,
                    // quality and group limits.
                    countSpec.Filter.RequireSources.Clear();
                    countSpec.Filter.ExcludeSources.Clear();
                    countSpec.Filter.RequireQualities.Clear();
                    countSpec.Filter.ExcludeQualities.Clear();
                    countSpec.Filter.RequireGroups.Clear();
                    countSpec.Filter.ExcludeGroups.Clear();

                    var countfilter = new AlbumBrowserLibraryFilter(_library, profile, countSpec, perf,
                        sortFunctionInfo: null,
                        groupKeyComputation: groupkey,
                        browserSpecificEnv: sortenv);

                    // Each candidate accepted by the default filter becomes an item keyed by its
                    // camel-cased group key, with the count filter's verdict supplied as the
                    // second selector.
                    collections = perf.GetAlbumBrowseCandidates()
                                      .Where(x => filter.Accepts(x))
                                      .ToBROWSELibraryItems(album => groupkey.GetGroupKey(album).PascalToCamelCase(),
                                                            album => countfilter.Accepts(album));
                }

                if (streaming)
                {
                    var browser_spec = spec.ToBROWSE();
                    var sw           = Stopwatch.StartNew();
                    var library_info = new LibraryInfo { libraryItems = collections };
                    // Discography versions of 0 or below are sent as 1.
                    var dv = Math.Max (1, spec.DiscographyVersion);
                    var result = await _browse.PerformerAlbumsV2(TinySooid.Get(sid).ToString(), 
                                                                 browser_spec,
                                                                 library_info,
                                                                 sortenv.LanguagePreferences,
                                                                 context.Collections,
                                                                 ContentPreferencesString,
                                                                 dv);
                                                                 
                    Log.WriteTrace($"[{tag}] Browser load from service took {sw.ElapsedMilliseconds}ms");

                    if (result.IsSuccess)
                    {
                        streaming_browser = result.Value;
                        filterinfo        = result.Value.filterInfo;
                    }
                    else
                    {
                        // On a service failure, no browser is built and the failed result is
                        // wrapped for the callback.
                        clientcx.Post(() => cb_result(new Result<PerformerAlbumsBrowser>(result)));
                        return;
                    }
                }

                // The browser is built even without streaming or a local performer, in which case
                // it receives null streaming data or a null performer.
                var browser = new PerformerAlbumsBrowser(profile, _library, spec, perf, streaming_browser, filterinfo, groupkey, sortenv);
                _library.QueryManager.Manage (browser);

                clientcx.Post(() => cb_result(browser));
            });
        }

        /// <summary>
        /// Follows the performer-albums flow, but it has no various-artists or name-only check, and
        /// RequireIsPlayed does not disable streaming.
        /// </summary>
        public void GetPerformerWorks(ResultCallback<PerformerWorksBrowser> cb_result, Profile profile, PerformerLite performer, WorkBrowserSpec spec)
        {
            /* Put on queue */
            message_queue.Post(async clientcx =>
            {
                var context = _library.State.Metadata.StreamingContext;
                var sid     = performer.GetSourceIds().FirstOrDefault();

                var perf = _library.GetPerformerById(performer);

                var streaming = !spec.Filter.RequireInLibrary &&
                                !spec.Filter.RequireIsFavorite &&
                                sid != 0 && context.Collections.Count > 0;

                GroupedBrowser? streaming_browser = null;
                WorkFilterInfo? filterinfo = null;

                var collections = LibraryItem.EmptyArray;
                if (perf != null)
                {
                    // Scans all library works with a default-spec filter bound to the performer,
                    // so the request's own filters do not narrow the local items.
                    var filter = new WorkBrowserLibraryFilter(_library, profile, new WorkBrowserSpec(), perf);
                    collections = _library.Works
                                          .Where(x => filter.Accepts(x))
                                          .ToBROWSELibraryItems();
                }

                if (streaming)
                {
                    var browser_spec = spec.ToBROWSE();
                    var sw           = Stopwatch.StartNew();
                    var library_info = new LibraryInfo { libraryItems = collections };
                    // Unlike the album browsers, this call sends no language preferences, content
                    // preferences or discography version.
                    var result       = await _browse.PerformerWorksV2 (TinySooid.Get(sid).ToString(), browser_spec, library_info, context.Collections);

                    Log.WriteTrace($"[performer/works] Browser load from service took {sw.ElapsedMilliseconds}ms");

                    if (result.IsSuccess)
                    {
                        streaming_browser = result.Value;
                        filterinfo        = result.Value.filterInfo;
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<PerformerWorksBrowser>(result)));
                        return;
                    }
                }

                var browser = new PerformerWorksBrowser(profile, _library, spec, perf, streaming_browser, filterinfo);
                _library.QueryManager.Manage(browser);

                clientcx.Post(() => cb_result(browser));
            });
        }

        /// <summary>
        /// Follows the performer-albums flow for a single work. Its SortEnv also carries the
        /// duplicate-disc handler from the profile's preferences at the client's level.
        /// </summary>
        public void GetWorkAlbums(ResultCallback<WorkAlbumsBrowser> cb_result, Profile profile, WorkLite work, AlbumBrowserSpec spec)
        {
            /* Put on queue */
            message_queue.Post(async clientcx =>
            {
                const string tag = "/work/albums";
                Log.WriteTrace($"[{tag}] Loading for {work}");

                var sortenv = new SortEnv
                {
                    Language             = spec.UiLanguage,
                    LanguagePreferences  = spec.LanguagePreferences,
                    Library              = _library,
                    DuplicateDiscHandler = profile.GetPreferences(clientcx.ClientLevel).DuplicateHandler
                };

                var context = _library.State.Metadata.StreamingContext;
                var sid     = work.GetSourceIds().FirstOrDefault();

                var w = _library.GetWorkById(work);

                var streaming = !spec.Filter.RequireInLibrary &&
                                !spec.Filter.RequireIsPlayed &&
                                !spec.Filter.RequireIsFavorite &&
                                sid != 0 && context.Collections.Count > 0;

                GroupedBrowser? streaming_browser = null;
                AlbumFilterInfo? filterinfo = null;
                MusicWorkAlbumsGroupKeyComputation? groupkey = null;

                var collections = LibraryItem.EmptyArray;
                if (w != null)
                {
                    // The group key is computed only when the work exists locally, and otherwise
                    // stays null for the browser.
                    groupkey = new MusicWorkAlbumsGroupKeyComputation(w, spec.DisableEquivalenceBasedDuplicateHandling);
                    var filter = new AlbumBrowserLibraryFilter(_library, profile, new AlbumBrowserSpec(), w,
                        groupKeyComputation: groupkey,
                        browserSpecificEnv: sortenv);
                    // filter.Accepts is passed as the second selector, the position where the
                    // performer path passes its count filter, instead of filtering the sequence
                    // first.
                    collections = w.GetBROWSELibraryItems(album => groupkey.GetGroupKey(album).PascalToCamelCase(),
                                                          album => filter.Accepts(album));
                }

                if (streaming)
                {
                    // If the spec names no app, ZalsabexNow is used for the request.
                    var browser_spec = spec.ToBROWSE(spec.RagApp ?? RagApp.ZalsabexNow);
                    var sw           = Stopwatch.StartNew();
                    var library_info = new LibraryInfo { libraryItems = collections };
                    var dv = Math.Max (1, spec.DiscographyVersion);
                    var result        = await _browse.ElementAlbumsV2(TinySooid.Get(sid).ToString(),
                                                                      browser_spec,
                                                                      library_info, 
                                                                      sortenv.LanguagePreferences,
                                                                      context.Collections,
                                                                      null,
                                                                      ContentPreferencesString,
                                                                      dv);

                    Log.WriteTrace($"[{tag}] Browser load from service took {sw.ElapsedMilliseconds}ms");

                    if (result.IsSuccess)
                    {
                        streaming_browser = result.Value;
                        filterinfo        = result.Value.filterInfo;
                    }
                    else
                    {
                        // Here the callback receives result.Status directly rather than a wrapped
                        // Result.
                        clientcx.Post(() => cb_result(result.Status));
                        return;
                    }
                }

                var browser = new WorkAlbumsBrowser(profile, _library, spec, w, streaming_browser, filterinfo, groupkey, sortenv);
                // Logs -1 when there is no streaming browser, meaning the service was not queried.
                Log.WriteTrace($"[{tag}]  new browser returns {streaming_browser?.paging.Count ??-1} total");
                _library.QueryManager.Manage (browser);

                clientcx.Post(() => cb_result (browser));
            });
        }
    }
}
