/*
 * Stores and reads music library records in a key-value space where every key begins with a
 * one-byte record type from the constants below, followed by encoded ids or strings. The class
 * holds a retained Database handle, and its MusicStore and six TransactionCaches each pair the
 * local, cloud-metadata and overlay record types of one entity. The public constructor reads the
 * stored migration version and promoted-set digest, asks MigrationGate whether the database may be
 * opened, and keeps that version as the dispatch version that the Is* properties compare against.
 * MigrateIfNeeded climbs stored versions 0 through 8 step by step, rewriting the MIGRATION_VERSION
 * record after each step, and then hands off to _ClimbSqliteLadder. The class also keeps dismissed
 * recommendations, a streaming-waveform cache with track-id and ISRC indexes, and library settings
 * stored as JSON.
 */
using Zalsabex.Kv;
using Base;
using Eldelin;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Eldelin;
using MessagePack;
using Eldelin.Msg.Metadata;


using MessageBroker = Zalsabex.Broker.Api.Broker;
using Messaging;
using TimestampUtil = Eldelin.Broker.TimestampUtil;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Our major music database.
    /// </summary>
    public partial class MusicDatabase : IDisposable
    {
        /// <summary>
        /// Retained by the internal constructor. Released in Dispose, or in either constructor's
        /// catch when construction fails, so each instance holds exactly one retain.
        /// </summary>
        private readonly Database _db;
        /// <summary>
        /// Wraps the key space given to the internal constructor. Dispose disposes it, and its
        /// HasTypedTransactions decides whether CurrentMigrationVersion is TopMigrationVersion or
        /// MigrationVersionWithoutPromotion (8).
        /// </summary>
        private readonly MusicStore _store;

        /// <summary>
        /// The first version past the LevelDB ladder.
        /// </summary>
        internal const int FirstLadderVersion = MigrationVersionWithoutPromotion + 1;

        /// <summary>
        /// Ladder versions from 8 upward. FirstLadderVersion is 8 + 1 = 9, which matches
        /// VersionOf(step) = 9 + step for step 0, so step 1 yields 10 (rows) and step 10 yields 19
        /// (blob strip).
        /// </summary>
        public const int MigrationVersionWithoutPromotion = 8;
        public const int MigrationVersionWithPromotion = 9;
        public const int MigrationVersionWithRows = 10;
        public const int MigrationVersionWithIndexes = 11;
        public const int MigrationVersionWithScalars = 12;
        public const int MigrationVersionWithTags = 13;
        public const int MigrationVersionWithLocalMetadata = 14;
        public const int MigrationVersionWithLocalTrackLists = 15;
        public const int MigrationVersionWithWaveformLyrics = 16;
        public const int MigrationVersionWithMetadataTrack = 17;
        public const int MigrationVersionWithLocalizedTitle = 18;
        public const int MigrationVersionWithBlobStrip = 19;
        /// <summary>
        /// Same value as MigrationVersionWithLocalizedTitle, the version just below
        /// MigrationVersionWithBlobStrip.
        /// </summary>
        public const int MigrationVersionBeforeBlobStrip = 18;
        /// <summary>
        /// Set only by the public constructor from the stored version. An instance built through
        /// the internal constructor alone keeps 0, so every version-gated property below reads
        /// false.
        /// </summary>
        private int _dispatchversion;

        /// <summary>
        /// Used both as the key byte of the version record and as the starting version when no such
        /// record exists (see MigrateIfNeeded).
        /// </summary>
        public const byte MIGRATION_VERSION = 0;

        /// <summary>
        /// Record-type prefix bytes, written as the first byte of each key. Cloud metadata uses 1
        /// to 6, local records 20 to 27 and overlays 40 to 46.
        /// </summary>
        public const byte METADATA_TRACK = 1;
        public const byte METADATA_ALBUM = 2;
        public const byte METADATA_PERFORMER = 3;
        public const byte METADATA_WORK = 4;
        public const byte METADATA_PERFORMANCE = 5;
        public const byte METADATA_LYRICS = 6;

        /// <summary>
        /// The local, metadata and overlay byte of one entity are passed together to that entity's
        /// TransactionCache in the internal constructor.
        /// </summary>
        public const byte LOCAL_TRACK = 20;
        public const byte LOCAL_ALBUM = 21;
        public const byte LOCAL_PERFORMER = 22;
        public const byte LOCAL_WORK = 23;
        public const byte LOCAL_PERFORMANCE = 24;
        public const byte LOCAL_TRACK_TAGS = 25;
        public const byte LOCAL_LYRICS = 26;
        public const byte LOCAL_AUXFILE = 27;
        /// <summary>
        /// Overlay records carry a Tags list, which the 1-&gt;2 step reads for tracks, albums,
        /// works and performers.
        /// </summary>
        public const byte OVERLAY_TRACK = 40;
        public const byte OVERLAY_ALBUM = 41;
        public const byte OVERLAY_PERFORMER = 42;
        public const byte OVERLAY_WORK = 43;
        public const byte OVERLAY_PERFORMANCE = 44;
        public const byte OVERLAY_LYRICS = 45;
        public const byte OVERLAY_GENRE = 46;

        /// <summary>
        /// Holds Tag records. Before version 5 this prefix could also hold MusicDb.Collection
        /// values, which the 4-&gt;5 step rewrites as Tags.
        /// </summary>
        public const byte TAG = 51;

        /// <summary>
        /// Stored as a UTF-8 string and passed to MigrationGate.Decide by the public constructor.
        /// </summary>
        public const byte PROMOTED_SET_DIGEST = 91;

        /// <summary>
        /// A single record whose value is the UTF-8 JSON written by SaveSettings.
        /// </summary>
        public const byte LIBRARY_SETTINGS = 90;

        /// <summary>
        /// Keys are this byte, then a Guid fileset id, then a Sooid file key, as the 0-&gt;1 step
        /// parses them starting at offset 1.
        /// </summary>
        public const byte FILEKEY_DATA = 101;
        public const byte SIGNATURE_FILEKEY = 102;
        public const byte INVALIDATION_LINK = 103;
        public const byte WORK_BY_MERGEKEY = 108;
        public const byte ALBUM_TRACK = 111;
        public const byte PERFORMER_MAPPING = 112;
        public const byte WORK_MAPPING = 113;

        public const byte LOAD_TRACK = 201;
        public const byte LOAD_ALBUM = 202;
        public const byte LOAD_PERFORMER = 203;
        public const byte LOAD_WORK = 204;
        public const byte LOAD_PERFORMANCE = 205;
        public const byte LOAD_LYRICS = 206;
        public const byte LOAD_AUXFILE = 207;

        /// <summary>
        /// Recommendations, by type and object id, that should not be recommended again until
        /// the given timestamp.
        /// </summary>
        public const byte DISMISSED_RECOMMENDATION = 208;

        /// <summary>
        /// Chunked, transient per-backend waveform cache for remote streaming tracks. Unlike local analyzed
        /// edition waveforms, these are lookup/cache records and must not depend on fileset/analysis state.
        /// </summary>
        public const byte STREAMING_WAVEFORM = 209;
        /// <summary>
        /// Secondary indexes for STREAMING_WAVEFORM. Keys are the prefix, then the track id or
        /// normalized ISRC, then the service track id, and every value is empty, so the key alone
        /// carries the mapping.
        /// </summary>
        public const byte STREAMING_WAVEFORM_BY_ROONTRACK = 210;
        public const byte STREAMING_WAVEFORM_BY_ISRC = 211;

        /// <summary>
        /// These values sit in gaps of the 101-113 range and remain distinct from every other
        /// prefix byte.
        /// </summary>
        public const byte PERFORMER_BY_MERGEKEY = 105;
        public const byte CLUMPING_INVALIDATION_PRIMARY = 109;
        public const byte CLUMPING_INVALIDATION_SECONDARY = 110;
        public const byte TRACK_TO_ALBUM_EDITION = 104;

        /// <summary>
        /// Each cache is built in the internal constructor with this database and the entity's
        /// local, metadata and overlay record types.
        /// </summary>
        TransactionCache<MusicDb.LocalTrack, Eldelin.Msg.Metadata.Track, MusicDb.TrackOverlay> _trackcache;
        TransactionCache<MusicDb.LocalAlbum, Eldelin.Msg.Metadata.Album, MusicDb.AlbumOverlay> _albumcache;
        TransactionCache<MusicDb.LocalPerformer, Eldelin.Msg.Metadata.Performer, MusicDb.PerformerOverlay> _performercache;
        TransactionCache<MusicDb.LocalWork, Eldelin.Msg.Metadata.Work, MusicDb.WorkOverlay> _workcache;
        TransactionCache<MusicDb.LocalPerformance, Eldelin.Msg.Metadata.Performance, MusicDb.PerformanceOverlay> _performancecache;
        TransactionCache<MusicDb.LocalLyrics, Eldelin.Msg.Metadata.Lyrics, MusicDb.LyricsOverlay> _lyricscache;

        /// <summary>
        /// Read-only database constructor.
        /// </summary>
        public MusicDatabase(Database db) : this(db, db.GetKeySpace(3))
        {
            // The chained constructor has already retained _db. Any failure in this body must
            // release it before rethrowing, or the retain would leak because the caller never
            // receives an instance to dispose.
            try {
                int
                    dbversion = 0;

                // When no version record exists, dbversion stays 0, which is the version of an
                // empty store.
                byte[] dbversion_bytes;
                if (_TryGetValue(KEY(MIGRATION_VERSION), out dbversion_bytes)) {
                    int offset = 0;
                    dbversion = BinaryHelper.ReadInteger(dbversion_bytes, ref offset);
                }

                byte[] promoted_set_digest_bytes;
                // When the digest record is missing, the gate receives an empty digest.
                var promoted_set_digest = _TryGetValue(KEY(PROMOTED_SET_DIGEST), out promoted_set_digest_bytes) ? Encoding.UTF8.GetString(promoted_set_digest_bytes) : "";

                // The gate weighs the stored version and digest against what this build produces.
                // On failure it throws with the gate's reason, and the catch below releases the
                // handle.
                var compat = MigrationGate.Decide(null, dbversion, promoted_set_digest, CurrentMigrationVersion);
                if (compat.IsFailure) {
                    throw new MusicDatabaseIncompatibleException(MigrationGate.ReasonOf(compat), "[music/db] " + compat.ErrorText);
                }

                // Dispatch follows the on-disk version, not CurrentMigrationVersion, so reads made
                // before MigrateIfNeeded finishes match the stored layout. For example, a stored
                // 10 makes IsPromoted and IsRowsRead true and IsIndexed false.
                _dispatchversion = dbversion;

                // This command-line switch makes even a compatible database be refused. The value
                // "cannotopen" picks the CannotOpen reason, and any other value picks
                // NewerBuild.
                var forceincompat = Zalsabex.CommandLine.Get("forceincompatibledb");
                // The check runs only after the gate has passed. Its exception also goes through
                // the catch below, so the retain is released.
                if (forceincompat != null) {
                    throw new MusicDatabaseIncompatibleException(
                        string.Equals(forceincompat, "cannotopen", StringComparison.OrdinalIgnoreCase)
                            ? DatabaseRefusal.CannotOpen : DatabaseRefusal.NewerBuild,
                        "[music/db] -forceincompatibledb=" + forceincompat);
                }
            } catch {
                // `throw;` rethrows the original exception with its stack intact after the handle
                // is released.
                _db.Release();
                throw;
            }
        }

        /// <summary>
        /// Takes its own retain on db and builds the store over the given key space. The version is
        /// not read here, so _dispatchversion is 0 unless the public constructor sets it.
        /// </summary>
        internal MusicDatabase(Database db, IKeySpace ks)
        {
            _db = db.Retain();

            try {
                _store = new MusicStore(ks);

                _trackcache = new TransactionCache<MusicDb.LocalTrack, Eldelin.Msg.Metadata.Track, MusicDb.TrackOverlay>(
                    this, LOCAL_TRACK, METADATA_TRACK, OVERLAY_TRACK);
                _albumcache = new TransactionCache<MusicDb.LocalAlbum, Eldelin.Msg.Metadata.Album, MusicDb.AlbumOverlay>(
                    this, LOCAL_ALBUM, METADATA_ALBUM, OVERLAY_ALBUM);
                _performercache = new TransactionCache<MusicDb.LocalPerformer, Eldelin.Msg.Metadata.Performer, MusicDb.PerformerOverlay>(
                    this, LOCAL_PERFORMER, METADATA_PERFORMER, OVERLAY_PERFORMER);
                _workcache = new TransactionCache<MusicDb.LocalWork, Eldelin.Msg.Metadata.Work, MusicDb.WorkOverlay>(
                    this, LOCAL_WORK, METADATA_WORK, OVERLAY_WORK);
                _performancecache = new TransactionCache<MusicDb.LocalPerformance, Eldelin.Msg.Metadata.Performance, MusicDb.PerformanceOverlay>(
                    this, LOCAL_PERFORMANCE, METADATA_PERFORMANCE, OVERLAY_PERFORMANCE);
                _lyricscache = new TransactionCache<MusicDb.LocalLyrics, Eldelin.Msg.Metadata.Lyrics, MusicDb.LyricsOverlay>(
                    this, LOCAL_LYRICS, METADATA_LYRICS, OVERLAY_LYRICS);
            } catch {
                // A throw from MusicStore or from any cache constructor releases the retain taken
                // above before the error propagates.
                _db.Release();
                throw;
            }
        }


        #region Metadata Transaction Writers

        /// <summary>
        /// Marks the given recommendation as dismissed until the given expiration timestamp.
        /// </summary>
        public void DismissRecommendation(string rectype, long objectid, DateTime expiration)
        {
            // Writes the expiration as the whole value, so a second dismissal of the same type and
            // id replaces the earlier expiration.
            using (var _stream = new ByteBufferStream()) {
                BinaryHelper.WriteDateTime(expiration, _stream);
                _Put(KEY(DISMISSED_RECOMMENDATION, rectype, objectid), _stream.Buffer);
            }
        }

        /// <summary>
        /// The pair counts as dismissed only while its stored expiration is strictly later than
        /// DateTime.UtcNow. An expired record stays in the store and simply reads as not dismissed.
        /// </summary>
        public bool IsRecommendationDismissed(string rectype, long objectid)
        {
            ByteBuffer buffer;
            if (_TryGetValue(KEY(DISMISSED_RECOMMENDATION, rectype, objectid), out buffer)) {
                int offset = 0;
                var expiration = BinaryHelper.ReadDateTime(buffer.Data, ref offset);
                // The buffer from _TryGetValue is released once the timestamp has been read from
                // it.
                buffer.Release();

                return expiration > DateTime.UtcNow;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Walks every committed DISMISSED_RECOMMENDATION key lazily and yields the type and id
        /// parsed from the key. Expiration is not checked, so expired entries are still returned.
        /// When rectype_filter is set, only exactly equal (case-sensitive) types pass.
        /// </summary>
        public IEnumerable<(string rectype, long objectid)> LoadDismissedRecommendations(string rectype_filter = null)
        {
            foreach (var record in _LoadPrefixedByCommitted(KEY(DISMISSED_RECOMMENDATION))) {
                var rectype = BinaryHelper.ReadNetString(record.Key, KEY(DISMISSED_RECOMMENDATION).Length);
                if (rectype_filter != null && rectype != rectype_filter) {
                    continue;
                }

                // The object id follows the encoded type string. Its offset is the prefix length
                // plus the string's encoded byte count, the same layout ReadNetString consumed.
                int offset = KEY(DISMISSED_RECOMMENDATION).Length + BinaryHelper.GetNetStringByteCount(rectype);
                var objectid = BinaryHelper.ReadLong(record.Key, ref offset);
                
                yield return (rectype, objectid);
            }
        }

        /// <summary>
        /// Tries three lookups in order and returns the first hit: the primary record keyed by
        /// service track id, then the track-id index, then the ISRC index. A later lookup runs only
        /// when the earlier ones miss.
        /// </summary>
        public bool TryGetStreamingWaveform(Sooid servicetrackid, Sooid? roontrackid, string isrc, out MusicDb.StreamingWaveform rec)
        {
            if (_TryGetValue<MusicDb.StreamingWaveform>(servicetrackid, KEY(STREAMING_WAVEFORM, servicetrackid), out rec)) {
                return true;
            }

            if (roontrackid.HasValue && _TryGetStreamingWaveformByIndex(KEY(STREAMING_WAVEFORM_BY_ROONTRACK, roontrackid.Value), out rec)) {
                return true;
            }

            // The ISRC is normalized the same way PutStreamingWaveform normalized it, so "
            // usabc1234567 " finds an entry written as "USABC1234567". A blank ISRC skips this
            // lookup.
            var isrc_key = _StreamingWaveformIsrcKey(isrc);
            if (isrc_key != null && _TryGetStreamingWaveformByIndex(KEY(STREAMING_WAVEFORM_BY_ISRC, isrc_key), out rec)) {
                return true;
            }

            // On a total miss the out value is set to null before returning false.
            rec = null;
            return false;
        }

        /// <summary>
        /// Before writing, removes the index entries of any record already stored under this
        /// service track id. Without that, a changed track id or ISRC would leave an old index key
        /// pointing at this record. It then writes the primary record and one empty-valued index
        /// key for each id that is present.
        /// </summary>
        public void PutStreamingWaveform(MusicDb.StreamingWaveform rec)
        {
            MusicDb.StreamingWaveform existing;
            if (_TryGetValue<MusicDb.StreamingWaveform>(rec.ServiceTrackId, KEY(STREAMING_WAVEFORM, rec.ServiceTrackId), out existing)) {
                if (existing.ZalsabexTrackId.HasValue) {
                    _Delete(KEY(STREAMING_WAVEFORM_BY_ROONTRACK, existing.ZalsabexTrackId.Value, existing.ServiceTrackId));
                }

                var existing_isrc_key = _StreamingWaveformIsrcKey(existing.Isrc);
                if (existing_isrc_key != null) {
                    _Delete(KEY(STREAMING_WAVEFORM_BY_ISRC, existing_isrc_key, existing.ServiceTrackId));
                }
            }

            _Put(KEY(STREAMING_WAVEFORM, rec.ServiceTrackId), rec);

            if (rec.ZalsabexTrackId.HasValue) {
                _Put(KEY(STREAMING_WAVEFORM_BY_ROONTRACK, rec.ZalsabexTrackId.Value, rec.ServiceTrackId), ByteBuffer.Empty);
            }

            var isrc_key = _StreamingWaveformIsrcKey(rec.Isrc);
            if (isrc_key != null) {
                _Put(KEY(STREAMING_WAVEFORM_BY_ISRC, isrc_key, rec.ServiceTrackId), ByteBuffer.Empty);
            }
        }

        /// <summary>
        /// Every key under the prefix ends with a service track id. The first one whose primary
        /// STREAMING_WAVEFORM record still exists is returned, and index keys without a primary
        /// record are passed over. When several service tracks share the prefix, the result is
        /// whichever the enumeration yields first.
        /// </summary>
        private bool _TryGetStreamingWaveformByIndex(byte[] prefix, out MusicDb.StreamingWaveform rec)
        {
            rec = null;

            foreach (var record in _LoadPrefixedByUnordered(prefix)) {
                var offset = prefix.Length;
                var servicetrackid = BinaryHelper.ReadSooid(record.Key, ref offset);
                if (_TryGetValue<MusicDb.StreamingWaveform>(servicetrackid, KEY(STREAMING_WAVEFORM, servicetrackid), out rec)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only input, so no ISRC index key is written
        /// or looked up. Otherwise it trims and upper-cases with the invariant culture, for example
        /// " ab12 " becomes "AB12".
        /// </summary>
        private static string _StreamingWaveformIsrcKey(string isrc)
        {
            return string.IsNullOrWhiteSpace(isrc) ? null : isrc.Trim().ToUpperInvariant();
        }

        #endregion
        #region Library Settings

        /// <summary>
        /// Decodes the stored UTF-8 JSON and casts it to JDictionary. A decode error or a top-level
        /// value that is not a JDictionary is logged and yields false with null. The finally block
        /// releases the buffer on both paths.
        /// </summary>
        public bool TryLoadSettings(out JDictionary settings)
        {
            ByteBuffer buffer;
            if (_TryGetValue(KEY(MusicDatabase.LIBRARY_SETTINGS), out buffer)) {
                try {
                    settings = (JDictionary)JSON.JsonDecode(Encoding.UTF8.GetString(buffer));
                    return true;
                } catch (Exception ex) {
                    Log.WriteException("deserializing library settings", ex);
                } finally {
                    buffer.Release();
                }
            }

            settings = null;
            return false;
        }

        internal LibrarySettings _settings { get; set; }

        internal ImageCollection _images { get; set; }


        /// <summary>
        /// Replaces the whole settings record with the JSON encoding of the given dictionary.
        /// </summary>
        public void SaveSettings(JDictionary settings)
        {
            _Put(
                KEY(MusicDatabase.LIBRARY_SETTINGS),
                ByteBuffer.Get(Encoding.UTF8.GetBytes(JSON.JsonEncode(settings))));
        }

        /// <summary>
        /// Ensures Upgrading fires at most once per instance. It fires on the first record a
        /// migration step visits, so a climb that visits no records never raises it.
        /// </summary>
        private bool _did_notify_upgrading;

        private void _MaybeNotifyUpgrading()
        {
            if (!_did_notify_upgrading) {
                _did_notify_upgrading = true;
                OnUpgrading();
            }
        }

        #endregion

        /// <summary>
        /// Event type reported by MigrateIfNeeded when the ladder throws.
        /// </summary>
        internal const string MigrationFailedEventType = "core.library.migration_failed";

        /// <summary>
        /// Test-only hook, invoked with the step's `from` version at the start of each migration step.
        /// </summary>
        internal static Action<int> StepFault;

        /// <summary>
        /// The current in-flight step's `(from, to)` pair, or `null` while no step is running.
        /// </summary>
        (int From, int To)? _step;

        internal static bool BoxedMergedRead;

        private long _cumsize;

        private int _cumops;

        private double _cumms;

        private bool _promotedThisBoot;

        private int _stampedVersion;

        internal static Action<MigrationPoint, int> MigrationFault;

        internal static Func<byte, IMessage, IMessage> ReadBackFault;

        internal const string RowsMigrationEventType = "core.library.rows_migration_completed";

        internal const string TagsMigrationEventType = "core.library.tags_migration_completed";

        internal static Func<TrackTags, TrackTags> TagsReadBackFault;

        /// <summary>
        /// The version a ladder step produces: 9 plus the step.
        /// </summary>
        public static int VersionOf(LadderStep step) { return 9 + (int)step; }

        /// <summary>
        /// The version a fresh database is created at: the top version when the store has typed transactions,
        /// otherwise the last LevelDB version.
        /// </summary>
        public int CurrentMigrationVersion { get { return _store.HasTypedTransactions ? TopMigrationVersion : MigrationVersionWithoutPromotion; } }

        /// <summary>
        /// Thresholds on the dispatch version: at least 9 for promotion, 10 for rows and 11 for
        /// indexes.
        /// </summary>
        internal bool IsPromoted { get { return _dispatchversion >= MigrationVersionWithPromotion; } }

        internal bool IsRowsRead { get { return _dispatchversion >= MigrationVersionWithRows; } }

        internal bool IsIndexed { get { return _dispatchversion >= MigrationVersionWithIndexes; } }

        /// <summary>
        /// A record type's merged read belongs to dispatch once stamped as its step body completes; a
        /// record type without its own route-flip has none and is never merged-routed (null).
        /// </summary>
        internal bool IsMergedRead(byte recordtype)
        {
            // Example: LOCAL_TRACK maps to 16, so a dispatch version of 15 gives false and 16
            // gives true. A record type that maps to null is never merged.
            var at = MergedReadVersion(recordtype);
            return at.HasValue && _dispatchversion >= at.Value;
        }

        /// <summary>
        /// Which stamp a record type's merged read rides: the one its body lands in, or null for none.
        /// </summary>
        internal static int? MergedReadVersion(byte recordtype)
        {
            // Only LOCAL_TRACK (version 16) and METADATA_TRACK (version 18) have a merged-read
            // version.
            switch (recordtype) {
                case LOCAL_TRACK: return MigrationVersionWithWaveformLyrics;
                case METADATA_TRACK: return MigrationVersionWithLocalizedTitle;
                default: return null;
            }
        }

        /// <summary>
        /// Whether a cache's rows are cloud metadata when the merged surface passes them through.
        /// </summary>
        internal static bool IsCloudCache(byte recordtype) { return recordtype == METADATA_TRACK; }

        /// <summary>
        /// True from version 19 on. _ReadsFromItsRows uses it to hold back LOCAL_TRACK row reads.
        /// </summary>
        internal bool IsBlobStripped { get { return _dispatchversion >= MigrationVersionWithBlobStrip; } }

        /// <summary>
        /// Whether the stamp's dispatch reads this record type's rows. LOCAL_TRACK rows are read only once
        /// the blobs are stripped.
        /// </summary>
        bool _ReadsFromItsRows(byte recordtype)
        {
            // Both conditions must hold. For LOCAL_TRACK at dispatch 18 the result is false even
            // when CoversEveryField is true, and at 19 it follows CoversEveryField. Other record
            // types depend only on CoversEveryField.
            return PromotedAccessors.CoversEveryField(recordtype) && (recordtype != LOCAL_TRACK || IsBlobStripped);
        }

        #region Upgrade Steps

        /// <summary>
        /// The pair is recorded before the fault hook runs, so a throw from the hook is reported
        /// against this step's (from, to).
        /// </summary>
        void _BeginStep(int from, int to)
        {
            _step = (from, to);
            StepFault?.Invoke(from);
        }

        /// <summary>
        /// Climbs the stored migration version up to CurrentMigrationVersion. A step that throws is
        /// reported with its (from, to) pair and the error is passed on to the caller.
        /// </summary>
        public void MigrateIfNeeded(State state)
        {
            // With no stored version record the climb starts from 0.
            int migration_version = MIGRATION_VERSION;
            byte[] version_bytes;
            if (_TryGetValue(KEY(MIGRATION_VERSION), out version_bytes)) {
                int offset = 0;
                migration_version = BinaryHelper.ReadInteger(version_bytes, ref offset);
            }

            Debug.WriteInfo("[music/database] opened database. migration version = {0} current version = {1}", migration_version, CurrentMigrationVersion);
            try {
                _ClimbLadder(state, migration_version);
            } catch (Exception e) {
                // If no step had begun, both from and to fall back to the stored version.
                var properties = new Dictionary<string, Zalsabex.Analytics.PropertyValue> {
                    ["from_version"] = _step?.From ?? migration_version,
                    ["to_version"] = _step?.To ?? migration_version,
                    ["error"] = e.Message,
                };
                // The failure is reported and then rethrown unchanged, so the caller still sees
                // the original exception.
                ReportEvent(MigrationFailedEventType, properties);
                throw;
            } finally {
                // Cleared after both success and failure so a later call never reports a stale
                // pair.
                _step = null;
            }
        }

        /// <summary>
        /// The steps are sequential ifs, and each updates the local migration_version so the next
        /// one can match within the same call. A stored 0 with a current version above 7 runs
        /// 0-&gt;1, 1-&gt;2, 2-&gt;4, 4-&gt;5, 5-&gt;7 and 7-&gt;8. Versions 3 and 6 occur only as
        /// starting points. Each step also requires CurrentMigrationVersion to exceed its from
        /// version.
        /// </summary>
        void _ClimbLadder(State state, int migration_version)
        {
            // 0 -> 1: fix brokenfilekey to be normalized

            if (migration_version == MIGRATION_VERSION && CurrentMigrationVersion > MIGRATION_VERSION) {
                _BeginStep(MIGRATION_VERSION, 1);
                Debug.WriteInfo("[music/database] migrating {0}->{1}", MIGRATION_VERSION, 1);

                // Groups track ids by fileset plus normalized file key, so several broken keys
                // that normalize to the same key land in one group and are merged into a single
                // track.
                var migrations = new Dictionary<StorageBackendFileKey, List<long>>();

                foreach (var record in _LoadPrefixedByUnordered(KEY(FILEKEY_DATA)))
                {
                    _MaybeNotifyUpgrading();

                    // Offset 1 skips the one-byte FILEKEY_DATA prefix before the fileset Guid and
                    // file key are read.
                    int offset = 1;
                    var filesetid = BinaryHelper.ReadGuid(record.Key, ref offset);
                    var filekey = BinaryHelper.ReadSooid(record.Key, ref offset);

                    var filekeydata = new FileKeyData(record.Value, filesetid, filekey);

                    var newfilekey = LibraryUtils.NormalizeBrokenFileKey(filekey);

                    List<long> objects;

                    var key = new StorageBackendFileKey(filesetid, newfilekey);
                    if (!migrations.TryGetValue(key, out objects)) {
                        migrations[key] = objects = new List<long>();
                    }

                    // Non-track records still create a group but add no ids. Such a group leaves
                    // locals empty, so the later loops never touch the null master.
                    if (filekeydata.IsTrack) {
                        objects.Add(filekeydata.ObjectId);
                    }
                }

                int cnt = 0;
                foreach (var migration in migrations) {
                    var realfilekey = migration.Key.FileKey;

                    var tracks = (from x in migration.Value select TinySooid.Get(x)).ToList();

                    var locals = new List<MusicDb.LocalTrack>();
                    MusicDb.LocalTrack master = null;

                    // merge tracks.  Since the filekeys might have been clobbered by whatever broken filekey
                    // generation we had, we might need to overwrite the current track, albeit after leaving a
                    // clone of its metadata behind in its own tid
                    foreach (var tid in tracks) {
                        MusicDb.LocalTrack track;
                        // A clone is saved before the master is chosen. The master variable points
                        // at the loaded object, while the write-back below goes through the clone
                        // whose TrackId matches.
                        if (TryGetValue(tid, out track, true)) {
                            locals.Add((MusicDb.LocalTrack)track.Clone());

                            if (master == null) {
                                master = track;
                            } else {
                                // When both tracks share a deletion state (null counts as not
                                // deleted), the older create timestamp wins, and a tie keeps the
                                // track seen first. When they differ, a live track replaces a
                                // deleted master, but a deleted track never replaces a live one.
                                // Example: master deleted at 5 and track live at 9 gives the live
                                // track.
                                if ((master.IsDeleted ?? false) == (track.IsDeleted ?? false)) {
                                    // pick oldest as the master
                                    var tticks = GetCreateTimestamp(track);
                                    var mticks = GetCreateTimestamp(master);

                                    if (tticks < mticks) {
                                        master = track;
                                    }
                                } else if (master.IsDeleted == true) {
                                    // if they are not equal, and the master is deleted, move master forward if track is not deleted
                                    if (track.IsDeleted != true) {
                                        master = track;
                                    }
                                }
                            }
                        }
                    }

                    // delete tracks that we're not going to persist
                    foreach (var local in locals) {
                        // Every track in the group other than the master is deleted. cnt counts
                        // these writes toward the flush threshold.
                        if (local.TrackId != master.TrackId) {
                            DeleteTrack(local.TrackId);
                            cnt++;
                        }
                    }

                    // shove filekey into master simply by overwriting the filekey
                    foreach (var local in locals) {
                        // Only the master's clone receives the normalized file key. Backslashes in
                        // its ClumpingPath become forward slashes, so `a\b` is stored as `a/b`.
                        if (local.TrackId == master.TrackId) {
                            local.FileKey = realfilekey;
                            if (local.ClumpingPath != null) {
                                local.ClumpingPath = local.ClumpingPath.Replace('\\', '/');
                            }

                            PutTrack(local);
                            cnt++;
                        }
                    }

                    // keep things from getting too big.
                    if (cnt > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }


                //reset version
                using (var stream = new MemoryStream()) {
                    Debug.WriteInfo("[music/database] done migrating {0}->{1}", MIGRATION_VERSION, 1);
                    BinaryHelper.WriteInteger(1, stream);
                    _Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(stream.ToArray()));
                    migration_version = 1;
                }
                Flush();
            }

            // 1 -> 2: migrate old Collections to Tags
            if (migration_version == 1 && CurrentMigrationVersion > 1) {
                _BeginStep(1, 2);
                int cur = 0;

                // Keyed by the trimmed name with the default case-sensitive comparer, so "Rock"
                // and " Rock" merge into one tag while "rock" becomes a separate tag.
                var tags = new Dictionary<string, MusicDb.Tag>();
                // One timestamp is shared by every migrated tag and tag item.
                var ts = TimestampUtil.Get();

                // Creates a user tag with a new Guid-based id the first time a trimmed name is
                // seen, then appends the item to it. A name repeated in one overlay appends the
                // same item again.
                Func<string /*tag_name*/, MusicDb.TagItemType, Sooid /*itemid*/, MusicDb.Tag> _merge =
                    (tag_name, type, sooid) => {
                        tag_name = tag_name.Trim();
                        MusicDb.Tag tag;
                        if (!tags.TryGetValue(tag_name, out tag)) {
                            tag = new MusicDb.Tag {
                                TagId = new Sooid(53, Guid.NewGuid()),
                                BrokerId = ((MessageBroker)Zalsabex.Broker.Modules.Core.Api).BrokerId,
                                Type = MusicDb.TagType.User,
                                CreateTimestamp = ts,
                                Timestamp = ts,

                                Name = tag_name,
                                WasMigrated = true,
                            };

                            tags[tag_name] = tag;
                        }

                        tag.Items.Add(new MusicDb.TagItem {
                            Type = type,
                            Timestamp = ts,
                            ItemId = sooid,
                            TinyItemId = TinySooid.Get(sooid),
                        });

                        return tag;
                    };

                // convert track tags
                Debug.WriteInfo("[music/database] migrating {0}->{1}: migrating track tags", 1, 2);
                // Counts track overlays only, for the completion log line.
                long cnt = 0;
                foreach (var track in _LoadPrefixedByCommitted(KEY(MusicDatabase.OVERLAY_TRACK))) {
                    cnt++;
                    _MaybeNotifyUpgrading();

                    var overlay = DecodeBinaryMessage<MusicDb.TrackOverlay>(track.Value);
                    foreach (var tag_name in overlay.Tags) {
                        _merge(tag_name, MusicDb.TagItemType.Track, overlay.TrackId);
                    }
                }

                // convert album tags
                Debug.WriteInfo("[music/database] migrating {0}->{1}: migrating album tags", 1, 2);
                foreach (var album in _LoadPrefixedByCommitted(KEY(MusicDatabase.OVERLAY_ALBUM))) {
                    _MaybeNotifyUpgrading();

                    var overlay = DecodeBinaryMessage<MusicDb.AlbumOverlay>(album.Value);
                    foreach (var tag_name in overlay.Tags) {
                        _merge(tag_name, MusicDb.TagItemType.Album, overlay.AlbumId);
                    }
                }

                // convert work tags
                Debug.WriteInfo("[music/database] migrating {0}->{1}: migrating work tags", 1, 2);
                foreach (var work in _LoadPrefixedByCommitted(KEY(MusicDatabase.OVERLAY_WORK))) {
                    _MaybeNotifyUpgrading();

                    var overlay = DecodeBinaryMessage<MusicDb.WorkOverlay>(work.Value);
                    foreach (var tag_name in overlay.Tags) {
                        _merge(tag_name, MusicDb.TagItemType.Work, overlay.WorkId);
                    }
                }

                // convert performer tags
                Debug.WriteInfo("[music/database] migrating {0}->{1}: migrating performer tags", 1, 2);
                foreach (var performer in _LoadPrefixedByCommitted(KEY(MusicDatabase.OVERLAY_PERFORMER))) {
                    _MaybeNotifyUpgrading();

                    var overlay = DecodeBinaryMessage<MusicDb.PerformerOverlay>(performer.Value);
                    foreach (var tag_name in overlay.Tags) {
                        _merge(tag_name, MusicDb.TagItemType.Performer, overlay.PerformerId);
                    }
                }

                // persist our tags
                foreach (var tag in tags.Values) {
                    Debug.WriteInfo("[music/database] Migrated Tag {0} => Tag {1}", tag.Name, tag.TagId);
                    PutTag(tag);

                    // cur is post-incremented, so a flush happens once the 2001st tag write has
                    // been counted, and the count then restarts.
                    if (cur++ > 2000) {
                        cur = 0;
                        Flush();
                    }
                }


                //reset version
                using (var stream = new MemoryStream()) {
                    Debug.WriteInfo("[music/database] done migrating {0}->{1} (scanned {2} overlay tracks)", 1, 2, cnt);
                    BinaryHelper.WriteInteger(2, stream);
                    _Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(stream.ToArray()));

                    migration_version = 2;
                }

                //enumerate the distinct storage backends and notify the storage locations of them.
                HashSet<Guid> backends = new HashSet<Guid>();
                foreach (var pair in LoadAllFileKeyRecords()) backends.Add(pair.StorageBackendId);

                if (backends.Count > 0) {
                    state.Locations.NotifyStorageLocationsPre1_3(backends);
                }
                Flush();
            }


            // 2 || 3 -> 4: Normalize all works.
            if ((migration_version == 2 || migration_version == 3) && CurrentMigrationVersion > 3) {
                // The from value is the actual stored version, 2 or 3, and both lead to 4. The log
                // line always prints 3->4.
                _BeginStep(migration_version, 4);
                int cnt = 0;

                Debug.WriteInfo("[music/database] migrating {0}->{1}: re-indexing works", 3, 4);

                // migrates all the local works
                foreach (var work in _LoadPrefixedByCommitted(KEY(MusicDatabase.LOCAL_WORK))) {
                    _MaybeNotifyUpgrading();

                    // Only the title of local metadata is normalized, but every local work is
                    // rewritten through PutWork whether or not a title changed.
                    var local = DecodeBinaryMessage(work.Value) as MusicDb.LocalWork;
                    if (local.LocalMetadata != null) {
                        local.LocalMetadata.Title = LibraryUtils.NormalizeWorkTitle(local.LocalMetadata.Title);
                    }

                    PutWork(local);

                    if (cnt++ > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }

                //reset version
                using (var stream = new MemoryStream()) {
                    Debug.WriteInfo("[music/database] done migrating {0}->{1}", 3, 4);
                    BinaryHelper.WriteInteger(4, stream);
                    _Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(stream.ToArray()));
                    migration_version = 4;
                }
                Flush();
            }


            // 4 -> 5 : migrating collections to tags, needed only by dev/alpha databases
            if (migration_version == 4 && CurrentMigrationVersion > 4) {
                _BeginStep(4, 5);
                int cnt = 0;
                Debug.WriteInfo("[music/database] migrating {0}->{1}: migrating collections->tags [dev/alpha only]", 4, 5);

                // merge old-style collections into tags
                foreach (var kv in _LoadPrefixedByCommitted(KEY(MusicDatabase.TAG))) {
                    _MaybeNotifyUpgrading();
                    var value = DecodeBinaryMessage(kv.Value);
                    // Only Collection values are converted. Each becomes a Tag that keeps
                    // CollectionId as TagId and copies the other shared fields, and any existing
                    // Tag values are left as they are.
                    if (value is MusicDb.Collection) {
                        var col = (MusicDb.Collection)value;
                        var tag = new MusicDb.Tag {
                            TagId = col.CollectionId,
                            BrokerId = col.BrokerId,
                            ProfileId = col.ProfileId,
                            Timestamp = col.Timestamp,
                            CreateTimestamp = col.CreateTimestamp,
                            IsDeleted = col.IsDeleted,
                            Name = col.Name,
                            ImageId = col.ImageId,
                            Description = col.Description,
                            WasMigrated = col.WasMigrated,
                            Items = col.Items,
                        };

                        PutTag(tag);

                        if (cnt++ > 2000) {
                            cnt = 0;
                            Flush();
                        }
                    }
                }

                // reset version
                using (var stream = new MemoryStream()) {
                    Debug.WriteInfo("[music/database] done migrating {0}->{1}", 4, 5);
                    BinaryHelper.WriteInteger(5, stream);
                    _Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(stream.ToArray()));

                    migration_version = 5;
                }
                Flush();
            }


            // 5/6 -> 7: revalidate all performers and rebuild the PERFORMER_MAPPING index
            if ((migration_version == 5 || migration_version == 6) && CurrentMigrationVersion > 6) {
                _BeginStep(migration_version, 7);
                int cnt = 0;
                Debug.WriteInfo("[music/database] migrating 5/6->7: re-indexing performers");

                // clear out any current indexing
                foreach (var kv in _LoadPrefixedByUnordered(KEY(PERFORMER_MAPPING))) {
                    _Delete(kv.Key);

                    if (cnt++ > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }

                // rekey our performers and rebuild the index
                foreach (var kv in _LoadPrefixedByCommitted(KEY(METADATA_PERFORMER))) {
                    _MaybeNotifyUpgrading();
                    var performer = DecodeBinaryMessage(kv.Value) as Eldelin.Msg.Metadata.Performer;
                    // Each record kind fills one of the three PutPerformer slots, with the other
                    // two set to null. The metadata, local and overlay performers are re-put in
                    // that order.
                    PutPerformer(null, performer, null, true);

                    if (cnt++ > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }

                foreach (var kv in _LoadPrefixedByCommitted(KEY(LOCAL_PERFORMER))) {
                    _MaybeNotifyUpgrading();
                    var performer = DecodeBinaryMessage(kv.Value) as MusicDb.LocalPerformer;
                    PutPerformer(performer, null, null, true);

                    if (cnt++ > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }

                foreach (var kv in _LoadPrefixedByCommitted(KEY(OVERLAY_PERFORMER))) {
                    _MaybeNotifyUpgrading();
                    var performer = DecodeBinaryMessage(kv.Value) as MusicDb.PerformerOverlay;
                    PutPerformer(null, null, performer, true);

                    if (cnt++ > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }

                // reset version
                using (var stream = new MemoryStream()) {
                    Debug.WriteInfo("[music/database] done migrating 5/6->7");
                    BinaryHelper.WriteInteger(7, stream);
                    _Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(stream.ToArray()));

                    migration_version = 7;
                }

                Flush();
            }

            // 7 -> 8: clear the analysis version on locals to force local 1x1 analysis.
            if (migration_version == 7 && CurrentMigrationVersion > 7) {
                _BeginStep(7, 8);
                int cnt = 0;
                long scanned = 0;
                long changed = 0;

                // A local track is rewritten only when it has an analysis version and either an
                // MQA sample rate or no waveform. Clearing the version forces a fresh analysis.
                // For example, a track with AnalysisVersion set and Waveform null is rewritten,
                // and one with a waveform and no MQA rate is left alone.
                foreach (var kv in _LoadPrefixedByCommitted(KEY(LOCAL_TRACK))) {
                    scanned++;
                    _MaybeNotifyUpgrading();
                    var local = DecodeBinaryMessage(kv.Value) as MusicDb.LocalTrack;

                    // Original audio loaded with older analysis builds could otherwise keep stale MQA/Peak
                    // metadata forever by reusing the analysis-version fast path.
                    if (local.AnalysisVersion != null && (local.MQASampleRate != null || local.Waveform == null)) {
                        local.AnalysisVersion = null;
                        PutTrack(local);
                        changed++;
                    }

                    if (cnt++ > 2000) {
                        cnt = 0;
                        Flush();
                    }
                }

                // reset version
                using (var stream = new MemoryStream()) {
                    Debug.WriteInfo("[music/database] done migrating {0}->{1} (scanned {2} local tracks, rewrote {3})", 7, 8, scanned, changed);
                    BinaryHelper.WriteInteger(8, stream);
                    _Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(stream.ToArray()));

                    // Unlike the earlier steps, this one ends without its own Flush, so the
                    // version write is still pending when _ClimbSqliteLadder starts.
                    migration_version = 8;
                }
            }

            // Called every time with the version reached so far, whether or not any step above
            // ran.
            _ClimbSqliteLadder(migration_version);
        }

        /// <summary>
        /// Prefers InternalCreateTimestamp when it is set, and otherwise falls back to the ticks of
        /// ImportDate converted to UTC. The 0-&gt;1 step uses it to pick the oldest track as
        /// master.
        /// </summary>
        long GetCreateTimestamp(MusicDb.LocalTrack local)
        {
            if (local.InternalCreateTimestamp != null) return local.InternalCreateTimestamp.Value;
            return local.ImportDate.ToUtcDateTime().Ticks;
        }


        #endregion


        public event Action<MusicDatabase> Upgrading;

        /// <summary>
        /// Raised only through _MaybeNotifyUpgrading, so subscribers see it at most once per
        /// instance.
        /// </summary>
        void OnUpgrading()
        {
            if (Upgrading != null) {
                Upgrading(this);
            }
        }

        /// <summary>
        /// Releases the retain the constructor took on the LevelDB and disposes the store.
        /// </summary>
        public void Dispose()
        {
            // Releases the retain taken by the internal constructor and then disposes the store.
            _db.Release();

            _store.Dispose();
        }


        /// <summary>
        /// Builds one shared one-element array for each byte value, so KEY(byte) returns a prefix
        /// without allocating.
        /// </summary>
        static byte[][] _InitSingleByteKeys()
        {
            var keys = new byte[256][];
            for (int ii = 0; ii < 256; ii++) {
                keys[ii] = new byte[] { (byte)ii };
            }
            return keys;
        }

        /// <summary>
        /// Returns a shared array. Changing it would change the key every later caller gets for
        /// that record type.
        /// </summary>
        public static byte[] KEY(byte first)
        {
            return _singleByteKeys[first];
        }

        /// <summary>
        /// Layout: the prefix byte, the UTF-8 byte count as four bytes in machine byte order via
        /// BitConverter, then the UTF-8 bytes. For example, KEY(TAG, "ab") is 7 bytes long: 51, the
        /// count 2 in four bytes, then 'a' and 'b'.
        /// </summary>
        public static byte[] KEY(byte first, string str)
        {
            var str_len = Encoding.UTF8.GetByteCount(str);
            var token = new byte[1 + 4 + str_len];

            token[0] = first;
            BitConverter.TryWriteBytes(token.AsSpan(1, 4), str_len);
            Encoding.UTF8.GetBytes(str, 0, str.Length, token, 5);

            return token;
        }
    }
}
