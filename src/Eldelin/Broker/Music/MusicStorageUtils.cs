/*
 * Builds and refreshes MusicDb records for media files found in a storage backend: local tracks
 * from the tags that MediaFileGroupHelper extracts, and auxiliary files from the file's own
 * properties. The Create methods produce new records with freshly generated Sooid identifiers. The
 * Update methods take an existing record, clone it and overwrite the file- and tag-derived fields
 * on the clone. Both track paths reset ClumpingVersion to 0 and AlbumId to empty, and write
 * TagExtractVersion. TagsDiffer compares two tag multidictionaries by their key sets and by the
 * values under each key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Broker.Core;
using Eldelin.Storage;
using Messaging;
using Eldelin.Broker.Msg.Common;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    internal static class MusicStorageUtils
    {
        /// <summary>
        /// Refreshes an existing track record after its file has changed. Fields are assigned on
        /// the object returned by Clone, and that object is what comes back, so callers must store
        /// the return value. The reanalyze flag only decides whether analysis state is cleared.
        /// </summary>
        public static MusicDb.LocalTrack UpdateLocalTrack(MediaFileGroupHelper helper, MediaFile file, MusicDb.LocalTrack localtrack, bool reanalyze = false)
        {
            // Read before cloning so that the previous import date can be put back at the end when
            // no tag supplies one.
            var importdate = localtrack.ImportDate;
            localtrack = (MusicDb.LocalTrack)localtrack.Clone();
            MusicTags tags = helper.GetTags(file.Key);

            List<Int64> image_ids = new List<long>();
            // Only images the helper already has an id for are linked; a URL or file key with no
            // known image is skipped without error. URL images are added first, then file-key
            // images, and duplicates are not removed.
            foreach (string url in tags.ImageUrls)
            {
                long existing_id;
                if (helper.TryGetUrlImage(url, out existing_id))
                {
                    image_ids.Add(existing_id);
                }
            }

            foreach (Sooid filekey in tags.ImageFileKeys)
            {
                long existing_id;
                if (helper.TryGetFileKeyImage(filekey, out existing_id))
                {
                    image_ids.Add(existing_id);
                }
            }

            // When AlbumArtist is null, the album performer falls back to the track Artist; for
            // example, tags with Artist "X" and no AlbumArtist give "X" for both performer fields.
            string mainperformer = tags.AlbumArtist ?? tags.Artist;
            string trackperformer = tags.Artist;

            localtrack.AlbumMainPerformer = mainperformer;
            localtrack.TrackMainPerformer = trackperformer;
            localtrack.AlbumTitle = tags.Album;
            localtrack.Title = tags.Title;
                    
            localtrack.UserVisiblePath = file.UserVisiblePath;
            localtrack.ClumpingPath = file.ClumpingPath;

            localtrack.LengthMs = tags.BestEffortLengthMs;

            localtrack.TrackNumber = tags.TrackNumber;
            localtrack.MediaNumber = tags.MediaNumber;
            localtrack.TrackNumberFromFilename = tags.TrackNumberFromFilename;
            localtrack.MediaNumberFromFilename = tags.MediaNumberFromFilename;

            localtrack.Date = tags.ReleaseDate.ToMessage();

            // The first non-null id wins, in the order Tidal, Qobuz, KKBox. If all are null, the
            // field becomes null and overwrites whatever the old record held.
            localtrack.ServiceId = tags.TidalTrackId ?? tags.QobuzTrackId ?? tags.KKBoxTrackId;
            localtrack.AlbumServiceId = tags.TidalAlbumId ?? tags.QobuzAlbumId ?? tags.KKBoxAlbumId;

            localtrack.IsPodcast = tags.IsPodcast;
            localtrack.IsAudioBook = tags.IsAudioBook;
            localtrack.IsRadioBan = tags.IsRadioBan;

            localtrack.ImageIds = image_ids;

            localtrack.TidalTrackCopyright = tags.TrackRights != null ? PELRAVIAMessageHelper.DecodeTextMessage<TidalTrackCopyright>(tags.TrackRights) : null;

            localtrack.Signature = file.Signature;


            System.DateTime? import_date = null;
            // Import date precedence is Tidal, Qobuz, KKBox, then iTunes; the first tag with a
            // value is used.
            if (tags.TidalImportDate.HasValue) import_date = tags.TidalImportDate.Value;
            else if (tags.QobuzImportDate.HasValue) import_date = tags.QobuzImportDate.Value;
            else if (tags.KKBoxImportDate.HasValue) import_date = tags.KKBoxImportDate.Value;
            else if (tags.ITunesImportDate.HasValue) import_date = tags.ITunesImportDate.Value;

            if (import_date.HasValue)
            {
                localtrack.ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(import_date.Value);
            }
            else
            {
                // Metatags is not aware about any import date.
                // We need to maintain whatever we already had for this track.
                // There's no point in setting it to DateTime.UtcNow because that information is wrong.
                localtrack.ImportDate = importdate;
            }


            localtrack.ModificationTime = file.ModificationTime;
            localtrack.CreationTime = file.CreationTime;
            localtrack.FileSize = file.Size;

            // Clumping state is reset on every update, so the track has no album until clumping
            // runs on it again.
            localtrack.ClumpingVersion = 0;
            localtrack.AlbumId = Sooid.Empty; // Not set until clumping.

            localtrack.Format = ImportUtils.GetTrackFormat(tags);
            localtrack.SampleRate = tags.SampleRate;
            localtrack.MQASampleRate = tags.MQASampleRate;
            localtrack.BitsPerSample = tags.BitsPerSample;
            localtrack.Channels = tags.Channels;
            localtrack.ChannelLayout = tags.ChannelLayout;
            localtrack.FrameCount = tags.FrameCount;

            localtrack.BitRate = tags.BitRate;

            // If we're supposed to reanalyze this file, clear out its analysis version and corrupt status, and the next
            // tier of analysis will pick the file up; otherwise they're left as they are and the next load of the MusicDb
            // may restore a previously seeded analysis
            if (reanalyze)
            {
                localtrack.AnalysisVersion = null;
                localtrack.IsCorrupt = false;
            }

            // CreateLocalTrack writes the same value, so records from either path carry an equal
            // TagExtractVersion.
            localtrack.TagExtractVersion = 28;

            // TrackId, FileKey, StorageBackendId and IsDeleted are never assigned in this method,
            // so they keep whatever values the clone carried.
            return localtrack;
        }

        /// <summary>
        /// Builds a record for a newly seen file, unless the file already carries a serialized
        /// track.
        /// </summary>
        public static MusicDb.LocalTrack CreateLocalTrack(MediaFileGroupHelper helper, MediaFile file)
        {
            // Tags are fetched before the synced-file check, so this lookup runs even when the
            // early return below is taken.
            MusicTags tags = helper.GetTags(file.Key);
            // A file with a "localtrack" tag already holds a serialized LocalTrack. It is decoded
            // and returned as-is, so none of the tag-derived fields, the new TrackId or
            // TagExtractVersion below are applied to it.
            if (file.Tags != null && file.Tags.ContainsKey("localtrack"))
            {
                // an opportunity to sniff some useful data out of the synced file
                Debug.WriteTrace("[storage] adding synced file");
                return PELRAVIAMessageHelper.DecodeTextMessage<MusicDb.LocalTrack>(file.Tags.First("localtrack"));
            }

            var image_ids = new List<Int64>();
            foreach (string url in tags.ImageUrls)
            {
                long existing_id;
                if (helper.TryGetUrlImage(url, out existing_id))
                {
                    image_ids.Add(existing_id);
                }
            }

            foreach (Sooid filekey in tags.ImageFileKeys)
            {
                long existing_id;
                if (helper.TryGetFileKeyImage(filekey, out existing_id))
                {
                    image_ids.Add(existing_id);
                }
            }

            string mainperformer = tags.AlbumArtist ?? tags.Artist;
            string trackperformer = tags.Artist;

            // Each call generates a new random id, so creating twice for the same file yields two
            // distinct track ids.
            Sooid trackid = new Sooid(50, Guid.NewGuid());

            MusicDb.LocalTrack localtrack = new MusicDb.LocalTrack()
                         {
                             TrackId = trackid,

                             IsDeleted = false,

                             ModificationTime = file.ModificationTime,
                             CreationTime = file.CreationTime,
                             FileSize = file.Size,

                             FileKey = file.Key,
                             Signature = file.Signature,
                             StorageBackendId = helper.UniqueId,

                             ClumpingVersion = 0,
                             AlbumId = Sooid.Empty, // Not determined until clumping.

                             AlbumMainPerformer = mainperformer,
                             TrackMainPerformer = trackperformer,
                             AlbumTitle = tags.Album,
                             Title = tags.Title,

                             UserVisiblePath = file.UserVisiblePath,
                             ClumpingPath = file.ClumpingPath,

                             LengthMs = tags.BestEffortLengthMs,

                             TrackNumber = tags.TrackNumber,
                             MediaNumber = tags.MediaNumber,
                             TrackNumberFromFilename = tags.TrackNumberFromFilename,
                             MediaNumberFromFilename = tags.MediaNumberFromFilename,

                             ImageIds = image_ids,

                             Date = tags.ReleaseDate.ToMessage(),

                             ServiceId = tags.TidalTrackId ?? tags.QobuzTrackId ?? tags.KKBoxTrackId,
                             AlbumServiceId = tags.TidalAlbumId ?? tags.QobuzAlbumId ?? tags.KKBoxAlbumId,

                             IsPodcast = tags.IsPodcast,
                             IsAudioBook = tags.IsAudioBook,
                             IsRadioBan = tags.IsRadioBan,

                             TidalTrackCopyright = tags.TrackRights != null ? PELRAVIAMessageHelper.DecodeTextMessage<TidalTrackCopyright>(tags.TrackRights) : null
                         };


            System.DateTime? import_date = null;
            if (tags.TidalImportDate.HasValue) import_date = tags.TidalImportDate.Value;
            else if (tags.QobuzImportDate.HasValue) import_date = tags.QobuzImportDate.Value;
            else if (tags.KKBoxImportDate.HasValue) import_date = tags.KKBoxImportDate.Value;
            else if (tags.ITunesImportDate.HasValue) import_date = tags.ITunesImportDate.Value;
            // UpdateLocalTrack keeps the previous value when no service import date exists. A new
            // track has no previous value, so it gets the current UTC time instead.
            localtrack.ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(import_date ?? System.DateTime.UtcNow);

            // These audio properties match the ones assigned in UpdateLocalTrack; a field added to
            // one list also belongs in the other.
            localtrack.Format = ImportUtils.GetTrackFormat(tags);
            localtrack.SampleRate = tags.SampleRate;
            localtrack.MQASampleRate = tags.MQASampleRate;
            localtrack.BitsPerSample = tags.BitsPerSample;
            localtrack.Channels = tags.Channels;
            localtrack.ChannelLayout = tags.ChannelLayout;
            localtrack.FrameCount = tags.FrameCount;

            localtrack.BitRate = tags.BitRate;

            localtrack.TagExtractVersion = 28;
            return localtrack;
        }

        /// <summary>
        /// Creates an aux file record with a fresh random id and an internal creation timestamp.
        /// Type, image properties and document properties are all derived from the file by
        /// ImportUtils.
        /// </summary>
        public static MusicDb.LocalAuxFile CreateLocalAuxFile(MediaFileGroupHelper helper, MediaFile file)
        {
            MusicDb.LocalAuxFile localauxfile = new MusicDb.LocalAuxFile
                        {
                            AuxFileId = new Sooid(24, Guid.NewGuid()),
                            InternalCreateTimestamp = TimestampUtil.Get(),
                            StorageBackendId = helper.UniqueId,

                            FileKey = file.Key,
                            ModificationTime = file.ModificationTime,
                            CreationTime = file.CreationTime,
                            FileSize = file.Size,
                            IsDeleted = false,

                            ClumpingPath = file.ClumpingPath,
                            ClumpingVersion = 0,

                            Signature = file.Signature,

                            Type = ImportUtils.GetAuxFileType(file),
                            ImageProperties = ImportUtils.GetAuxFileImageProperties(file),
                            DocumentProperties = ImportUtils.GetAuxFileDocumentProperties(file)
                        };

            return localauxfile;
        }

        /// <summary>
        /// Overwrites file-derived fields on a clone of the existing record. AuxFileId and
        /// InternalCreateTimestamp are not assigned here, so they carry over from the clone.
        /// </summary>
        public static MusicDb.LocalAuxFile UpdateLocalAuxFile(MediaFileGroupHelper helper,
                                                              MediaFile file,
                                                              MusicDb.LocalAuxFile localauxfile)
        {
            localauxfile = (MusicDb.LocalAuxFile)localauxfile.Clone();
            localauxfile.StorageBackendId = helper.UniqueId;

            localauxfile.FileKey = file.Key;
            localauxfile.ModificationTime = file.ModificationTime;
            localauxfile.CreationTime = file.CreationTime;
            localauxfile.FileSize = file.Size;
            // Forced back to false, so a record that was marked deleted is revived when its file
            // is seen again.
            localauxfile.IsDeleted = false;

            localauxfile.ClumpingPath = file.ClumpingPath;
            // Reset to 0, the same value the create path writes.
            localauxfile.ClumpingVersion = 0;

            localauxfile.Signature = file.Signature;

            localauxfile.Type = ImportUtils.GetAuxFileType(file);
            localauxfile.ImageProperties = ImportUtils.GetAuxFileImageProperties(file);
            localauxfile.DocumentProperties = ImportUtils.GetAuxFileDocumentProperties(file);

            return localauxfile;
        }

        /// <summary>
        /// Returns true when the two multidictionaries differ in keys, or in the distinct values
        /// under any key. Value order and repeats are ignored, because Enumerable.Except works on
        /// distinct elements.
        /// </summary>
        public static bool TagsDiffer(MultiDictionary<string, string> old_tags, MultiDictionary<string, string> new_tags)
        {
            // optimization for nontrivial multidicts
            if (old_tags.Keys.Except(new_tags.Keys).Count() > 0) return true;
            // Once both key checks pass, the key sets are equal, which is why the loop can index
            // new_tags with every old key.
            if (new_tags.Keys.Except(old_tags.Keys).Count() > 0) return true;

            foreach (var pair in old_tags)
            {
                var old_comments = pair;
                var new_comments = new_tags[pair.Key];

                var old_list = old_comments.ToSet();
                var new_list = new_comments.ToSet();

                // Example: old values under "genre" [Rock, Rock, Pop] and new [Pop, Rock] leave
                // both Excepts empty, so that key counts as equal. New [Pop] returns true here
                // because Rock is missing. New [Pop, Rock, Jazz] passes this check, and the next
                // one returns true for Jazz.
                if (old_list.Except(new_list).Count() > 0)
                    return true;
                if (new_list.Except(old_list).Count() > 0)
                    return true;
            }

            // Reached only when the keys match and every key has the same value set; two empty
            // multidictionaries also return false.
            return false;
        }
    }
}
