/*
 * Stores each profile's ratings, favorite/ban marks, folder favorite/ban marks, listen-later
 * entries, recents, plays and total playtime in one LevelDb key space. Every key starts with a
 * record-type byte, followed by a Guid and the record's own id fields. The _Make*Key helpers build
 * those keys and the _Unpack* helpers read them back. The Put, Record, TryGetValue and Delete
 * methods write or look up records through write batches. The Load* methods seek to the lowest key
 * of a type, optionally for one profile, and stop once the type byte or profile changes, relying
 * on LevelDb's sorted key order. MigrateIfNeeded upgrades version-0 favorite/ban records from the
 * music library, can reassign records to a profile id given on the command line, and stores the
 * version; the static Vacuum walks a whole key space for a VacuumOperation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eldelin.Broker.Api;

using Base;
using Zalsabex.Audio;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Implements IDisposable only to give back the database reference taken in the constructor.
    /// </summary>
    public class ProfileDb : IDisposable
    {
        /// <summary>
        /// Retained in the constructor and released in Dispose, so the database stays alive for as
        /// long as this object is used.
        /// </summary>
        private readonly Base.Database _db;
        /// <summary>
        /// The Profile key space that every instance read and write goes through; Vacuum works on
        /// key spaces passed to it instead.
        /// </summary>
        private readonly LevelDb.KeySpace _ks;
        /// <summary>
        /// Used only by the migration, to look up tracks, albums, performers and works in the music
        /// library.
        /// </summary>
        private readonly State _state;

        /// <summary>
        /// Value written under the version key at the end of MigrateIfNeeded; the upgrade check
        /// itself compares the stored value against the literal 1.
        /// </summary>
        public int CurrentMigrationVersion = 1;

        /// <summary>
        /// Type byte of the one-byte version key {0}; it is lower than every record type byte, so
        /// this entry sorts before all records.
        /// </summary>
        const byte MIGRATION_VERSION = 0;

        /// <summary>
        /// Each constant is the first byte of one record type's keys. Keys sort by this byte first,
        /// so each type occupies its own contiguous range, and the Load scans stop at the first key
        /// whose first byte differs.
        /// </summary>
        const int FAVORITEBAN_RECORD_V2          = 16;
        const int RATING_RECORD_V1               = 18;
        const int PLAY_RECORD_V3                 = 17;
        const int RECENT_RECORD_V1               = 21;
        const int FOLDERFAVORITEBAN_RECORD_V1    = 22;
        const int LISTEN_LATER_RECORD_V2         = 24;
        const int PROFILE_TOTAL_PLAYTIME_RECORD_V1 = 25;

        /// <summary>
        /// The key space is taken from the same database that is retained here.
        /// </summary>
        public ProfileDb(State state, Base.Database db)
        {
            _state = state;
            _db = db.Retain();
            _ks = db.GetKeySpace(LevelDb.KeySpaceType.Profile);
        }

        /// <summary>
        /// Builds a key made of the type byte alone; used for the migration version entry, which
        /// carries no ids.
        /// </summary>
        public static byte[] KEY(byte first)
        {
            return new byte[] {first};
        }

        public void MigrateIfNeeded()
        {
            // Stays 0 when no version entry exists, so a never-migrated or empty store takes the
            // version-0 upgrade path.
            int value = 0;
            byte[] key;
            // The out variable receives the stored value bytes, which hold the integer written by
            // BinaryHelper.WriteInteger at the end of this method.
            if (_ks.TryGetValue(KEY(MIGRATION_VERSION), out key))
            {
                int offset = 0;
                value = BinaryHelper.ReadInteger(key, ref offset);
            }

            Debug.WriteInfo($"[profiledb] migration version = {value} current version = {CurrentMigrationVersion}");

            // Only stores below version 1 get the favorite/ban rewrite; at version 1 this block is
            // skipped and only the optional profile rewrite and the version write follow.
            if (value < 1)
            {
                Debug.WriteInfo($"[profiledb] migrating from {value} -> 1");

                // add LibraryId and MetadataId to all metadata-based favorite/ban records
                // IMPORTANT: do this before rewriting profileids below to ensure the current profile is still current
                var fbs = LoadProfileFavoriteBanData().ToList();
                ProfileFavoriteBanData newFB = null;
                // fbs was materialized with ToList, so the deletes and puts inside this loop do
                // not happen while a LevelDb scan over the same key range is still open.
                foreach (ProfileFavoriteBanData fb in fbs)
                {
                    // Reset on each pass so that a MediaId matching none of the four kinds leaves
                    // newFB null and the record is left as it is.
                    newFB = null;
                    // The kind of media is decided from MediaId alone, tested in the order track,
                    // album, performer, work; the first match wins.
                    if (Eldelin.Broker.Api.Utils.IsTrackId(fb.MediaId))
                    {
                        var track = _state.Music.Library.GetTrackById(fb.MediaId, false, false);
                        if (track == null) continue; // no track to update - leave stale record
                        // A track counts as a service track only when ServiceTrackId has a value
                        // and IsServiceMedia accepts it. For example, a track with TrackId 5 and
                        // no ServiceTrackId becomes MediaId 5, LibraryId 5 and ContentId null.
                        bool isServiceTrack = track.ServiceTrackId.HasValue && Eldelin.Broker.Api.Utils.IsServiceMedia(track.ServiceTrackId.Value);
                        // old MediaId for tracks was not normalized (online tracks could have differed depending on how they were browsed to)
                        newFB = new ProfileFavoriteBanData
                        {
                            ProfileId = fb.ProfileId,
                            MediaId = isServiceTrack ? track.ServiceTrackId.Value : track.TrackId, // update MediaId for online tracks to canonicalized streaming serviceId (skip for streamable library files)
                            LibraryId = track.TrackId,
                            MetadataId = TinySooid.Get(track.GetSourceId()),
                            ContentId = isServiceTrack ? track.ServiceTrackId : (long?)null, // don't store a contentId for non-streaming tracks
                            State = fb.State,
                            StateTimestamp = fb.StateTimestamp,
                            FileSignature = fb.FileSignature
                        };
                    }
                    else if (Eldelin.Broker.Api.Utils.IsAlbumId(fb.MediaId))
                    {
                        var album = _state.Music.Library.GetAlbumById(fb.MediaId, false, false);
                        if (album == null) continue; // no album to update - leave stale record
                        // Same rule as for tracks, using SafeServiceAlbumId: a service album gets
                        // that id as MediaId and ContentId, and any other album keeps AlbumId as
                        // MediaId with a null ContentId.
                        bool isServiceAlbum = album.SafeServiceAlbumId.HasValue && Eldelin.Broker.Api.Utils.IsServiceMedia(album.SafeServiceAlbumId.Value);
                        // old MediaId for albums was not normalized (online albums could have differed depending on how they were browsed to)
                        newFB = new ProfileFavoriteBanData
                        {
                            ProfileId = fb.ProfileId,
                            MediaId = isServiceAlbum ? album.SafeServiceAlbumId.Value : album.AlbumId, // update MediaId for online albums to canonicalized streaming serviceId (skip for streamable library albums)
                            LibraryId = album.AlbumId,
                            MetadataId = TinySooid.Get(album.GetSourceId()),
                            ContentId = isServiceAlbum ? album.SafeServiceAlbumId : (long?)null, // don't store a contentId for non-streaming albums
                            State = fb.State,
                            StateTimestamp = fb.StateTimestamp,
                        };
                    }
                    else if (Eldelin.Broker.Api.Utils.IsPerformerId(fb.MediaId))
                    {
                        var performer = _state.Music.Library.GetPerformerById(fb.MediaId, false, false);
                        if (performer == null) continue; // no performer to update - leave stale record
                        // MetadataId and ContentId both take ExternalPerformerId, so both are null
                        // for a performer without one; MediaId falls back to PerformerId in that
                        // case.
                        newFB = new ProfileFavoriteBanData
                        {
                            ProfileId = fb.ProfileId,
                            MediaId = performer.ExternalPerformerId.HasValue ? performer.ExternalPerformerId.GetValueOrDefault() : performer.PerformerId, // ordinarily PerformerId is not normalized for external performers! but this is a bounded problem
                            LibraryId = performer.PerformerId,
                            MetadataId = performer.ExternalPerformerId,
                            ContentId = performer.ExternalPerformerId,
                            State = fb.State,
                            StateTimestamp = fb.StateTimestamp,
                        };
                    }
                    else if (Eldelin.Broker.Api.Utils.IsWorkId(fb.MediaId))
                    {
                        var work = _state.Music.Library.GetWorkById(fb.MediaId, false, false);
                        if (work == null) continue; // no work to update - leave stale record
                        // MediaId and ContentId come from ExternalWorkId when it is set, while
                        // MetadataId is derived from the source id as for tracks and albums.
                        newFB = new ProfileFavoriteBanData
                        {
                            ProfileId = fb.ProfileId,
                            MediaId = work.ExternalWorkId.HasValue ? work.ExternalWorkId.GetValueOrDefault() : work.WorkId, // ordinarily WorkId is not normalized for external works! but this is a bounded problem
                            LibraryId = work.WorkId,
                            MetadataId = TinySooid.Get(work.GetSourceId()),
                            ContentId = work.ExternalWorkId,
                            State = fb.State,
                            StateTimestamp = fb.StateTimestamp,
                        };
                    }

                    // The delete must come before the put because the new record can have the same
                    // profile and MediaId, and so the same key, as the old one; the other order
                    // would erase the record just written. The two calls are separate batch
                    // writes.
                    if (newFB != null)
                    {
                        DeleteFavoriteBanData(fb.ProfileId, fb.MediaId);
                        Put(newFB);
                    }
                }
            }

            // one time profile rewrite for server migration
            // sets orphaned entries to the new profile
            if (EldelinCommandLine.Get("rewriteprofileid") != null)
            {
                // This block runs on every call while the option is present, whatever version is
                // stored. The Guid constructor throws FormatException when the option text is not
                // a Guid.
                var new_id = new Guid(EldelinCommandLine.Get("rewriteprofileid"));
                foreach (var p in LoadProfileRatingData())
                {
                    // Put builds the key from ProfileId, so the record is written under a key made
                    // from new_id.
                    p.ProfileId = new_id;
                    Put(p);
                }
                foreach (var p in LoadProfileFavoriteBanData())
                {
                    p.ProfileId = new_id;
                    Put(p);
                }
                foreach (var p in LoadProfileListenLaterData())
                {
                    p.ProfileId = new_id;
                    Put(p);
                }
                // Recent keys also begin with the profile id, so RecordRecent writes each recent
                // under a key for new_id.
                foreach (var p in LoadRecents())
                {
                    p.ProfileId = new_id;
                    RecordRecent(p);
                }
                // Play keys hold the broker id, not the profile id, so RecordPlay rewrites each
                // play in place with only the ProfileId inside its value changed.
                foreach (var p in LoadPlays())
                {
                    p.ProfileId = new_id;
                    RecordPlay(p);
                }
            }

            // The version is written on every call, even when nothing was migrated, so the stored
            // value always ends up equal to CurrentMigrationVersion.
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteInteger(CurrentMigrationVersion, ms);
                _ks.Put(KEY(MIGRATION_VERSION), Base.ByteBuffer.Get(ms.ToArray()));
            }
        }

        /// <summary>
        /// Layout is type byte, profile Guid, media id; putting the profile first keeps one
        /// profile's ratings next to each other for LoadProfileRatingData.
        /// </summary>
        static byte[] _MakeRatingKeyV1(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)RATING_RECORD_V1, ms);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same layout as the rating key but a different type byte, so a rating and a favorite/ban
        /// record for the same profile and media never share a key.
        /// </summary>
        static byte[] _MakeFavoriteBanKeyV2(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)FAVORITEBAN_RECORD_V2, ms);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The relative path string is part of the key, so each distinct path under a location is a
        /// separate record, and a lookup must pass the exact same string.
        /// </summary>
        static byte[] _MakeFolderFavoriteBanKeyV1(Guid profile_id, Guid location_id, string relative_path)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)FOLDERFAVORITEBAN_RECORD_V1, ms);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteGuid(location_id, ms);
                BinaryHelper.WriteString(relative_path, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Type byte, profile Guid, recent id; a profile's recents sit together, which
        /// LoadRecents(Guid) depends on.
        /// </summary>
        static byte[] _MakeRecentKeyV1(Guid profileid, long recentid)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)RECENT_RECORD_V1, ms);
                BinaryHelper.WriteGuid(profileid, ms);
                BinaryHelper.WriteLong(recentid, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Keyed by broker id rather than profile id, so one profile's plays are spread across the
        /// play range and per-profile queries have to filter a full scan.
        /// </summary>
        static byte[] _MakePlayKeyV3(Guid brokerid, long playid)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)PLAY_RECORD_V3, ms);
                BinaryHelper.WriteGuid(brokerid, ms);
                BinaryHelper.WriteLong(playid, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same layout as the rating and favorite/ban keys under its own type byte.
        /// </summary>
        static byte[] _MakeListenLaterKeyV2(Guid profile_id, long media_id)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)LISTEN_LATER_RECORD_V2, ms);
                BinaryHelper.WriteGuid(profile_id, ms);
                BinaryHelper.WriteLong(media_id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Type byte and profile id only, so each profile has at most one total-playtime record.
        /// </summary>
        static byte[] _MakeProfileTotalPlaytimeKeyV1(Guid profile_id)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)PROFILE_TOTAL_PLAYTIME_RECORD_V1, ms);
                BinaryHelper.WriteGuid(profile_id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Starts at offset 1 to skip the type byte and reads just the Guid that follows it, which
        /// is the profile id in every key built from a profile.
        /// </summary>
        static void _UnpackProfileKey(byte[] r, out Guid profile_id)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
        }

        /// <summary>
        /// Reads fields in the order _MakeRecentKeyV1 writes them, after skipping the type byte.
        /// </summary>
        static void _UnpackRecentKeyV1(byte[] r, out Guid profile_id, out long recent_id)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
            recent_id = BinaryHelper.ReadLong(r, ref offset);
        }

        /// <summary>
        /// Reads fields in the order _MakePlayKeyV3 writes them; the Guid here is the broker id.
        /// </summary>
        static void _UnpackPlayKeyV3(byte[] r, out Guid broker_id, out long play_id)
        {
            int offset = 1;
            broker_id = BinaryHelper.ReadGuid(r, ref offset);
            play_id = BinaryHelper.ReadLong(r, ref offset);
        }

        /// <summary>
        /// Used for rating, favorite/ban and listen-later keys alike, since all three share the
        /// type, Guid, long layout.
        /// </summary>
        static void _UnpackMediaKeyV2(byte[] r, out Guid profile_id, out long media_id)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
            media_id = BinaryHelper.ReadLong(r, ref offset);
        }

        /// <summary>
        /// Reads fields in the order _MakeFolderFavoriteBanKeyV1 writes them: profile, location,
        /// then the path string.
        /// </summary>
        static void _UnpackFolderFavoriteBanKeyV1(byte[] r, out Guid profile_id, out Guid location_id, out string relative_path)
        {
            int offset = 1;
            profile_id = BinaryHelper.ReadGuid(r, ref offset);
            location_id = BinaryHelper.ReadGuid(r, ref offset);
            relative_path = BinaryHelper.ReadString(r, ref offset);
        }

        /// <summary>
        /// Releases the reference taken in the constructor.
        /// </summary>
        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// All deletes go into one batch written once; ids that have no record produce deletes of
        /// absent keys, which LevelDb treats as no-ops.
        /// </summary>
        public void DeleteRecents(Guid profileid, long[] recentIds)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                foreach (long recentId in recentIds)
                {
                    wb.Delete(_MakeRecentKeyV1(profileid, recentId));
                }
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Overwrites any existing recent with the same profile and recent id.
        /// </summary>
        public void RecordRecent(Recent rec)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                wb.Put(_MakeRecentKeyV1(rec.ProfileId, rec.RecentId), rec.ToByteBuffer());
                _ks.Write(wb);
            }
        }

        public void RecordPlay(Play rec)
        {
            // A PlayId of 0 means none has been assigned yet; it becomes the current UTC tick
            // count in 100 ns units and is stored back on rec, so the caller learns the id that
            // keys the record.
            if (rec.PlayId == 0) rec.PlayId = RealTime.UtcNow.Ticks;

            using (var wb = _ks.CreateWriteBatch())
            {
                wb.Put(_MakePlayKeyV3(rec.BrokerId, rec.PlayId), rec.ToByteBuffer());
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// A read-modify-write of one play. When no play exists for the ids only a warning is
        /// logged; no record is created.
        /// </summary>
        public void UpdatePlaySeconds(Guid broker_id, long play_id, int seconds)
        {
            Play play;
            if (TryGetValue(broker_id, play_id, out play))
            {
                play.Seconds = seconds;
                play.UpdateTimestamp = RealTime.UtcNow;

                using (var wb = _ks.CreateWriteBatch())
                {
                    wb.Put(_MakePlayKeyV3(play.BrokerId, play.PlayId), play.ToByteBuffer());
                    _ks.Write(wb);
                }
            }
            else
            {
                Log.WriteWarning($"[profiledb] UpdatePlaySeconds: play not found for playId={play_id}");
            }
        }

        /// <summary>
        /// The Play is built from play_id and the stored bytes; broker_id serves only to form the
        /// lookup key.
        /// </summary>
        public bool TryGetValue(Guid broker_id, long play_id, out Play play)
        {
            byte[] data;
            if (_ks.TryGetValue(_MakePlayKeyV3(broker_id, play_id), out data))
            {
                play = new Play(play_id, data, data.Length);
                return true;
            }
            else
            {
                play = null;
                return false;
            }
        }

        /// <summary>
        /// Replaces any rating already stored for the same profile and media id.
        /// </summary>
        public void Put(ProfileRatingData media)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                var value = media.ToByteBuffer();
                wb.Put(_MakeRatingKeyV1(media.ProfileId, media.MediaId), value);
                value.Release();
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Builds the record from the key's ids and the stored bytes; on a miss media is null and
        /// false is returned.
        /// </summary>
        public bool TryGetValue(Guid profile_id, long media_id, out ProfileRatingData media)
        {
            byte[] data;
            if (_ks.TryGetValue(_MakeRatingKeyV1(profile_id, media_id), out data))
            {
                media = new ProfileRatingData(profile_id, media_id, data);
                return true;
            }
            else
            {
                media = null;
                return false;
            }
        }

        /// <summary>
        /// Starts the scan at the key for (profileid, 0) and stops at the first key of another type
        /// or another profile. Each record is built before the yield, and its value buffer is
        /// released only when the caller asks for the next item.
        /// </summary>
        public IEnumerable<ProfileRatingData> LoadProfileRatingData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRatingKeyV1(profileid, 0)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != RATING_RECORD_V1) break;
                Guid profile_id;
                long media_id;
                _UnpackMediaKeyV2(key, out profile_id, out media_id);
                if (profile_id != profileid) break;
                yield return new ProfileRatingData(profile_id, media_id, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Scans the whole rating range for all profiles, starting from Guid.Empty and 0 and
        /// stopping only when the type byte changes.
        /// </summary>
        public IEnumerable<ProfileRatingData> LoadProfileRatingData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRatingKeyV1(Guid.Empty, 0L)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != RATING_RECORD_V1) break;
                Guid profile_id;
                long media_id;
                _UnpackMediaKeyV2(key, out profile_id, out media_id);
                yield return new ProfileRatingData(profile_id, media_id, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Replaces any favorite/ban record already stored for the same profile and media id.
        /// </summary>
        public void Put(ProfileFavoriteBanData media)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                var value = media.ToByteBuffer();
                wb.Put(_MakeFavoriteBanKeyV2(media.ProfileId, media.MediaId), value);
                value.Release();
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Removes the record for exactly this profile and media id; the MediaId has to match the
        /// one used as the key when it was stored.
        /// </summary>
        public void DeleteFavoriteBanData(Guid profileid, long mediaid)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                wb.Delete(_MakeFavoriteBanKeyV2(profileid, mediaid));
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Replaces any record with the same profile, location and relative path.
        /// </summary>
        public void Put(FolderFavoriteBanData media)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                var value = media.ToByteBuffer();
                wb.Put(
                    _MakeFolderFavoriteBanKeyV1(media.ProfileId, media.LocationId, media.RelativePath),
                    value);
                value.Release();
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Replaces any listen-later record already stored for the same profile and media id.
        /// </summary>
        public void Put(ProfileListenLaterData media)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                var value = media.ToByteBuffer();
                wb.Put(_MakeListenLaterKeyV2(media.ProfileId, media.MediaId), value);
                value.Release();
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Removes the listen-later record for exactly this profile and media id.
        /// </summary>
        public void DeleteListenLaterData(Guid profileid, long mediaid)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                wb.Delete(_MakeListenLaterKeyV2(profileid, mediaid));
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Overwrites the single total-playtime record for the profile.
        /// </summary>
        public void Put(ProfileTotalPlaytimeData data)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                var value = data.ToByteBuffer();
                wb.Put(_MakeProfileTotalPlaytimeKeyV1(data.ProfileId), value);
                value.Release();
                _ks.Write(wb);
            }
        }

        /// <summary>
        /// On a miss data is null and false is returned.
        /// </summary>
        public bool TryGetValue(Guid profile_id, out ProfileTotalPlaytimeData data)
        {
            byte[] value;
            if (_ks.TryGetValue(_MakeProfileTotalPlaytimeKeyV1(profile_id), out value))
            {
                data = new ProfileTotalPlaytimeData(profile_id, value);
                return true;
            }
            else
            {
                data = null;
                return false;
            }
        }

        /// <summary>
        /// The path must match the stored key byte for byte, as it is part of the key.
        /// </summary>
        public bool TryGetValue(Guid profile_id, Guid locationid, string relativepath,
            out FolderFavoriteBanData media)
        {
            byte[] data;
            if (_ks.TryGetValue(_MakeFolderFavoriteBanKeyV1(profile_id, locationid, relativepath), out data))
            {
                media = new FolderFavoriteBanData(profile_id, locationid, relativepath, data);
                return true;
            }
            else
            {
                media = null;
                return false;
            }
        }

        /// <summary>
        /// Looks up by the MediaId used as the key, which after migration is the normalized one.
        /// </summary>
        public bool TryGetValue(Guid profile_id, long media_id, out ProfileFavoriteBanData media)
        {
            byte[] data;
            if (_ks.TryGetValue(_MakeFavoriteBanKeyV2(profile_id, media_id), out data))
            {
                media = new ProfileFavoriteBanData(profile_id, media_id, data);
                return true;
            }
            else
            {
                media = null;
                return false;
            }
        }

        /// <summary>
        /// On a miss media is null and false is returned.
        /// </summary>
        public bool TryGetValue(Guid profile_id, long media_id, out ProfileListenLaterData media)
        {
            byte[] data;
            if (_ks.TryGetValue(_MakeListenLaterKeyV2(profile_id, media_id), out data))
            {
                media = new ProfileListenLaterData(profile_id, media_id, data);
                return true;
            }
            else
            {
                media = null;
                return false;
            }
        }

        /// <summary>
        /// Starts at this profile with an empty location and path and stops at the first key of
        /// another type or profile, so every location and path of the profile is returned in key
        /// order.
        /// </summary>
        public IEnumerable<FolderFavoriteBanData> LoadFolderFavoriteBanData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFolderFavoriteBanKeyV1(profileid, Guid.Empty, "")))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != FOLDERFAVORITEBAN_RECORD_V1) break;
                Guid profileid2, locationid;
                string relativepath;
                _UnpackFolderFavoriteBanKeyV1(key, out profileid2, out locationid, out relativepath);
                if (profileid2 != profileid) break;
                yield return new FolderFavoriteBanData(profileid2, locationid, relativepath, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Returns one profile's favorite/ban records, stopping at the first key of another type or
        /// profile.
        /// </summary>
        public IEnumerable<ProfileFavoriteBanData> LoadProfileFavoriteBanData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFavoriteBanKeyV2(profileid, 0)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != FAVORITEBAN_RECORD_V2) break;
                Guid profile_id;
                long media_id;
                _UnpackMediaKeyV2(key, out profile_id, out media_id);
                if (profile_id != profileid) break;
                yield return new ProfileFavoriteBanData(profile_id, media_id, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Covers all profiles; MigrateIfNeeded reads this in full before rewriting records.
        /// </summary>
        public IEnumerable<ProfileFavoriteBanData> LoadProfileFavoriteBanData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFavoriteBanKeyV2(Guid.Empty, 0)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != FAVORITEBAN_RECORD_V2) break;
                Guid profile_id;
                long media_id;
                _UnpackMediaKeyV2(key, out profile_id, out media_id);
                yield return new ProfileFavoriteBanData(profile_id, media_id, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Covers every profile's folder records, stopping only when the type byte changes.
        /// </summary>
        public IEnumerable<FolderFavoriteBanData> LoadFolderFavoriteBanData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeFolderFavoriteBanKeyV1(Guid.Empty, Guid.Empty, "")))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != FOLDERFAVORITEBAN_RECORD_V1) break;
                Guid profileid, locationid;
                string relativepath;
                _UnpackFolderFavoriteBanKeyV1(key, out profileid, out locationid, out relativepath);
                yield return new FolderFavoriteBanData(profileid, locationid, relativepath, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Returns one profile's listen-later records, stopping at the first key of another type or
        /// profile.
        /// </summary>
        public IEnumerable<ProfileListenLaterData> LoadProfileListenLaterData(Guid profileid)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeListenLaterKeyV2(profileid, 0L)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != LISTEN_LATER_RECORD_V2) break;
                Guid profile_id;
                long media_id;
                _UnpackMediaKeyV2(key, out profile_id, out media_id);
                if (profile_id != profileid) break;
                yield return new ProfileListenLaterData(profile_id, media_id, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Covers all profiles, stopping only when the type byte changes.
        /// </summary>
        public IEnumerable<ProfileListenLaterData> LoadProfileListenLaterData()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeListenLaterKeyV2(Guid.Empty, 0L)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != LISTEN_LATER_RECORD_V2) break;
                Guid profile_id;
                long media_id;
                _UnpackMediaKeyV2(key, out profile_id, out media_id);
                yield return new ProfileListenLaterData(profile_id, media_id, value.Data);
                value.Release();
            }
        }

        /// <summary>
        /// Covers every profile's recents, stopping only when the type byte changes.
        /// </summary>
        public IEnumerable<Recent> LoadRecents()
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRecentKeyV1(Guid.Empty, 0L)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != RECENT_RECORD_V1) break;
                Guid profile_id;
                long recent_id;
                _UnpackRecentKeyV1(key, out profile_id, out recent_id);
                yield return new Recent(profile_id, recent_id, value.Data, value.Length);
                value.Release();
            }
        }

        /// <summary>
        /// Stops at the first key that belongs to another type or profile.
        /// </summary>
        public IEnumerable<Recent> LoadRecents(Guid query_profile_id)
        {
            foreach (var kvp in _ks.LoadFrom(_MakeRecentKeyV1(query_profile_id, 0L)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != RECENT_RECORD_V1) break;
                Guid profile_id;
                long recent_id;
                _UnpackRecentKeyV1(key, out profile_id, out recent_id);
                if (profile_id != query_profile_id) break;
                yield return new Recent(profile_id, recent_id, value.Data, value.Length);
                value.Release();
            }
        }

        /// <summary>
        /// Play keys do not contain the profile id, so this filters a full scan of every play by
        /// the ProfileId stored in each value.
        /// </summary>
        public IEnumerable<Play> LoadPlays(Guid profile_id)
        {
            return LoadPlays().Where(x => x.ProfileId == profile_id);
        }

        /// <summary>
        /// Scans every play from the lowest broker id; the broker id read from the key is not
        /// passed to the Play.
        /// </summary>
        public IEnumerable<Play> LoadPlays()
        {
            foreach (var kvp in _ks.LoadFrom(_MakePlayKeyV3(Guid.Empty, 0L)))
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (key[0] != PLAY_RECORD_V3) break;
                Guid broker_id;
                long play_id;
                _UnpackPlayKeyV3(key, out broker_id, out play_id);
                yield return new Play(play_id, value.Data, value.Length);
                value.Release();
            }
        }

        /// <summary>
        /// A soft delete of every play, carried out through the overload that takes id pairs.
        /// </summary>
        public void DeletePlays()
        {
            DeletePlays(LoadPlays().Select(x => Tuple.Create(x.BrokerId, x.PlayId)));
        }

        /// <summary>
        /// Selects the plays of one profile by the ProfileId in their values and soft-deletes them.
        /// </summary>
        public void DeletePlays(Guid profileid)
        {
            DeletePlays(LoadPlays().Where(x => x.ProfileId == profileid).Select(x => Tuple.Create(x.BrokerId, x.PlayId)));
        }

        /// <summary>
        /// Plays are not removed: each one found is rewritten with Deleted set and Synced cleared,
        /// and ids without a play are skipped. All rewrites go into one batch, written after the
        /// whole input has been enumerated.
        /// </summary>
        public void DeletePlays(IEnumerable<Tuple<Guid, long>> playids)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                foreach (var playid in playids)
                {
                    Play play;
                    if (TryGetValue(playid.Item1, playid.Item2, out play))
                    {
                        // Clearing Synced marks the change as not yet synced, alongside the
                        // Deleted flag.
                        play.Deleted = true;
                        play.Synced = false;
                        var value = play.ToByteBuffer();
                        wb.Put(_MakePlayKeyV3(playid.Item1, playid.Item2), value);
                        value.Release();
                    }
                }
                _ks.Write(wb);
            }

        }

        /// <summary>
        /// The key stays the same because it holds the broker id, not the profile id, so moving
        /// only rewrites the value. Ids without a play are skipped.
        /// </summary>
        public void MovePlays(IEnumerable<Tuple<Guid, long>> playids, Guid new_profileid)
        {
            using (var wb = _ks.CreateWriteBatch())
            {
                foreach (var item in playids)
                {
                    Play play;
                    if (TryGetValue(item.Item1, item.Item2, out play))
                    {
                        // A moved play is undeleted even if it had been soft-deleted, and marked
                        // as not synced.
                        play.Deleted = false;
                        play.Synced = false;
                        play.ProfileId = new_profileid;
                        var value = play.ToByteBuffer();
                        wb.Put(_MakePlayKeyV3(item.Item1, item.Item2), value);
                        value.Release();
                    }
                }
                _ks.Write(wb);
            }

        }

        /// <summary>
        /// Walks every entry, reports each id it references to op, and copies the entry unchanged
        /// to ks_to when ks_to is given. With a null ks_to it only visits. Entries with an unlisted
        /// type byte are counted as skipped and are not copied.
        /// </summary>
        public static void Vacuum(VacuumOperation op, LevelDb.KeySpace ks_from, LevelDb.KeySpace ks_to)
        {
            // processed counts every entry, skipped entries included.
            int processed = 0;
            int skipped = 0;
            // Walks the whole key space in key order, whatever type each entry has.
            foreach (var kvp in ks_from)
            {
                var key = kvp.Key;
                var value = kvp.Value;
                switch (key[0])
                {
                    // Favorite/ban records report all four of their ids to the TinySooid visitor.
                    case FAVORITEBAN_RECORD_V2:
                    {
                        Guid profileid;
                        long mediaid;
                        _UnpackMediaKeyV2(key, out profileid, out mediaid);
                        var fbd = new ProfileFavoriteBanData(profileid, mediaid, value.Data);
                        op.VisitTinySooid(fbd.MediaId);
                        op.VisitTinySooid(fbd.MetadataId);
                        op.VisitTinySooid(fbd.ContentId);
                        op.VisitTinySooid(fbd.LibraryId);

                        ks_to?.Put(key, value);
                    }
                        break;
                    // Listen-later records report only MediaId and MetadataId.
                    case LISTEN_LATER_RECORD_V2:
                    {
                        Guid profileid;
                        long mediaid;
                        _UnpackMediaKeyV2(key, out profileid, out mediaid);
                        var fbd = new ProfileListenLaterData(profileid, mediaid, value.Data);
                        op.VisitTinySooid(fbd.MediaId);
                        op.VisitTinySooid(fbd.MetadataId);

                        ks_to?.Put(key, value);
                    }
                        break;
                    case RATING_RECORD_V1:
                    {
                        Guid profileid;
                        long mediaid;
                        _UnpackMediaKeyV2(key, out profileid, out mediaid);
                        var rd = new ProfileRatingData(profileid, mediaid, value.Data);
                        op.VisitTinySooid(rd.MediaId);
                        op.VisitTinySooid(rd.MetadataId);
                        op.VisitTinySooid(rd.ContentId);
                        op.VisitTinySooid(rd.LibraryId);

                        ks_to?.Put(key, value);
                    }
                        break;
                    // Plays report each of their four ids to both the TinySooid and the
                    // metadata-object visitors.
                    case PLAY_RECORD_V3:
                    {
                        Guid brokerid;
                        long playid;
                        _UnpackPlayKeyV3(key, out brokerid, out playid);
                        var p = new Play(playid, value.Data, value.Length);
                        op.VisitTinySooid(p.MediaId);
                        op.VisitTinySooid(p.MetadataId);
                        op.VisitTinySooid(p.ContentId);
                        op.VisitTinySooid(p.LibraryId);
                        op.VisitMetadataObject(p.MediaId);
                        op.VisitMetadataObject(p.MetadataId);
                        op.VisitMetadataObject(p.ContentId);
                        op.VisitMetadataObject(p.LibraryId);

                        ks_to?.Put(key, value);
                    }
                        break;
                    // Recents report MetadataId, ContentId and LibraryId to both visitors; no
                    // MediaId is read from them.
                    case RECENT_RECORD_V1:
                    {
                        Guid profileid;
                        long recentid;
                        _UnpackRecentKeyV1(key, out profileid, out recentid);
                        var r = new Recent(profileid, recentid, value.Data, value.Length);
                        op.VisitTinySooid(r.MetadataId);
                        op.VisitTinySooid(r.ContentId);
                        op.VisitTinySooid(r.LibraryId);
                        op.VisitMetadataObject(r.MetadataId);
                        op.VisitMetadataObject(r.ContentId);
                        op.VisitMetadataObject(r.LibraryId);

                        ks_to?.Put(key, value);
                    }
                        break;
                    // These types hold no ids to report, so they are copied unchanged when ks_to
                    // is given.
                    case MIGRATION_VERSION:
                    case FOLDERFAVORITEBAN_RECORD_V1:
                    case PROFILE_TOTAL_PLAYTIME_RECORD_V1:
                        ks_to?.Put(key, value);
                        break;
                    default:
                        skipped++;
                        break;
                }

                // Runs for every entry, including skipped ones, after any copy into ks_to.
                value.Release();
                processed++;
            }

            // For example, 10 entries of which 2 have an unknown type byte log as processed 10
            // (skipped 2).
            VacuumOperation.Log.WriteInfo($"processed {processed} profile entries (skipped {skipped} entries)");
        }
    }
}
