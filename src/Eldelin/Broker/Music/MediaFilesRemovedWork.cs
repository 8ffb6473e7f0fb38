/*
 * Handles files removed from one storage backend. A key that names a live track or aux file
 * usually marks that record deleted. When a live copy with the same signature is at least as new,
 * the record's id is kept alive instead: the other copy's data moves onto it and the other record
 * is deleted. Keys that are neither are offered in turn to the skipped-file list, the playlist
 * manager and the tag manager. The work runs synchronously and ends by calling cb_done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Broker.Music
{
    internal class MediaFilesRemovedWork : MusicStorageWork
    {
        private readonly MusicStorageBackend _backend;
        private readonly Sooid[] _filekeys;

        public MediaFilesRemovedWork(MusicStorageBackend backend, IEnumerable<Sooid> filekeys)
        {
            _backend = backend;
            // The keys are copied into an array here, so later changes to the caller's sequence do
            // not affect the work.
            _filekeys = filekeys.ToArray();
        }

        public override void Do(Action cb_done)
        {
            // An exception stops processing of the remaining keys; it is logged and cb_done is
            // still called.
            try
            {
                foreach (var filekey in _filekeys)
                {
                    if (_backend.Library.Database.TryGetValue(_backend.UniqueId, filekey, out TrackLiteData filedata))
                    {
                        // Keys whose track record is already deleted are left alone.
                        if (!filedata.IsDeleted)
                        {
                            // find another album file with the same signature, from some other storage backend
                            TrackLiteData? other_track = null;
                            // An edited track may be replaced by any live copy with the same
                            // signature, but an unedited track only by an unedited copy.
                            var this_track_is_edited = _backend.Library.TrackIsEdited(filedata.TrackId);
                            if (filedata.Signature != null)
                            {
                                foreach (var adf in _backend.Library.Database.LoadTracks(filedata.Signature.Value))
                                {
                                    if (adf.TrackId != filedata.TrackId && !adf.IsDeleted)
                                    {
                                        if (!_backend.Library.TrackIsEdited(adf.TrackId) || this_track_is_edited)
                                        {
                                            // Among the candidates the newest wins, the opposite
                                            // of the add path, which keeps the oldest match.
                                            if (other_track == null || (other_track.InternalCreateTimestamp < adf.InternalCreateTimestamp))
                                            {
                                                other_track = adf;
                                            }
                                        }
                                    }
                                }
                            }
                            // if we couldn't find an alternative, assume this was a normal delete
                            if (other_track == null || other_track.InternalCreateTimestamp < filedata.InternalCreateTimestamp)
                            {
                                // This simple delete is taken when there is no candidate, when the
                                // record has no signature, or when the newest candidate is older
                                // than this track. Example: this track at ctime 100 with a
                                // candidate at 80 is deleted, while a candidate at 150 or at 100
                                // leads to the reshuffle instead.
                                Debug.WriteDebug("[music/storage] processing simple delete for {0} from {1}", filekey, _backend.StorageBackend.DisplayName);
                                // The record is cloned and flagged deleted before UpdateTrack; the
                                // library object is looked up only to write it to the log.
                                if (_backend.Library.Database.TryGetValue(TinySooid.Get(filedata.TrackId), out MusicDb.LocalTrack album_file, true))
                                {
                                    album_file = (MusicDb.LocalTrack)album_file.Clone();
                                    album_file.IsDeleted = true;
                                    var delete_track = _backend.Library.GetTrackById(filedata.TrackId, false, false);
                                    if (delete_track != null)
                                        Debug.WriteDebug($"[music/storage]     {delete_track}");
                                    _backend.Library.UpdateTrack(album_file);
                                }
                            }
                            // otherwise, seed our stealing background work
                            else
                            {
                                // Reshuffle: the other record is marked deleted and a copy of it
                                // is stored under this track's id, so the id survives while most
                                // of its data comes from the other copy.
                                Debug.WriteDebug("[music/storage] processing reshuffle and delete for track {0} from {1}", filekey, _backend.StorageBackend.DisplayName);
                                Debug.WriteDebug("[music/storage]     deleted_track ctime           {0} analysis version {1} import date {2}", filedata.InternalCreateTimestamp, filedata.AnalysisVersion, filedata.ImportDate);
                                Debug.WriteDebug("[music/storage]     alternate_deleted_track ctime {0} analysis version {1} import date {2}", other_track.InternalCreateTimestamp, other_track.AnalysisVersion, other_track.ImportDate);

                                // If either full record cannot be loaded, nothing changes for this
                                // key and the track stays undeleted.
                                if (_backend.Library.Database.TryGetValue(TinySooid.Get(other_track.TrackId), out MusicDb.LocalTrack other_file, true) &&
                                    _backend.Library.Database.TryGetValue(TinySooid.Get(filedata.TrackId), out MusicDb.LocalTrack this_file, true))
                                {
                                    // this is a precaution, because preferring backends might not preserve the track_id
                                    var other_file2 = (MusicDb.LocalTrack)other_file.Clone();
                                    other_file2.IsDeleted = true;
                                    other_file2.ClumpingVersion = 0;
                                    _backend.Library.UpdateTrack(other_file2);
                                    // other_file3 starts from its own clone of the loaded record
                                    // rather than from other_file2, so it does not carry the
                                    // deleted flag set above.
                                    var other_file3 = (MusicDb.LocalTrack)other_file.Clone();
                                    other_file3.TrackId = TinySooid.Get(filedata.TrackId);
                                    other_file3.ClumpingVersion = 0;
                                    other_file3.IsDeleted = false;
                                    // Import date and the format, analysis, loudness and waveform
                                    // fields are taken from the removed track's record; every
                                    // other field comes from the other copy's clone.
                                    other_file3.ImportDate = this_file.ImportDate;
                                    other_file3.Format = this_file.Format;
                                    other_file3.SampleRate = this_file.SampleRate;
                                    other_file3.MQASampleRate = this_file.MQASampleRate;
                                    other_file3.BitsPerSample = this_file.BitsPerSample;
                                    other_file3.Channels = this_file.Channels;
                                    other_file3.ChannelLayout = this_file.ChannelLayout;
                                    other_file3.FrameCount = this_file.FrameCount;
                                    other_file3.BitRate = this_file.BitRate;
                                    other_file3.AnalysisVersion = this_file.AnalysisVersion;
                                    other_file3.NoiseStartMs = this_file.NoiseStartMs;
                                    other_file3.NoiseEndMs = this_file.NoiseEndMs;
                                    other_file3.Gain = this_file.Gain;
                                    other_file3.Peak = this_file.Peak;
                                    other_file3.IsDts = this_file.IsDts;
                                    other_file3.R128Data = this_file.R128Data;
                                    other_file3.Waveform = this_file.Waveform;
                                    _backend.Library.UpdateTrack(other_file3);
                                }
                            }
                        }
                    }
                    else if (_backend.Library.Database.TryGetValue(_backend.UniqueId, filekey, out AuxFileLiteData filedata2))
                    {
                        // Aux files follow the same rule but without the edited-record filter, and
                        // the copy stored under this id takes no fields from the removed record.
                        if (!filedata2.IsDeleted)
                        {
                            // find another album file with the same signature, from some other storage backend
                            AuxFileLiteData? other_auxfile = null;
                            if (filedata2.Signature != null)
                            {
                                foreach (var adf in _backend.Library.Database.LoadAuxFiles(filedata2.Signature.Value))
                                {
                                    if (adf.AuxFileId != filedata2.AuxFileId && !adf.IsDeleted)
                                    {
                                        if (other_auxfile == null || (other_auxfile.InternalCreateTimestamp < adf.InternalCreateTimestamp))
                                        {
                                            other_auxfile = adf;
                                        }
                                    }
                                }
                            }
                            // if we couldn't find an alternative, assume this was a normal delete
                            if (other_auxfile == null || other_auxfile.InternalCreateTimestamp < filedata2.InternalCreateTimestamp)
                            {
                                Debug.WriteDebug("[music/storage] processing simple delete for auxfile {0} from {1}", filekey, _backend.StorageBackend.DisplayName);
                                if (_backend.Library.Database.TryGetValue(TinySooid.Get(filedata2.AuxFileId), out MusicDb.LocalAuxFile auxfile, true))
                                {
                                    auxfile = (MusicDb.LocalAuxFile)auxfile.Clone();
                                    auxfile.IsDeleted = true;
                                    var delete_auxfile = _backend.Library.GetAuxFileById(filedata2.AuxFileId, checkexists: true);
                                    if (delete_auxfile != null)
                                        Debug.WriteDebug($"[music/storage]     {delete_auxfile}");
                                    _backend.Library.UpdateAuxFile(auxfile);
                                }
                            }
                            // otherwise, seed our stealing background work
                            else
                            {
                                Debug.WriteDebug("[music/storage] processing reshuffle and delete for auxfile {0} from {1}", filekey, _backend.StorageBackend.DisplayName);
                                if (_backend.Library.Database.TryGetValue(TinySooid.Get(other_auxfile.AuxFileId), out MusicDb.LocalAuxFile other_file, true) &&
                                    _backend.Library.Database.TryGetValue(TinySooid.Get(filedata2.AuxFileId), out MusicDb.LocalAuxFile this_file, true))
                                {
                                    // this is a precaution, because preferring backends might not preserve the auxfile_id
                                    var other_file2 = (MusicDb.LocalAuxFile)other_file.Clone();
                                    other_file2.IsDeleted = true;
                                    other_file2.ClumpingVersion = 0;
                                    _backend.Library.UpdateAuxFile(other_file2);
                                    var other_file3 = (MusicDb.LocalAuxFile)other_file.Clone();
                                    other_file3.AuxFileId = TinySooid.Get(filedata2.AuxFileId);
                                    other_file3.ClumpingVersion = 0;
                                    other_file3.IsDeleted = false;
                                    _backend.Library.UpdateAuxFile(other_file3);
                                }
                            }
                        }
                    }
                    else if (!_backend.Library.NotifySkippedFileDeleted(_backend, filekey) &&
                             !_backend.Library.PlaylistManager.NotifyStorageBackendPlaylistDeleted(_backend.StorageBackend, filekey))
                    {
                        // A key known as neither a track nor an aux file goes to the skipped-file
                        // list first. The playlist manager is asked only if that returns false,
                        // and the tag manager only if the playlist manager also returns false.
                        _backend.Library.TagManager.NotifyStorageBackendTagDeleted(_backend.StorageBackend, filekey);
                    }
                }
            }
            catch (Exception e)
            {
                Base.Log.WriteException("[music/storage] while processing dels", e);
            }
            finally
            {
                cb_done();
            }
        }

        /// <summary>
        /// Cancel has no effect; once Do starts, it runs to the end.
        /// </summary>
        public override void Cancel()
        {
            // nothing to do
        }
    }
}
