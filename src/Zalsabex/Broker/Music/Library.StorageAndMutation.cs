/*
 * Keeps the library's in-memory objects in step with profile data, plays and storage backends, and
 * closes each mutation batch. Profile changes and recorded plays mark tracks, albums, works and
 * performers dirty through _env and reload profile changes on cached metadata lite objects.
 * Per-item play data lives in arrays that are rebuilt on each change. Storage callbacks queue
 * loads, retains and releases of tracks and aux files, and EndMutation runs _env.Finish and then
 * flushes the subsystems in a fixed order, finishing startup on the first batch that completes.
 * Performer lookup follows mapping chains, and the Invalidate methods walk inverse mappings to
 * dirty whatever depends on them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using PetitSearch;
using Msg = Eldelin.Msg;


using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// The id's type picks one branch, and ids of any other type change nothing. Each branch
        /// marks the library object for Compute and reloads profile changes on the cached metadata
        /// object. With propogate, the change also reaches related objects: a work's composers, an
        /// album's main performers, or a track's album and that album's main performers. The
        /// performer branch has no propogate step.
        /// </summary>
        private void _DirtyForProfileChanges(long mediaid, bool propogate = true) {
			if (Api.Utils.IsPerformerId(TinySooid.GetType(mediaid)))
			{
				LibraryPerformer performer;
				if (_performers.TryGetValue(mediaid, out performer))
					_env.Dirty(performer, false, DirtyFlag.Compute);

				// The metadata cache is checked even when no library performer exists, so metadata
				// for items outside the library still picks up the change.
				var metaperf = _state.Metadata.GetCachedPerformerLite(mediaid);
				if (metaperf != null)
				{
					// A cached object of another type is not reloaded; only a warning is logged.
					var mperflite = metaperf as Zalsabex.Broker.Metadata.MetadataPerformerLite;
					if (mperflite != null)
						mperflite.LoadProfileChanges();
					else
						Base.Log.WriteWarning($"[library] [dirty profile changes] no metadata performer lite to load profile changes for {mediaid}");
				}
			}
			else if (Api.Utils.IsWorkId(TinySooid.GetType(mediaid)))
			{
				LibraryWork work;
				if (_works.TryGetValue(mediaid, out work))
				{
					_env.Dirty(work, false, DirtyFlag.Compute);
					if (propogate)
					{
						foreach (var composer in work.Composers)
							_env.Dirty(composer, false, DirtyFlag.Compute);
					}
				}

				var metawork = _state.Metadata.GetCachedWorkLite(mediaid);
				if (metawork != null)
				{
					var mwork = metawork as Zalsabex.Broker.Metadata.MetadataWorkLite;
					if (mwork != null)
						mwork.LoadProfileChanges();
					else
						Base.Log.WriteWarning($"[library] [dirty profile changes] no metadata work lite to load profile changes for {mediaid}");
				}
			}
			else if (Api.Utils.IsAlbumId(TinySooid.GetType(mediaid)))
			{
				// Album ids are first mapped through the streaming context to a library album id,
				// falling back to the id itself when there is no mapping. The metadata cache below
				// still uses the original mediaid.
				var libraryalbumid = _state.Metadata.StreamingContext.Library.GetLibraryAlbumId(mediaid) ?? mediaid;
				if (_albums.TryGetValue(libraryalbumid, out var album))
				{
					_env.Dirty(album, false, DirtyFlag.Compute);
					if (propogate)
					{
						foreach (var performer in album.MainPerformers)
							_env.Dirty(performer, false, DirtyFlag.Compute);
					}
				}

				var metaalbum = _state.Metadata.GetCachedAlbumLite(mediaid, out var metaalbum2);
				if (metaalbum != null)
				{
					var alitel = metaalbum as Zalsabex.Broker.Metadata.MetadataAlbumLite;
					if (alitel != null)
						alitel.LoadProfileChanges();
					else
						Base.Log.WriteWarning($"[library] [dirty profile changes] no metadata album lite to load profile changes for {mediaid}");
				}
			}
			else if (Api.Utils.IsTrackId(TinySooid.GetType(mediaid)))
			{
				// Tracks use the same id mapping as albums: the library track id if one exists,
				// else mediaid.
				var libraryid = _state.Metadata.StreamingContext.Library.GetLibraryTrackId(mediaid) ?? mediaid;
				if (_tracks.TryGetValue(libraryid, out var track))
				{
					_env.Dirty(track, false, DirtyFlag.Compute);
					if (propogate)
					{
						_env.Dirty(track.Album, false, DirtyFlag.Compute);
						foreach (var performer in track.Album.MainPerformers)
							_env.Dirty(performer, false, DirtyFlag.Compute);
					}
				}

				var metatrack = _state.Metadata.GetCachedTrackLite(mediaid, out var metatrack2);
				if (metatrack != null)
				{
					var mtrackl = metatrack as Zalsabex.Broker.Metadata.MetadataTrackLite;
					if (mtrackl != null)
						mtrackl.LoadProfileChanges();
					else
						Base.Log.WriteWarning($"[library] [dirty profile changes] no metadata track lite to load profile changes for {mediaid}");
				}
			}
        }

        /// <summary>
        /// Records one play against an indexed item. It raises the profile's total, updates or adds
        /// that profile's entry in the item's play array, and, unless bulkload, dirties the track
        /// and everything that shows its play counts. It then reloads the cached track lite.
        /// bulkload skips all dirtying and metadata reloads, leaving only the counters updated.
        /// </summary>
        public void NotifyPlayRecorded(Play play, bool bulkload = false)
        {
			// A play with no index id is ignored entirely, including the per-profile total.
			var maybe = PlayIndexId(play);
			if (maybe == null)
				return;

			var idx = maybe.Value;

			// TryGetValue leaves 0 for an unseen profile, so its first play stores 1.
			_profile_playcount.TryGetValue(play.ProfileId, out var profPLaycount);
			_profile_playcount[play.ProfileId] = profPLaycount + 1;

			// Each change builds a new array and stores it back under idx, rather than writing
			// into the array already held in the dictionary.
			if (_profile_plays.TryGetValue(idx, out var list))
			{
				bool found = false;
				for (int i = 0; i < list.Length; i++)
				{
					if (list[i].ProfileId == play.ProfileId)
					{
						// update
						var newArray = new LibraryProfileLastPlay[list.Length];
						list.CopyTo(newArray, 0);
						newArray[i].PlayCount++;
						newArray[i].SecondsPlayed += play.Seconds;
						// LastPlay only moves forward, so a play with an older time still adds to
						// the count and seconds without moving the date back.
						if (play.Time > newArray[i].LastPlay)
							newArray[i].LastPlay = play.Time;
						found = true;
						_profile_plays[idx] = newArray;
						break;
					}
				}
				if (!found)
				{
					// add new
					var newArray = new LibraryProfileLastPlay[list.Length + 1];
					// A new profile's entry goes first and existing entries shift up by one; e.g.
					// [A, B] plus a play from C becomes [C, A, B].
					list.CopyTo(newArray, 1);
					newArray[0] = new LibraryProfileLastPlay { ProfileId = play.ProfileId, PlayCount = 1, LastPlay = play.Time, SecondsPlayed = play.Seconds };
					_profile_plays[idx] = newArray;
				}
			}
			else {
				_profile_plays[idx] = new LibraryProfileLastPlay[] { new LibraryProfileLastPlay { ProfileId = play.ProfileId, PlayCount = 1, LastPlay = play.Time, SecondsPlayed = play.Seconds } };
			}

            if (!bulkload)
			{
				var track = GetTrackById(idx, quiet:true);
				// Falls back to service tracks when the id is not a library track; the quiet
				// lookup logs nothing on a miss.
				if (track != null || _servicetracks.TryGetValue(idx, out track))
				{
					var bitsname = "zalsabex.broker.core.use_compute_flag_for_plays";
					// With the bit unset or true (the default), plays dirty only Compute. Setting
					// it false also reloads the track (Load).
					var flag = Zalsabex.BitsManagement.Bits.Get(bitsname).GetBool(true) ? DirtyFlag.Compute : (DirtyFlag.Compute | DirtyFlag.Load);
					_env.Dirty(track, false, flag);
					_env.Dirty(track.Album, false, flag);
					// Every duplicate of the album and the album it duplicates are dirtied with
					// the same flag, so each copy's play-derived values are recomputed.
					foreach (var dup in track.Album.Duplicates)
						_env.Dirty(dup, false, flag);
					if (track.Album.DuplicateOf != null)
						_env.Dirty(track.Album.DuplicateOf, false, flag);
					foreach (var perf in track.Album.MainPerformers)   // for play counts
						_env.Dirty(perf, false, flag);
				}

				// This reload runs whether or not a track was found above.
				var metatrack = _state.Metadata.GetCachedTrackLite(idx) as Zalsabex.Broker.Metadata.MetadataTrackLite;
				if (metatrack != null)
					metatrack.LoadProfileChanges();
			}
		}

		/// <summary>
		/// Returns 0 for a profile with no counted plays.
		/// </summary>
		internal int GetProfilePlayCount(Guid profileid)
		{
			_profile_playcount.TryGetValue(profileid, out var count);
			return count;
		}

        /// <summary>
        /// Each DeletePlays and MovePlays overload changes the profile database first, then
        /// rebuilds the in-memory play data from it with _LoadProfilePlays, and only then notifies,
        /// so listeners see the reloaded counts.
        /// </summary>
        public void DeletePlays() {
            _profiledb.DeletePlays();
            _LoadProfilePlays();
            NotifyPlaysDeleted();
        }

		public void DeletePlays(Guid profileid)
		{
			_profiledb.DeletePlays(profileid);
			_LoadProfilePlays();
			NotifyPlaysDeleted();
		}

		public void DeletePlays(IEnumerable<Tuple<Guid, long>> playids)
		{
			_profiledb.DeletePlays(playids);
			_LoadProfilePlays();
			NotifyPlaysDeleted();
		}

		/// <summary>
		/// Moving plays raises the same deleted notification, because the plays leave the profiles
		/// they were recorded under.
		/// </summary>
		public void MovePlays(IEnumerable<Tuple<Guid, long>> playids, Guid profileid)
		{
			_profiledb.MovePlays(playids, profileid);
			_LoadProfilePlays();
			NotifyPlaysDeleted();
		}

        /// <summary>
        /// History caches are told first, then subscribers of the PlaysDeleted event.
        /// </summary>
        private void NotifyPlaysDeleted() {
            foreach (var hist in _historycache.Values)
                hist.NotifyPlaysDeleted();

			if (PlaysDeleted != null)
				PlaysDeleted.Invoke(this);
        }

        /// <summary>
        /// Rebuilds both work mapping indexes from the database: forward keyed by source id and
        /// inverse keyed by target id. Both are cleared first, so mappings gone from the database
        /// do not survive a reload.
        /// </summary>
        void _LoadWorkMappings()
        {
            _work_mappings_inv.Clear();
            _work_mappings.Clear();
            foreach (var mapping in _db.LoadAllWorkMappings())
            {
                _work_mappings.Add(mapping.SourceWorkId, mapping);
                _work_mappings_inv.Add(mapping.TargetWorkId, mapping);
            }

        }

        /// <summary>
        /// Same rebuild for performer mappings, keeping the forward and inverse indexes consistent
        /// with each other.
        /// </summary>
        void _LoadPerformerMappings()
        {
            _performer_mappings_inv.Clear();
            _performer_mappings.Clear();
            foreach (var mapping in _db.LoadAllPerformerMappings())
            {
                _performer_mappings.Add(mapping.SourcePerformerId, mapping);
                _performer_mappings_inv.Add(mapping.TargetPerformerId, mapping);
            }

        }

        /// <summary>
        /// Preloads a fixed set of database record groups, then gathers non-deleted file key
        /// records into track and aux file ids. It only queues them on _env; the loads themselves
        /// happen later.
        /// </summary>
        void _LoadFiles()
        {
            _db.Preload(new byte[] { 201, 202, 203, 204, 205, 206, 207 });
            List<long> tracks = new List<long>();
            List<long> auxfiles = new List<long>();

            // track-file mappings.
            foreach (var fkr in _db.LoadAllFileKeyRecords())
            {
                if (!fkr.IsDeleted && fkr.IsTrack)
                    tracks.Add(fkr.ObjectId);
                if (!fkr.IsDeleted && fkr.IsAuxFile)
                    auxfiles.Add(fkr.ObjectId);
            }

            Debug.WriteInfo("[library] Queueing initial load of {0} tracks + {1} auxfiles", tracks.Count, auxfiles.Count);
            _env.QueueLoadTracks(tracks);
            _env.QueueLoadAuxFiles(auxfiles);
        }

        /// <summary>
        /// Queues retains for every track and aux file record of a backend that came online;
        /// NotifyStorageOffline releases them again.
        /// </summary>
        internal void NotifyStorageOnline(MusicStorageBackend backend, IEnumerable<FileKeyData> fkrecs)
        {
            var tracks = new List<long>();
            var auxfiles = new List<long>();

            foreach (var fkrec in fkrecs)
            {
                // else-if means a record taken as a track is never also queued as an aux file
                // here.
                if (fkrec.IsTrack)
                    tracks.Add(fkrec.ObjectId);
                else if (fkrec.IsAuxFile)
                    auxfiles.Add(fkrec.ObjectId);
            }

            Debug.WriteInfo("[library] retaining {0} tracks for storage backend {1}", tracks.Count, backend);
            _env.QueueRetainTracks(tracks);
            Debug.WriteInfo("[library] retaining {0} auxfiles for storage backend {1}", auxfiles.Count, backend);
            _env.QueueRetainAuxFiles(auxfiles);
            LogMemoryReport("storage.online");
        }

        /// <summary>
        /// For each loaded track and aux file on this backend that still has references, it marks
        /// the object for reload and releases it once. Matching is by the backend's UniqueId
        /// against the object's storage or location id. A refcount above 1 is logged as a warning
        /// before the single release.
        /// </summary>
        internal void NotifyStorageOffline(MusicStorageBackend backend)
        {
            var tcount = 0;
            foreach (var track in _tracks.Values)
            {
                if (track.StorageBackendId == backend.StorageBackend.UniqueId && track.HasReferences)
                {
                    _env.Dirty(track, false, DirtyFlag.Load);
                    if(track.RefCount > 1)
                        Debug.WriteWarning("{0} has refcount {1}", track, track.RefCount);
                    _env.Release(track);
                    tcount++;
                }
            }
            
            int acount = 0;
            foreach (var auxf in _auxfiles.Values)
            {
                if (auxf.LocationId == backend.StorageBackend.UniqueId && auxf.HasReferences)
                {
                    _env.Dirty(auxf, false, DirtyFlag.Load);
                    if(auxf.RefCount > 1)
                        Debug.WriteWarning("{0} has refcount {1}", auxf, auxf.RefCount);
                    _env.Release(auxf);
                    acount++;
                }
            }
            Debug.WriteInfo("[library] releasing {0} tracks, {1} auxfiles for storage backend {2}", tcount, acount, backend);
            LogMemoryReport("storage.offline");
        }

        internal void NotifyStorageTracksImported(MusicStorageBackend backend, IEnumerable<long> etrackids)
        {
            // we need to latch availability and import state rather than checking the backend directly
            // (we don't know whether the storage backend came online prior to these tracks being imported)
            if (!_storagemanager.IsAvailable(backend))
                return;

            // Imported tracks are queued for both load and retain, and an empty list queues
            // nothing.
            var internalTrackIds = etrackids.ToList();
            if (internalTrackIds.Count > 0)
            {
                Debug.WriteDebug("[library] imported {0} tracks from storage backend {1}", internalTrackIds.Count, backend);
                _env.QueueLoadTracks(internalTrackIds);
                _env.QueueRetainTracks(internalTrackIds);
            }
       }

        /// <summary>
        /// Modified tracks are only queued for reload; retains are not queued again. An empty list
        /// is still queued.
        /// </summary>
        internal void NotifyStorageTracksModified(MusicStorageBackend backend, IEnumerable<long> etrackids)
        {
            var tracks = etrackids.ToList();
            Debug.WriteDebug("[library] queueing reload of {0} tracks from storage backend {1}", tracks.Count, backend);
            _env.QueueLoadTracks(tracks);
        }

        /// <summary>
        /// Unlike track imports, aux file imports do not check backend availability before queuing
        /// a load and retain.
        /// </summary>
        internal void NotifyStorageAuxFilesImported(MusicStorageBackend backend, IEnumerable<long> eauxfileids)
        {
            var auxfiles = eauxfileids.ToList();
            if (auxfiles.Count > 0)
            {
                Debug.WriteDebug("[library] imported {0} auxfiles from storage backend {1}", auxfiles.Count, backend);
                _env.QueueLoadAuxFiles(auxfiles);
                _env.QueueRetainAuxFiles(auxfiles);
            }
        }

        internal void NotifyStorageAuxFilesModified(MusicStorageBackend backend, IEnumerable<long> eauxfileids)
        {
            var auxfiles = eauxfileids.ToList();
            Debug.WriteDebug("[library] queueing reload of {0} auxfiles from storage backend {1}", auxfiles.Count, backend);
            _env.QueueLoadAuxFiles(auxfiles);
        }

        /// <summary>
        /// Closes one mutation batch. It returns false when the library is unavailable (clearing
        /// the loading status) or when any step throws, and otherwise returns the result of
        /// _env.Finish(). Steps that need that result to be true run only then, and the rest run on
        /// every batch. The first batch that gets through every step also finishes startup.
        /// </summary>
        public bool EndMutation()
        {
            if (!IsAvailable)
            {
                _state.LoadStatus.NotifyIsLibraryLoading(false);
                Debug.WriteInfo("[library] loading complete (not available)");
                return false;
            }

            // Read before the try because _is_initial_load is cleared during startup completion,
            // and the catch needs the earlier value to report a failed initial load.
            bool was_initial_load = _is_initial_load;
            // Counts batches between stats logs. It includes this call and is reset to 0 when
            // stats are written.
            _library_endmutations_since_stats++;

            try
            {
				PTST.Start("Library.EndMutation");
                var changed = false;
                var do_stats = _should_log_library_stats();

                _genremappings.EndMutation();
                _genrehierarchy.Flush();

				PTST.Start("Settings.EndMutation");
				_settings.EndMutation();
				PTST.End("Settings.EndMutation");

				PTST.Start("LibraryMutationEnv.Finish");
                // Finish runs before the post-reconcile scope opens. Every later step runs inside
                // that scope, which is disposed both on return and on exception.
                var b = _env.Finish();

                using (var scope = _env.BeginPostReconcile()) {
					PTST.End("LibraryMutationEnv.Finish");

                    if(was_initial_load)
                        LogMemoryReport("init.after_load_tracks");

                    _env.TraceDirties("EndMutation Start");

					PTST.Start("Api.EndMutationInternal");
                    // The api is the first subsystem to receive the Finish result.
                    _api.EndMutationInternal(b);
					PTST.End("Api.EndMutationInternal");

                	if(b)
                    {
						// The flushes below run in a fixed order. Index.EndMutation follows the
						// retag, image, identification and metadata flushes, and Api.EndMutation
						// follows the index. TraceDirties after each step labels where dirty
						// objects remain.
						_index.UpdateTracksInDatabase(_tracks.Count);
						_env.TraceDirties("Update Tracks In Database");

						PTST.Start("ReTagExtract.EndMutation");
						_retagextract.EndMutation();
						_env.TraceDirties("Retag Extract EndMutation");
						PTST.End("ReTagExtract.EndMutation");

						PTST.Start("FolderImages.EndMutation");
						_folderimages.EndMutation();
						_env.TraceDirties("Folder Images EndMutation");
						PTST.End("FolderImages.EndMutation");

						PTST.Start("AdditionalImages.EndMutation");
						_additionalimages.EndMutation();
						_env.TraceDirties("Additional Images EndMutation");
						PTST.End("AdditionalImages.EndMutation");

						PTST.Start("Identification.Flush");
						_identification.Flush();
						_env.TraceDirties("Identification Flush");
						PTST.End("Identification.Flush");

						PTST.Start("UpdateMetadata.Flush");
						_updatemetadata.Flush();
						_env.TraceDirties("Update Metadata Flush");
						PTST.End("UpdateMetadata.Flush");

						PTST.Start("Index.EndMutation");
						_index.EndMutation();
						_env.TraceDirties("Index EndMutation");
						PTST.End("Index.EndMutation");

						if (was_initial_load)
							LogMemoryReport("init.after_library_index");

						PTST.Start("Api.EndMutation");
						_api.EndMutation();
						_env.TraceDirties("Api EndMutation");
						PTST.End("Api.EndMutation");

						if(this._mobilesyncmanager != null)
							_mobilesyncmanager.NotifyMutatedLibrary();
						_tastesummary.NotifyMutatedLibrary();

                        // changed is also set when playlists change; either one makes search
                        // results refresh at the end.
                        changed = true;
                    }

					PTST.Start("Analysis.EndMutation");
                    _analysis.EndMutation();
					_env.TraceDirties("Analysis EndMutation");
					PTST.End("Analysis.EndMutation");

					PTST.Start("PlaylistManager.EndMutation");
                    // The playlist api gets the Finish result and reports whether it changed
                    // anything. A change notifies mobile sync (when present) and the taste
                    // summary, as the library branch does.
                    if (_playlistapi.EndMutation(b)){
                        changed = true;
                        if (this._mobilesyncmanager != null)
                            _mobilesyncmanager.NotifyMutatedLibrary();
                        _tastesummary.NotifyMutatedLibrary();
                    }
					_env.TraceDirties("PlaylistManager EndMutation");
					PTST.End("PlaylistManager.EndMutation");


					PTST.Start("TagManager.EndMutation");
                	_tagmanager.EndMutation(b);
					_env.TraceDirties("TagManager EndMutation");
					PTST.End("TagManager.EndMutation");

					PTST.Start("History.EndMutation");
                    foreach (var hist in _historycache.Values)
                        hist.EndMutation();
					_env.TraceDirties("History EndMutation");
					PTST.End("History.EndMutation");

					PTST.Start("QueryManager.EndMutation");
                	_querymanager.NotifyEndUpdates();
					_env.TraceDirties("QueryManager EndMutation");
					PTST.End("QueryManager.EndMutation");

					PTST.Start("_db.EndMutation()");
                    _db.EndMutation();
					_env.TraceDirties("DB EndMutation");
					PTST.End("_db.EndMutation()");

					PTST.Start("_genrehierarchy.RetainGenresIfNeeded()");
					_genrehierarchy.RetainGenresIfNeeded();
					_env.TraceDirties("Genre Hierarchy RetainGenresIfNeeded");
					PTST.End("_genrehierarchy.RetainGenresIfNeeded()");

                    // Search results are refreshed once per batch, after every subsystem has run,
                    // and only if the library or playlists changed.
                    if (changed)
                        _index.UpdateSearchResults();

					// Stats are written at most every three minutes. Any exception while logging
					// them is caught and logged here, so it cannot fail the batch.
					if (do_stats)
					{
						try
						{
							// E.g. five batches since the last log write 5 here, and the counter
							// goes back to 0.
							long epochs = _library_endmutations_since_stats;
							_library_endmutations_since_stats = 0;
							var (modifiedItems, queryRebuilds) = _querymanager.DrainQueryWorkStats();
							Api.Library api = _api;
							Base.Log.WriteInfo($"[library stats] tracks: {api.TrackCount} (hidden: {api.HiddenTrackCount}), albums: {api.AlbumCount} (hidden: {api.HiddenAlbumCount}), artists: {api.MainPerformerCount}, works: {api.WorkCount}, performances: {api.PerformanceCount}, playlists: {_playlistapi.AllPlaylists.Count}, tags: {_tagmanager.Tags.Count}");
							Base.Log.WriteInfo($"[cache stats] {_index.CacheStatsSummary()}");
							_index.LogCacheStats();
							Base.Log.WriteInfo($"[query stats] live_queries: {_querymanager.GetLiveQueryCount()}, library_endmutations: {epochs}, modified_items: {modifiedItems}, query_rebuilds: {queryRebuilds}");
							Base.Log.WriteInfo($"[query types] {_querymanager.LiveQueryTypeBreakdown()}");
							// The memory report is labelled by whether this batch imported
							// anything.
							if (b && _env.DidImport)
								LogMemoryReport("storage.imported");
							else
								LogMemoryReport("library.periodic");
						}
						catch (Exception ex)
						{
							Base.Log.WriteException("Library.EndMutation stats", ex);
						}
					}
					PTST.End("Library.EndMutation");

                    // The flag is cleared before any startup step, so later batches take the else
                    // branch. If a step below throws, the catch still sees was_initial_load true
                    // and reports a failed load.
                    if(_is_initial_load)
                    {
                        _is_initial_load = false;

                        _playlistapi.Load();
						_env.TraceDirties("PlaylistApi Load");

                        _tagmanager.Load();
						_env.TraceDirties("TagManager Load");

                        LogMemoryReport("init.after_playlists_tags");

                        // Storage backends are enabled only for app types that support a library.
                        if(this._state.Config.AppType.LibrarySupported)
						{
                            _storagemanager.Enable();
							_env.TraceDirties("StorageManager Enable");
						}

                        _profiledb.MigrateIfNeeded();
						_env.TraceDirties("ProfileDB MigrateIfNeeded");

                        _state.LoadStatus.NotifyIsLibraryLoading(false);

                        Debug.WriteInfo("[library] loading complete");
						_env.TraceDirties("LoadStatus NotifyIsLibraryLoading");

						// Once loading is done, the large maps are trimmed to their current size,
						// then a full aggressive collection runs. The maintenance GC baseline is
						// captured after that collection.
						_deduper.TrimExcessIfNeeded();
                        _performer_mappings.TrimExcessIfNeeded();
                        _performer_mappings_inv.TrimExcessIfNeeded();
                        _performer_dependencies.TrimExcessIfNeeded();
                        _work_mappings.TrimExcessIfNeeded();
                        _work_mappings_inv.TrimExcessIfNeeded();
                        _work_dependencies.TrimExcessIfNeeded();
                        _performers.TrimExcessIfNeeded();
                        _albums.TrimExcessIfNeeded();
                        _tracks.TrimExcessIfNeeded();
                        _servicetracks.TrimExcessIfNeeded();
                        _servicealbums.TrimExcessIfNeeded();
                        TinySooid.TrimExcessIfNeeded();

                        LogMemoryReport("init.after_trim");
                        GC.Collect(2, GCCollectionMode.Aggressive);
                        CaptureMaintenanceGcBaseline();
                        LogMemoryReport("init.after_load");
                    }
                    else {
						// The comparison uses the counter's value before the decrement. E.g. a
						// counter of 0 becomes -1 without running, and the next batch sees -1 and
						// runs _QuerySimulationLifecycle.
						if (_qeury_endmutation_loops-- < 0)
							_QuerySimulationLifecycle();
                    }

					_env.TraceDirties("EndMutation Done", true);
                    return b;
                }
            }
            catch (Exception e)
            {
				// Any exception from any step is logged and the batch returns false. Only a
				// failure during the initial load sets _load_failed and tells clients through the
				// load status.
				Base.Log.WriteException("Library.EndMutation", e);
                if (was_initial_load)
                {   // notify clients
                    _load_failed = true;
                    _state.LoadStatus.NotifyIsLibraryLoadFailed(true);
                }

                return false;
            }
        }

        /// <summary>
        /// The first call always returns true. After that it returns true only when more than three
        /// minutes of local clock time have passed since the last true, and it restarts the
        /// interval each time.
        /// </summary>
        private bool _should_log_library_stats()
        {
            if (_last_library_stats_log == DateTime.MinValue)
            {
                _last_library_stats_log = DateTime.Now;
                return true;
            }
            else if ((DateTime.Now - _last_library_stats_log).TotalMinutes > 3)
            {
                _last_library_stats_log = DateTime.Now;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A track counts as edited if the database holds an overlay for it or any profile data
        /// references it: ratings, favorite or ban, listen later, or plays.
        /// </summary>
        public bool TrackIsEdited(long trackid)
        {
			MusicDb.TrackOverlay artistalbum;
			if (_db.TryGetValue(TinySooid.Get(trackid), out artistalbum, true))
				return true;

            if (_profile_rating_data.ContainsKey(trackid))
                return true;

            if (_profile_rating_data.ContainsKey(trackid))
                return true;

            if (_profile_favoriteban_data.ContainsKey(trackid))
                return true;

            if (_profile_listenlater_data.ContainsKey(trackid))
                return true;

            if (_profile_plays.ContainsKey(trackid))
                return true;

            return false;
        }

        private bool IsThisBroker(Api.Broker broker)
        {
            // A null broker never counts as this one.
            return broker != null && broker.BrokerId == _state.BrokerId;
        }

        // that we care about!
        public IEnumerable<LibraryPerformer> Performers
        {
            get
            {
                // The map can hold one performer object under several ids, so Distinct drops
                // repeats. Only performers with references are returned.
                return _performers.Values.Where(x => x.HasReferences).Distinct();
            }
        }

        /// <summary>
        /// Same as Performers but also includes performers without references.
        /// </summary>
        public IEnumerable<LibraryPerformer> AllPerformers { get { return _performers.Values.Distinct(); } }

        internal void InsertPerformerById(long id, LibraryPerformer performer)
        {
            _performers[id] = performer;
        }

        internal void RemovePerformerById(long id)
        {
            // Id 0 is never removed.
            if (id != 0)
                _performers.Remove(id);
        }

        public LibraryPerformer GetPerformerById(Api.PerformerBase performerbase, bool quiet = false, bool require_has_references = false, bool exactMatch = false)
        {
            // Returns null for a null performer or one from another broker.
            if (!IsThisBroker(performerbase?.Broker))
                return null;

            // The main id is tried first, logging a miss unless quiet. For a PerformerLite, each
            // source id is then tried quietly, and the first hit wins.
            var performer = GetPerformerById(performerbase.PerformerId, quiet, require_has_references, exactMatch: exactMatch);
            if (performer != null)
                return performer;

            if (performer == null && performerbase is Api.PerformerLite performerLite)
            {
                foreach (var performerid in performerLite.GetSourceIds())
                {
                    performer = GetPerformerById(performerid, true, require_has_references, exactMatch: exactMatch);
                    if (performer != null)
                        break;
                }
            }

            return performer;
        }

        /// <summary>
        /// exactMatch follows no inexact mapping; shallow looks only at the performers held in
        /// memory and builds none from the database.
        /// </summary>
        public LibraryPerformer GetPerformerById(long performerid, bool quiet = false, bool require_has_references = false, bool exactMatch = false, bool shallow = false)
		{
			// Follows mappings from the requested id to their final target. Each round gathers
			// mappings from the id and its source ids, then moves to an explicit target if any,
			// else an exact one, else (unless exactMatch) an inexact one. It stops when no mapping
			// moves the id or when an id comes round again, so cycles end. Example: A inexact to
			// B, B exact to C resolves to C, while with exactMatch it stays at A. The visited set
			// is a shared field cleared on each call.
			_visited_mapping_performers.Clear();

			var searching = performerid;
			while (true)
			{
				if (!_visited_mapping_performers.Add(searching))
					break;

				var prev = searching;
				long? targetexact = null;	// exact target of a mapping (or chain of mappings), if there is one
				long? targetinexact = null;	// inexact target of a mapping, if there is one
				long? targetexplicit = null; // exact mapping denoting zalsabex$artist

				foreach (long perfid in _GetAllPerformerIds(searching))
				{
					foreach (var mapping in _performer_mappings.GetValues(perfid))
					{
						switch (mapping.Type)
						{
							case PerformerMappingType.ImplicitExact:
								// Within one round the first mapping of each kind wins, in the
								// order _GetAllPerformerIds yields ids (the searched id first).
								if (targetexact == null)
									targetexact = mapping.TargetPerformerId;
								break;

							case PerformerMappingType.ImplicitInexact:
								if (targetinexact == null && !exactMatch)
									targetinexact = mapping.TargetPerformerId;
								break;

							case PerformerMappingType.Explicit:
								if (targetexplicit == null)
									targetexplicit = mapping.TargetPerformerId;
								break;
						}
					}
				}

				if (targetexplicit != null)
					searching = targetexplicit.Value;
				else if (targetexact != null)
					searching = targetexact.Value;
				else if (targetinexact != null)
					searching = targetinexact.Value;

				// A mapping that points at the id itself also ends the loop here.
				if (searching == prev)
					break;
			}

			// The resolved id is looked up without further mapping. With require_has_references, a
			// result without references becomes null.
			var ret = _GetPerformerByIdUnmapped(searching, quiet: quiet, shallow: shallow);
			if(require_has_references && ret != null && !ret.HasReferences)
				return null;

			return ret;
		}

		private IEnumerable<long> _GetAllPerformerIds(long perfid)
		{
            // first check id always
			yield return perfid;

            // if it's zalsabex$ prefixed, don't check dupes - that's how you can distinguish exact artists
			if (TinySooid.GetType(perfid) == SooidType.ZalsabexPerformer)
				yield break;

            // A quiet, non-shallow lookup, so it may build the performer from its database record.
            // On a miss only the id itself has been yielded.
            var found = _GetPerformerByIdUnmapped(perfid, true);
            if (found == null)
                yield break;

            // return dupes of this performer
			foreach (long id in found.SourceIds)
			{
				if(id != perfid)
					yield return id;
			}
		}

		/// <summary>
		/// Resolves an id without following mappings. It checks the in-memory map first, then,
		/// unless shallow, the database record. For a database hit it prefers an in-memory
		/// performer held under any of the record's source ids, and otherwise builds a new one from
		/// the record.
		/// </summary>
		internal LibraryPerformer _GetPerformerByIdUnmapped(long performerid, bool quiet = false, bool shallow = false)
		{
			LibraryPerformer libperformer;
			if (_performers.TryGetValue(performerid, out libperformer))
				return libperformer;

			PerformerLiteData data;
			if (!shallow && _db.TryGetValue(performerid, out data, true))
			{
				// we iterate all sources to prefer existing duplicates
				foreach (long id in data.SourcePerformerIds)
				{
					LibraryPerformer duplicate;
					if (_performers.TryGetValue(id, out duplicate))
					{
						// The object is reloaded only when the record is strictly newer; an equal
						// or older record leaves it unchanged.
						if (data.Timestamp > duplicate.Timestamp)
							duplicate.Load(_env, data);
						return duplicate;
					}
				}

				return new LibraryPerformer(_env, data);
			}

			if (!quiet)
				Debug.WriteWarning("[library] performer id {0} ({1}) not found", performerid, TinySooid.TryGet(performerid)?.ToString() ?? "<no tinysooid mapping>");
			return null;
		}

        /// <summary>
        /// Writes the performer parts through PutPerformer, then applies the result in order. New
        /// mappings go into both indexes first. Then each invalidated performer has its dependants
        /// dirtied (if impacts_mappings) and is reloaded if referenced. Removed mappings are
        /// dropped last, so the invalidation walk still follows them and reaches their dependants.
        /// </summary>
        public void UpdatePerformer(MusicDb.LocalPerformer local = null, Msg.Metadata.Performer metadata = null, MusicDb.PerformerOverlay overlay = null, bool impacts_mappings = true)
		{
			CheckForLoadFailure();
			var updated = _db.PutPerformer(local, metadata, overlay, false);

			foreach (var mapping in updated.MappingsAdded)
			{
				_performer_mappings.Add(mapping.SourcePerformerId, mapping);
				_performer_mappings_inv.Add(mapping.TargetPerformerId, mapping);
			}

			foreach (var invalid in updated.InvalidatedPerformerIds)
			{
				long id = TinySooid.Get(invalid);
				PerformerLiteData data;
				// An invalidated id missing from the database throws. Mappings already added above
				// stay, and the removals below are not applied.
				if (!_db.TryGetValue(id, out data, true))
					throw new InvalidOperationException();

				if (impacts_mappings)
					InvalidatePerformerMappings(id);

				LibraryPerformer perf;
				if (_performers.TryGetValue(id, out perf))
				{
					// Only referenced performers are reloaded now; unreferenced ones are left as
					// they are.
					if (perf.HasReferences)
						perf.Load(_env, data);
				}
			}

			foreach (var mapping in updated.MappingsRemoved)
			{
				_performer_mappings.Remove(mapping.SourcePerformerId, mapping);
				_performer_mappings_inv.Remove(mapping.TargetPerformerId, mapping);
			}
		}

        /// <summary>
        /// Walks the inverse mappings breadth-first from the performer and its source ids,
        /// collecting every id that maps onto them directly or through chains. It then dirties the
        /// mappings of each object recorded as depending on those ids. A start id is collected only
        /// if some mapping targets it, so with no incoming mappings nothing is dirtied. Example:
        /// with B to C and A to B, starting at C collects C, B and A.
        /// </summary>
        public void InvalidatePerformerMappings(long one_performerid)
        {
            var inv = new HashSet<long>();
            var queue = new Queue<long>(_GetAllPerformerIds(one_performerid));
            while (queue.Count > 0)
            {
                long perfid = queue.Dequeue();

                foreach (var mapping in _performer_mappings_inv.GetValues(perfid))
                {
                    inv.Add(perfid);
                    // HashSet.Add returns false for an id already seen, so nothing is queued twice
                    // and cycles end.
                    if (inv.Add(mapping.SourcePerformerId))
                        queue.Enqueue(mapping.SourcePerformerId);
                }
            }

            foreach (long perfid in inv)
            {
                foreach (long dependant in _performer_dependencies.GetValues(perfid))
                    _env.DirtyPerformerMappings(dependant);
            }
        }

        /// <summary>
        /// The same inverse-mapping walk as for performers, over work mappings and work
        /// dependencies.
        /// </summary>
        public void InvalidateWorkMappings(long one_workid)
        {
            var inv = new HashSet<long>();
            var queue = new Queue<long>(_GetAllWorkIds(one_workid));
            while (queue.Count > 0)
            {
                long workid = queue.Dequeue();

                foreach (var mapping in _work_mappings_inv.GetValues(workid))
                {
                    inv.Add(workid);
                    if (inv.Add(mapping.SourceWorkId))
                        queue.Enqueue(mapping.SourceWorkId);
                }
            }

            foreach (long workid in inv)
            {
                foreach (long dependant in _work_dependencies.GetValues(workid))
                    _env.DirtyWorkMappings(dependant);
            }
        }

        /// <summary>
        /// Records that otherid depends on workid's mappings; InvalidateWorkMappings later dirties
        /// otherid when workid is reached.
        /// </summary>
        public void AddWorkDependency(long workid, long otherid)
        {
            _work_dependencies.Add(workid, otherid);
        }

        /// <summary>
        /// Removes only this one workid and otherid pair.
        /// </summary>
        public void RemoveWorkDependency(long workid, long otherid)
        {
            _work_dependencies.Remove(workid, otherid);
        }

		/// <summary>
		/// Records that otherid depends on performerid's mappings; InvalidatePerformerMappings
		/// later dirties otherid when performerid is reached.
		/// </summary>
		public void AddPerformerDependency(long performerid, long otherid)
		{
			_performer_dependencies.Add(performerid, otherid);
		}
	}
}
