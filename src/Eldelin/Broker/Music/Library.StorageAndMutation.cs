/*
 * Keeps per-profile play statistics in memory, turns storage-backend events into queued load,
 * retain and release requests, runs the end-of-mutation pipeline, and resolves performer and work
 * mappings. A recorded play bumps `_profile_playcount` and `_profile_plays`, then dirties the
 * affected track, album and performers in `_env` so that later work picks them up. Storage
 * notifications only queue ids on `_env`. `EndMutation` then calls `_env.Finish` and flushes each
 * subsystem in a fixed order; on the first successful call it also loads playlists and tags,
 * enables storage, migrates the profile database and trims the lookup tables. Performer lookups
 * follow chains in `_performer_mappings`, and the `Invalidate` methods walk the inverse maps to
 * dirty every dependent id.
 */
using Base;
using Messaging;
using OhNetMediaSearchKeys;
using Base;
using Zalsabex.AudioAnalysis.Client;
using Zalsabex.Broker.Api.ContentSearch;
using Zalsabex;
using Zalsabex.Broker.Core.Backup;
using Zalsabex.Broker.Core.Background;
using Zalsabex.Broker.Core.Playlists;
using Zalsabex.Broker.Core.QueryDefinitions;
using Zalsabex.Broker.Core.QueryDefinitions.Metadata;
using Zalsabex.Broker.Core.Reporting;
using Zalsabex.Broker.Core.Reporting.Listening;
using Zalsabex.Broker.Core.Reporting.Taste;
using Zalsabex.Broker.Core.Search;
using Zalsabex.Broker.Core.SubServiceProxies;
using Zalsabex.Broker.Music.Storage;
using Zalsabex.DiffLib;
using Zalsabex.Messages;
using Zalsabex.Metadata;
using Zalsabex.Search.Utils;
using Zalsabex.ServiceProxies.AudioAnalysisService;
using Zalsabex.Storage.API;
using Zalsabex.Storage.Core;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Api.Exceptions;
using Eldelin.Broker.Api.Media;
using Eldelin.Broker.Exceptions;
using Eldelin.Broker.Loaders;
using Eldelin.Broker.Loaders.Metadata;
using Eldelin.Broker.Loaders.Tidal;
using Eldelin.Broker.Media;
using Eldelin.Broker.Music;
using Eldelin.Broker.Platform;
using Eldelin.Broker.Search;
using Eldelin.Broker.Storage;
using Eldelin.Broker.Tidal;
using Eldelin.Support.Common.Media;
using Eldelin.Support.Common.Profile;
using Eldelin.Support.Media;
using Eldelin.Support.Media.AccessControl;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static ohNet.Perflog;
using static Eldelin.Broker.Music.LibraryIndex;
using static DalriVik.Metadata.ZalsabexMetadataConstants;
using Zalsabex.Compute.Client;

