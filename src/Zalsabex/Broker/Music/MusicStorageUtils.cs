/*
 * Builds and refreshes the database records for a folder's files: LocalTrack records and
 * LocalAuxFile records, made from a MediaFile plus the tags and image ids that
 * MediaFileGroupHelper resolves for it. The Update methods work on a Clone of the existing record
 * and overwrite the fields derived from the file and its tags, leaving identity fields such as
 * TrackId or AuxFileId as they were. The Create methods assign fresh Sooid ids. TagsDiffer
 * compares two multi-valued tag sets, ignoring value order and duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;

using Base;

using Zalsabex;
using Base;
using Zalsabex.Broker;

using Zalsabex.Metadata;
using Zalsabex.Storage;
using Zalsabex;


namespace Zalsabex.Broker.Music
{
    static class MusicStorageUtils
    {
        /// <summary>
        /// Returns the cloned object rather than changing the argument. Fields not set here, such
        /// as TrackId, FileKey and StorageBackendId, keep whatever Clone carried over.
        /// </summary>
        public static MusicDb.LocalTrack UpdateLocalTrack( MediaFileGroupHelper helper, MediaFile file, MusicDb.LocalTrack localtrack, bool reanalyze = false )
        {
            // Read before cloning so it can be restored at the end when none of the tag import
            // dates is present.
            var oldImportDate = localtrack.ImportDate;
            localtrack = (MusicDb.LocalTrack)localtrack.Clone();
            MusicTags tags = helper.GetTags( file.Key );

            // Image ids come from URL references first, then from image file keys. Any the helper
            // cannot resolve are dropped silently, so the list may be shorter than the tag lists,
            // or empty.
            var images = new List<long>();
            foreach( var image in tags.ImageUrls )
            {
                long imageid;
                if( helper.TryGetUrlImage( image, out imageid ) )
                {
                    images.Add( imageid );
                }
            }
            foreach( var image in tags.ImageFileKeys )
            {
                long imageid;
                if( helper.TryGetFileKeyImage( image, out imageid ) )
                {
                    images.Add( imageid );
                }
            }

            // When the album artist tag is null, the track artist stands in, so a track with only
            // Artist = X gets X as both performers.
            string albumperformer = tags.AlbumArtist ?? tags.Artist;
            string trackperformer = tags.Artist;
            localtrack.AlbumMainPerformer = albumperformer;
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
            // Each service id takes the first non-null of Tidal, Qobuz and KKBox, so a track
            // tagged with both Tidal and Qobuz ids keeps the Tidal one.
            localtrack.ServiceId = tags.TidalTrackId ?? tags.QobuzTrackId ?? tags.KKBoxTrackId;
            localtrack.AlbumServiceId = tags.TidalAlbumId ?? tags.QobuzAlbumId ?? tags.KKBoxAlbumId;
            localtrack.IsPodcast = tags.IsPodcast;
            localtrack.IsAudioBook = tags.IsAudioBook;
            localtrack.IsRadioBan = tags.IsRadioBan;
            localtrack.ImageIds = images;
            localtrack.TidalTrackCopyright = tags.TrackRights == null ? null : (TidalTrackCopyright)global::Messaging.PELRAVIAMessageHelper.DecodeTextMessage( tags.TrackRights );
            localtrack.Signature = file.Signature;
            // Same precedence as the service ids, with ITunes last. Unlike CreateLocalTrack, a
            // missing date keeps the stored import date instead of using the current time.
            var importDate = tags.TidalImportDate ?? tags.QobuzImportDate ?? tags.KKBoxImportDate ?? tags.ITunesImportDate;
            if( importDate != null )
            {
                localtrack.ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime( importDate.Value );
            }
            else
            {
                localtrack.ImportDate = oldImportDate;
            }
            localtrack.ModificationTime = file.ModificationTime;
            localtrack.CreationTime = file.CreationTime;
            localtrack.FileSize = file.Size;
            // Reset on every update to the same values CreateLocalTrack gives a new track.
            localtrack.ClumpingVersion = 0;
            localtrack.AlbumId = Sooid.Empty;

            localtrack.Format = ImportUtils.GetTrackFormat( tags );
            localtrack.SampleRate = tags.SampleRate;
            localtrack.MQASampleRate = tags.MQASampleRate;
            localtrack.BitsPerSample = tags.BitsPerSample;
            localtrack.Channels = tags.Channels;
            localtrack.ChannelLayout = tags.ChannelLayout;
            localtrack.FrameCount = tags.FrameCount;
            localtrack.BitRate = tags.BitRate;
            // Only with reanalyze are AnalysisVersion and IsCorrupt cleared; otherwise both keep
            // the values of the passed record.
            if( reanalyze )
            {
                localtrack.AnalysisVersion = null;
                localtrack.IsCorrupt = false;
            }
            // Stamps the record with the current MusicTags extraction version.
            localtrack.TagExtractVersion = MusicTags.CurrVersion;

            return localtrack;
        }

        /// <summary>
        /// Each call that builds from tags mints a fresh TrackId, so calling it twice for one file
        /// yields two distinct ids.
        /// </summary>
        public static MusicDb.LocalTrack CreateLocalTrack( MediaFileGroupHelper helper, MediaFile file )
        {
            MusicTags tags = helper.GetTags( file.Key );

            // A file carrying the LocalTrackTag already holds a serialized track record. That
            // record is decoded and returned as is, so its TrackId and every other field come from
            // the tag, not from the file or the tags read above.
            if( file.Tags != null && file.Tags.ContainsKey(MediaFileExtensions.LocalTrackTag) )
            {
                Eldelin.Debug.WriteTrace( "[storage] adding synced file" );
                return (MusicDb.LocalTrack)global::Messaging.PELRAVIAMessageHelper.DecodeTextMessage( file.Tags.First( MediaFileExtensions.LocalTrackTag ) );
            }
            var images = new List<long>();

            foreach( var image in tags.ImageUrls )
            {
                long imageid;
                if( helper.TryGetUrlImage( image, out imageid ) )
                {
                    images.Add( imageid );
                }
            }
            foreach( var image in tags.ImageFileKeys )
            {
                long imageid;
                if( helper.TryGetFileKeyImage( image, out imageid ) )
                {
                    images.Add( imageid );
                }
            }

            string albumperformer = tags.AlbumArtist ?? tags.Artist;
            string trackperformer = tags.Artist;

            // IsDeleted false, ClumpingVersion 0 and an empty AlbumId match what UpdateLocalTrack
            // resets them to.
            MusicDb.LocalTrack localtrack = new MusicDb.LocalTrack
            {
                TrackId = new Sooid( 50, Guid.NewGuid() ),
                IsDeleted = false,
                ModificationTime = file.ModificationTime,
                CreationTime = file.CreationTime,
                FileSize = file.Size,
                FileKey = file.Key,
                Signature = file.Signature,
                StorageBackendId = helper.UniqueId,
                ClumpingVersion = 0,
                AlbumId = Sooid.Empty,
                AlbumMainPerformer = albumperformer,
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
                ImageIds = images,
                Date = tags.ReleaseDate.ToMessage()
            };
            localtrack.ServiceId = tags.TidalTrackId ?? tags.QobuzTrackId ?? tags.KKBoxTrackId;
            localtrack.AlbumServiceId = tags.TidalAlbumId ?? tags.QobuzAlbumId ?? tags.KKBoxAlbumId;
            localtrack.IsPodcast = tags.IsPodcast;
            localtrack.IsAudioBook = tags.IsAudioBook;
            localtrack.IsRadioBan = tags.IsRadioBan;
            localtrack.TidalTrackCopyright = tags.TrackRights == null ? null : (TidalTrackCopyright)global::Messaging.PELRAVIAMessageHelper.DecodeTextMessage( tags.TrackRights );
            // When none of the four import dates is present, the current UTC time becomes the
            // import date.
            localtrack.ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime( tags.TidalImportDate ?? tags.QobuzImportDate ?? tags.KKBoxImportDate ?? tags.ITunesImportDate ?? System.DateTime.UtcNow );

            localtrack.Format = ImportUtils.GetTrackFormat( tags );
            localtrack.SampleRate = tags.SampleRate;
            localtrack.MQASampleRate = tags.MQASampleRate;
            localtrack.BitsPerSample = tags.BitsPerSample;
            localtrack.Channels = tags.Channels;
            localtrack.ChannelLayout = tags.ChannelLayout;
            localtrack.FrameCount = tags.FrameCount;
            localtrack.BitRate = tags.BitRate;
            localtrack.TagExtractVersion = MusicTags.CurrVersion;
            return localtrack;
        }

        /// <summary>
        /// 16 * 1024 * 1024 is 16,777,216 bytes. Only image types over that size are logged, and
        /// the file is still recorded normally.
        /// </summary>
        static void _LogIfTooLargeForCover( MediaFile file )
        {
            if( ImportUtils.IsImageFileType(file.Type) && file.Size > 16 * 1024 * 1024 )
            {
                Log.WriteInfo( "[music/storage] {0} is too large to be a cover: {1} bytes", file.ClumpingPath, file.Size );
            }
        }

        /// <summary>
        /// InternalCreateTimestamp is set only here; UpdateLocalAuxFile keeps the cloned one along
        /// with AuxFileId.
        /// </summary>
        public static MusicDb.LocalAuxFile CreateLocalAuxFile( MediaFileGroupHelper helper, MediaFile file )
        {
            _LogIfTooLargeForCover( file );
            MusicDb.LocalAuxFile localauxfile = new MusicDb.LocalAuxFile()
            {
                AuxFileId          = new Sooid( 24, Guid.NewGuid() ),
                InternalCreateTimestamp = Eldelin.Broker.TimestampUtil.Get(),
                StorageBackendId   = helper.UniqueId,
                FileKey            = file.Key,
                ModificationTime   = file.ModificationTime,
                CreationTime       = file.CreationTime,
                FileSize           = file.Size,
                IsDeleted          = false,
                ClumpingPath       = file.ClumpingPath,
                ClumpingVersion    = 0,
                Signature          = file.Signature,
                Type               = ImportUtils.GetAuxFileType( file ),
                ImageProperties    = ImportUtils.GetAuxFileImageProperties( file ),
                DocumentProperties = ImportUtils.GetAuxFileDocumentProperties( file )
            };

            return localauxfile;
        }

        /// <summary>
        /// Fields are set on the object returned by Clone rather than on the argument. IsDeleted is
        /// forced to false, so updating a record marked deleted makes it live again.
        /// </summary>
        public static MusicDb.LocalAuxFile UpdateLocalAuxFile( MediaFileGroupHelper helper, MediaFile file, MusicDb.LocalAuxFile localauxfile )
        {
            _LogIfTooLargeForCover( file );
            localauxfile = (MusicDb.LocalAuxFile)localauxfile.Clone();
            localauxfile.StorageBackendId   = helper.UniqueId;
            localauxfile.FileKey            = file.Key;
            localauxfile.ModificationTime   = file.ModificationTime;
            localauxfile.CreationTime       = file.CreationTime;
            localauxfile.FileSize           = file.Size;
            localauxfile.IsDeleted          = false;
            localauxfile.ClumpingPath       = file.ClumpingPath;
            localauxfile.ClumpingVersion    = 0;
            localauxfile.Signature          = file.Signature;
            localauxfile.Type               = ImportUtils.GetAuxFileType( file );
            localauxfile.ImageProperties    = ImportUtils.GetAuxFileImageProperties( file );
            localauxfile.DocumentProperties = ImportUtils.GetAuxFileDocumentProperties( file );

            return localauxfile;
        }

        /// <summary>
        /// Returns true if two tag sets are different for purposes of local track import.
        /// </summary>
        public static bool TagsDiffer( MultiDictionary<string,string> old_tags, MultiDictionary<string,string> new_tags )
        {
            // Check for keys that were present in one but are not in the other; this indicates tags that were added/removed.
            if( old_tags.Keys.Except( new_tags.Keys ).Any() )
            {
                return true;
            }
            if( new_tags.Keys.Except( old_tags.Keys ).Any() )
            {
                return true;
            }

            // Check for new values for any keys.
            foreach( var pair in old_tags )
            {
                // The key sets are equal at this point, so every old key exists in new_tags, and
                // walking old_tags alone covers all keys.
                var values = new_tags[pair.Key];
                // Values are compared as sets, so order and repeats don't count: old a, a, b
                // against new b, a is not a difference.
                var old_set = new HashSet<string>( pair );
                var new_set = new HashSet<string>( values );
                if( old_set.Except( new_set ).Any() )
                {
                    return true;
                }
                if( new_set.Except( old_set ).Any() )
                {
                    return true;
                }
            }

            // Reached only when both key sets and every key's value set match.
            return false;
        }
    }
}
