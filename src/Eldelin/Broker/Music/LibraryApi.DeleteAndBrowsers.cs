/*
 * Deletes library tracks and albums from their storage backends and builds the browsers for a
 * performer's albums and works. Every public method posts its work onto the client context,
 * returns early through EnsureLoaded if the library isn't ready, and posts its result back through
 * the callback. Deletion sorts each request by storage backend, runs each backend's delete in one
 * call and reports a status per file. It then hard-deletes the affected tracks on a one-shot
 * timer. The performer browsers send library items to the browse service, which returns grouped
 * results, and register the browser with the query manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Analytics;
using Eldelin.Broker.Api;
using Base;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Library
{
    /// <summary>
    /// Results can come back in a different order and count than todelete. Items that can't be
    /// placed get NotPossible first. An album can produce one result per file. Entries whose Track
    /// and Album are neither a LibraryTrack nor a LibraryAlbum get no result.
    /// </summary>
    public void DeleteTracks(ClientContext clientcx, ResultCallback<IList<DeleteResult>> cb_result, IList<DeletePreview> todelete)
    {
        clientcx.Post(() =>
        {
            if (!EnsureLoaded(clientcx, cb_result)) return;

            var ret = new List<DeleteResult>();
            var torun = new Dictionary<Storage.IStorageBackend, List<DeletePreview>>();

            // The analytics event is reported before any deletion is tried, so its counts describe
            // the request and not what was actually removed.
            EventManager.Instance.Report([new Event
            {
                Type = "core.library.tracks_deleted",
                Properties = {
                    {"n_tracks", todelete.Count},
                    {"n_tidal_tracks", todelete.Where(x => x.Track is LibraryTrack { HasReferences: true, FileKey: 0 }).Count()},
                    {"n_qobuz_tracks", todelete.Where(x => x.Track is QobuzLibraryTrack { HasReferences: true, FileKey: 0 }).Count()},
                    {"n_kkbox_tracks", todelete.Where(x => x.Track is KKBOXTrack { HasReferences: true, FileKey: 0 }).Count()},
                    {"n_local_tracks", todelete.Where(x => x.Track is LibraryTrack { HasReferences: true } and not QobuzLibraryTrack).Count()},
                    {"n_tidal_albums", todelete.Where(x => x.Album is LibraryAlbum { HasReferences: true, FileKey: 0 }).Count()},
                    {"n_qobuz_albums", todelete.Where(x => x.Album is QobuzLibraryAlbum { HasReferences: true, FileKey: 0 }).Count()},
                    {"n_kkbox_albums", todelete.Where(x => x.Album is KKBOXAlbum{ HasReferences: true, FileKey: 0 }).Count()},
                    {"n_local_albums", todelete.Where(x => x.Album is not null and not (LibraryAlbum { HasReferences: true })).Count()},
                }
            }]);

            // A Track match wins: an entry with both a LibraryTrack and a LibraryAlbum is grouped
            // only by its track's backend.
            foreach (var delete in todelete)
            {
                if (delete.Track is LibraryTrack track)
                {
                    // The lookup can return null for an unknown backend id; such a track falls
                    // through to NotPossible.
                    var backend = _state.Storage.GetStorageBackendById(track.StorageBackendId);
                    if (track.HasReferences && track.FileKey != 0 && backend != null)
                    {
                        if (!torun.TryGetValue(backend, out var deletes))
                            torun[backend] = deletes = [];

                        deletes.Add(delete);
                        continue;
                    }

                    // Don't even bother trying to delete it; it has no storage that we recognize.
                    ret.Add(new DeleteResult{
                        Preview=delete,
                        Status=DeleteStatus.NotPossible,
                    });
                    continue;
                }

                if (delete.Album is LibraryAlbum album)
                {
                    Storage.IStorageBackend backend;
                    // The album goes to the backend of its first track only. The assignment in the
                    // condition runs only once the reference and track-count checks pass, so an
                    // empty album never looks up a backend.
                    if (album.HasReferences && album.Tracks.Count > 0 && (backend = _state.Storage.GetStorageBackendById(album.Tracks.First.StorageBackendId)) != null)
                    {
                        if (!torun.TryGetValue(backend, out var deletes))
                            torun[backend] = deletes = [];

                        deletes.Add(delete);
                        continue;
                    }

                    // Don't even bother trying to delete it; it has no storage that we recognize.
                    ret.Add(new DeleteResult{
                        Preview=delete,
                        Status=DeleteStatus.NotPossible,
                    });
                    continue;
                }
            }

            // Collects track ids across every backend so that a single timer hard-deletes them
            // after all backends have run.
            var trackids_to_delete = new List<long>();
            foreach (var kvp in torun)
            {
                var files = new List<Sooid>();
                var backend = kvp.Key;
                var it = kvp.Value;

                var permittedDeletes = new List<DeletePreview>();
                var permittedTrackIds = new List<long>();
                // Each preview is expanded into its files. The preview is added once per file, so
                // files, permittedTrackIds and permittedDeletes stay index-aligned.
                foreach (var delete in it)
                {
                    var trackIds = new List<long>();
                    if (delete.Album != null)
                        trackIds.Add(delete.Album.AlbumId);

                    if (delete.Track != null)
                        trackIds.Add(delete.Track.TrackId);

                    // The album id and the track id go into one id list for GetTracks. Tracks with
                    // FileKey 0 have no file to delete and are dropped silently.
                    foreach (var track in _library.GetTracks(trackIds))
                        if (track.FileKey != 0)
                        {
                            files.Add(TinySooid.Get(track.FileKey));
                            permittedTrackIds.Add(track.TrackId);
                            permittedDeletes.Add(delete);
                        }
                }

                Debug.WriteDebug("[library] deleting {0} files from {1}", files.Count, backend.DisplayName);

                // i walks the three parallel lists. This relies on backend.Delete yielding one
                // result per file, in the order the files were passed.
                var i = 0;
                var fileskept = new List<Sooid>();
                foreach (var result in backend.Delete(files))
                {
                    ret.Add(new DeleteResult{
                        Preview=permittedDeletes[i],
                        Status=_Convert(backend, result),
                    });

                    // Only an Ok status moves the file into fileskept and the track into the
                    // hard-delete list. Other statuses are still reported through _Convert.
                    if (result == Storage.DeleteStatus.Ok) { fileskept.Add(files[i]); trackids_to_delete.Add(permittedTrackIds[i]); }
                    ++i;
                }

                // FakeDelete gets only the files the backend reported as deleted, keyed by the
                // backend's UniqueId.
                _storagemanager.FakeDelete(backend.UniqueId, fileskept);
            }

            // Scheduled only when at least one file was deleted.
            if (trackids_to_delete.Count > 0)
                CallingThread.Current.AddOneShotTimer(50, delegate
            {
                // These tracks have to be hard deleted from the database, which is expensive.
                // By holding off for a short time, we give time for the UI to refresh itself on the underlying track object.
                // Otherwise there are races between the bundle deletes below, tracks which are still viewed as existing, and
                // FD callbacks within the library, which briefly believe the track is still valid and restore its file, in turn
                // making its watchers believe it is back in library until the deletes complete.
                int batch = 0;
                // Forces the environment dirty once before the loop, not once per track.
                _library.Env.ForceDirty();
                foreach (var trackid in trackids_to_delete)
                {
                    // Only ids of TinySooid type 50 are hard-deleted. Other ids are skipped but
                    // still count toward the batch.
                    if (TinySooid.GetType(trackid) == 50)
                    {
                        // The track object is fetched before the database row is removed, so the
                        // in-memory object can still be deleted afterwards when it was found.
                        var track = _library.GetTrackById(trackid, /* album */ false, /* performer */ false);
                        _library.Database.DeleteTrack(TinySooid.Get(trackid));

                        if (track != null) track.Delete(_library.Env);
                    }

                    // The database is flushed every 2000 ids. For example, 4500 ids give flushes
                    // after the 2000th and 4000th.
                    if (++batch == 2000)
                    {
                        batch = 0;
                        _library.Database.Flush();
                    }
                }
            });

            // The results are posted at once, without waiting for the timer, so callers see the
            // statuses before the hard deletes happen.
            clientcx.Post(() => cb_result(ret));
        });
    }
    
        /// <summary>
        /// Waits for the library to load, then hands back the query object unchanged. The
        /// CONCRETEDATATYPE constraint lets it be returned as Query&lt;DATATYPE&gt;.
        /// </summary>
        public void Query<CONCRETEDATATYPE,DATATYPE>( ClientContext clientcx, ResultCallback<Query<DATATYPE>> cb_result, Query<CONCRETEDATATYPE,DATATYPE,MediaThread> query )
            where CONCRETEDATATYPE : class, DATATYPE
        {
            clientcx.Post(delegate
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                clientcx.Post(() => cb_result(query));
            });
        }

        /// <summary>
        /// Returns one ListenLaterList per profile id. It is built on the first call and reused
        /// after that.
        /// </summary>
        public void GetListenLaterList(ClientContext clientcx, ResultCallback<DataList<ListenLaterItem>> cb_result,  Profile profile, IList<string> langPreferences)
        {
            clientcx.Post(() =>
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                ListenLaterList ret;
                // langPreferences are used only when the list is first created. Later calls for
                // the same profile get the cached list, whatever preferences they pass.
                if (!_listen_later_lists.TryGetValue(profile.ProfileId, out ret))
                {
                    ret = new ListenLaterList(_library, profile, langPreferences);
                    _listen_later_lists[profile.ProfileId] = ret;
                }

                clientcx.Post(() => cb_result(ret));
            });
        }

        /// <summary>
        /// Adds deltaSeconds of play to an album. The album is marked Played once either enabled
        /// threshold is reached; otherwise only the stored duration is updated. Settings and
        /// albumdata are read before the async query, so the query's continuation uses those
        /// values.
        /// </summary>
        void _SynchronizeAlbumPlayDuration(Play play, Api.TrackLite track, int deltaSeconds)
        {
            var albumdata = _library.GetAlbumListenLaterData(track.Album, play.ProfileId);

            // A threshold set to Never is disabled. If both are Never, the album is never marked
            // Played here and only its duration grows.
            var seconds_is_never =
                _state.Settings.Get(Setting.ListenLaterAlbumThresholdDurationSeconds) == Setting.ListenLaterAlbumThresholdDurationSeconds.Value.Never;

            var seconds_threshold =
                _state.Settings.GetInt(Setting.ListenLaterAlbumThresholdDurationSeconds);

            var percent_is_never =
                _state.Settings.Get(Setting.ListenLaterAlbumThresholdDurationPercent) == Setting.ListenLaterAlbumThresholdDurationPercent.Value.Never;

            // The percent setting becomes a fraction, so 75 gives 0.75.
            var percent_threshold =
                _state.Settings.GetInt(Setting.ListenLaterAlbumThresholdDurationPercent) / 100.0;

            // Kick off an async query for the album, to see if we've played enough for it to actually count as played now.
            var si = _metadataql.PerformerAlbumOrdering(track.Performers.First()._SourceIdPrefix());
            _metadataql.Execute(new MetadataQLMediaRequestV2 {
                Frontend="web",
                Origin="RAAT",
                Context=play.ProfileId.ToString(),
                Requests=new List<MetadataQLMediaRequestV2.Request>{
                    new MetadataQLMediaRequestV2.Request{
                        Type=MetadataQLMediaRequestV2.RequestType.AlbumTracks,
                        AlbumTracksRequest=new MetadataQLMediaRequestV2.AlbumTracksRequest{
                            AlbumId=track.Album.AlbumId._SourceIdPrefix(),
                            Ordering=si.Item1,
                            SubOrdering=si.Item2,
                        },
                    },
                },
            }).ContinueWith(result => {
                // If the query fails, nothing is recorded, including this deltaSeconds.
                if (result.IsSuccess)
                {
                    var totalseconds =
                        result.Value
                        .Where(x => !x.Track.GetIsBanned(albumdata.ProfileId))
                        .Sum(x => x.Track.DurationInSeconds);

                    // Example: 1500 stored plus a delta of 300 gives 1800. With 2400 seconds of
                    // unbanned tracks and a 75 percent threshold, 1800 >= 1800, so the album is
                    // marked Played.
                    var durationPlayed = albumdata.DurationPlayed + deltaSeconds;
                    if ((!seconds_is_never && durationPlayed >= seconds_threshold) || (!percent_is_never && durationPlayed >= (totalseconds * percent_threshold)))
                        SetListenLaterState(new Sooid(63, play.ProfileId), track.Album, ListenLaterState.Played, null, play.IsFromMobile ?? false);
                    else
                        _UpdateListenLaterDuration(albumdata, deltaSeconds);
                }
            });
        }
        /// <summary>
        /// Builds the performer's album browser. Albums in the library are sent to the browse
        /// service, tagged with group keys and count flags. The service's grouped result and filter
        /// info go into the PerformerAlbumsBrowser.
        /// </summary>
        public void GetPerformerAlbumBrowser(ClientContext clientcx, ResultCallback<PerformerAlbumsBrowser> cb_result, Profile profile, PerformerLite performer, AlbumBrowserSpec spec)
        {
            clientcx.Post(async () =>
            {
                Log.WriteTrace($"[performer/albums] Loading for {performer}");

                var langenv = new SortEnv
                {
                    Language = spec.UiLanguage,
                    LanguagePreferences = spec.LanguagePreferences,
                    Library = _library,
                };

                var mediaCx = _library.State.Metadata.StreamingContext;
                var sourceId = performer.GetSourceIds().FirstOrDefault();
                var localPerformer = _library.GetPerformerById(performer, createifnecessary: true, force: false);

                // The streaming service is skipped when the filter needs library, played or
                // favorite state. It is also skipped when the performer has no source id
                // (FirstOrDefault gives 0) or there are no streaming collections.
                bool doStreamingBrowse = !spec.Filter.RequireInLibrary
                    && !spec.Filter.RequireIsPlayed
                    && !spec.Filter.RequireIsFavorite
                    && sourceId != 0
                    && mediaCx.Collections.Count > 0;

                PerformerAlbumsGroupKeyComputation groupkey = null;
                Zalsabex.ServiceProxies.BrowseService.GroupedBrowser streaming_browser_result_value = null;
                Zalsabex.ServiceProxies.BrowseService.AlbumFilterInfo streaming_browser_fi = null;
                Zalsabex.ServiceProxies.BrowseService.LibraryItem[] streaming_libraryItems = [];
                // GetPerformerById may return null. The browser is then built with no local
                // performer, no group key and no library items.
                if (localPerformer != null)
                {
                    groupkey = new PerformerAlbumsGroupKeyComputation(localPerformer, spec.DisableEquivalenceBasedDuplicateHandling);
                    // The default spec limits this filter to the performer's albums, so every
                    // library album of the performer is sent whatever the user's filter is.
                    var filter = new AlbumBrowserLibraryFilter(_library, profile, new AlbumBrowserSpec(), localPerformer, null, groupkey, langenv);

                    // The count filter keeps the user's spec minus its source, quality and group
                    // rules. Each item's second flag shows whether it counts under the remaining
                    // filters.
                    var countfilterspec = spec.Clone();
                    countfilterspec.Filter.RequireSources.Clear();
                    countfilterspec.Filter.ExcludeSources.Clear();
                    countfilterspec.Filter.RequireQualities.Clear();
                    countfilterspec.Filter.ExcludeQualities.Clear();
                    countfilterspec.Filter.RequireGroups.Clear();
                    countfilterspec.Filter.ExcludeGroups.Clear();
                    var countfilter = new AlbumBrowserLibraryFilter(_library, profile, countfilterspec, localPerformer, null, groupkey, langenv);

                    streaming_libraryItems = _library.Albums
                        .Where(x => filter.Accepts(x))
                        .ToBROWSELibraryItems(album => groupkey.GetGroupKey(album).PascalToCamelCase(), album => countfilter.Accepts(album));
                }

                if (doStreamingBrowse)
                {
                    var streaming_browser_spec = spec.ToBROWSE();
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var streaming_library_info = new Zalsabex.ServiceProxies.BrowseService.LibraryInfo {
                        libraryItems = streaming_libraryItems,
                    };
                    // The discography version is at least 1, so a spec value of 0 is sent as 1.
                    var version = Math.Max(1, spec.DiscographyVersion);
                    var streaming_browser_result = await _browse.PerformerAlbumsV2(TinySooid.Get(sourceId).ToString(), streaming_browser_spec, streaming_library_info, langenv.LanguagePreferences, mediaCx.Collections, ContentPreferencesString, version);
                    Log.WriteTrace($"[performer/albums] Browser load from service took {sw.ElapsedMilliseconds}ms");
                    if (streaming_browser_result.IsSuccess)
                    {
                        streaming_browser_result_value = streaming_browser_result.Value;
                        streaming_browser_fi = streaming_browser_result.Value.filterInfo;
                    }
                    else
                    {
                        // A failed service call is passed back as an error result and no browser
                        // is built or registered.
                        clientcx.Post(() => cb_result(new Base.Result<PerformerAlbumsBrowser>(streaming_browser_result)));
                        return;
                    }
                }

                // Without a streaming browse, the streaming values stay null and the browser works
                // from the library alone.
                var browser = new PerformerAlbumsBrowser(profile, _library, spec, localPerformer, streaming_browser_result_value, streaming_browser_fi, groupkey, langenv);
                // The browser is registered with the library's query manager before it is returned
                // to the client.
                _library.QueryManager.Manage(browser);

                clientcx.Post(() => cb_result(browser));
            });
        }

        /// <summary>
        /// Works version of the album browser. It has no group keys, no count filter and no version
        /// argument, and it doesn't call EnsureLoaded.
        /// </summary>
        public void GetPerformerWorkBrowser(ClientContext clientcx, ResultCallback<PerformerWorksBrowser> cb_result, Profile profile, PerformerLite performer, Eldelin.Broker.Api.WorkBrowserSpec spec)
        {
            clientcx.Post(async () =>
            {
                var mediaCx = _library.State.Metadata.StreamingContext;
                var sourceId = performer.GetSourceIds().FirstOrDefault();
                var localPerformer = _library.GetPerformerById(performer, createifnecessary: true, force: false);

                // Unlike albums, a played filter doesn't stop the streaming browse here.
                bool doStreamingBrowse = !spec.Filter.RequireInLibrary
                    && !spec.Filter.RequireIsFavorite
                    && sourceId != 0
                    && mediaCx.Collections.Count > 0;

                Zalsabex.ServiceProxies.BrowseService.GroupedBrowser streaming_browser_result_value = null;
                Zalsabex.ServiceProxies.BrowseService.WorkFilterInfo streaming_browser_fi = null;
                Zalsabex.ServiceProxies.BrowseService.LibraryItem[] streaming_libraryItems = [];
                if (localPerformer != null)
                {
                    // The default WorkBrowserSpec limits this filter to the performer's works.
                    // Items are sent with null group-key and count functions.
                    var filter = new WorkBrowserLibraryFilter(_library, profile, new WorkBrowserSpec(), localPerformer);
                    streaming_libraryItems = _library.Works.Where(x => filter.Accepts(x)).ToBROWSELibraryItems(null, null);
                }
                if (doStreamingBrowse)
                {
                    var streaming_browser_spec = spec.ToBROWSE();
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var streaming_library_info = new Zalsabex.ServiceProxies.BrowseService.LibraryInfo {
                        libraryItems = streaming_libraryItems,
                    };
                    // Only the collections are sent, not language or content preferences.
                    var streaming_browser_result = await _browse.PerformerWorksV2(TinySooid.Get(sourceId).ToString(), streaming_browser_spec, streaming_library_info, mediaCx.Collections);
                    Log.WriteTrace($"[performer/works] Browser load from service took {sw.ElapsedMilliseconds}ms");
                    if (streaming_browser_result.IsSuccess)
                    {
                        streaming_browser_result_value = streaming_browser_result.Value;
                        streaming_browser_fi = streaming_browser_result.Value.filterInfo;
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Base.Result<PerformerWorksBrowser>(streaming_browser_result)));
                        return;
                    }
                }

                // The streaming value and filter info are null when the service was skipped.
                var browser = new PerformerWorksBrowser(profile, _library, spec, localPerformer, streaming_browser_result_value, streaming_browser_fi);
                _library.QueryManager.Manage(browser);

                clientcx.Post(() => cb_result(browser));
            });
        }
}
