/*
 * Applies a batch of file modifications reported by one storage backend to the library. A change
 * that keeps the stored modification time only copies the new creation time onto the matching
 * track or aux file. A changed modification time makes the file be read again from the backend and
 * sent back through the manager's update path. Keys the library does not know are offered to the
 * playlist and tag managers.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Music
{
    internal class MediaFilesModifiedWork : MusicStorageWork
    {
        private readonly MusicStorageBackend _backend;
        private readonly Eldelin.Storage.MediaFileModificationGroup _group;

        public MediaFilesModifiedWork(MusicStorageBackend backend, Eldelin.Storage.MediaFileModificationGroup group)
        {
            _backend = backend;
            _group = group;
        }

        public override void Do(Action cb_done)
        {
            var keysChanged = new List<Sooid>();
            var keymodifications = new List<Tuple<Eldelin.Storage.MediaFileModification, FileKeyData>>();
            foreach (var modification in _group)
            {
                // Known keys are sorted into two lists first; the creation-time updates are
                // applied after the scan, and the full reloads after that.
                if (_backend.Library.Database.TryGetValue(_backend.UniqueId, modification.Key, out FileKeyData filedata))
                {
                    // check effectiveness of modification time
                    if (filedata.ModificationTime == modification.ModificationTime)
                    {
                        // Equal modification times mean the content is treated as unchanged, so
                        // only the creation time is copied.
                        keymodifications.Add(Tuple.Create(modification, filedata));
                    }
                    else
                    {
                        keysChanged.Add(modification.Key);
                        Debug.WriteDebug("[music/storage] [{0}] processed full update for {1}", _backend.StorageBackend.DisplayName, modification.Key);
                    }
                }
                else if (!_backend.Library.PlaylistManager.NotifyStorageBackendPlaylistModified(_backend.StorageBackend, modification) &&
                         !_backend.Library.TagManager.NotifyStorageBackendTagModified(_backend.StorageBackend, modification))
                {
                    // Reached only when the playlist manager declines the key and then the tag
                    // manager declines it too; each is asked only if the one before returned
                    // false.
                    Debug.WriteWarning("[music/storage] got mod for unknown file {0} from {1}", modification.Key, _backend.StorageBackend.DisplayName);
                }
            }

            foreach (var pair in keymodifications)
            {
                var modification = pair.Item1;
                var filedata = pair.Item2;
                if (_backend.Library.Database.TryGetValue(TinySooid.Get(filedata.ObjectId), out MusicDb.LocalTrack track, updating: true))
                {
                    // so we don't update the library's filedata back to storage
                    track = (MusicDb.LocalTrack)track.Clone();
                    track.CreationTime = modification.CreationTime;
                    _backend.Library.UpdateTrack(track);
                    Debug.WriteDebug("[music/storage] [{0}] processed ctime update for {1}", _backend.StorageBackend.DisplayName, modification.Key);
                }
                // The object id is tried both as a track and as an aux file, and each kind that
                // matches gets its creation time updated.
                if (_backend.Library.Database.TryGetValue(TinySooid.Get(filedata.ObjectId), out MusicDb.LocalAuxFile auxfile, updating: true))
                {
                    // so we don't update the library's filedata back to storage
                    auxfile = (MusicDb.LocalAuxFile)auxfile.Clone();
                    auxfile.CreationTime = modification.CreationTime;
                    _backend.Library.UpdateAuxFile(auxfile);
                    Debug.WriteDebug("[music/storage] [{0}] processed ctime update for {1}", _backend.StorageBackend.DisplayName, modification.Key);
                }
            }

            // With no full reloads, cb_done runs before Do returns; otherwise it runs from the
            // GetMediaFiles callback.
            if (keysChanged.Count == 0)
            {
                cb_done();
                return;
            }

            // Get media files with full metadata (can be different from media file group metadata)
            _backend.StorageBackend.GetMediaFiles(keysChanged, files =>
            {
                try
                {
                    foreach (var file in files)
                    {
                        if (file.Type == Eldelin.Storage.MediaFileType.Skipped)
                            _backend.Library.NotifySkippedFile(_backend, file);
                        else
                            _backend.Library.NotifyExtractedFile(_backend, file);
                    }

                    // this causes tracks to be created or modified
                    _backend.Manager.UpdateMediaFiles(_backend.StorageBackend, files, true, true);
                }
                catch (Exception e)
                {
                    Base.Log.WriteException($"[music/storage] while reloading modified files for {_backend.StorageBackend.DisplayName}", e);
                }
                finally
                {
                    // cb_done runs even when notifying or updating throws; the error is only
                    // logged.
                    cb_done();
                }
            });
        }

        /// <summary>
        /// Cancel has no effect, so a Do that has started still completes and calls cb_done.
        /// </summary>
        public override void Cancel()
        {
            // nothing to do
        }
    }
}
