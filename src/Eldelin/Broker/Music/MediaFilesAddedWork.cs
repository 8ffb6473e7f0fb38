/*
 * Imports a batch of newly added media files from one storage backend into the music library, as a
 * queued unit of storage work. The constructor passes the batch's file count as the first argument
 * of UpdateImportStatus. Abort, Cancel and each finishing path of Do pass the count as the second
 * argument and then zero it, so whichever runs first settles it and any later one reports 0. Do
 * gets the files through _GetGroup, passes playlist and tag files to their managers, and saves
 * images. It then writes track and aux-file records, reusing a deleted record found by file key or
 * content signature before it creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Holds the backend and the lazily loaded file group for one batch; the group is fetched
    /// through its Get callback only when Do runs.
    /// </summary>
    internal class MediaFilesAddedWork : MusicStorageWork
    {
        private readonly MusicStorageBackend _backend;
        private readonly Eldelin.Storage.LazyMediaFileGroup _lazygroup;
        /// <summary>
        /// Set only by Cancel and checked once, when the group arrives in Do; work that is already
        /// past that check keeps running to the end.
        /// </summary>
        private bool _iscanceled;
        /// <summary>
        /// Count still reported as pending: it starts at the group's FileCount and is reset to 0 by
        /// the first path that settles it. Example: a 12-file batch reports 12 on construction; if
        /// Cancel then runs, it reports 12 back and any later finishing path reports 0.
        /// </summary>
        private int _items_in_status;

        /// <summary>
        /// Reports the pending count as soon as the work is built, before the group is fetched or
        /// any file is read.
        /// </summary>
        public MediaFilesAddedWork(MusicStorageBackend backend, Eldelin.Storage.LazyMediaFileGroup lazygroup)
        {
            _backend = backend;
            _lazygroup = lazygroup;
            _items_in_status = lazygroup.FileCount;
            _backend.Library.Env.UpdateImportStatus(_items_in_status, null, null, null);
        }

        public int ItemsInStatus
        {
            get { return _items_in_status; }
        }

        public override string ToString()
        {
            return String.Format("MediaFilesAddedWork[{0}]", _items_in_status);
        }

        /// <summary>
        /// Hands the loaded group to cb_group. For a mutable backend the group is loaded and its
        /// files are moved to permanent locations inside one transaction, in thread pool work, and
        /// the result is posted back through the calling context. Any failure there yields an empty
        /// group instead, which Do treats as nothing to import. Other backends pass the group
        /// straight from the lazy group.
        /// </summary>
        private void _GetGroup(Callback<Eldelin.Storage.MediaFileGroup> cb_group)
        {
            // Each failure callback is created on first use by ??= and reused if the same path
            // runs again; both post an empty group.
            Action? cb_notfound = null;
            Action? cb_exception = null;
            // If the storage backend writable might be moving the files to permanent locations, we can't handle
            // losing them in the middle of a read. To address this race condition, we fetch the group on the main
            // thread.
            if (_backend.StorageBackend is Eldelin.Storage.IMutableStorageBackend)
            {
                // cx is the context captured from the calling thread; results go back through
                // cx.Post, so cb_group runs through that context rather than directly in the pool
                // work.
                CallingThread.Current.DoThreadPoolWork(cx =>
                {
                    _lazygroup.Get(group =>
                    {
                        try
                        {
                            using (var transaction = ((Eldelin.Storage.IMutableStorageBackend)_backend.StorageBackend).BeginTransaction())
                            {
                                for (int i = 0; i < group.Count; i++)
                                {
                                    var file = group[i];
                                    // Each entry is replaced in place with a MediaFile built from
                                    // the value returned by the move together with the old file,
                                    // so later steps see the moved file; if any move throws, an
                                    // empty group is posted instead of this one.
                                    group[i] = new Eldelin.Storage.MediaFile(transaction.MoveTempFileToPermanentLocation(file.Key, file), file);
                                }
                                // Commit runs only after every file has moved, and the group is
                                // posted only after the commit returns.
                                transaction.Commit();
                            }
                            cx.Post(() => cb_group(group), context: null);
                        }
                        catch (ObjectDisposedException)
                        {
                            // this happens if IsAvailable is false
                            cx.Post(cb_notfound ??= (() => cb_group(new Eldelin.Storage.MediaFileGroup())), context: null);
                        }
                        catch (Exception e)
                        {
                            // Any other failure is logged and also posts an empty group, so Do
                            // settles the status and finishes without importing anything.
                            Base.Log.WriteException("Failed to copy files to permanent location for import", e);
                            cx.Post(cb_exception ??= (() => cb_group(new Eldelin.Storage.MediaFileGroup())), context: null);
                        }
                    });
                });
            }
            else
            {
                // Non-mutable backends need no move, so the lazy group's own callback receives
                // cb_group directly.
                _lazygroup.Get(cb_group);
            }
        }


        /// <summary>
        /// Settles the pending count without setting the cancel flag, so a Do already in progress
        /// still runs but reports 0 when it settles.
        /// </summary>
        public override void Abort()
        {
            _backend.Library.Env.UpdateImportStatus(null, _items_in_status, null, null);
            _items_in_status = 0; // need this here to avoid a double-count when bg task cancels
        }

        /// <summary>
        /// Runs the import asynchronously and calls cb_done once the records are written or the
        /// batch is dropped. Every early exit settles the status first, except the canceled case,
        /// where Cancel already did so and cb_done is not called here.
        /// </summary>
        public override void Do(Action cb_done)
        {
            _GetGroup(group =>
            {
                if (_iscanceled)
                { // stop firing requests after we've been canceled
                    return;
                }

                // When the backend is unavailable, the status is settled and cb_done is called.
                if (!_backend.IsAvailable)
                {
                    _backend.Library.Env.UpdateImportStatus(null, _items_in_status, null, null);
                    _items_in_status = 0;
                    cb_done();
                    return;
                }

                // An empty group also arrives when _GetGroup failed to move files or the backend
                // was disposed, so this branch settles those cases too.
                if (group.Count == 0)
                {
                    _backend.Library.Env.UpdateImportStatus(null, _items_in_status, null, null);
                    _items_in_status = 0; // need this here to avoid a double-count when bg task cancels
                    cb_done();
                    return;
                }

                // The helper splits the group into playlist, tag, audio and aux file lists;
                // playlist and tag files are announced to their managers here, before images are
                // saved and before any track is written.
                MediaFileGroupHelper helper = new MediaFileGroupHelper(_backend, group);
                foreach (Eldelin.Storage.MediaFile file in helper.PlaylistFiles)
                    _backend.Library.PlaylistManager.NotifyStorageBackendPlaylistAdded(_backend.StorageBackend, file);
                foreach (Eldelin.Storage.MediaFile file in helper.TagFiles)
                    _backend.Library.TagManager.NotifyStorageBackendTagAdded(_backend.StorageBackend, file);

                int importedcount = 0;
                // This callback does the database work; its finally block settles the status and
                // calls cb_done whether the callback returns early or throws.
                helper.SaveImages(() =>
                {
                    try
                    {
                        // Availability is checked again after images are saved; returning here
                        // still runs the finally block.
                        if (!_backend.IsAvailable)
                        {
                            return;
                        }
                        var imported_track_ids = new List<long>();
                        var imported_auxfile_ids = new List<long>();
                        // Files whose type ImportUtils does not accept as audio are passed over
                        // without a log entry.
                        foreach (var file in helper.AudioFiles)
                        {
                            if (ImportUtils.IsAudioFileType(file.Type))
                            {
                                // localtrack ends up holding an existing record to reuse, or stays
                                // null so a new one is created. The lookup by this backend and
                                // file key is made only when the manager reports deleted tracks in
                                // the library.
                                MusicDb.LocalTrack? localtrack = null;

                                // if we already have this track ....
                                if (_backend.Manager.LibraryHasDeletedTracks && _backend.Library.Database.TryGetValue(_backend.UniqueId, file.Key, out TrackLiteData filedata))
                                {
                                    // ... and it's deleted, undelete by un-deleting the track with the same filekey
                                    if (filedata.IsDeleted)
                                    {
                                        Debug.WriteDebug("[music/storage] undeleting deleted track with the same file key");
                                        // If loading the full record fails, localtrack stays null
                                        // and the file falls through to the signature search and
                                        // possibly a new record.
                                        _backend.Library.Database.TryGetValue(TinySooid.Get(filedata.TrackId), out localtrack, updating: true);
                                    }
                                    // ... and it isn't deleted, log it and ignore the add
                                    else
                                    {
                                        Debug.WriteTrace("[music/storage] ignoring add for file {0} from {1} that is already in the library", file.Key, _backend.StorageBackend.DisplayName);
                                        // A live record with the same key makes this add a
                                        // duplicate; the file is neither written nor counted as
                                        // imported.
                                        continue;
                                    }
                                }

                                Debug.WriteDebug("[music/storage] importing file {0} from {1}", file.Key, _backend.StorageBackend.DisplayName);

                                // SHA1Hash.Get can return null, and in that case the signature
                                // search below is skipped.
                                var signature = Base.SHA1Hash.Get(file.Signature);

                                // If the library contains deleted tracks, check signatures to see if this file
                                // has any chance of matching an existing deleted track. If one is found, grab it
                                // so it will be reshuffled below.
                                //
                                // This is meant to help file systems supporting atomic-replace and create-before-delete.
                                //
                                // REVIEW: Clear the plays associated with the track? The file wasn't actually deleted,
                                // so the calculation that caused us to associate that track with those plays could still be
                                // valid. However, if we're metadata allowed, we know we have a new track at this point so
                                // the old play background calculation might not valid
                                if (_backend.Manager.LibraryHasDeletedTracks && localtrack == null && signature != null)
                                {
                                    TrackLiteData? track = null, edited_track = null;
                                    // Set of enabled location ids; a track on a backend outside
                                    // this set is treated like a deleted one and can be reclaimed
                                    // even if its IsDeleted flag is clear.
                                    var activestoragebackends = Base.Extensions.ToSet(from x in _backend.State.Locations.Locations
                                                                                      where x.IsEnabled
                                                                                      select x.LocationId);
                                    foreach (var t in _backend.Library.Database.LoadTracks(signature.Value))
                                    {
                                        if (t.IsDeleted || !activestoragebackends.Contains(t.StorageBackendId))
                                        {
                                            var is_edited = _backend.Library.TrackIsEdited(t.TrackId);
                                            Debug.WriteDebug("[music/storage]     new file is identical to deleted track {0} with backend={1} ctime={2} is_edited={3}", t.TrackId, t.StorageBackendId, t.InternalCreateTimestamp, is_edited);
                                            // Prefer edited over non-edited
                                            if (is_edited)
                                            {
                                                // In each group the oldest record wins, since a
                                                // candidate replaces the current one only when the
                                                // current one's InternalCreateTimestamp is larger.
                                                // Example: unedited candidates with ctimes 100 and
                                                // 50 leave track at 50, and an edited one at 200
                                                // becomes edited_track and is chosen over both.
                                                if (edited_track == null || edited_track.InternalCreateTimestamp > t.InternalCreateTimestamp)
                                                {
                                                    edited_track = t;
                                                }
                                            }
                                            else
                                            {
                                                if (track == null || track.InternalCreateTimestamp > t.InternalCreateTimestamp)
                                                {
                                                    track = t;
                                                }
                                            }
                                        }
                                    }

                                    if ((edited_track ?? track) is { } other_track)
                                    {
                                        var trackId = TinySooid.Get(other_track.TrackId);
                                        // The chosen record is loaded for update and cloned, and
                                        // the changes below are made on the clone; if loading
                                        // fails, a new record is created instead.
                                        if (_backend.Library.Database.TryGetValue(trackId, out localtrack, updating: true))
                                        {
                                            Debug.WriteDebug("[music/storage]     stealing existing track {0}: {1}", other_track.TrackId, TinySooid.Get(other_track.FileKey));
                                            localtrack = (MusicDb.LocalTrack)localtrack.Clone();
                                        }
                                    }
                                }

                                // A reused record is refreshed from the file with
                                // preserveeditedtags false; the fields below are then set the same
                                // way in both cases.
                                if (localtrack == null)
                                {
                                    localtrack = MusicStorageUtils.CreateLocalTrack(helper, file);
                                }
                                else
                                {
                                    localtrack = MusicStorageUtils.UpdateLocalTrack(helper, file, localtrack, preserveeditedtags: false);
                                }

                                // These assignments tie the record to this backend and file and
                                // clear its organize, clumping and album state, whatever record it
                                // came from; setting IsDeleted to false is what undeletes a reused
                                // record.
                                localtrack.OrganizedStorageVersion = null;
                                localtrack.OrganizedStorageHash = null;
                                localtrack.StorageBackendId = _backend.UniqueId;
                                localtrack.FileKey = file.Key;
                                localtrack.ModificationTime = file.ModificationTime;
                                localtrack.CreationTime = file.CreationTime;
                                localtrack.IsDeleted = false;
                                localtrack.UserVisiblePath = file.UserVisiblePath;
                                localtrack.ClumpingPath = file.ClumpingPath;
                                localtrack.ClumpingVersion = 0;
                                localtrack.AlbumId = Sooid.Empty;
                                // Metadata match, lookup and compute state is cleared only when
                                // stored tags exist for this track id and differ from the file's
                                // tags; a record with no stored tags keeps whatever it holds.
                                if (_backend.Library.Database.TryGetTags(localtrack.TrackId, out var existingtags) &&
                                    MusicStorageUtils.TagsDiffer(existingtags, file.Tags))
                                {
                                    localtrack.MetadataTrackId = null;
                                    localtrack.MetadataLookupStatus = null;
                                    localtrack.MetadataLookupClumpId = null;
                                    localtrack.MetadataLookupStatusTimestamp = null;
                                    localtrack.MetadataUpdateTimestamp = null;
                                    localtrack.EffectiveComputeVersion = null;
                                }
                                _backend.Library.Database.PutTags(localtrack.TrackId, file.Tags);
                                _backend.Library.Database.PutTrack(localtrack);

                                var track_id = TinySooid.Get(localtrack.TrackId);

                                // The id is reported as newly imported only when the library has
                                // no object for it or that object's RefCount is 0; a reclaimed
                                // track that is already in use is written but not reported.
                                var libtrack = _backend.Library.GetTrackById(track_id, metadata: false, checkexists: false);
                                if (libtrack == null || libtrack.RefCount == 0)
                                    imported_track_ids.Add(track_id);
                            }
                        }
                        // All tracks of the batch are reported in one call, even when the list is
                        // empty, after every track record has been written and before any aux file
                        // is processed.
                        _backend.Library.NotifyStorageTracksImported(_backend, imported_track_ids);
                        importedcount += imported_track_ids.Count;
                        // Aux files go through the same key lookup, signature reuse and write
                        // steps as tracks, but without the edited-record preference and without
                        // tag handling.
                        foreach (var file in helper.AuxFiles)
                        {
                            if (ImportUtils.IsAuxFileType(file.Type))
                            {
                                MusicDb.LocalAuxFile? localauxfile = null;

                                // if we already have this auxfile ....
                                if (_backend.Manager.LibraryHasDeletedTracks && _backend.Library.Database.TryGetValue(_backend.UniqueId, file.Key, out AuxFileLiteData filedata))
                                {
                                    // ... and it's deleted, undelete by un-deleting the auxfile with the same filekey
                                    if (filedata.IsDeleted)
                                    {
                                        Debug.WriteDebug("[music/storage] undeleting deleted auxfile with the same filekey");
                                        _backend.Library.Database.TryGetValue(TinySooid.Get(filedata.AuxFileId), out localauxfile, updating: true);
                                    }
                                    // ... and it isn't deleted, log it and ignore the add
                                    else
                                    {
                                        Debug.WriteTrace("[music/storage] ignoring add for auxfile {0} from {1} that is already in the library", file.Key, _backend.StorageBackend.DisplayName);
                                        continue;
                                    }
                                }

                                Debug.WriteDebug("[music/storage] importing auxfile {0} from {1}", file.Key, _backend.StorageBackend.DisplayName);

                                var signature = Base.SHA1Hash.Get(file.Signature);

                                // If the library contains deleted tracks, check signatures to see if this file
                                // has any chance of matching an existing deleted track. If one is found, grab it
                                // so it will be reshuffled below.
                                //
                                // This is meant to help file systems supporting atomic-replace and create-before-delete.
                                if (_backend.Manager.LibraryHasDeletedTracks && localauxfile == null && signature != null)
                                {
                                    AuxFileLiteData? auxFile = null;
                                    var activestoragebackends = Base.Extensions.ToSet(from x in _backend.State.Locations.Locations
                                                                                      where x.IsEnabled
                                                                                      select x.LocationId);
                                    foreach (var aux in _backend.Library.Database.LoadAuxFiles(signature.Value))
                                    {
                                        if (aux.IsDeleted || !activestoragebackends.Contains(aux.StorageBackendId))
                                        {
                                            Debug.WriteDebug("[music/storage]     new file is identical to deleted auxfile {0} with backend={1} ctime={2}", aux.AuxFileId, aux.StorageBackendId, aux.InternalCreateTimestamp);
                                            // As with tracks, the oldest deleted or orphaned match
                                            // is kept: a candidate replaces auxFile only when it
                                            // has a smaller InternalCreateTimestamp.
                                            if (auxFile == null || auxFile.InternalCreateTimestamp > aux.InternalCreateTimestamp)
                                            {
                                                auxFile = aux;
                                            }
                                        }
                                    }

                                    if (auxFile != null)
                                    {
                                        var auxfileId = TinySooid.Get(auxFile.AuxFileId);
                                        if (_backend.Library.Database.TryGetValue(auxfileId, out localauxfile, updating: true))
                                        {
                                            Debug.WriteDebug("[music/storage]     stealing existing auxfile {0}: {1}", auxFile.AuxFileId, TinySooid.Get(auxFile.FileKey));
                                            localauxfile = (MusicDb.LocalAuxFile)localauxfile.Clone();
                                        }
                                    }
                                }

                                if (localauxfile == null)
                                {
                                    localauxfile = MusicStorageUtils.CreateLocalAuxFile(helper, file);
                                }
                                else
                                {
                                    localauxfile = MusicStorageUtils.UpdateLocalAuxFile(helper, file, localauxfile);
                                }

                                localauxfile.StorageBackendId = _backend.UniqueId;
                                localauxfile.FileKey = file.Key;
                                localauxfile.ModificationTime = file.ModificationTime;
                                localauxfile.CreationTime = file.CreationTime;
                                localauxfile.IsDeleted = false;
                                localauxfile.ClumpingPath = file.ClumpingPath;
                                localauxfile.ClumpingVersion = 0;
                                _backend.Library.Database.PutAuxFile(localauxfile);

                                var aux_file_id = TinySooid.Get(localauxfile.AuxFileId);
                                // Unlike the track lookup, this call passes checkexists: true; the
                                // id is reported only if the lookup returns null or the object's
                                // RefCount is 0.
                                var libtrack = _backend.Library.GetAuxFileById(aux_file_id, checkexists: true);
                                if (libtrack == null || libtrack.RefCount == 0)
                                    imported_auxfile_ids.Add(aux_file_id);
                            }
                        }
                        // Aux files are reported in one call, also when none qualified.
                        _backend.Library.NotifyStorageAuxFilesImported(_backend, imported_auxfile_ids);
                        importedcount += imported_auxfile_ids.Count;
                    }
                    finally
                    {
                        // Settles whatever count is still pending; after Cancel or Abort it is
                        // already 0.
                        _backend.Library.Env.UpdateImportStatus(null, _items_in_status, null, null);
                        _items_in_status = 0; // need this here to avoid a double-count when bg task cancels
                        cb_done();
                    }
                });
            });
        }

        /// <summary>
        /// Marks the work canceled and settles the count. A group that has not yet arrived is then
        /// dropped in Do without calling cb_done, while an import already inside the image callback
        /// still finishes and reports 0.
        /// </summary>
        public override void Cancel()
        {
            _iscanceled = true;
            _backend.Library.Env.UpdateImportStatus(null, _items_in_status, null, null);
            _items_in_status = 0; // need this here to avoid a double-count when bg task cancels
        }
    }
}
