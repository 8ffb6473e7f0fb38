/*
 * Serves library lookups and maintenance requests (re-identify, re-scan, re-analyze, maintenance
 * counts) for the rest of this partial class. Public methods check for a null collection or base
 * argument first and report InvalidArgument straight to the caller. They then Post the real work,
 * which checks EnsureLoaded, reads `_library`, and sends the result back through `clientcx.Post`.
 * The maintenance methods turn the request into a list of library tracks or albums and hand
 * batches to EnqueueEdit. Each batch resets version fields so later background passes redo the
 * work, and each edit calls `cb_done` in a `finally` block.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music {
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library {
        /*
         * API:
         * Library
         */

        public void GetPersistentPerformanceId(PerformanceBase performancebase, ResultCallback<PersistentPerformanceId> cb_result) {
            // This check runs before Post, so the InvalidArgument result is delivered
            // synchronously on the calling thread rather than through `clientcx`.
            if (performancebase == null) {
                cb_result(new Result<PersistentPerformanceId>(Status.InvalidArgument,
                    "got null performancebase parameter in GetPersistentPerformanceId"));
                return;
            }
            // Inside Post, `clientcx` is the caller's context; every result below goes back
            // through `clientcx.Post` so `cb_result` runs there rather than on this object's
            // thread.
            Post(clientcx => {
                // When EnsureLoaded returns false, the lambda stops without posting anything
                // itself; `cb_result` has been handed to EnsureLoaded.
                if (!EnsureLoaded(clientcx, cb_result)) return;
                // The lookup uses the runtime PerformanceId; an id unknown to the library yields
                // NotFound instead of an exception.
                var performance = _library.GetPerformanceById(performancebase.PerformanceId);
                if (performance != null) {
                    var persistentid = performance.ToPersistentId();
                    clientcx.Post(() => cb_result(persistentid));
                } else {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }

        /// <summary>
        /// Unlike the single-item version, unknown ids are dropped silently, so the returned list
        /// can be shorter than the input and is not aligned index-for-index with it. For example,
        /// three inputs where one id is unknown yield a list of two.
        /// </summary>
        public void GetPersistentPerformanceIds(IEnumerable<PerformanceBase> performances, ResultCallback<IList<PersistentPerformanceId>> cb_result) {
            if (performances == null) {
                cb_result(new Result<IList<PersistentPerformanceId>>(Status.InvalidArgument,
                    "got null performances parameter in GetPersistentPerformanceIds"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var ret = new List<PersistentPerformanceId>();
                foreach (var performancebase in SkipNullBatchElements(performances)) {
                    var performance = _library.GetPerformanceById(performancebase.PerformanceId);
                    if (performance != null) {
                        var persistentid = performance.ToPersistentId();
                        ret.Add(persistentid);
                    }
                }
                // The list is complete before it is posted, so the callback never sees a partly
                // filled result.
                clientcx.Post(() => cb_result(ret));
            });
        }

        /// <summary>
        /// This and the Get*Lite/Get* methods that follow do no checking here: each posts to this
        /// object's thread and forwards to a helper that takes `clientcx`, which then owns all
        /// argument handling and result delivery.
        /// </summary>
        public void GetAlbumLite(PersistentAlbumId albumid, ResultCallback<AlbumLite> cb_result) {
            Post(clientcx => GetLocalAlbum(clientcx, albumid, cb_result));
        }

        public void GetAlbumLites(IEnumerable<PersistentAlbumId> albumids, ResultCallback<IList<AlbumLite>> cb_result) {
            Post(clientcx => GetLocalAlbums(clientcx, albumids, cb_result));
        }

        public void GetAlbum(PersistentAlbumId albumid, ResultCallback<Album> cb_result) {
            Post(clientcx => GetLocalAlbumDetails(clientcx, albumid, cb_result));
        }

        public void GetTrackLite(PersistentTrackId trackid, ResultCallback<TrackLite> cb_result) {
            Post(clientcx => GetLocalTrack(clientcx, trackid, cb_result));
        }

        public void GetTrackLites(IEnumerable<PersistentTrackId> trackids, ResultCallback<IList<TrackLite>> cb_result) {
            Post(clientcx => GetLocalTracks(clientcx, trackids, cb_result));
        }

        public void GetWorkLite(PersistentWorkId workid, ResultCallback<WorkLite> cb_result) {
            Post(clientcx => GetWork(clientcx, workid, cb_result));
        }

        public void GetWorkLites(IEnumerable<PersistentWorkId> workids, ResultCallback<IList<WorkLite>> cb_result) {
            Post(clientcx => GetWorks(clientcx, workids, cb_result));
        }

        public void GetWork(PersistentWorkId workid, ResultCallback<Work> cb_result) {
            Post(clientcx => GetWorkDetails(clientcx, workid, cb_result));
        }

        public void GetPerformerLite(PersistentPerformerId performerid, ResultCallback<PerformerLite> cb_result) {
            // The lambda calls the overload that takes `clientcx` as its first argument, not this
            // public method, so there is no recursion.
            Post(clientcx => GetPerformerLite(clientcx, performerid, cb_result));
        }

        public void GetPerformerLites(IEnumerable<PersistentPerformerId> performerids, ResultCallback<IList<PerformerLite>> cb_result) {
            Post(clientcx => GetPerformerLites(clientcx, performerids, cb_result));
        }

        public void GetPerformer(PersistentPerformerId performerid, ResultCallback<Performer> cb_result) {
            // As with GetPerformerLite, this resolves to the overload that takes `clientcx`.
            Post(clientcx => GetPerformer(clientcx, performerid, cb_result));
        }

        public void GetPerformanceLite(PersistentPerformanceId performanceid, ResultCallback<PerformanceLite> cb_result) {
            Post(clientcx => GetPerformance(clientcx, performanceid, cb_result));
        }

        public void GetPerformanceLites(IEnumerable<PersistentPerformanceId> performanceids, ResultCallback<IList<PerformanceLite>> cb_result) {
            Post(clientcx => GetPerformances(clientcx, performanceids, cb_result));
        }

        /// <summary>
        /// After the null check, FindAlternateAlbumVersions is called directly on the caller's
        /// thread without Post; any thread switch is up to that method.
        /// </summary>
        public void GetAlternateAlbumVersions(IEnumerable<AlbumBase> ealbums, ResultCallback<IList<AlternateAlbumVersion>> cb_result) {
            if (ealbums == null) {
                cb_result(new Result<IList<AlternateAlbumVersion>>(Status.InvalidArgument,
                    "got null ealbums parameter in GetAlternateAlbumVersions"));
                return;
            }

            // The other versions of each album: its duplicates and the albums sharing its
            // parent, as FindAlternateAlbumVersions gathers them.
            FindAlternateAlbumVersions(ealbums, cb_result);
        }

        /// <summary>
        /// Returns null when the track id has no TrackLiteData. Otherwise ModificationTime is read
        /// as a tick count and tagged as UTC.
        /// </summary>
        private DateTime? _GetModifiedTime(long trackid) {
            if (!_library.Database.TryGetValue(trackid, out TrackLiteData metadata)) return null;
            return new DateTime(metadata.ModificationTime, DateTimeKind.Utc);
        }

        public bool SupportsFileSearch {
            // Always true, so callers may rely on FileSearch being available from this library.
            get { return true; }
        }

        public void FileSearch(FileSearchParameters ps, int count, ResultCallback<IList<FileSearchResult>> cb_result) {
            // The tracks are scored by text, directory and import date, best first, at most count
            // of them.
            FindFiles(ps, count, cb_result);
        }

        /// <summary>
        /// Each group from `Partition(20)` becomes one EnqueueEdit, so a large request is written
        /// as several smaller edits instead of one long one.
        /// </summary>
        private void _Reidentify(List<LibraryAlbum> albums) {
            var groups = albums.Partition(20);
            foreach (var group in groups) {
                // The local album is the entry point: dropping its metadata link lets the
                // next metadata-lookup pass pick up corrected names, artwork, and links.
                // Track ClumpingVersion is cleared so the identification pass revisits
                // each track of the selected album.
                EnqueueEdit(cb_done => {
                    try {
                        foreach (var album in group) {
                            // Albums removed from the database since they were looked up are
                            // skipped, along with all their tracks.
                            if (_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out MusicDb.LocalAlbum localalbum, true)) {
                                var metadataalbumid = localalbum.MetadataAlbumId;
                                if (metadataalbumid != null && _library.Database.TryGetValue(metadataalbumid.Value, out Eldelin.Msg.Metadata.Album metadataalbum, true)) {
                                    // The cover id and cover failure timestamp are cleared before
                                    // the metadata album is saved.
                                    var data = metadataalbum.UserData as MetadataAlbumUserData ?? new MetadataAlbumUserData();
                                    data.CoverId = null;
                                    data.CoverFailureTimestamp = null;
                                    _library.UpdateAlbum(null, metadataalbum, null);
                                }
                                // The metadata album is saved first, then the local album with its
                                // link cleared, then its tracks.
                                localalbum.MetadataAlbumId = null;
                                _library.UpdateAlbum(localalbum, null, null);
                                foreach (var track in album.Tracks) {
                                    if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out MusicDb.LocalTrack localtrack, true)) {
                                        Identification.ClearIdentificationLookupState(localtrack);
                                        localtrack.ClumpingVersion = 0;
                                        _library.UpdateTrack(localtrack, null, null);
                                    }
                                }
                            }
                        }
                    } finally {
                        // Because `cb_done` runs in `finally`, the edit queue is released even if
                        // an update throws partway through; the rest of that group is then
                        // skipped.
                        cb_done();
                    }
                });
            }
        }

        private void _ReAnalyze(List<LibraryTrack> tracks) {
            // Reset the analysis version for each track and let the background analysis
            // pass redo it later. A track flagged corrupt keeps the flag only while
            // playback still rejects its file.
            Zalsabex.CallingThread.Current.DoThreadPoolWork(cx => {
            // The whole loop runs on a thread-pool thread through DoThreadPoolWork. Each group of
            // 200 is probed there, and its write is then posted back through `cx.Post` to
            // EnqueueEdit, so probing a later group can overlap the write of an earlier one.
            foreach (var group in tracks.Partition(200)) {
                // These sets are keyed by TrackId and filled before `cx.Post`. The posted closure
                // only reads them.
                var keepCorrupt = new HashSet<long>();
                var wasCorrupt = new HashSet<long>();
                // One exception anywhere in a group's probe marks the whole group failed.
                // ResolveReanalyzeCorruptFlag then clears the flag for every track in it,
                // including tracks already placed in `keepCorrupt`.
                var probeFailed = false;
                try {
                    // Probe on the thread pool, before the write.
                    foreach (var track in group) {
                        if (track.IsCorrupt) {
                            wasCorrupt.Add(track.TrackId);
                            // A corrupt track that is not local is recorded in `wasCorrupt` but
                            // never in `keepCorrupt`, so its flag is cleared unless the stored
                            // value changed in between.
                            if (track.IsLocal && _PlaybackStillRejects(track))
                                keepCorrupt.Add(track.TrackId);
                        }
                    }
                } catch (Exception ex) {
                    Base.Log.WriteWarning("[reanalyze] corrupt-probe pass failed: {0}", ex);
                    probeFailed = true;
                }
                cx.Post(() => {
                    EnqueueEdit(cb_done => {
                        try {
                            foreach (var track in group) {
                                // The track is re-read at write time because its stored corrupt
                                // flag may have changed after the probe ran.
                                if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out MusicDb.LocalTrack localtrack, true)) {
                                    localtrack.AnalysisVersion = null;
                                    var flag = ResolveReanalyzeCorruptFlag(
                                        localtrack.IsCorrupt,
                                        wasCorrupt.Contains(track.TrackId),
                                        keepCorrupt.Contains(track.TrackId),
                                        probeFailed);
                                    // A null decision leaves IsCorrupt as it is, while
                                    // AnalysisVersion is still reset.
                                    if (flag != null) localtrack.IsCorrupt = flag.Value;
                                    _library.UpdateTrack(localtrack, null, null);
                                }
                            }
                        } finally {
                            cb_done();
                        }
                    });
                });
            }
            });
        }

        // What the corrupt flag becomes once the probe pass has spoken: a failed probe
        // pass clears it, a confirmed playback rejection keeps it, and otherwise it is
        // cleared only when it still holds the value seen at probe time.
        internal static bool? ResolveReanalyzeCorruptFlag(bool? currentCorrupt, bool wasCorruptAtProbe, bool keepCorrupt, bool probeFailed) {
            if (probeFailed) {
                return false;
            }
            if (keepCorrupt) {
                return true;
            }
            return currentCorrupt == wasCorruptAtProbe ? false : null;
        }

        // True when playback still rejects the track's file, so ReAnalyze keeps the
        // IsCorrupt flag. Only a corrupt open status or an invalid stream counts as
        // rejection: any other failure keeps the reset-and-retry behaviour.
        private bool _PlaybackStillRejects(LibraryTrack track) {
            // Every exception inside the probe is caught and treated as "not rejected", so a probe
            // that throws leads to the flag being cleared.
            try {
                // A missing storage backend or a null local path means the file cannot be checked,
                // which also counts as not rejected.
                var path = _state.Storage.GetStorageBackendById(track.StorageBackendId)?.GetLocalPathSync(TinySooid.Get(track.FileKey));
                if (path == null) {
                    return false;
                }
                var decoderstatus = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder(path, 0, out var decoder);
                try {
                    // The corrupt open status is tested before the decoder is used, since the
                    // decoder may not be usable when opening fails.
                    if (Zalsabex.Media.Support.IsCorruptOpenStatus(decoderstatus)) {
                        Base.Log.WriteInfo("[reanalyze] trackid={0} still rejected on open ({1}): {2}", track.TrackId, decoderstatus, path);
                        return true;
                    }
                    if (decoderstatus != Zalsabex.Media.Status.Success || decoder == null) {
                        return false;
                    }
                    // Reaching this test means the file opened successfully, so only invalid
                    // stream information from AudioFileInfo can still count as rejection.
                    if (!Zalsabex.Media.Support.IsStreamValid(decoder.AudioFileInfo)) {
                        Base.Log.WriteInfo("[reanalyze] trackid={0} opened but stream invalid: {1}", track.TrackId, path);
                        return true;
                    }
                    return false;
                } finally {
                    // Disposal sits in `finally`, so the decoder is released on each return path
                    // after CreateFileDecoder, including the early returns.
                    decoder?.Dispose();
                }
            } catch (Exception ex) {
                Base.Log.WriteError("[reanalyze] playback probe threw for trackid={0}: {1}", track.TrackId, ex);
                return false;
            }
        }

        /// <summary>
        /// Album ids that do not resolve are dropped, and Success is reported even if none matched.
        /// Albums go into a List, so an album listed twice is processed twice.
        /// </summary>
        public void ReIdentify(IEnumerable<AlbumBase> albumbases, ResultCallback cb_result) {
            if (albumbases == null) {
                cb_result(new Result(Status.InvalidArgument,
                    "got null albumbases parameter in ReIdentify"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var albums = new List<LibraryAlbum>();
                foreach (var albumbase in SkipNullBatchElements(albumbases)) {
                    var album = _library.GetAlbumById(albumbase);
                    if (album != null) {
                        albums.Add(album);
                    }
                }
                _Reidentify(albums);
                // Success is posted right after _Reidentify hands its groups to EnqueueEdit;
                // nothing here waits on their `cb_done`.
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// The HashSet removes duplicate tracks when the same album is listed more than once.
        /// </summary>
        public void ReScan(IEnumerable<AlbumBase> albums, ResultCallback cb_result) {
            if (albums == null) {
                cb_result(new Result(Status.InvalidArgument,
                    "got null albums parameter in ReScan"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var tracks = new HashSet<LibraryTrack>();
                foreach (var albumbase in SkipNullBatchElements(albums)) {
                    var album = _library.GetAlbumById(albumbase);
                    if (album != null) {
                        foreach (var track in album.Tracks) {
                            tracks.Add(track);
                        }
                    }
                }
                _ReScan(tracks.ToList());
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// The tracks go into a List here, so a track listed twice appears twice in its album group
        /// and is edited twice.
        /// </summary>
        public void ReScan(IEnumerable<TrackBase> trackbases, ResultCallback cb_result) {
            if (trackbases == null) {
                cb_result(new Result(Status.InvalidArgument,
                    "got null trackbases parameter in ReScan"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var tracks = new List<LibraryTrack>();
                foreach (var trackbase in SkipNullBatchElements(trackbases)) {
                    var track = _library.GetTrackById(trackbase);
                    if (track != null) {
                        tracks.Add(track);
                    }
                }
                _ReScan(tracks);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Tracks are collected in a HashSet, so an album listed twice is analyzed once. The
        /// HashSet's order, not the input order, decides how `Partition(200)` groups them.
        /// </summary>
        public void ReAnalyze(IEnumerable<AlbumBase> albums, ResultCallback cb_result) {
            if (albums == null) {
                cb_result(new Result(Status.InvalidArgument,
                    "got null albums parameter in ReAnalyze"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var tracks = new HashSet<LibraryTrack>();
                foreach (var albumbase in SkipNullBatchElements(albums)) {
                    var album = _library.GetAlbumById(albumbase);
                    if (album != null) {
                        foreach (var track in album.Tracks) {
                            tracks.Add(track);
                        }
                    }
                }
                _ReAnalyze(tracks.ToList());
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Unlike the album overload, duplicate tracks are kept in the List and each copy goes
        /// through the corrupt probe.
        /// </summary>
        public void ReAnalyze(IEnumerable<TrackBase> trackbases, ResultCallback cb_result) {
            if (trackbases == null) {
                cb_result(new Result(Status.InvalidArgument,
                    "got null trackbases parameter in ReAnalyze"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var tracks = new List<LibraryTrack>();
                foreach (var trackbase in SkipNullBatchElements(trackbases)) {
                    var track = _library.GetTrackById(trackbase);
                    if (track != null) {
                        tracks.Add(track);
                    }
                }
                _ReAnalyze(tracks);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Each track is mapped to its album, and the HashSet removes repeats. As a result the
        /// whole album is re-identified, not only the listed tracks, and several tracks from one
        /// album cause a single pass.
        /// </summary>
        public void ReIdentify(IEnumerable<TrackBase> tracks, ResultCallback cb_result) {
            if (tracks == null) {
                cb_result(new Result(Status.InvalidArgument,
                    "got null tracks parameter in ReIdentify"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result)) return;
                var albums = new HashSet<LibraryAlbum>();
                foreach (var trackbase in SkipNullBatchElements(tracks)) {
                    var track = _library.GetTrackById(trackbase);
                    if (track != null) {
                        albums.Add(track.Album);
                    }
                }
                _Reidentify(albums.ToList());
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Tracks are marked for immediate re-extraction before the edits are queued. The ToLookup
        /// then makes one edit per album.
        /// </summary>
        private void _ReScan(List<LibraryTrack> tracks) {
            _library.ReTagExtract.MarkTracksImmediateForReTagExtract(tracks);
            var bags = tracks.ToLookup(x => x.Album);
            foreach (var group in bags) {
                // Clearing TagExtractVersion re-queues tag extraction.
                EnqueueEdit(cb_done => {
                    try {
                        foreach (var trackbase in group) {
                            if (_library.Database.TryGetValue(TinySooid.Get(trackbase.TrackId), out MusicDb.LocalTrack localtrack, true)) {
                                localtrack.TagExtractVersion = null;
                                _library.UpdateTrack(localtrack, null, null);
                            }
                        }
                    } finally {
                        cb_done();
                    }
                });
            }
        }

        /// <summary>
        /// Unlike the other methods, this does not call EnsureLoaded before reading `_library`.
        /// </summary>
        public void GetMaintenanceInfo(ResultCallback<LibraryMaintenanceInfo> cb_result) {
            Post(clientcx => {
                var ret = new LibraryMaintenanceInfo();

                // `onlineids` holds every configured location regardless of IsOnline;
                // `availableids` holds only the online ones, and `disabledids` those not enabled.
                var onlineids = _state.Locations.Locations.Select(x => x.LocationId).ToSet();
                var availableids = _state.Locations.Locations.Where(x => x.IsOnline).Select(x => x.LocationId).ToSet();
                var disabledids = _state.Locations.Locations.Where(x => !x.IsEnabled).Select(x => x.LocationId).ToSet();

                //track count, deleted count, available count

                foreach (var filekeydata in _library.Database.LoadAllFileKeyRecords()) {
                    // Every record counts in TotalTrackCount. The other counters are exclusive and
                    // are checked in order: deleted, then available, then by storage state. The
                    // counters need not add up to the total.
                    ret.TotalTrackCount++;
                    if (filekeydata.IsDeleted) {
                        ret.DeletedTrackCount++;
                    } else if (availableids.Contains(filekeydata.StorageBackendId)) {
                        ret.AvailableTrackCount++;
                    } else {
                        if (!onlineids.Contains(filekeydata.StorageBackendId)) {
                            // Tracks whose backend is not a configured location are matched
                            // against the Tidal and Qobuz backend ids by FileKey.Type. They count
                            // as disabled only while that service's login has not succeeded; with
                            // a successful login they count in no bucket besides the total.
                            if (filekeydata.FileKey.Type == 168 && _state.Tidal.StorageBackendId == filekeydata.StorageBackendId) {
                                if (_state.Tidal.LoginStatus != LoginStatus.LoginSucceeded) {
                                    ret.DisabledStorageTrackCount++;
                                }
                            } else if (filekeydata.FileKey.Type == 202 && _state.Qobuz.StorageBackendId == filekeydata.StorageBackendId) {
                                if (_state.Qobuz.LoginStatus != LoginStatus.LoginSucceeded) {
                                    ret.DisabledStorageTrackCount++;
                                }
                            } else {
                                // Any other backend with no configured location counts as
                                // unconfigured storage.
                                ret.UnconfiguredStorageTrackCount++;
                            }
                        } else if (disabledids.Contains(filekeydata.StorageBackendId)) {
                            // A location that is configured and offline counts as disabled only
                            // when it is also not enabled. An enabled offline location adds to no
                            // counter except the total.
                            ret.DisabledStorageTrackCount++;
                        }
                    }
                }
                clientcx.Post(() => cb_result(ret));
            });
        }
    }
}
