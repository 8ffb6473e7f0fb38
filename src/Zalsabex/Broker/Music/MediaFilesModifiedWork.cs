/*
 * Applies modification notices for media files on one storage backend. Do sorts each file by its
 * stored file-key record: an unknown key is offered to the playlist and tag managers, a changed
 * modification time queues a full reload, and an unchanged one means only the creation time is
 * copied. Reloaded files are fetched in a single GetMediaFiles call, reported as skipped or
 * extracted, and then passed to UpdateMediaFiles. cb_done is called once on every path, and Cancel
 * does nothing.
 */
using System;
using System.Collections.Generic;

using Base;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
    internal class MediaFilesModifiedWork : MusicStorageWork
    {
        readonly MusicStorageBackend _backend;
        readonly Zalsabex.Storage.MediaFileModificationGroup _group;

        public MediaFilesModifiedWork(MusicStorageBackend backend, Zalsabex.Storage.MediaFileModificationGroup group)
        {
            _backend = backend;
            _group = group;
        }

        public override void Do(Action cb_done)
        {
            var need_to_reload_files = new List<Sooid>();
            var ctime_only_updates = new List<Tuple<Zalsabex.Storage.MediaFileModification, FileKeyData>>();

            foreach (var file in _group)
            {
                FileKeyData filekeydata;

                if (!_backend.Library.Database.TryGetValue(_backend.UniqueId, file.Key, out filekeydata))
                {
                    // Because of the &&, the tag manager is asked only when the playlist manager
                    // does not accept the file. The warning is logged only when neither accepts
                    // it.
                    if (!_backend.Library.PlaylistManager.NotifyStorageBackendPlaylistModified(_backend.StorageBackend, file) && !_backend.Library.TagManager.NotifyStorageBackendTagModified(_backend.StorageBackend, file))
                    {
                        Debug.WriteWarning("[music/storage] got mod for unknown file {0} from {1}", file.Key, _backend.StorageBackend.DisplayName);
                    }
                    continue;
                }
                else if (filekeydata.ModificationTime != file.ModificationTime)
                {
                    need_to_reload_files.Add(file.Key);
                    Debug.WriteDebug("[music/storage] [{0}] processed full update for {1}", _backend.StorageBackend.DisplayName, file.Key);
                }
                else
                {
                    ctime_only_updates.Add(Tuple.Create(file, filekeydata));
                }
            }

            foreach (var t in ctime_only_updates)
            {
                var file = t.Item1;
                var filekeydata = t.Item2;

                // only got a new creation time for this file
                // updates are slow, so bypass the normal update 
                // process since all we need is the creation time.

                MusicDb.LocalTrack track;
                // The same object id is tried first as a track and then as an aux file. Both
                // lookups always run, and each one updates a clone of whatever it finds.
                if (_backend.Library.Database.TryGetValue(TinySooid.Get(filekeydata.ObjectId), out track, cache: true))
                {
                    track = (MusicDb.LocalTrack)track.Clone();

                    track.CreationTime = file.CreationTime;

                    _backend.Library.UpdateTrack(track, null, null);

                    Debug.WriteDebug("[music/storage] [{0}] processed ctime update for {1}", _backend.StorageBackend.DisplayName, file.Key);
                }

                MusicDb.LocalAuxFile aux;
                if (_backend.Library.Database.TryGetValue(TinySooid.Get(filekeydata.ObjectId), out aux, cache: true))
                {
                    aux = (MusicDb.LocalAuxFile)aux.Clone();

                    aux.CreationTime = file.CreationTime;

                    _backend.Library.UpdateAuxFile(aux);

                    Debug.WriteDebug("[music/storage] [{0}] processed ctime update for {1}", _backend.StorageBackend.DisplayName, file.Key);
                }
            }

            // With nothing to reload, the work finishes synchronously after the creation-time
            // updates.
            if (need_to_reload_files.Count == 0)
            {
                cb_done();
                return;
            }

            // Any exception while notifying or updating is logged and swallowed, and the finally
            // still calls cb_done.
            _backend.StorageBackend.GetMediaFiles(need_to_reload_files, files =>
            {
                try
                {
                    foreach (var file in files)
                    {
                        // Skipped files are reported as skipped rather than extracted, yet all
                        // reloaded files still go to UpdateMediaFiles.
                        if (file.Type == Zalsabex.Storage.MediaFileType.Skipped_File)
                        {
                            _backend.Library.NotifySkippedFile(_backend, file);
                        }
                        else
                        {
                            _backend.Library.NotifyExtractedFile(_backend, file);
                        }
                    }

                    _backend.Manager.UpdateMediaFiles(_backend.StorageBackend, files);
                }
                catch (Exception ex)
                {
                    Log.WriteException(string.Format("[music/storage] while reloading modified files for {0}", _backend.StorageBackend.DisplayName), ex);
                }
                finally
                {
                    cb_done();
                }
            });
        }

        public override void Cancel()
        {
        }
    }
}
