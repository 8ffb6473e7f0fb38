/*
 * Imports a group of newly added media files into the music library as one unit of storage work.
 * The constructor adds the group's file count to the import status as pending. Abort, Cancel, an
 * unavailable backend, an empty group and the end of Do each report the remaining count as
 * imported and then zero it, so later paths report zero. Do gets the group through _GetGroup,
 * which on a mutable backend moves each file to a permanent location on a thread-pool thread and
 * posts the result back. It then hands playlist and tag files to their managers, saves images, and
 * writes tracks and aux files to the database, reusing deleted records that match by file key or
 * by signature hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Storage;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
    internal class MediaFilesAddedWork : MusicStorageWork
    {
        readonly MusicStorageBackend _backend;
        readonly LazyMediaFileGroup _lazygroup;
        /// <summary>
        /// Set only by Cancel and checked when the group arrives, so a canceled work stops before
        /// it touches the library.
        /// </summary>
        bool _iscanceled;
        /// <summary>
        /// Number of files still shown as pending in the import status. It starts at the group's
        /// FileCount and becomes zero once it has been reported as imported.
        /// </summary>
        int _items_in_status;

        public MediaFilesAddedWork(MusicStorageBackend backend, LazyMediaFileGroup lazygroup)
        {
            _backend = backend;
            _lazygroup = lazygroup;
            _items_in_status = lazygroup.FileCount;

            // The files are counted as pending at construction, before Do runs, so the status
            // includes them while the work waits its turn.
            _backend.Library.Env.UpdateImportStatus(addeditems: _items_in_status);
        }

        public int ItemsInStatus
        {
            get { return _items_in_status; }
        }

        public override string ToString()
        {
            return string.Format("MediaFilesAddedWork[{0}]", _items_in_status);
        }

        /// <summary>
        /// Delivers the file group to cb_group. For an IMutableStorageBackend, the lazy group is
        /// fetched on a pool thread, each file is moved from its temporary location inside one
        /// transaction, and the result is posted back through the captured context. Any exception
        /// yields an empty group, which Do treats as nothing to import. Other backends get the lazy
        /// group unchanged.
        /// </summary>
        void _GetGroup(Callback<MediaFileGroup> cb_group)
        {
            if (_backend.StorageBackend is IMutableStorageBackend)
                CallingThread.Current.DoThreadPoolWork((cx) =>
                {
                    _lazygroup.Get(group =>
                    {
                        try
                        {
                            // All moves share one transaction. If any move throws, Commit is
                            // skipped and the catch hands back an empty group instead of a partly
                            // moved one.
                            using (var tx = ((IMutableStorageBackend) _backend.StorageBackend).BeginTransaction())
                            {
                                for (int i = 0; i < group.Count; i++)
                                {
                                    var file = group[i];
                                    // Each entry is replaced in place by a MediaFile built from
                                    // the value MoveTempFileToPermanentLocation returns and the
                                    // original file, so later steps use the moved file.
                                    group[i] =
                                        new MediaFile(
                                            tx.MoveTempFileToPermanentLocation(file.Key, file),
                                            file);
                                }
                                tx.Commit();
                            }

                            // Posting through cx sends the callback to the context captured by
                            // DoThreadPoolWork, so Do's continuation does not run on the pool
                            // thread.
                            cx.Post( 
                                () => cb_group(group));
                        }
                        catch (ObjectDisposedException)
                        {
                            // A disposed object ends the import quietly with an empty group.
                            // Unlike other failures, it is not logged.
                            cx.Post(
                                () => cb_group(new MediaFileGroup()));
                        }
                        catch(Exception ex)
                        {
                            Log.WriteException("Failed to copy files to permanent location for import", ex);
                            cx.Post(
                                () => cb_group(new MediaFileGroup()));
                        }
                    });
                });
            else
                _lazygroup.Get(cb_group);
        }

        /// <summary>
        /// Reports every pending item as imported and zeroes the counter. Abort does not set the
        /// cancel flag, so a Do that is still waiting for its group goes on to import it.
        /// </summary>
        public override void Abort()
        {
            _backend.Library.Env.UpdateImportStatus(importeditems: _items_in_status);
            _items_in_status = 0;
        }

        public override void Do(Action cb_done)
        {
            _GetGroup(group =>
            {
                // A canceled work returns without calling cb_done; Cancel has already settled the
                // status counter. An unavailable backend clears the counter and completes the work.
                if (_iscanceled)
                    return;

                if (!_backend.IsAvailable)
                {
                    _backend.Library.Env.UpdateImportStatus(importeditems: _items_in_status);
                    _items_in_status = 0;
                    cb_done();
                    return;
                }

                // _GetGroup also delivers an empty group when moving files failed, so this branch
                // covers that failure as well.
                if (group.Count == 0)
                {
                    _backend.Library.Env.UpdateImportStatus(importeditems: _items_in_status);
                    _items_in_status = 0;
                    cb_done();
                    return;
                }

                // The helper provides the playlist, tag, audio and aux subsets used below, and its
                // SaveImages runs before the database pass.
                var helper = new MediaFileGroupHelper(_backend, group);

                // Need to make sure these get processed before audio files updates tags, otherwise there could be a race condition when an album is added
                foreach (var file in helper.PlaylistFiles)
                {
                    _backend.Library.PlaylistManager.NotifyStorageBackendPlaylistAdded(_backend.StorageBackend, file);
                }
                foreach (var file in helper.TagFiles)
                {
                    _backend.Library.TagManager.NotifyStorageBackendTagAdded(_backend.StorageBackend, file);
                }

                int importedcount = 0;

                // The try/finally means the counter is settled and cb_done is called exactly once,
                // even when the backend has gone away or an exception escapes the import.
                helper.SaveImages(() =>
                {
                    try
                    {
                        // Returning here still runs the finally, which settles the counter and
                        // completes the work.
                        if (!_backend.IsAvailable)
                            return;

                        var imported_tracks = new List<long>();
                        var imported_aux_files = new List<long>();

                        foreach (var file in helper.AudioFiles)
                        {
                            // Entries whose type fails IsAudioFileType are passed over without any
                            // record or log.
                            if (ImportUtils.IsAudioFileType(file.Type))
                            {
                                MusicDb.LocalTrack track = null;

                                TrackLiteData oldtrack;
                                // A record with the same backend and file key is only looked for
                                // when the library has deleted tracks. A deleted record is revived
                                // with its stored track data, while a live one means the file is
                                // already imported and is skipped.
                                if (_backend.Manager.LibraryHasDeletedTracks && _backend.Library.Database.TryGetValue(_backend.UniqueId, file.Key, out oldtrack))
                                {
                                    if (oldtrack.IsDeleted)
                                    {
                                        Debug.WriteDebug("[music/storage] undeleting deleted track with the same file key");
                                        // If this lookup fails, track stays null and the signature
                                        // match below is tried next.
                                        _backend.Library.Database.TryGetValue(TinySooid.Get(oldtrack.TrackId), out track, cache: true);
                                    }
                                    else
                                    {
                                        Debug.WriteTrace("[music/storage] ignoring add for file {0} from {1} that is already in the library", file.Key, _backend.StorageBackend.DisplayName);
                                        continue;
                                    }
                                }

                                Debug.WriteDebug("[music/storage] importing file {0} from {1}", file.Key, _backend.StorageBackend.DisplayName);

                                var filesig = SHA1Hash.Get(file.Signature);

                                // Fallback that looks for an existing track with the same SHA1
                                // signature to take over, which is possible only when the file has
                                // a signature.
                                if (_backend.Manager.LibraryHasDeletedTracks && track == null && filesig != null)
                                {
                                    var possiblematch = (TrackLiteData) null;
                                    var possiblematch_willfix = (TrackLiteData) null;

                                    var enabledlocations = _backend.State.Locations.Locations
                                        .Where(x => x.IsEnabled)
                                        .Select( x=> x.LocationId )
                                        .ToSet();

                                    foreach (var t in _backend.Library.Database.LoadTracks((SHA1Hash) filesig))
                                    {
                                        // Candidates are tracks that are deleted or that sit in a
                                        // location that is not enabled. Live tracks in enabled
                                        // locations are never taken over.
                                        if (!(t.IsDeleted || !enabledlocations.Contains(t.StorageBackendId)))
                                            continue;

                                        var istransactionmatch = _backend.Library.TrackIsEdited(t.TrackId);
                                        Debug.WriteDebug("[music/storage]     new file is identical to deleted track {0} with backend={1} ctime={2} is_edited={3}", t.TrackId, t.StorageBackendId, t.InternalCreateTimestamp, istransactionmatch);

                                        // Edited tracks win. The oldest edited candidate is
                                        // chosen, and the oldest unedited one only when none is
                                        // edited. Example: A is unedited with ctime 5 and B is
                                        // edited with ctime 9, so B is chosen even though A is
                                        // older.
                                        if (istransactionmatch)
                                        {
                                            if (possiblematch == null || possiblematch.InternalCreateTimestamp > t.InternalCreateTimestamp)
                                                possiblematch = t;
                                        }
                                        else
                                        {
                                            if (possiblematch_willfix == null || possiblematch_willfix.InternalCreateTimestamp > t.InternalCreateTimestamp)
                                                possiblematch_willfix = t;
                                        }
                                    }

                                    var match = possiblematch ?? possiblematch_willfix;

                                    if (match != null)
                                    {
                                        var trackid = TinySooid.Get(match.TrackId);
                                        if (_backend.Library.Database.TryGetValue(trackid, out track, cache: true))
                                        {
                                            Debug.WriteDebug("[music/storage]     stealing existing track {0}: {1}", match.TrackId,
                                                TinySooid.Get(match.FileKey));
                                            // The fields below are set on this clone rather than
                                            // on the instance that was loaded with cache: true.
                                            track = (MusicDb.LocalTrack)track.Clone();
                                        }
                                    }
                                }

                                // A track is built from the file when nothing could be reused.
                                // Otherwise the reused track is refreshed from the file with
                                // reanalyze set to false.
                                if (track == null)
                                    track = MusicStorageUtils.CreateLocalTrack(helper, file);
                                else
                                    track = MusicStorageUtils.UpdateLocalTrack(helper, file, track, reanalyze: false);

                                // Whether the track is new or reused, these fields are reset to
                                // describe this file on this backend. Organized-storage data and
                                // the album id are cleared, and the clumping version starts at
                                // zero.
                                track.OrganizedStorageVersion = null;
                                track.OrganizedStorageHash = null;
                                track.StorageBackendId = _backend.UniqueId;
                                track.FileKey = file.Key;
                                track.ModificationTime = file.ModificationTime;
                                track.CreationTime = file.CreationTime;
                                track.IsDeleted = false;
                                track.UserVisiblePath = file.UserVisiblePath;
                                track.ClumpingPath = file.ClumpingPath;
                                track.ClumpingVersion = 0;

                                track.AlbumId = Sooid.Empty;

                                MultiDictionary<string, string> old_tags;
                                // When stored tags exist and differ from the file's tags, the
                                // identification lookup state and the effective compute version
                                // are cleared.
                                if (_backend.Library.Database.TryGetTags(track.TrackId, out old_tags) && MusicStorageUtils.TagsDiffer(old_tags, file.Tags))
                                {
                                    Identification.ClearIdentificationLookupState(track);
                                    track.EffectiveComputeVersion = null;
                                }

                                // Tags are stored under the track id before the track record
                                // itself is written.
                                _backend.Library.Database.PutTags(track.TrackId, file.Tags);
                                _backend.Library.Database.PutTrack(track, null, null);

                                var trackid2 = TinySooid.Get(track.TrackId);

                                var item = _backend.Library.GetTrackById(trackid2);
                                // Only tracks that the library does not hold, or holds with zero
                                // references, are reported as imported and counted for FolderSync.
                                if (item == null || item.RefCount == 0)
                                {
                                    imported_tracks.Add(trackid2);

                                    _backend.FolderSync?.AddTrack(Environment.TickCount64);
                                }
                            }
                        }

                        // The notification is sent even when the list is empty.
                        _backend.Library.NotifyStorageTracksImported(_backend, imported_tracks);

                        importedcount += imported_tracks.Count;

                        // Aux files follow the audio pattern, but the signature match simply takes
                        // the oldest candidate, with no preference for edited ones.
                        foreach (var file in helper.AuxFiles)
                        {
                            if (ImportUtils.IsAuxFileType(file.Type))
                            {
                                MusicDb.LocalAuxFile aux = null;
                                AuxFileLiteData oldaux;
                                if (_backend.Manager.LibraryHasDeletedTracks && _backend.Library.Database.TryGetValue(_backend.UniqueId, file.Key, out oldaux))
                                {
                                    if (oldaux.IsDeleted)
                                    {
                                        Debug.WriteDebug("[music/storage] undeleting deleted auxfile with the same filekey");
                                        _backend.Library.Database.TryGetValue(TinySooid.Get(oldaux.AuxFileId), out aux, cache: true);
                                    }
                                    else
                                    {
                                        Debug.WriteTrace("[music/storage] ignoring add for auxfile {0} from {1} that is already in the library", file.Key, _backend.StorageBackend.DisplayName);
                                        continue;
                                    }
                                }

                                Debug.WriteDebug("[music/storage] importing auxfile {0} from {1}", file.Key, _backend.StorageBackend.DisplayName);

                                var filesig = SHA1Hash.Get(file.Signature);

                                if (_backend.Manager.LibraryHasDeletedTracks && aux == null && filesig != null)
                                {
                                    var match = (AuxFileLiteData) null;

                                    var enabledlocations = _backend.State.Locations.Locations
                                        .Where(x => x.IsEnabled)
                                        .Select(x => x.LocationId)
                                        .ToSet();

                                    foreach (var t in _backend.Library.Database.LoadAuxFiles((SHA1Hash) filesig))
                                    {
                                        if (!(t.IsDeleted || !enabledlocations.Contains(t.StorageBackendId)))
                                            continue;

                                        Debug.WriteDebug("[music/storage]     new file is identical to deleted auxfile {0} with backend={1} ctime={2}", t.AuxFileId, t.StorageBackendId, t.InternalCreateTimestamp);

                                        if (match == null || match.InternalCreateTimestamp > t.InternalCreateTimestamp)
                                            match = t;
                                    }

                                    if (match != null)
                                    {
                                        var auxfileid = TinySooid.Get(match.AuxFileId);
                                        if (_backend.Library.Database.TryGetValue(auxfileid, out aux, cache: true))
                                        {
                                            Debug.WriteDebug("[music/storage]     stealing existing auxfile {0}: {1}", match.AuxFileId,
                                                TinySooid.Get(match.FileKey));
                                            aux = (MusicDb.LocalAuxFile)aux.Clone();
                                        }
                                    }
                                }

                                if (aux == null)
                                    aux = MusicStorageUtils.CreateLocalAuxFile(helper, file);
                                else
                                    aux = MusicStorageUtils.UpdateLocalAuxFile(helper, file, aux);

                                // As with tracks, a reused aux record is re-pointed to this
                                // backend and file and marked not deleted.
                                aux.StorageBackendId = _backend.UniqueId;
                                aux.FileKey = file.Key;
                                aux.ModificationTime = file.ModificationTime;
                                aux.CreationTime = file.CreationTime;
                                aux.IsDeleted = false;
                                aux.ClumpingPath = file.ClumpingPath;
                                aux.ClumpingVersion = 0;

                                _backend.Library.Database.PutAuxFile(aux);

                                var auxid = TinySooid.Get(aux.AuxFileId);

                                var item = _backend.Library.GetAuxFileById(auxid);
                                // The same reference test as for tracks decides which aux files
                                // are reported as imported.
                                if (item == null || item.RefCount == 0)
                                {
                                    imported_aux_files.Add(auxid);
                                }
                            }
                        }

                        _backend.Library.NotifyStorageAuxFilesImported(_backend, imported_aux_files);

                        importedcount += imported_aux_files.Count;
                    }
                    finally
                    {
                        // Runs on every path after SaveImages, including the early return and
                        // exceptions, so the pending count always ends at zero here.
                        _backend.Library.Env.UpdateImportStatus(importeditems: _items_in_status);
                        _items_in_status = 0;

                        cb_done();
                    }
                });
            });
        }

        /// <summary>
        /// Settles the counter at once. A Do whose group has not yet arrived then returns without
        /// calling cb_done. A Do already past the check runs to its finally, which reports zero.
        /// </summary>
        public override void Cancel()
        {
            _iscanceled = true;
            _backend.Library.Env.UpdateImportStatus(importeditems: _items_in_status);
            _items_in_status = 0;
        }
    }
}
