/*
 * Stores per-profile music data (ratings, favourite and ban marks on media and on folders,
 * listen-later and discovery-strip entries, recents, plays and total playtime) as records in one
 * key space of a shared database. Every key starts with a one-byte RecordTag followed by the ids
 * that identify the record, and the matching _Make and _Unpack helpers build and parse that
 * layout. Writes go through small transactions that are committed at once. The Load methods seek
 * to the first key of a tag, or of a tag and profile, and read forward until the tag or profile
 * changes. MigrateIfNeeded converts favourite records while the stored version is below 1 and then
 * stamps the version, and the static Vacuum copies records into another key space while reporting
 * the ids they reference to a VacuumOperation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Kv;
using Zalsabex.Broker.Api;
using Base;
using LevelDb;
using Eldelin;
namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Holds a retained reference to the database for its lifetime, so each instance must be
    /// disposed to balance the Retain taken in the constructor.
    /// </summary>
    public class ProfileDb : IDisposable
    {
        /// <summary>
        /// Becomes the first byte of every key and groups records by kind. Both the Load scans and
        /// Vacuum dispatch on it, so the stored numbers must not change or existing records would
        /// no longer be recognised.
        /// </summary>
        enum RecordTag : byte
        {
            /// <summary>
            /// Tag 0 is also the whole key of the single migration-version record, which KEY(0)
            /// builds.
            /// </summary>
            MIGRATION_VERSION = 0,
            FAVORITEBAN_RECORD_V2 = 16,
            PLAY_RECORD_V3 = 17,
            RATING_RECORD_V1 = 18,
            RECENT_RECORD_V1 = 21,
            FOLDERFAVORITEBAN_RECORD_V1 = 22,
            LISTEN_LATER_RECORD_V2 = 24,
            PROFILE_TOTAL_PLAYTIME_RECORD_V1 = 25,
            DISCOVERY_STRIP_RECORD_V1 = 26,
        }

        /// <summary>
        /// Retains the database so it stays usable until Dispose and binds to the profile-data key
        /// space; state is used only by the migration to look up library objects.
        /// </summary>
        public ProfileDb(State state, Database db)
        {
            _state = state;
            _db = db.Retain();
            _ks = db.GetKeySpace(Database.KEYSPACE_PROFILEDATA);
        }

        /// <summary>
        /// Builds a one-byte key; it is used for the migration-version record, whose key is just
        /// its tag.
        /// </summary>
        public static byte[] KEY(byte first) => new[] { first };

        /// <summary>
        /// This value is stamped after every migration run, while the favourite conversion below
        /// runs only when the stored version is below 1.
        /// </summary>
        public int CurrentMigrationVersion = 1;
        public void MigrateIfNeeded()
        {
            {
                int migrationVersion = 0;
                byte[] vbuf;
                // A missing record counts as version 0, so a fresh store, or one produced by
                // Vacuum, runs the favourite conversion.
                if (_ks.TryGetValue(KEY(0), out vbuf))
                {
                    int offset = 0;
                    migrationVersion = BinaryHelper.ReadInteger(vbuf, ref offset);
                }

                Debug.WriteInfo($"[profiledb] migration version = {migrationVersion} current version = {CurrentMigrationVersion}");

                // Rewrites each favourite/ban record so that its MediaId is the service id when
                // the library object has one and the library id otherwise, with LibraryId,
                // MetadataId and ContentId filled in from the library object.
                if (migrationVersion < 1)
                {
                    Debug.WriteInfo($"[profiledb] migrating from {migrationVersion} -> 1");
                    ProfileFavoriteBanData profile_media_data = null;
                    // ToList reads every record up front, so the loop below deletes and writes
                    // keys only after the scan of the key space has finished.
                    var favLines = LoadProfileFavoriteBanData().ToList();
                    foreach (var fav in favLines)
                    {
                        // Reset on each pass so that an id matching none of the four kinds leaves
                        // its record untouched.
                        profile_media_data = null;
                        if (fav.MediaId.IsTrackId())
                        {
                            var track = _state.Music.Library.GetTrackById(fav.MediaId);
                            // Records whose track is no longer in the library are skipped and stay
                            // in their old form.
                            if (track == null)
                                continue;
                            // This is true only when the track has a service id that
                            // IsServiceMedia accepts, and a null id gives false through the
                            // null-conditional. For example, a track with service id S stores
                            // MediaId = ContentId = S, while a track without one stores MediaId =
                            // TrackId and ContentId = null.
                            var hasServiceContentId = track.ServiceTrackId?.IsServiceMedia() == true;
                            // Only the track branch carries FileSignature over; the album,
                            // performer and work branches leave it unset.
                            profile_media_data = new ProfileFavoriteBanData
                            {
                                ProfileId = fav.ProfileId,
                                MediaId = hasServiceContentId ? track.ServiceTrackId.Value : track.TrackId,
                                LibraryId = track.TrackId,
                                MetadataId = TinySooid.Get(track.GetSourceId()),
                                ContentId = hasServiceContentId ? track.ServiceTrackId.Value : null,
                                State = fav.State,
                                StateTimestamp = fav.StateTimestamp,
                                FileSignature = fav.FileSignature
                            };
                        }
                        else if (fav.MediaId.IsAlbumId())
                        {
                            var album = _state.Music.Library.GetAlbumById(fav.MediaId);
                            if (album == null)
                                continue;
                            // Uses the same choice as for tracks, based on SafeServiceAlbumId
                            // instead of the track's service id.
                            var hasServiceContentId = album.SafeServiceAlbumId?.IsServiceMedia() == true;
                            profile_media_data = new ProfileFavoriteBanData
                            {
                                ProfileId = fav.ProfileId,
                                MediaId = hasServiceContentId ? album.SafeServiceAlbumId.Value : album.AlbumId,
                                LibraryId = album.AlbumId,
                                MetadataId = TinySooid.Get(album.GetSourceId()),
                                ContentId = hasServiceContentId ? album.SafeServiceAlbumId.Value : null as long?,
                                State = fav.State,
                                StateTimestamp = fav.StateTimestamp,
                            };
                        }
                        else if (fav.MediaId.IsPerformerId())
                        {
                            var performer = _state.Music.Library.GetPerformerById(fav.MediaId);
                            if (performer == null)
                                continue;
                            // Performers use the external id for MediaId when it is set and fall
                            // back to PerformerId; the external id, possibly null, becomes both
                            // MetadataId and ContentId.
                            profile_media_data = new ProfileFavoriteBanData
                            {
                                ProfileId = fav.ProfileId,
                                MediaId = performer.ExternalPerformerId ?? performer.PerformerId,
                                LibraryId = performer.PerformerId,
                                MetadataId = performer.ExternalPerformerId,
                                ContentId  = performer.ExternalPerformerId,
                                State = fav.State,
                                StateTimestamp = fav.StateTimestamp,
                            };
                        }
                        else if (fav.MediaId.IsWorkId())
                        {
                            var work = _state.Music.Library.GetWorkById(fav.MediaId);
                            if (work == null)
                                continue;
                            // MediaId falls back to WorkId when ExternalWorkId is null, and
                            // MetadataId comes from the work's source id as it does for tracks and
                            // albums.
                            profile_media_data = new ProfileFavoriteBanData
                            {
                                ProfileId = fav.ProfileId,
                                MediaId = work.ExternalWorkId ?? work.WorkId,
                                LibraryId = work.WorkId,
                                MetadataId = TinySooid.Get(work.GetSourceId()),
                                ContentId = work.ExternalWorkId,
                                State = fav.State,
                                StateTimestamp = fav.StateTimestamp,
                            };
                        }

                        // The delete must come before the put. When the new MediaId equals the old
                        // one both use the same key, and deleting afterwards would remove the
                        // record just written. The two steps run as separate transactions.
                        if (profile_media_data != null)
                        {
                            // remove old record
                            DeleteFavoriteBanData(fav.ProfileId, fav.MediaId);
                            // save new record
                            Put(profile_media_data);
                        }
                    }
                }

                // Runs on every call, whatever the stored version, whenever the rewriteprofileid
                // command-line value is present.
                var rewriteprofileid = Zalsabex.CommandLine.Get("rewriteprofileid");
                if(rewriteprofileid != null)
                {
                    // new Guid throws FormatException if the command-line value is not in Guid
                    // form, and that exception ends the migration before the version is written.
                    var to_profileid = new Guid(rewriteprofileid);

                    // Each record is written again with the new profile id. Ratings, favourites,
                    // listen-later entries and recents are keyed by profile, so they are stored
                    // under new keys.
                    foreach(var rating in LoadProfileRatingData())
                    {
                        rating.ProfileId = to_profileid;
                        Put(rating);
                    }

                    foreach(var fav in LoadProfileFavoriteBanData())
                    {
                        fav.ProfileId = to_profileid;
                        Put(fav);
                    }

                    foreach(var l in LoadProfileListenLaterData())
                    {
                        l.ProfileId = to_profileid;
                        Put(l);
                    }

                    foreach(var recent in LoadRecents())
                    {
                        recent.ProfileId = to_profileid;
                        RecordRecent(recent);
                    }

                    // Plays are keyed by broker id rather than profile, so RecordPlay overwrites
                    // each play in place with its new ProfileId.
                    foreach(var play in LoadPlays())
                    {
                        play.ProfileId = to_profileid;
                        RecordPlay(play);
                    }
                }

                // The version record is written after both steps on every call, so later calls
                // skip the favourite conversion while the record exists.
                using (var ms = new MemoryStream())
                {
                    BinaryHelper.WriteInteger(CurrentMigrationVersion, ms);
                    _ks.Put(KEY(0), ByteBuffer.Get(ms.ToArray()));
                }
            }
        }

        /// <summary>
        /// Key layout is the tag byte, then the profile Guid, then the media id, each written by
        /// BinaryHelper. Rating, favourite, listen-later and discovery-strip keys share this shape,
        /// which is why _UnpackMediaKeyV2 parses all four.
        /// </summary>
        static byte[] _MakeRatingKeyV1(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.RATING_RECORD_V1);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }

        static byte[] _MakeFavoriteBanKeyV2(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.FAVORITEBAN_RECORD_V2);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Folder keys put the location Guid and the relative path after the profile, so a folder
        /// mark is identified by profile, location and path together; two paths differing in any
        /// character give different records.
        /// </summary>
        static byte[] _MakeFolderFavoriteBanKeyV1(Guid profile_id, Guid location_id, string relative_path)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.FOLDERFAVORITEBAN_RECORD_V1);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteGuid(location_id, ms);
                BinaryHelper.WriteString(relative_path, ms);
                return ms.ToArray();
            }
        }
        static byte[] _MakeRecentKeyV1(Guid profileid, long recentid)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.RECENT_RECORD_V1);
                BinaryHelper.WriteGuid(profileid, ms);
                BinaryHelper.WriteLong(recentid, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Play keys use the broker id in place of the profile id. Plays therefore cannot be
        /// range-scanned by profile, and changing a play's ProfileId keeps its key.
        /// </summary>
        static byte[] _MakePlayKeyV3(Guid brokerid, long playid)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.PLAY_RECORD_V3);
                BinaryHelper.WriteGuid(brokerid, ms);
                BinaryHelper.WriteLong(playid, ms);
                return ms.ToArray();
            }
        }

        static byte[] _MakeListenLaterKeyV2(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.LISTEN_LATER_RECORD_V2);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }

        static byte[] _MakeDiscoveryStripKeyV1(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.DISCOVERY_STRIP_RECORD_V1);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The key has no second id, so there is one record per profile and Put replaces the
        /// previous total.
        /// </summary>
        static byte[] _MakeProfileTotalPlaytimeKeyV1(Guid profile_id)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)RecordTag.PROFILE_TOTAL_PLAYTIME_RECORD_V1);
                BinaryHelper.WriteGuid(profile_id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Each unpack helper starts at offset 1 to skip the tag byte, and it must read fields in
        /// the same order as the matching _Make helper wrote them.
        /// </summary>
        static void _UnpackProfileKey(byte[] r, out Guid profile_id)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
        }
        static void _UnpackRecentKeyV1(byte[] r, out Guid profile_id, out long recent_id)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
            recent_id = BinaryHelper.ReadLong(r, ref offset);
        }
        static void _UnpackPlayKeyV3(byte[] r, out Guid broker_id, out long play_id)
        {
            int offset = 1;
            broker_id = BinaryHelper.ReadGuid(r, ref offset);
            play_id = BinaryHelper.ReadLong(r, ref offset);
        }
        static void _UnpackMediaKeyV2(byte[] r, out Guid profile_id, out long media_id)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
            media_id = BinaryHelper.ReadLong(r, ref offset);
        }
        static void _UnpackFolderFavoriteBanKeyV1(byte[] r, out Guid profile_id, out Guid location_id, out string relative_path)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
            location_id = BinaryHelper.ReadGuid(r, ref offset);
            relative_path = BinaryHelper.ReadString(r, ref offset);
        }

        /// <summary>
        /// Releases the database reference taken by the constructor.
        /// </summary>
        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// Deletes all listed recents of one profile in a single transaction, so the deletions
        /// become visible together on Commit.
        /// </summary>
        public void DeleteRecents(Guid profileid, long[] recentIds)
        {
            using (var trans = _ks.BeginTransaction())
            {
                foreach (var id in recentIds)
                {
                    var key = _MakeRecentKeyV1(profileid, id);
                    trans.Delete(key);
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Overwrites any existing record with the same profile and recent id.
        /// </summary>
        public void RecordRecent(Recent rec)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var key = _MakeRecentKeyV1(rec.ProfileId, rec.RecentId);
                var newValue = rec.ToByteBuffer();
                trans.Put(key, newValue);

                trans.Commit();
            }
        }
        public void RecordPlay(Play rec)
        {
            // A PlayId of 0 means no id yet. It is replaced by the current UTC tick count and
            // written back into rec, so the caller sees the id used in the key.
            if (rec.PlayId == 0)
            {
                rec.PlayId = RealTime.UtcNow.Ticks;
            }

            using (var trans = _ks.BeginTransaction())
            {
                var key = _MakePlayKeyV3(rec.BrokerId, rec.PlayId);
                var newValue = rec.ToByteBuffer();
                trans.Put(key, newValue);

                trans.Commit();
            }
        }

        /// <summary>
        /// Works as read-modify-write: it loads the play, sets Seconds and UpdateTimestamp, and
        /// rewrites the play under the same key. The read happens outside the transaction, and a
        /// missing play only logs a warning.
        /// </summary>
        public void UpdatePlaySeconds(Guid broker_id, long play_id, int seconds)
        {
            if (TryGetValue(broker_id, play_id, out Play play))
            {
                play.Seconds = seconds;
                play.UpdateTimestamp = RealTime.UtcNow;
                using (var trans = _ks.BeginTransaction())
                {
                    var key = _MakePlayKeyV3(play.BrokerId, play.PlayId);
                    var newValue = play.ToByteBuffer();
                    trans.Put(key, newValue);
                    trans.Commit();
                }
            }
            else
            {
                Log.WriteWarning($"[profiledb] UpdatePlaySeconds: play not found for playId={play_id}");
            }
        }

        /// <summary>
        /// The broker id serves only to build the key, and the Play is rebuilt from play_id and the
        /// stored bytes.
        /// </summary>
        public bool TryGetValue(Guid broker_id, long play_id, out Play play)
        {
            if (_ks.TryGetValue(_MakePlayKeyV3(broker_id, play_id), out byte[] val))
            {
                play = new Play(play_id, val, val.Length);
                return true;
            }
            play = null;
            return false;
        }

        /// <summary>
        /// Overwrites any rating stored for the same profile and media id.
        /// </summary>
        public void Put(ProfileRatingData media)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var newValue = media.ToByteBuffer();
                trans.Put(_MakeRatingKeyV1(media.ProfileId, media.MediaId), newValue);
                trans.Commit();
            }
        }
        /// <summary>
        /// This overload and the favourite and listen-later overloads share the (Guid, long)
        /// parameters and are told apart only by the type of the out argument.
        /// </summary>
        public bool TryGetValue(Guid profile_id, long media_id, out ProfileRatingData media)
        {
            if (_ks.TryGetValue(_MakeRatingKeyV1(profile_id, media_id), out byte[] val))
            {
                media = new ProfileRatingData(profile_id, media_id, val);
                return true;
            }
            media = null;
            return false;
        }

        /// <summary>
        /// Seeks to the profile's first rating key and reads forward. The scan stops at the first
        /// key with another tag or another profile, so it relies on one profile's ratings being
        /// contiguous in key order.
        /// </summary>
        public IEnumerable<ProfileRatingData> LoadProfileRatingData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRatingKeyV1(profileid, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.RATING_RECORD_V1)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                if (k_id != profileid)
                    break;

                yield return new ProfileRatingData(k_id, k_mediaid, val.Data);
                // Runs only when the caller asks for the next item, after the yielded record has
                // been built from val.Data.
                val.Release();
            }
        }
        /// <summary>
        /// Uses the same scan without the profile check: it starts at the tag's key built with
        /// Guid.Empty and 0 and returns rating records until the tag changes.
        /// </summary>
        public IEnumerable<ProfileRatingData> LoadProfileRatingData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRatingKeyV1(Guid.Empty, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.RATING_RECORD_V1)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                yield return new ProfileRatingData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        /// <summary>
        /// MediaId is part of the key, so changing it on a record and calling Put writes a second
        /// record instead of moving the first; for this reason MigrateIfNeeded deletes the old key.
        /// </summary>
        public void Put(ProfileFavoriteBanData media)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var newValue = media.ToByteBuffer();
                trans.Put(_MakeFavoriteBanKeyV2(media.ProfileId, media.MediaId), newValue);
                trans.Commit();
            }
        }

        public void DeleteFavoriteBanData(Guid profileid, long mediaid)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var key = _MakeFavoriteBanKeyV2(profileid, mediaid);
                trans.Delete(key);
                trans.Commit();
            }
        }

        /// <summary>
        /// Overwrites any folder mark with the same profile, location and relative path.
        /// </summary>
        public void Put(FolderFavoriteBanData media)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var newValue = media.ToByteBuffer();
                trans.Put(_MakeFolderFavoriteBanKeyV1(media.ProfileId, media.LocationId, media.RelativePath), newValue);
                trans.Commit();
            }
        }

        public void Put(ProfileListenLaterData media)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var newValue = media.ToByteBuffer();
                trans.Put(_MakeListenLaterKeyV2(media.ProfileId, media.MediaId), newValue);
                trans.Commit();
            }
        }

        public void DeleteListenLaterData(Guid profileid, long mediaid)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var key = _MakeListenLaterKeyV2(profileid, mediaid);
                trans.Delete(key);
                trans.Commit();
            }
        }

        /// <summary>
        /// Overwrites any discovery-strip entry with the same profile and media id.
        /// </summary>
        public void Put(ProfileDiscoveryStripData data)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var newValue = data.ToByteBuffer();
                trans.Put(_MakeDiscoveryStripKeyV1(data.ProfileId, data.MediaId), newValue);
                trans.Commit();
            }
        }

        public void DeleteDiscoveryStripData(Guid profileid, long mediaid)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var key = _MakeDiscoveryStripKeyV1(profileid, mediaid);
                trans.Delete(key);
                trans.Commit();
            }
        }

        public void Put(ProfileTotalPlaytimeData data)
        {
            using (var trans = _ks.BeginTransaction())
            {
                var newValue = data.ToByteBuffer();
                trans.Put(_MakeProfileTotalPlaytimeKeyV1(data.ProfileId), newValue);
                trans.Commit();
            }
        }

        public bool TryGetValue(Guid profile_id, out ProfileTotalPlaytimeData data)
        {
            if (_ks.TryGetValue(_MakeProfileTotalPlaytimeKeyV1(profile_id), out byte[] val))
            {
                data = new ProfileTotalPlaytimeData(profile_id, val);
                return true;
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Builds the key from all three identifying fields, so the path must match exactly as it
        /// was stored.
        /// </summary>
        public bool TryGetValue(Guid profile_id, Guid locationid, string relativepath, out FolderFavoriteBanData media)
        {
            if (_ks.TryGetValue(_MakeFolderFavoriteBanKeyV1(profile_id, locationid, relativepath), out byte[] val))
            {
                media = new FolderFavoriteBanData(profile_id, locationid, relativepath, val);
                return true;
            }
            media = null;
            return false;
        }
        public bool TryGetValue(Guid profile_id, long media_id, out ProfileFavoriteBanData media)
        {
            if (_ks.TryGetValue(_MakeFavoriteBanKeyV2(profile_id, media_id), out byte[] val))
            {
                media = new ProfileFavoriteBanData(profile_id, media_id, val);
                return true;
            }
            media = null;
            return false;
        }
        public bool TryGetValue(Guid profile_id, long media_id, out ProfileListenLaterData media)
        {
            if (_ks.TryGetValue(_MakeListenLaterKeyV2(profile_id, media_id), out byte[] val))
            {
                media = new ProfileListenLaterData(profile_id, media_id, val);
                return true;
            }
            media = null;
            return false;
        }
        /// <summary>
        /// Starts at the profile's folder keys with an empty location and path, and stops at the
        /// first key of another tag or another profile.
        /// </summary>
        public IEnumerable<FolderFavoriteBanData> LoadFolderFavoriteBanData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFolderFavoriteBanKeyV1(profileid, Guid.Empty, "")))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.FOLDERFAVORITEBAN_RECORD_V1)
                    break;

                _UnpackFolderFavoriteBanKeyV1(key, out var k_id, out var location_id, out var relative_path);
                if (k_id != profileid)
                    break;

                yield return new FolderFavoriteBanData(k_id, location_id, relative_path, val.Data);
                val.Release();
            }
        }

        /// <summary>
        /// Follows the same seek-and-stop pattern as the rating scan, limited to one profile's
        /// favourite and ban records.
        /// </summary>
        public IEnumerable<ProfileFavoriteBanData> LoadProfileFavoriteBanData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFavoriteBanKeyV2(profileid, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.FAVORITEBAN_RECORD_V2)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                if (k_id != profileid)
                    break;

                yield return new ProfileFavoriteBanData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        /// <summary>
        /// MigrateIfNeeded reads this scan into a list before it rewrites any favourite keys.
        /// </summary>
        public IEnumerable<ProfileFavoriteBanData> LoadProfileFavoriteBanData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFavoriteBanKeyV2(Guid.Empty, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.FAVORITEBAN_RECORD_V2)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                yield return new ProfileFavoriteBanData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        public IEnumerable<FolderFavoriteBanData> LoadFolderFavoriteBanData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFolderFavoriteBanKeyV1(Guid.Empty, Guid.Empty, "")))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.FOLDERFAVORITEBAN_RECORD_V1)
                    break;

                _UnpackFolderFavoriteBanKeyV1(key, out var k_id, out var location_id, out var relative_path);
                yield return new FolderFavoriteBanData(k_id, location_id, relative_path, val.Data);
                val.Release();
            }
        }

        /// <summary>
        /// Reads one profile's discovery-strip entries and stops when the tag or profile changes.
        /// </summary>
        public IEnumerable<ProfileDiscoveryStripData> LoadProfileDiscoveryStripData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeDiscoveryStripKeyV1(profileid, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.DISCOVERY_STRIP_RECORD_V1)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                if (k_id != profileid)
                    break;

                yield return new ProfileDiscoveryStripData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        public IEnumerable<ProfileDiscoveryStripData> LoadProfileDiscoveryStripData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeDiscoveryStripKeyV1(Guid.Empty, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.DISCOVERY_STRIP_RECORD_V1)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                yield return new ProfileDiscoveryStripData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        /// <summary>
        /// Reads one profile's listen-later entries and stops when the tag or profile changes.
        /// </summary>
        public IEnumerable<ProfileListenLaterData> LoadProfileListenLaterData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeListenLaterKeyV2(profileid, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.LISTEN_LATER_RECORD_V2)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                if (k_id != profileid)
                    break;

                yield return new ProfileListenLaterData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        public IEnumerable<ProfileListenLaterData> LoadProfileListenLaterData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeListenLaterKeyV2(Guid.Empty, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.LISTEN_LATER_RECORD_V2)
                    break;

                _UnpackMediaKeyV2(key, out var k_id, out var k_mediaid);
                yield return new ProfileListenLaterData(k_id, k_mediaid, val.Data);
                val.Release();
            }
        }

        /// <summary>
        /// Returns the recents of every profile, reading until the first key whose tag is not a
        /// recent.
        /// </summary>
        public IEnumerable<Recent> LoadRecents()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRecentKeyV1(Guid.Empty, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.RECENT_RECORD_V1)
                    break;

                _UnpackRecentKeyV1(key, out var k_id, out var recent_id);
                yield return new Recent(k_id, recent_id, val.Data, val.Length);
                val.Release();
            }
        }

        /// <summary>
        /// Stops at the first recent whose key belongs to another profile, so only the queried
        /// profile's entries are returned.
        /// </summary>
        public IEnumerable<Recent> LoadRecents(Guid query_profile_id)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRecentKeyV1(query_profile_id, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.RECENT_RECORD_V1)
                    break;

                _UnpackRecentKeyV1(key, out var k_id, out var recent_id);

                if (k_id != query_profile_id)
                    break;

                yield return new Recent(k_id, recent_id, val.Data, val.Length);
                val.Release();
            }
        }
        /// <summary>
        /// Plays are keyed by broker, so this filters a scan of every stored play, and its cost
        /// grows with all plays rather than with this profile's.
        /// </summary>
        public IEnumerable<Play> LoadPlays(Guid profile_id)
        {
            return LoadPlays().Where((x) => x.ProfileId == profile_id);
        }

        /// <summary>
        /// The result includes plays that DeletePlays has marked Deleted, because deletion only
        /// sets a flag.
        /// </summary>
        public IEnumerable<Play> LoadPlays()
        {
            foreach (var kvp in _ks.LoadFrom(_MakePlayKeyV3(Guid.Empty, 0)))
            {
                var key = kvp.Key; var val = kvp.Value;
                if (key[0] != (byte)RecordTag.PLAY_RECORD_V3)
                    break;

                // The broker id read from the key is not used here; the Play is built from the
                // play id and the stored bytes.
                _UnpackPlayKeyV3(key, out var k_id, out var recent_id);
                yield return new Play(recent_id, val.Data, val.Length);
                val.Release();
            }
        }

        /// <summary>
        /// Marks every stored play as deleted, including plays that are already marked.
        /// </summary>
        public void DeletePlays()
        {
            DeletePlays(LoadPlays().Select((x) => Tuple.Create(x.BrokerId, x.PlayId)));
        }

        /// <summary>
        /// Finds the plays whose ProfileId matches through a scan of every play, then marks them.
        /// </summary>
        public void DeletePlays(Guid profileid)
        {
            DeletePlays(LoadPlays().Where((x) => x.ProfileId == profileid).Select((x) => Tuple.Create(x.BrokerId, x.PlayId)));
        }

        /// <summary>
        /// Performs a soft delete: records stay in the key space with Deleted set and Synced
        /// cleared, and all of them are written in one transaction that commits after the loop. Ids
        /// with no stored play are skipped. Reads go through TryGetValue on the key space, not
        /// through the open transaction.
        /// </summary>
        public void DeletePlays(IEnumerable<Tuple<Guid, long>> playids)
        {
            using (var trans = _ks.BeginTransaction())
            {
                foreach (var id in playids)
                {
                    if (TryGetValue(id.Item1, id.Item2, out Play play))
                    {
                        play.Deleted = true;
                        play.Synced = false;

                        var newValue = play.ToByteBuffer();
                        trans.Put(_MakePlayKeyV3(id.Item1, id.Item2), newValue);
                    }
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Reassigns plays to new_profileid and clears Deleted, so a moved play is visible again
        /// even if it had been deleted. Synced is cleared as in DeletePlays, and because the key
        /// uses the broker id each play is rewritten in place.
        /// </summary>
        public void MovePlays(IEnumerable<Tuple<Guid, long>> playids, Guid new_profileid)
        {
            using (var trans = _ks.BeginTransaction())
            {
                foreach (var id in playids)
                {
                    if (TryGetValue(id.Item1, id.Item2, out Play play))
                    {
                        play.Deleted = false;
                        play.Synced = false;
                        play.ProfileId = new_profileid;

                        var newValue = play.ToByteBuffer();
                        trans.Put(_MakePlayKeyV3(id.Item1, id.Item2), newValue);
                    }
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Each vacuum helper parses its record, reports the ids it holds to op, and returns true
        /// so that Vacuum copies the record unchanged.
        /// </summary>
        static bool _VacuumFavoriteBan(VacuumOperation op, byte[] key, ByteBuffer val)
        {
            _UnpackMediaKeyV2(key, out var profileid, out var mediaid);
            var rec = new ProfileFavoriteBanData(profileid, mediaid, val.Data);

            // visit all references to tiny sooids
            op.VisitTinySooid(rec.MediaId);
            op.VisitTinySooid(rec.MetadataId);
            op.VisitTinySooid(rec.ContentId);
            op.VisitTinySooid(rec.LibraryId);

            // done
            return true;
        }

        static bool _VacuumListenLater(VacuumOperation op, byte[] key, ByteBuffer val)
        {
            _UnpackMediaKeyV2(key, out var profileid, out var mediaid);
            var rec = new ProfileListenLaterData(profileid, mediaid, val.Data);

            // visit all references to tiny sooids
            op.VisitTinySooid(rec.MediaId);
            op.VisitTinySooid(rec.MetadataId);

            // done
            return true;
        }

        static bool _VacuumDiscoveryStrip(VacuumOperation op, byte[] key, ByteBuffer val)
        {
            _UnpackMediaKeyV2(key, out var profileid, out var mediaid);
            var rec = new ProfileDiscoveryStripData(profileid, mediaid, val.Data);

            // visit all references to tiny sooids
            op.VisitTinySooid(rec.MediaId);

            // done
            return true;
        }

        static bool _VacuumRating(VacuumOperation op, byte[] key, ByteBuffer val)
        {
            _UnpackMediaKeyV2(key, out var profileid, out var mediaid);
            var rec = new ProfileRatingData(profileid, mediaid, val.Data);

            // visit all references to tiny sooids
            op.VisitTinySooid(rec.MediaId);
            op.VisitTinySooid(rec.MetadataId);
            op.VisitTinySooid(rec.ContentId);
            op.VisitTinySooid(rec.LibraryId);

            // done
            return true;
        }

        /// <summary>
        /// Play and recent records report their ids both as tiny sooids and as metadata objects;
        /// the favourite, listen-later, discovery-strip and rating helpers report tiny sooids only.
        /// </summary>
        static bool _VacuumPlay(VacuumOperation op, byte[] key, ByteBuffer val)
        {
            _UnpackPlayKeyV3(key, out var brokerid, out var playid);
            var rec = new Play(playid, val.Data, val.Length);

            // visit all references to tiny sooids
            op.VisitTinySooid(rec.MediaId);
            op.VisitTinySooid(rec.MetadataId);
            op.VisitTinySooid(rec.ContentId);
            op.VisitTinySooid(rec.LibraryId);

            // visit all references to metadata sooids
            op.VisitMetadataObject(rec.MediaId);
            op.VisitMetadataObject(rec.MetadataId);
            op.VisitMetadataObject(rec.ContentId);
            op.VisitMetadataObject(rec.LibraryId);

            // done
            return true;
        }

        static bool _VacuumRecent(VacuumOperation op, byte[] key, ByteBuffer val)
        {
            _UnpackRecentKeyV1(key, out var profileid, out var recentid);
            var rec = new Recent(profileid, recentid, val.Data, val.Length);

            // visit all references to tiny sooids
            op.VisitTinySooid(rec.MetadataId);
            op.VisitTinySooid(rec.ContentId);
            op.VisitTinySooid(rec.LibraryId);

            // visit all references to metadata sooids
            op.VisitMetadataObject(rec.MetadataId);
            op.VisitMetadataObject(rec.ContentId);
            op.VisitMetadataObject(rec.LibraryId);

            // done
            return true;
        }

        /// <summary>
        /// Walks every entry of ks_from, decides from the key's tag whether to copy it to ks_to,
        /// and counts processed and skipped entries for the final log line.
        /// </summary>
        public static void Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to)
        {
            int processed = 0;
            int ignored = 0;
            foreach (var kvp in ks_from)
            {
                var key = kvp.Key;
                var val = kvp.Value;

                bool save;
                // Keys whose first byte is not a RecordTag value are dropped and counted as
                // skipped, and they do not stop the pass.
                if (Enum.IsDefined((RecordTag)key[0]))
                {
                    switch ((RecordTag)key[0])
                    {
                        // The version record is not copied, so the target store reads as version 0
                        // and MigrateIfNeeded will run its conversion there.
                        case RecordTag.MIGRATION_VERSION:
                            save = false;
                            break;

                        case RecordTag.FAVORITEBAN_RECORD_V2:
                            save = _VacuumFavoriteBan(op, key, val);
                            break;

                        case RecordTag.LISTEN_LATER_RECORD_V2:
                            save = _VacuumListenLater(op, key, val);
                            break;

                        case RecordTag.DISCOVERY_STRIP_RECORD_V1:
                            save = _VacuumDiscoveryStrip(op, key, val);
                            break;

                        case RecordTag.RATING_RECORD_V1:
                            save = _VacuumRating(op, key, val);
                            break;

                        case RecordTag.PLAY_RECORD_V3:
                            save = _VacuumPlay(op, key, val);
                            break;

                        case RecordTag.RECENT_RECORD_V1:
                            save = _VacuumRecent(op, key, val);
                            break;
                        
                        // Folder marks and total-playtime records are copied without reporting any
                        // ids to op.
                        case RecordTag.FOLDERFAVORITEBAN_RECORD_V1:
                            save = true;
                            break;

                        case RecordTag.PROFILE_TOTAL_PLAYTIME_RECORD_V1:
                            save = true;
                            break;

                        // Reached only when a defined tag has no case above, for example a
                        // RecordTag value added without a matching case.
                        default:
                            throw new System.Runtime.CompilerServices.SwitchExpressionException((RecordTag)key[0]);
                    }
                }
                else
                    save = false;

                if (save)
                {
                    // With ks_to null nothing is written, but the ids have already been reported
                    // to op, so the pass can run just to collect references.
                    ks_to?.Put(key, val);
                }
                else
                {
                    ignored++;
                }

                // Releases each value after the Put above, whether the entry was copied or
                // skipped.
                val.Release();
                processed++;
            }

            VacuumOperation.Log.WriteInfo($"processed {processed} profile entries (skipped {ignored} entries)");
        }

        /// <summary>
        /// _db is kept so that Dispose can release it, _ks is the profile-data key space that every
        /// method reads and writes, and _state gives MigrateIfNeeded access to the music library.
        /// </summary>
        readonly Database _db;
        readonly IKeySpace _ks;
        private readonly State _state;
    }
}