using Debug = Base.Log;
using Zalsabex.Compute.Messages;
using Zalsabex.Compute.Messages.Core;
using Base.Cloud.Compute;
using Zalsabex.Compute.Client.Extensions;
using Zalsabex.Compute.Messages.Matching;
using Zalsabex.Compute.Messages.Selection;
using CalriRio.Tests;
using Base.Q5;
using PribeNia;
using Eldelin.Broker.Profile;
using Eldelin.Broker.Storage.Messages.Core;
using Eldelin.Broker.Core.Tracing;
using Zalsabex.Broker.Core.Browse;
using Snake;
using Eldelin.Broker.Metadata;
using Zalsabex.Broker.Core.Work;
using Eldelin.Broker.Core.Radio;
using Zalsabex.Broker.Core.Remoting;
using Eldelin.Broker.Core.Playlist;
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// Applies one play to the in-memory counters. The lookup id is LibraryId if present, else
        /// MetadataId, else ContentId. A play with none of the three returns early, before even the
        /// per-profile count is touched. With bulkload true only the counters change: nothing is
        /// dirtied and no cached metadata track reloads its profile data.
        /// </summary>
        public void NotifyPlayRecorded(Play play, bool bulkload = false)
        {
            long? lookup = play.LibraryId ?? play.MetadataId ?? play.ContentId;
            if (!lookup.HasValue)
                return;
            long id = lookup.Value;
            {
                int pcold;
                // TryGetValue leaves pcold at 0 for a profile not yet seen, so that profile's
                // first play stores 1.
                _profile_playcount.TryGetValue(play.ProfileId, out pcold);
                _profile_playcount[play.ProfileId] = pcold + 1;
            }

            {
                // `_profile_plays` holds, per id, an array with one entry per profile that played
                // it. The array is copied, the copy is changed, and the copy is stored back under
                // id.
                LibraryProfileLastPlay[] pcold;
                if (_profile_plays.TryGetValue(id, out pcold))
                {
                    bool found = false;
                    for (int i = 0; i < pcold.Length; ++i)
                    {
                        if (pcold[i].ProfileId == play.ProfileId)
                        {
                            LibraryProfileLastPlay[] pnew = new LibraryProfileLastPlay[pcold.Length];
                            pcold.CopyTo(pnew, 0);
                            ++pnew[i].PlayCount;
                            pnew[i].SecondsPlayed += play.Seconds;
                            // LastPlay only moves forward. An older play arriving late still adds
                            // to the count and the seconds. Example: stored LastPlay is 12:00 and
                            // a 11:00 play arrives; PlayCount and SecondsPlayed grow, and LastPlay
                            // stays 12:00.
                            if (play.Time > pnew[i].LastPlay)
                                pnew[i].LastPlay = play.Time;
                            found = true;
                            _profile_plays[id] = pnew;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // A profile new to this id goes in at index 0 and the existing entries
                        // shift up one. Example: [A, B] becomes [C, A, B] after a first play by
                        // profile C.
                        LibraryProfileLastPlay[] pnew = new LibraryProfileLastPlay[pcold.Length + 1];
                        pcold.CopyTo(pnew, 1);
                        pnew[0] = new LibraryProfileLastPlay()
                        {
                            ProfileId = play.ProfileId,
                            PlayCount = 1,
                            LastPlay = play.Time,
                            SecondsPlayed = play.Seconds,
                        };
                        _profile_plays[id] = pnew;
                    }
                }
                else
                {
                    // First play of this id by any profile: a one-element array.
                    _profile_plays[id] = new LibraryProfileLastPlay[] { new LibraryProfileLastPlay()  {
                                                 ProfileId = play.ProfileId,
                                                 PlayCount = 1,
                                                LastPlay = play.Time,
                                                SecondsPlayed = play.Seconds,
                                            } };
                }
            }

            if (!bulkload)
            {

                {
                    // A track missing from the main track table is looked up in `_servicetracks`
                    // instead. If neither table has it, nothing is dirtied.
                    LibraryTrack track = GetTrackById(id, true, false);
                    if (track != null || _servicetracks.TryGetValue(id, out track))
                    {
                        // The feature bit defaults to true, which dirties only Load and Compute.
                        // When the bit is turned off, every flag except QueryIndex is set.
                        bool use_compute_flag = Bits.Get("zalsabex.broker.core.use_compute_flag_for_plays").GetBool(true);
                        DirtyFlag flags = use_compute_flag ? DirtyFlag.Load | DirtyFlag.Compute : DirtyFlag.All & ~DirtyFlag.QueryIndex;

                        _env.Dirty(track, false, flags);
                        // The same flags go to the track's album, each album listed as its
                        // duplicate, the album it duplicates (if any) and its main performers.
                        // `track.Album` is dereferenced without a null check.
                        _env.Dirty(track.Album, false, flags);
                        foreach (var duplicate in track.Album.Duplicates)
                            _env.Dirty(duplicate, false, flags);

                        if (track.Album.DuplicateOf != null)
                            _env.Dirty(track.Album.DuplicateOf, false, flags);

                        foreach (var performer in track.Album.MainPerformers)
                            _env.Dirty(performer, false, flags);
                    }
                }

                {
                    // Only a metadata track that is already cached, and is a `MetadataTrackLite`,
                    // is told to reload its profile changes.
                    MetadataTrackLite metatrack = _state.Metadata.GetCachedTrackLite(id) as MetadataTrackLite;
                    if (metatrack != null)
                        metatrack.LoadProfileChanges();
                }
            }
        }

        /// <summary>
        /// Returns 0 for a profile with no recorded plays, because TryGetValue leaves count at its
        /// default.
        /// </summary>
        internal int GetProfilePlayCount(Guid profileid)
        {
            int count;
            _profile_playcount.TryGetValue(profileid, out count);
            return count;
        }

        /// <summary>
        /// Each `DeletePlays`/`MovePlays` overload runs the same three steps. It changes the
        /// profile database, rebuilds the in-memory play tables from it, then notifies. Because of
        /// this order, history caches and `PlaysDeleted` handlers run after the tables already
        /// reflect the change.
        /// </summary>
        public void DeletePlays()
        {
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
        /// Moving plays to another profile sends the same notification as deleting them, so
        /// listeners treat both alike.
        /// </summary>
        public void MovePlays(IEnumerable<Tuple<Guid, long>> playids, Guid profileid)
        {
            _profiledb.MovePlays(playids, profileid);
            _LoadProfilePlays();
            NotifyPlaysDeleted();
        }

        /// <summary>
        /// History caches are told before the `PlaysDeleted` event fires.
        /// </summary>
        private void NotifyPlaysDeleted()
        {
            foreach (var histcache in _historycache.Values)
            {
                histcache.NotifyPlaysDeleted();
            }

            // The event is null when nobody has subscribed, hence the check.
            if (PlaysDeleted != null)
            {
                PlaysDeleted(this);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        //
        //
        //  Mapping tables
        //
        //

        private void _LoadWorkMappings()
        {
            // Both tables are emptied and rebuilt from the database. The forward table is keyed by
            // source work id and the inverse table by target work id. Each is a multi-value map,
            // so one id can hold several mappings.
            _work_mappings_inv.Clear();
            _work_mappings.Clear();
            foreach (var m in _db.LoadAllWorkMappings())
            {
                _work_mappings.Add(m.SourceWorkId, m);
                _work_mappings_inv.Add(m.TargetWorkId, m);
            }
        }

        private void _LoadPerformerMappings()
        {
            // Same rebuild as for works: forward by source performer id, inverse by target
            // performer id.
            _performer_mappings_inv.Clear();
            _performer_mappings.Clear();
            foreach (var m in _db.LoadAllPerformerMappings())
            {
                _performer_mappings.Add(m.SourcePerformerId, m);
                _performer_mappings_inv.Add(m.TargetPerformerId, m);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        //
        //
        //  Files (tracks and artwork)
        //
        //

        private void _LoadFiles()
        {
            _db.Preload(new byte[] { 201, 202, 203, 204, 205, 206, 207 });
            var tracks = new List<long>();
            var auxfiles = new List<long>();

            {
                // Deleted records are skipped. The track and aux-file tests are independent, so a
                // record flagged as both is queued in both lists.
                foreach (FileKeyData fk in _db.LoadAllFileKeyRecords())
                {
                    if (!fk.IsDeleted && fk.IsTrack)
                        tracks.Add(fk.ObjectId);

                    if (!fk.IsDeleted && fk.IsAuxFile)
                        auxfiles.Add(fk.ObjectId);
                }
            }
            Debug.WriteInfo("[library] Queueing initial load of {0} tracks + {1} auxfiles", tracks.Count, auxfiles.Count);

            // Loads are only queued on `_env` here; nothing is loaded inside this method.
            _env.QueueLoadTracks(tracks);
            _env.QueueLoadAuxFiles(auxfiles);
        }

        /// <summary>
        /// Unlike `_LoadFiles`, records are not filtered on IsDeleted. The else-if means a record
        /// flagged as both track and aux file counts only as a track. Ids are queued for retain,
        /// not for load.
        /// </summary>
        internal void NotifyStorageOnline(MusicStorageBackend backend, IEnumerable<FileKeyData> fkrecs)
        {
            var tracks = new List<long>();
            var auxfiles = new List<long>();

            foreach (FileKeyData fk in fkrecs)
            {
                if (fk.IsTrack)
                    tracks.Add(fk.ObjectId);
                else if (fk.IsAuxFile)
                    auxfiles.Add(fk.ObjectId);
            }

            Debug.WriteInfo("[library] retaining {0} tracks for storage backend {1}", tracks.Count, backend);
            _env.QueueRetainTracks(tracks);
            Debug.WriteInfo("[library] retaining {0} auxfiles for storage backend {1}", auxfiles.Count, backend);
            _env.QueueRetainAuxFiles(auxfiles);
            LogMemoryReport("storage.online");
        }

        /// <summary>
        /// Scans every track and aux file and picks those whose storage id equals this backend's
        /// UniqueId and that still hold references. Each one is marked Load-dirty, then released
        /// once. A warning is logged when more than one reference is held.
        /// </summary>
        internal void NotifyStorageOffline(MusicStorageBackend backend)
        {
            {
                int ntrack_releases = 0;
                foreach (LibraryTrack track in _tracks.Values)
                {
                    if (track.StorageBackendId == backend.StorageBackend.UniqueId && track.HasReferences)
                    {
                        _env.Dirty(track, false, DirtyFlag.Load);
                        if (track.RefCount > 1)
                            Debug.WriteWarning("{0} has refcount {1}", track, track.RefCount);
                        _env.Release(track);
                        ntrack_releases++;
                    }
                }
                int naux_releases = 0;
                foreach (LibraryAuxFile auxfile in _auxfiles.Values)
                {
                    if (auxfile.LocationId == backend.StorageBackend.UniqueId && auxfile.HasReferences)
                    {
                        _env.Dirty(auxfile, false, DirtyFlag.Load);
                        if (auxfile.RefCount > 1)
                            Debug.WriteWarning("{0} has refcount {1}", auxfile, auxfile.RefCount);
                        _env.Release(auxfile);
                        naux_releases++;
                    }
                }

                Debug.WriteInfo("[library] releasing {0} tracks, {1} auxfiles for storage backend {2}", ntrack_releases, naux_releases, backend);
                LogMemoryReport("storage.offline");
            }
        }

        internal void NotifyStorageTracksImported(MusicStorageBackend backend, IEnumerable<long> etrackids)
        {
            // Imports from a backend the storage manager does not report as available are dropped.
            if (!_storagemanager.IsAvailable(backend))
                return;

            // The sequence is materialised once, so the same list feeds both the load queue and
            // the retain queue. An empty import queues nothing.
            List<long> tracks = etrackids.ToList();
            if (tracks.Count > 0)
            {
                Debug.WriteDebug("[library] imported {0} tracks from storage backend {1}", tracks.Count, backend);
                _env.QueueLoadTracks(tracks);
                _env.QueueRetainTracks(tracks);
            }
        }

        /// <summary>
        /// A modification only queues a reload. It does not retain again or check availability, and
        /// it logs and queues even when the list is empty.
        /// </summary>
        internal void NotifyStorageTracksModified(MusicStorageBackend backend, IEnumerable<long> etrackids)
        {
            List<long> tracks = etrackids.ToList();
            {
                Debug.WriteDebug("[library] queueing reload of {0} tracks from storage backend {1}", tracks.Count, backend);
                _env.QueueLoadTracks(tracks);
            }
        }

        /// <summary>
        /// Unlike track imports, aux-file imports are not checked for backend availability.
        /// </summary>
        internal void NotifyStorageAuxFilesImported(MusicStorageBackend backend, IEnumerable<long> eauxfileids)
        {
            List<long> auxfiles = eauxfileids.ToList();
            if (auxfiles.Count > 0)
            {
                Debug.WriteDebug("[library] imported {0} auxfiles from storage backend {1}", auxfiles.Count, backend);
                _env.QueueLoadAuxFiles(auxfiles);
                _env.QueueRetainAuxFiles(auxfiles);
            }
        }

        internal void NotifyStorageAuxFilesModified(MusicStorageBackend backend, IEnumerable<long> eauxfileids)
        {
            List<long> auxfiles = eauxfileids.ToList();
            {
                Debug.WriteDebug("[library] queueing reload of {0} auxfiles from storage backend {1}", auxfiles.Count, backend);
                _env.QueueLoadAuxFiles(auxfiles);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        //
        //
        //  Mutation
        //
        //
        public bool EndMutation()
        {
            // Returns true only when `_env.Finish` reported modified objects and no exception
            // occurred. An unavailable library still reports loading finished, so the UI is not
            // left waiting, and then returns false without flushing anything.
            if (!IsAvailable)
            {
                _state.LoadStatus.NotifyIsLibraryLoading(false);
                SentryHelper.AddBreadcrumb("Library loading complete (not available)", "library", Crumb.Info, "EndMutation");
                return false;
            }

            // Captured before the try because `_is_initial_load` is cleared later, and the catch
            // block must know whether this call was the initial load.
            bool was_initial_load = _is_initial_load;
            _library_endmutations_since_stats++;

            try
            {
                PTST.Start("Library.EndMutation");

                bool updatesearch = false;
                // Evaluated up front. Calling `_should_log_library_stats` also restarts its
                // three-minute timer whenever it returns true.
                bool should_log_stats = _should_log_library_stats();

                //  Everything else needs to go into a single mutation/transaction
                //
                _genremappings.EndMutation();
                _genrehierarchy.Flush();

                PTST.Start("Settings.EndMutation");
                _settings.EndMutation();
                PTST.End("Settings.EndMutation");

                PTST.Start("LibraryMutationEnv.Finish");
                // The result gates the whole block below. Analysis, playlists, tags, history,
                // queries and the database are flushed whether or not anything was modified.
                bool localmodified = _env.Finish();     // returns true if objects were modified, false if objects were only loaded
                PTST.End("LibraryMutationEnv.Finish");

                if (was_initial_load)
                    LogMemoryReport("init.after_load_tracks");

                _env.TraceDirties("EndMutation Start", false);

                PTST.Start("Api.EndMutationInternal");
                _api.EndMutationInternal(localmodified);
                PTST.End("Api.EndMutationInternal");

                if (localmodified)
                {
                    // These steps run in a fixed order: index database update, retag extraction,
                    // folder images, additional images, identification, metadata updates, index,
                    // api. Each step is followed by TraceDirties so that dirties raised by one
                    // step show up under that step's label.
                    _index.UpdateTracksInDatabase(_tracks.Count);
                    _env.TraceDirties("Update Tracks In Database", false);

                    PTST.Start("ReTagExtract.EndMutation");
                    _retagextract.EndMutation();
                    _env.TraceDirties("Retag Extract EndMutation", false);
                    PTST.End("ReTagExtract.EndMutation");

                    PTST.Start("FolderImages.EndMutation");
                    _folderimages.EndMutation();
                    _env.TraceDirties("Folder Images EndMutation", false);
                    PTST.End("FolderImages.EndMutation");

                    PTST.Start("AdditionalImages.EndMutation");
                    _additionalimages.EndMutation();
                    _env.TraceDirties("Additional Images EndMutation", false);
                    PTST.End("AdditionalImages.EndMutation");

                    PTST.Start("Identification.Flush");
                    _identification.Flush();
                    _env.TraceDirties("Identification Flush", false);
                    PTST.End("Identification.Flush");

                    PTST.Start("UpdateMetadata.Flush");
                    _updatemetadata.Flush();
                    _env.TraceDirties("Update Metadata Flush", false);
                    PTST.End("UpdateMetadata.Flush");

                    PTST.Start("Index.EndMutation");
                    _index.EndMutation();
                    _env.TraceDirties("Index EndMutation", false);
                    PTST.End("Index.EndMutation");

                    if (was_initial_load)
                        LogMemoryReport("init.after_library_index");

                    PTST.Start("Api.EndMutation");
                    _api.EndMutation();
                    _env.TraceDirties("Api EndMutation", false);
                    PTST.End("Api.EndMutation");

                    if (_mobilesyncmanager != null)
                        _mobilesyncmanager.NotifyMutatedLibrary();

                    _tastesummary.NotifyMutatedLibrary();

                    updatesearch = true;
                }

                PTST.Start("Analysis.EndMutation");
                _analysis.EndMutation();
                _env.TraceDirties("Analysis EndMutation", false);
                PTST.End("Analysis.EndMutation");

                PTST.Start("PlaylistManager.EndMutation");
                // A playlist change also triggers the search refresh and the sync and taste
                // notifications. When localmodified was already true, those notifications are sent
                // a second time in the same call.
                if (_playlistapi.EndMutation(localmodified))
                {
                    updatesearch = true;

                    if (_mobilesyncmanager != null)
                        _mobilesyncmanager.NotifyMutatedLibrary();

                    _tastesummary.NotifyMutatedLibrary();
                }
                _env.TraceDirties("PlaylistManager EndMutation", false);
                PTST.End("PlaylistManager.EndMutation");

                PTST.Start("TagManager.EndMutation");
                _tagmanager.EndMutation(localmodified);
                _env.TraceDirties("TagManager EndMutation", false);
                PTST.End("TagManager.EndMutation");

                PTST.Start("History.EndMutation");
                foreach (LibraryProfileHistory histcache in _historycache.Values)
                {
                    histcache.EndMutation();
                }
                _env.TraceDirties("History EndMutation", false);
                PTST.End("History.EndMutation");

                PTST.Start("QueryManager.EndMutation");
                _querymanager.NotifyEndUpdates();
                _env.TraceDirties("QueryManager EndMutation", false);
                PTST.End("QueryManager.EndMutation");

                PTST.Start("_db.EndMutation()");
                // The database mutation is ended only after every subsystem above has written its
                // changes.
                _db.EndMutation();
                _env.TraceDirties("DB EndMutation", false);
                PTST.End("_db.EndMutation()");

                PTST.Start("_genrehierarchy.RetainGenresIfNeeded()");
                _genrehierarchy.RetainGenresIfNeeded();
                _env.TraceDirties("Genre Hierarchy RetainGenresIfNeeded", false);
                PTST.End("_genrehierarchy.RetainGenresIfNeeded()");

                // Search results are refreshed at most once per call, after the database step,
                // whichever branch asked for it.
                if (updatesearch)
                {
                    _index.UpdateSearchResults();
                }

                if (should_log_stats)
                {
                    // Stats logging has its own try, so a failure while building the log lines is
                    // only logged and does not make `EndMutation` fail.
                    try
                    {
                        long endmutations = _library_endmutations_since_stats;
                        // The counter is reset only when stats are logged. The logged value is
                        // therefore the number of calls since the previous stats line, including
                        // this one.
                        _library_endmutations_since_stats = 0;

                        var query_stats = _querymanager.DrainQueryWorkStats();
                        long modified_items = query_stats.Item1;
                        long query_rebuilds = query_stats.Item2;

                        var api = _api;

                        Debug.WriteInfo($"[library stats] tracks: {api.TrackCount} (hidden: {api.HiddenTrackCount}), albums: {api.AlbumCount} (hidden: {api.HiddenAlbumCount}), artists: {api.MainPerformerCount}, works: {api.WorkCount}, performances: {api.PerformanceCount}, playlists: {_playlistapi.AllPlaylists.Count}, tags: {_tagmanager.Tags.Count}");

                        Debug.WriteInfo("[cache stats] " + _index.CacheStatsSummary());
                        _index.LogCacheStats();

                        Debug.WriteInfo($"[query stats] live_queries: {_querymanager.LiveQueryCount}, library_endmutations: {endmutations}, modified_items: {modified_items}, query_rebuilds: {query_rebuilds}");
                        Debug.WriteInfo("[query types] " + _querymanager.LiveQueryTypeBreakdown());

                        // The memory report label depends on whether this call both modified
                        // objects and imported storage content.
                        if (localmodified && _env.DidImport)
                            LogMemoryReport("storage.imported");
                        else
                            LogMemoryReport("library.periodic");
                    }
                    catch (Exception exc)
                    {
                        Debug.WriteException("Library.EndMutation stats", exc);
                    }
                }

                PTST.End("Library.EndMutation");

                // We have loaded all the initial contents from the database,
                // and all the rooms should have updated themselves.  Now is
                // when we load the playlists and play queues and hope that
                // the database points to some album or track that has been
                // found on disk.

                if (_is_initial_load)
                {
                    // Cleared before loading playlists and tags, so an exception from here on
                    // still reports a failed initial load (was_initial_load is true). Later calls
                    // will not repeat this block.
                    _is_initial_load = false;
                    _playlistapi.Load();
                    _env.TraceDirties("PlaylistApi Load", false);
                    _tagmanager.Load();
                    _env.TraceDirties("TagManager Load", false);

                    LogMemoryReport("init.after_playlists_tags");

                    // Storage backends are enabled only for app types that support a library, and
                    // only after playlists and tags are loaded.
                    if (_state.Config.AppType.LibrarySupported)
                    {
                        _storagemanager.Enable();
                        _env.TraceDirties("StorageManager Enable", false);
                    }

                    _profiledb.MigrateIfNeeded();
                    _env.TraceDirties("ProfileDB MigrateIfNeeded", false);

                    //notify UI that we have a library so it can launch
                    _state.LoadStatus.NotifyIsLibraryLoading(false);
                    SentryHelper.AddBreadcrumb("Library loading complete", "library", Crumb.Info, "EndMutation");
                    _env.TraceDirties("LoadStatus NotifyIsLibraryLoading", false);

                    // After the initial load the tables stop growing in bulk, so spare capacity is
                    // trimmed. A full aggressive collection follows, and its result is recorded as
                    // the maintenance baseline.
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
                else if (_qeury_endmutation_loops-- < 0)
                {
                    _QuerySimulationLifecycle();
                }

                _env.TraceDirties("EndMutation Done", true);
                return localmodified;
            }
            catch (Exception exc)
            {
                // Any failure returns false. Only during the initial load is the library marked as
                // failed and the load status told.
                Debug.WriteException("Library.EndMutation", exc);
                if (was_initial_load)
                {
                    _load_failed = true;
                    _state.LoadStatus.NotifyIsLibraryLoadFailed(true);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true on the first call ever, and after that only when more than three minutes of
        /// local clock time have passed since the last true. Each true result resets the timestamp.
        /// </summary>
        private bool _should_log_library_stats()
        {
            if (_last_library_stats_log == DateTime.MinValue)
            {
                _last_library_stats_log = DateTime.Now;
                return true;
            }
            if ((DateTime.Now - _last_library_stats_log).TotalMinutes > 3)
            {
                _last_library_stats_log = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A track counts as edited when the database holds an overlay for its compact id, or when
        /// any per-profile table (ratings, favourite/ban, listen later, plays) has an entry for it.
        /// </summary>
        public bool TrackIsEdited(long trackid)
        {
            if (_db.TryGetValue(TinySooid.Get(trackid), out MusicDb.TrackOverlay _, true))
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

        ////////////////////////////////////////////////////////////////////////////////
        //
        //
        //  Performers
        //
        //
        public IEnumerable<LibraryPerformer> Performers
        {
            get
            {
                // Only performers still referenced are returned. Distinct drops repeats, since the
                // map can hold the same performer object under more than one id.
                return _performers.Values.Where(x => x.HasReferences).Distinct();
            }
        }

        public IEnumerable<LibraryPerformer> AllPerformers
        {
            get
            {
                return _performers.Values.Distinct();
            }
        }

        internal void InsertPerformerById(long id, LibraryPerformer performer)
        {
            // Overwrites any performer already stored under id.
            _performers[id] = performer;
        }

        internal void RemovePerformerById(long id)
        {
            // Removal with id 0 does nothing.
            if (id != 0) _performers.Remove(id);
        }

        /// <summary>
        /// Returns null for a performer from another broker. Otherwise it tries the mapped lookup
        /// on the performer's own id first. For a `PerformerLite` it then tries each source id in
        /// order, quietly, and returns the first hit.
        /// </summary>
        public LibraryPerformer GetPerformerById(PerformerBase performerbase, bool quiet = false, bool require_has_references = false)
        {
            if (performerbase.Broker.BrokerId != _state.BrokerId)
                return null;

            LibraryPerformer performer = GetPerformerById(performerbase.PerformerId, quiet, require_has_references);
            if (performer != null)
                return performer;

            if (performer == null && performerbase is PerformerLite pl)
            {
                foreach (long sourceId in pl.GetSourceIds())
                {
                    performer = GetPerformerById(sourceId, true, require_has_references);
                    if (performer != null)
                        break;
                }
            }

            return performer;
        }

        /// <summary>
        /// Follows mapping hops until an id maps to nothing new. Example: A explicit-&gt;B and B
        /// exact-&gt;C resolves A to C. In a cycle such as A-&gt;B and B-&gt;A, the repeated A ends
        /// the loop and A is returned. `_visited_mapping_performers` is an instance field cleared
        /// on entry.
        /// </summary>
        public LibraryPerformer GetPerformerById(long performerid, bool quiet = false, bool require_has_references = false)
        {
            _visited_mapping_performers.Clear();

            long cid = performerid;
            long pid;
            // We might have multiple mappings, and we need to find the
            // right one (exact over inexact, explicit over both).

            do
            {
                if (!_visited_mapping_performers.Add(cid))
                {
                    // Cycle!
                    break;
                }
                pid = cid;

                long? bestexact = null;
                long? bestinexact = null;
                long? bestexplicit = null;

                // Mappings are gathered from the current id and all its source ids. For each
                // mapping type, the first one found in enumeration order is kept.
                foreach (long otherid in _GetAllPerformerIds(cid))
                {
                    foreach (var pm in _performer_mappings.GetValues(otherid))
                    {
                        switch (pm.Type)
                        {
                            case PerformerMappingType.ImplicitExact:
                                if (bestexact == null)
                                    bestexact = pm.TargetPerformerId;
                                break;
                            case PerformerMappingType.ImplicitInexact:
                                if (bestinexact == null)
                                    bestinexact = pm.TargetPerformerId;
                                break;
                            case PerformerMappingType.Explicit:
                                if (bestexplicit == null)
                                    bestexplicit = pm.TargetPerformerId;
                                break;
                        }
                    }
                }

                // Priority is explicit, then implicit exact, then implicit inexact. When no
                // mapping exists, cid stays equal to pid and the loop ends.
                if (bestexplicit != null)
                    cid = (long)bestexplicit;
                else if (bestexact != null)
                    cid = (long)bestexact;
                else if (bestinexact != null)
                    cid = (long)bestinexact;
            }
            while (cid != pid);

            LibraryPerformer performer = _GetPerformerByIdUnmapped(cid, quiet);
            // The final performer is resolved without further mapping. A found but unreferenced
            // performer becomes null only when the caller requires references.
            if (require_has_references && (performer != null && !performer.HasReferences))
                return null;

            return performer;
        }

        /// <summary>
        /// Lazily yields the id itself first, then each source id of the unmapped performer that
        /// differs from it. Nothing more is yielded when that performer cannot be found.
        /// </summary>
        private IEnumerable<long> _GetAllPerformerIds(long perfid)
        {
            yield return perfid;
            if (TinySooid.GetType(perfid) == 49)  // Special case: these have no source ids
                yield break;

            LibraryPerformer performer = _GetPerformerByIdUnmapped(perfid, true);
            if (performer == null)
                yield break;

            // Could have multiple source ids from tag extract.
            foreach (var otherid in performer.SourceIds)
            {
                if (otherid != perfid)
                    yield return otherid;
            }
        }

        /// <summary>
        /// Checks the in-memory table, then the database record. When one of the record's source
        /// ids already has a library performer, that instance is returned, after reloading it if
        /// the record's timestamp is newer. Otherwise a new `LibraryPerformer` is built from the
        /// record. A warning is logged on a miss unless quiet.
        /// </summary>
        internal LibraryPerformer _GetPerformerByIdUnmapped(long performerid, bool quiet = false)
        {
            LibraryPerformer performer;
            if (_performers.TryGetValue(performerid, out performer))
                return performer;

            PerformerLiteData pld;
            if (_db.TryGetValue(performerid, out pld, true))
            {
                foreach (var pid in pld.SourcePerformerIds)
                {
                    // Due to the way LibraryPerformer handles source ids, it is
                    // possible that a performer will exist in the library
                    // under one source id and not under another
                    // e.g. there is only a LibraryPerformer associated with
                    // musicbrainz id, so if only wikipedia is given the db would
                    // mistakenly instantiate a new LibraryPerformer.  With this
                    // little loop, we can check for the sourceids as well.
                    //
                    if (_performers.TryGetValue(pid, out var lp))
                    {
                        // photo index per unique id is different so we will load
                        // any changes to the performer when found.  We
                        // could check the timestamp, but what will happen
                        // if the source ids don't match?  The timestamp will
                        // be outdated then.
                        if (pld.Timestamp > lp.Timestamp)
                            lp.Load(_env, pld);

                        return lp;
                    }
                }
                return new LibraryPerformer(_env, pld);
            }

            if (!quiet)
            {
                Debug.WriteWarning("[library] performer id {0} ({1}) not found", performerid, TinySooid.Get(performerid));
            }
            return null;
        }

        public void UpdatePerformer(MusicDb.LocalPerformer local = null, Eldelin.Msg.Metadata.Performer metadata = null, MusicDb.PerformerOverlay overlay = null, bool impacts_mappings = true)
        {
            // The order here matters. New mappings are added before invalidation, so the graph
            // walk sees the new edges. Removed mappings are taken out only after it, so dependents
            // of the old edges are dirtied as well.
            this.CheckForLoadFailure();

            var result = _db.PutPerformer(local, metadata, overlay, false);

            foreach (var mapping in result.MappingsAdded)
            {
                _performer_mappings.Add(mapping.SourcePerformerId, mapping);
                _performer_mappings_inv.Add(mapping.TargetPerformerId, mapping);
            }

            foreach (var perftinyid in result.InvalidatedPerformerIds)
            {
                long id = TinySooid.Get(perftinyid);
                // Every invalidated id must have a database record; a missing one throws.
                if (!_db.TryGetValue(id, out PerformerLiteData pld, true))
                    throw new InvalidOperationException();
                if (impacts_mappings)
                    InvalidatePerformerMappings(id);

                // Only performers that are in memory and still referenced are reloaded from the
                // record.
                if (_performers.TryGetValue(id, out var performer) && performer.HasReferences)
                    performer.Load(_env, pld);
            }

            foreach (var mapping in result.MappingsRemoved)
            {
                _performer_mappings.Remove(mapping.SourcePerformerId, mapping);
                _performer_mappings_inv.Remove(mapping.TargetPerformerId, mapping);
            }
        }

        // Dirty all performer mappings which may be impacted by any changes
        // to the graph connecting to the given id.
        public void InvalidatePerformerMappings(long one_performerid)
        {
            // Breadth-first walk from the performer and its source ids, through the inverse table
            // toward every source that maps onto them. Example: A->B and B->C, starting at C,
            // collects {C, B, A}. An id with no incoming mapping is never added, so a performer
            // with no mappings dirties nothing. Each collected id's dependents then get their
            // mappings dirtied.
            HashSet<long> needs_remap = new HashSet<long>();
            Queue<long> need_searching = new Queue<long>(_GetAllPerformerIds(one_performerid));

            while (need_searching.Count > 0)
            {
                long id = need_searching.Dequeue();
                foreach (PerformerMapping mapping in _performer_mappings_inv.GetValues(id))
                {
                    needs_remap.Add(id);
                    // The HashSet return value keeps ids from being enqueued twice, so cycles in
                    // the mapping graph end the walk.
                    if (needs_remap.Add(mapping.SourcePerformerId))
                        need_searching.Enqueue(mapping.SourcePerformerId);
                }
            }
            foreach (var performerid in needs_remap)
            {
                foreach (long depid in _performer_dependencies.GetValues(performerid))
                {
                    _env.DirtyPerformerMappings(depid);
                }
            }
        }

        // Dirty all work mappings which may be impacted by any changes
        // to the graph connecting to the given id.
        public void InvalidateWorkMappings(long one_workid)
        {
            // Same walk as for performers, using work mappings and work dependencies.
            HashSet<long> needs_remap = new HashSet<long>();
            Queue<long> need_searching = new Queue<long>(_GetAllWorkIds(one_workid));

            while (need_searching.Count > 0)
            {
                long id = need_searching.Dequeue();
                foreach (WorkMapping mapping in _work_mappings_inv.GetValues(id))
                {
                    needs_remap.Add(id);
                    if (needs_remap.Add(mapping.SourceWorkId))
                        need_searching.Enqueue(mapping.SourceWorkId);
                }
            }
            foreach (var workid in needs_remap)
            {
                foreach (long depid in _work_dependencies.GetValues(workid))
                {
                    _env.DirtyWorkMappings(depid);
                }
            }
        }

        /// <summary>
        /// Dependency tables map a performer or work id to the ids that depend on its mapping; the
        /// `Invalidate` methods read them.
        /// </summary>
        public void AddWorkDependency(long workid, long otherid)
        {
            _work_dependencies.Add(workid, otherid);
        }

        public void RemoveWorkDependency(long workid, long otherid)
        {
            _work_dependencies.Remove(workid, otherid);
        }

        public void AddPerformerDependency(long performerid, long otherid)
        {
            _performer_dependencies.Add(performerid, otherid);
        }

        public void RemovePerformerDependency(long performerid, long otherid)
        {
            _performer_dependencies.Remove(performerid, otherid);
        }

        public void AddWorkByMergeKey(WorkMergeKey mk, LibraryWork work)
        {
            // The merge key is dirtied on both add and remove, so the merge result for that key is
            // recomputed.
            _env.DirtyWorkMerge(mk);
            _works_by_mergekey.Add(mk, work);
        }

        public void RemoveWorkByMergeKey(WorkMergeKey mk, LibraryWork work)
        {
            _env.DirtyWorkMerge(mk);
            _works_by_mergekey.Remove(mk, work);
        }

        public void AddPerformanceByWork(LibraryPerformance perf, LibraryWork work)
        {
            // Null performance or work is ignored instead of being stored.
            if (perf == null || work == null)
                return;
            _performances_by_work.Add(work, perf);
        }

        public void RemovePerformanceByWork(LibraryPerformance perf, LibraryWork work)
        {
            if (perf == null || work == null)
                return;
            _performances_by_work.Remove(work, perf);
        }

        /// <summary>
        /// Lazily yields explicit mappings whose source and target both resolve without mapping.
        /// Pairs with either end missing are skipped quietly.
        /// </summary>
        public IEnumerable<Tuple<LibraryPerformer, LibraryPerformer>> GetExplicitPerformerMappings()
        {
            foreach (var g in _performer_mappings)
            {
                foreach (var pm in g)
                {
                    if (pm.IsExplicit)
                    {
                        LibraryPerformer source = _GetPerformerByIdUnmapped(pm.SourcePerformerId, true);
                        LibraryPerformer target = _GetPerformerByIdUnmapped(pm.TargetPerformerId, true);
                        if (source != null && target != null)
                            yield return Tuple.Create(source, target);
                    }
                }
            }
        }

        /// <summary>
        /// Same as for performers, using the work mapping table.
        /// </summary>
        public IEnumerable<Tuple<LibraryWork, LibraryWork>> GetExplicitWorkMappings()
        {
            foreach (var g in _work_mappings)
            {
                foreach (var wm in g)
                {
                    if (wm.IsExplicit)
                    {
                        LibraryWork source = _GetWorkByIdUnmapped(wm.SourceWorkId, true);
                        LibraryWork target = _GetWorkByIdUnmapped(wm.TargetWorkId, true);
                        if (source != null && target != null)
                            yield return Tuple.Create(source, target);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        //
        //
        //  Folders
        //
        //

        public IEnumerable<LibraryFolder> Folders
        {
            get
            {
                // Only folders still referenced, with repeated objects removed.
                return _folders.Values.Where(x => x.HasReferences).Distinct();
            }
        }

        public IEnumerable<LibraryFolder> AllFolders
        {
            get
            {
                return _folders.Values.Distinct();
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        //
        //
        //  Albums
        //
        //

        public IEnumerable<LibraryAlbum> Albums
        {
            get
            {
                return _albums.Values.Where(x => x.HasReferences).Distinct();
            }
        }

        public IEnumerable<LibraryAlbum> AllAlbums
        {
            get
            {
                return _albums.Values.Distinct();
            }
        }

        internal void InsertAlbumById(long id, LibraryAlbum album)
        {
            // Id 0 is never stored or removed.
            if (id != 0) _albums[id] = album;
        }

        internal void RemoveAlbumById(long id)
        {
            if (id != 0) _albums.Remove(id);
        }

        /// <summary>
        /// Reads the feature bit on every access; it defaults to false.
        /// </summary>
        private static bool RecentlyAddedDebug => Bits.Get("zalsabex.broker.dailypicks_debug").GetBool(false);

        /// <summary>
        /// A null album is never in the window. Example with a 30-day window: an album imported 29
        /// days ago counts as recently added.
        /// </summary>
        private bool RecentlyAddedInWindow(LibraryAlbum album)
        {
            // Albums without a ZalsabexAlbumId never count as recently added. The cut-off is
            // exclusive: with a 30-day window, an album imported exactly 30 days ago is already
            // outside.
            return album != null && album.ZalsabexAlbumId.HasValue && album.ImportDate > DateTime.UtcNow - TimeSpan.FromDays(RecentlyAddedWindowDays);
        }
    }
}
