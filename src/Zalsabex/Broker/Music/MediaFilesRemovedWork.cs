/*
 * Handles reports of removed media files for one storage backend by resolving each key, in turn,
 * to a track, an aux file, a skipped file, a playlist or a tag. A live track or aux file is either
 * simply marked deleted or reshuffled. A reshuffle happens when a newer live record with the same
 * signature exists: the removed record's id takes the newer record's content, and the newer record
 * is marked deleted instead. Library changes are made on cloned database objects passed to
 * UpdateTrack or UpdateAuxFile. Exceptions are logged, and cb_done is called from a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
    internal class MediaFilesRemovedWork : MusicStorageWork
    {
        readonly MusicStorageBackend _backend;
        readonly Sooid[] _filekeys;

        public MediaFilesRemovedWork(MusicStorageBackend backend, IEnumerable<Sooid> filekeys)
        {
            _backend = backend;
            // ToArray enumerates the source sequence here in the constructor, so later changes to
            // it don't reach this work item.
            _filekeys = filekeys.ToArray();
        }

        public override void Do(Action cb_done)
        {
            try
            {
                // All keys are handled in order inside one try block, so an exception on one key
                // leaves every later key unprocessed.
                foreach (var file in  _filekeys)
                {
                    TrackLiteData trackdata;
                    if (_backend.Library.Database.TryGetValue(_backend.UniqueId, file, out trackdata))
                    {
                        // A track already marked deleted needs no change, and its key is not
                        // passed on to the aux, skipped, playlist or tag paths either.
                        if (!trackdata.IsDeleted)
                        {
                            // see if the item being deleted is actually a previous version of the track
                            TrackLiteData alternatetrackdata = null;

                            // Whether the removed track is being edited decides which alternates
                            // are eligible below.
                            var istransactionmatch = _backend.Library.TrackIsEdited(trackdata.TrackId);

                            if (trackdata.Signature != null)
                            {
                                // Without a signature no alternate is searched for, so the simple
                                // delete path is taken.
                                foreach (var t in _backend.Library.Database.LoadTracks((SHA1Hash)trackdata.Signature))
                                {
                                    if (t.TrackId != trackdata.TrackId && !t.IsDeleted)
                                    {
                                        // A candidate under edit is skipped unless the removed
                                        // track is itself under edit; when it is, edited
                                        // candidates are eligible too.
                                        if (_backend.Library.TrackIsEdited(t.TrackId) && !istransactionmatch)
                                            continue;

                                        // Keeps the candidate with the largest
                                        // InternalCreateTimestamp; on a tie the one loaded first
                                        // stays.
                                        if (alternatetrackdata == null || t.InternalCreateTimestamp > alternatetrackdata.InternalCreateTimestamp)
                                            alternatetrackdata = t;
                                    }
                                }
                            }

                            // Simple delete applies when no alternate exists or the alternate is
                            // strictly older. Example: with a removed ctime of 100, an alternate
                            // at 50 gives a simple delete, while one at 200 gives a reshuffle;
                            // equal timestamps also reshuffle because the test is strict.
                            if (alternatetrackdata == null || alternatetrackdata.InternalCreateTimestamp < trackdata.InternalCreateTimestamp)
                            {
                                Debug.WriteDebug("[music/storage] processing simple delete for {0} from {1}", file, _backend.StorageBackend.DisplayName);
                                MusicDb.LocalTrack track;
                                // If the full track can't be loaded, nothing is changed and
                                // FolderSync is not called.
                                if (_backend.Library.Database.TryGetValue(TinySooid.Get(trackdata.TrackId), out track, cache: true))
                                {
                                    // Edits go to a clone, so the object returned by the cached
                                    // lookup is not modified itself.
                                    track = (MusicDb.LocalTrack)track.Clone();
                                    track.IsDeleted = true;

                                    // The library lookup only feeds the debug log before the
                                    // delete.
                                    var librarytrack = _backend.Library.GetTrackById(trackdata.TrackId);
                                    if (librarytrack != null)
                                        Debug.WriteDebug("[music/storage]     " + librarytrack);

                                    _backend.Library.UpdateTrack(track, null, null);

                                    // FolderSync is optional; when present it is told of the
                                    // removal with the current tick count.
                                    _backend.FolderSync?.RemoveTrack(Environment.TickCount64);
                                }
                            }
                            else
                            {
                                Debug.WriteDebug("[music/storage] processing reshuffle and delete for track {0} from {1}", file, _backend.StorageBackend.DisplayName);
                                Debug.WriteDebug("[music/storage]     deleted_track ctime           {0} analysis version {1} import date {2}", trackdata.InternalCreateTimestamp, trackdata.AnalysisVersion, trackdata.ImportDate);
                                Debug.WriteDebug("[music/storage]     alternate_deleted_track ctime {0} analysis version {1} import date {2}", alternatetrackdata.InternalCreateTimestamp, alternatetrackdata.AnalysisVersion, alternatetrackdata.ImportDate);

                                MusicDb.LocalTrack track1, track2;
                                // Both records must load; if either lookup fails, the reshuffle is
                                // skipped and neither record changes.
                                if (_backend.Library.Database.TryGetValue(TinySooid.Get(alternatetrackdata.TrackId), out track2, cache: true) && _backend.Library.Database.TryGetValue(TinySooid.Get(trackdata.TrackId), out track1, cache: true))
                                {
                                    // The newer alternate record is the one marked deleted, with
                                    // its ClumpingVersion reset to 0.
                                    var deletetrack = (MusicDb.LocalTrack)track2.Clone();
                                    deletetrack.IsDeleted = true;
                                    deletetrack.ClumpingVersion = 0;

                                    _backend.Library.UpdateTrack(deletetrack, null, null);

                                    // The surviving record is a second clone of the alternate that
                                    // gets the removed track's id and is un-deleted, so that id
                                    // now carries the newer file's metadata.
                                    var newtrack = (MusicDb.LocalTrack)track2.Clone();
                                    newtrack.TrackId = TinySooid.Get(trackdata.TrackId);
                                    newtrack.ClumpingVersion = 0;
                                    newtrack.IsDeleted = false;
                                    // Import date and the format and analysis fields below are
                                    // copied from the removed track's record, so the surviving id
                                    // keeps its original import date and analysis results.
                                    newtrack.ImportDate = track1.ImportDate;

                                    newtrack.Format = track1.Format;
                                    newtrack.SampleRate = track1.SampleRate;
                                    newtrack.MQASampleRate = track1.MQASampleRate;
                                    newtrack.BitsPerSample = track1.BitsPerSample;
                                    newtrack.Channels = track1.Channels;
                                    newtrack.ChannelLayout = track1.ChannelLayout;
                                    newtrack.FrameCount = track1.FrameCount;
                                    newtrack.BitRate = track1.BitRate;
                                    newtrack.AnalysisVersion = track1.AnalysisVersion;
                                    newtrack.NoiseStartMs = track1.NoiseStartMs;
                                    newtrack.NoiseEndMs = track1.NoiseEndMs;
                                    newtrack.Gain = track1.Gain;
                                    newtrack.Peak = track1.Peak;
                                    newtrack.IsDts = track1.IsDts;
                                    newtrack.R128Data = track1.R128Data;
                                    newtrack.Waveform = track1.Waveform;

                                    _backend.Library.UpdateTrack(newtrack, null, null);

                                    _backend.FolderSync?.RemoveTrack(Environment.TickCount64);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the key is not found as a track; aux files follow the
                        // same simple-delete or reshuffle choice as tracks.
                        AuxFileLiteData auxdata;
                        if (_backend.Library.Database.TryGetValue(_backend.UniqueId, file, out auxdata))
                        {
                            if (!auxdata.IsDeleted)
                            {
                                // see if the item being deleted is actually a previous version of the track
                                AuxFileLiteData alternateauxdata = null;

                                // Unlike tracks, aux candidates are not filtered by an edit check.
                                if (auxdata.Signature != null)
                                {
                                    foreach (var t in _backend.Library.Database.LoadAuxFiles((SHA1Hash)auxdata.Signature))
                                    {
                                        if (t.AuxFileId != auxdata.AuxFileId && !t.IsDeleted)
                                        {
                                            if (alternateauxdata == null || t.InternalCreateTimestamp > alternateauxdata.InternalCreateTimestamp)
                                                alternateauxdata = t;
                                        }
                                    }
                                }

                                // Same strict timestamp comparison as for tracks.
                                if (alternateauxdata == null || alternateauxdata.InternalCreateTimestamp < auxdata.InternalCreateTimestamp)
                                {
                                    Debug.WriteDebug("[music/storage] processing simple delete for auxfile {0} from {1}", file, _backend.StorageBackend.DisplayName);
                                    MusicDb.LocalAuxFile aux;
                                    // If the full aux file can't be loaded, nothing is changed.
                                    if (_backend.Library.Database.TryGetValue(TinySooid.Get(auxdata.AuxFileId), out aux, cache: true))
                                    {
                                        aux = (MusicDb.LocalAuxFile)aux.Clone();
                                        aux.IsDeleted = true;

                                        var libraryaux = _backend.Library.GetAuxFileById(auxdata.AuxFileId);
                                        if(libraryaux != null)
                                            Debug.WriteDebug("[music/storage]     " + libraryaux);

                                        _backend.Library.UpdateAuxFile(aux);
                                    }
                                }
                                else
                                {
                                    Debug.WriteDebug("[music/storage] processing reshuffle and delete for auxfile {0} from {1}", file, _backend.StorageBackend.DisplayName);

                                    MusicDb.LocalAuxFile aux1, aux2;
                                    // Both aux records must load, or the reshuffle is skipped.
                                    if (_backend.Library.Database.TryGetValue(TinySooid.Get(alternateauxdata.AuxFileId), out aux2, cache: true) && _backend.Library.Database.TryGetValue(TinySooid.Get(auxdata.AuxFileId), out aux1, cache: true))
                                    {
                                        var deleteaux = (MusicDb.LocalAuxFile)aux2.Clone();
                                        deleteaux.IsDeleted = true;
                                        deleteaux.ClumpingVersion = 0;

                                        _backend.Library.UpdateAuxFile(deleteaux);

                                        // Unlike the track reshuffle, the surviving aux takes
                                        // every field from the alternate except the id,
                                        // ClumpingVersion and deleted flag.
                                        var newaux = (MusicDb.LocalAuxFile)aux2.Clone();
                                        newaux.AuxFileId = TinySooid.Get(auxdata.AuxFileId);
                                        newaux.ClumpingVersion = 0;
                                        newaux.IsDeleted = false;

                                        _backend.Library.UpdateAuxFile(newaux);
                                    }
                                }
                            }
                        }
                        else if (!_backend.Library.NotifySkippedFileDeleted(_backend, file))
                        {
                            // A key that is neither a track nor an aux file goes first to the
                            // skipped-file check, then to playlists, then to tags; each later
                            // handler runs only when the earlier one returns false.
                            if (!_backend.Library.PlaylistManager.NotifyStorageBackendPlaylistDeleted(_backend.StorageBackend,
                                file))
                            {
                                _backend.Library.TagManager.NotifyStorageBackendTagDeleted(_backend.StorageBackend,
                                    file);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller learns of completion
                // only through cb_done.
                Log.WriteException("[music/storage] while processing dels", ex);
            }
            finally
            {
                // Runs after both success and a logged exception, so the work item finishes either
                // way.
                cb_done();
            }
        }

        public override void Cancel()
        {
        }
    }
}
