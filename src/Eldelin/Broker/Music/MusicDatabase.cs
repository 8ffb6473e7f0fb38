/*
 * Stores a music library in one key space of the given Database, where the first byte of every key
 * selects a record kind and the remaining bytes encode ids. Local, metadata and overlay records go
 * through one TransactionCache per entity kind, and other records go straight to a lazily opened
 * Transaction. Each Put method then rebuilds the combined lite records under the LOAD_ prefixes
 * and keeps the secondary indexes in step: file keys, signatures, invalidation links, album
 * tracks, mappings and merge keys. Apart from _PutUnsafe, nothing reaches the key space until
 * Flush, which empties the caches into the transaction and commits it. MigrateIfNeeded brings
 * older stored data up to CurrentMigrationVersion, and the static Vacuum copies entries between
 * key spaces while reporting the ids they reference.
 */
using System;
using System.Linq;
using Meltelio;
using LevelDb;
using System.Collections;
using System.Collections.Generic;
using Base;
using Messaging;
using PELRAVIA;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Holds a retained Database, the key space it works in, six TransactionCache instances and the
    /// current Transaction. Every read in the methods below goes through a cache or the TX
    /// property, so a read sees writes made earlier in the same batch even though they have not
    /// been flushed.
    /// </summary>
    public class MusicDatabase : IDisposable
    {
        /// <summary>
        /// Retained in the constructor and released in Dispose. PELRAVIADecodeWrap also sends its
        /// corruption reports here.
        /// </summary>
        private readonly Database _db;
        /// <summary>
        /// Key space 3 of the database. Every key this class builds lives here, and TX opens its
        /// transactions on it.
        /// </summary>
        private readonly KeySpace _ks;
        /// <summary>
        /// Created on first use by TX and set back to null by Flush after the commit, so each Flush
        /// ends one transaction and the next access starts another.
        /// </summary>
        private Transaction _tx;

        /// <summary>
        /// Exposes the raw key space. The migration steps iterate it directly rather than going
        /// through TX.
        /// </summary>
        public KeySpace KS { get { return _ks; } }

        /// <summary>
        /// Highest migration version this code understands. The constructor throws when the stored
        /// version is larger, and MigrateIfNeeded ends by writing exactly this value, so both must
        /// change together when a step is added.
        /// </summary>
        public const int CurrentMigrationVersion = 8;
        /// <summary>
        /// The constants below are the first bytes of keys, and each one marks off a single record
        /// kind, so KEY(prefix) on its own is a prefix that scans every record of that kind.
        /// MIGRATION_VERSION is the whole key of the one record holding the schema version as an
        /// integer.
        /// </summary>
        public const Byte MIGRATION_VERSION = 0;
        /// <summary>
        /// The METADATA_, LOCAL_ and OVERLAY_ prefixes come in parallel sets, one per entity kind.
        /// The constructor hands each triple to a TransactionCache, which stores records under
        /// KEY(prefix, sooid).
        /// </summary>
        public const Byte METADATA_TRACK = 1;
        public const Byte METADATA_ALBUM = 2;
        public const Byte METADATA_PERFORMER = 3;
        public const Byte METADATA_WORK = 4;
        public const Byte METADATA_PERFORMANCE = 5;
        public const Byte METADATA_LYRICS = 6;
        public const Byte LOCAL_TRACK = 20;
        public const Byte LOCAL_ALBUM = 21;
        public const Byte LOCAL_PERFORMER = 22;
        public const Byte LOCAL_WORK = 23;
        public const Byte LOCAL_PERFORMANCE = 24;
        /// <summary>
        /// Holds a serialized tag dictionary per track. PutTags writes it outside the caches, and
        /// Vacuum filters overlong values in it.
        /// </summary>
        public const Byte LOCAL_TRACK_TAGS = 25;
        public const Byte LOCAL_LYRICS = 26;
        public const Byte LOCAL_AUXFILE = 27;
        public const Byte OVERLAY_TRACK = 40;
        public const Byte OVERLAY_ALBUM = 41;
        public const Byte OVERLAY_PERFORMER = 42;
        public const Byte OVERLAY_WORK = 43;
        public const Byte OVERLAY_PERFORMANCE = 44;
        public const Byte OVERLAY_LYRICS = 45;
        /// <summary>
        /// Genre overlays are keyed by the lower-cased genre string rather than by a Sooid.
        /// </summary>
        public const Byte OVERLAY_GENRE = 46;
        /// <summary>
        /// Single-byte key whose value is the library settings as UTF-8 JSON.
        /// </summary>
        public const Byte LIBRARY_SETTINGS = 90;
        /// <summary>
        /// Keyed by the storage backend Guid, then the length-prefixed file key. The value is a
        /// serialized FileKeyData whose ObjectId names the track or aux file that uses the file.
        /// </summary>
        public const Byte FILEKEY_DATA = 101;
        /// <summary>
        /// Value-less index from a 20-byte signature hash to every backend and file key that
        /// carries it. Readers skip entries whose FILEKEY_DATA record no longer exists.
        /// </summary>
        public const Byte SIGNATURE_FILEKEY = 102;
        /// <summary>
        /// Value-less edge KEY(parent, child). When the parent record changes, GetInvalidationList
        /// returns the children whose combined data must be rebuilt.
        /// </summary>
        public const Byte INVALIDATION_LINK = 103;
        /// <summary>
        /// Value-less index from a length-prefixed merge key to the work Sooid, kept by PutWork
        /// from each work's first merge key.
        /// </summary>
        public const Byte WORK_BY_MERGEKEY = 108;
        /// <summary>
        /// Value-less index of the tiny album id followed by the tiny track id, maintained by
        /// PutTrack and DeleteTrack.
        /// </summary>
        public const Byte ALBUM_TRACK = 111;
        /// <summary>
        /// Value-less 18-byte keys of two tiny ids and a PerformerMappingType byte. Implicit text
        /// mappings run from the text id to the performer; explicit overlay mappings run from the
        /// performer to its target.
        /// </summary>
        public const Byte PERFORMER_MAPPING = 112;
        public const Byte WORK_MAPPING = 113;
        /// <summary>
        /// LOAD_ prefixes hold the rebuilt lite records, keyed by 8-byte tiny ids. They are
        /// produced from the local, metadata and overlay records by the Put methods and the lite
        /// readers.
        /// </summary>
        public const Byte LOAD_TRACK = 201;
        public const Byte LOAD_ALBUM = 202;
        public const Byte LOAD_PERFORMER = 203;
        public const Byte LOAD_WORK = 204;
        public const Byte LOAD_PERFORMANCE = 205;
        public const Byte LOAD_LYRICS = 206;
        public const Byte LOAD_AUXFILE = 207;
        /// <summary>
        /// Key is the recommendation type string plus the object id; the value is the expiry
        /// DateTime.
        /// </summary>
        public const Byte DISMISSED_RECOMMENDATION = 208;

        /// <summary>
        /// Tag records keyed by Sooid. Before the 4-&gt;5 migration this prefix could also hold
        /// Collection messages.
        /// </summary>
        public const Byte TAG = 51;

        /// <summary>
        /// Vacuum copies the entries under these four prefixes unchanged and visits no ids in them.
        /// _PrettyPrintKey can render them for trace output.
        /// </summary>
        public const Byte PERFORMER_BY_MERGEKEY = 105;
        public const Byte CLUMPING_INVALIDATION_PRIMARY = 109;
        public const Byte CLUMPING_INVALIDATION_SECONDARY = 110;
        public const Byte TRACK_TO_ALBUM_EDITION = 104;

        /// <summary>
        /// One cache per entity kind, each bound to its LOCAL_, METADATA_ and OVERLAY_ prefixes.
        /// Aux files, tags, genres and track tag records bypass these caches and use TX directly.
        /// </summary>
        private TransactionCache<MusicDb.LocalTrack, Track, MusicDb.TrackOverlay> _trackcache;
        private TransactionCache<MusicDb.LocalAlbum, Album, MusicDb.AlbumOverlay> _albumcache;
        private TransactionCache<MusicDb.LocalPerformer, Performer, MusicDb.PerformerOverlay> _performercache;
        private TransactionCache<MusicDb.LocalWork, Work, MusicDb.WorkOverlay> _workcache;
        private TransactionCache<MusicDb.LocalPerformance, Performance, MusicDb.PerformanceOverlay> _performancecache;
        private TransactionCache<MusicDb.LocalLyrics, Lyrics, MusicDb.LyricsOverlay> _lyricscache;

        /// <summary>
        /// Makes migration raise Upgrading at most once per instance. The lite-data readers call
        /// OnUpgrading directly and can raise it many times.
        /// </summary>
        private bool _did_notify_upgrading;
        /// <summary>
        /// Running totals across every Flush of this instance, printed in the dbperf trace line
        /// after each commit.
        /// </summary>
        private long _cumsize;
        private int _cumops;
        private double _cumms;

        /// <summary>
        /// Read once when the type is initialised. When the dbtrace switch is present, puts, gets
        /// and flushes write trace lines, some with a hex dump of the key.
        /// </summary>
        private static bool _trace = Zalsabex.CommandLine.Get( "dbtrace" ) != null;
        // a shorthand way to prevent unnecessary byte allocations on tiny keys
        private static readonly byte[][] _singleByteKeys = _InitSingleByteKeys();
        
        /// <summary>
        /// Retains the database before doing anything else, so Dispose always has a reference to
        /// release. The caches are built next because they need this instance to read and write.
        /// Finally the stored schema version is checked.
        /// </summary>
        public MusicDatabase( Database db )
        {
            _db = db.Retain();
            _ks = db.GetKeySpace( 3 );

            _trackcache = new TransactionCache<MusicDb.LocalTrack, Track, MusicDb.TrackOverlay>( this, LOCAL_TRACK, METADATA_TRACK, OVERLAY_TRACK );
            _albumcache = new TransactionCache<MusicDb.LocalAlbum, Album, MusicDb.AlbumOverlay>( this, LOCAL_ALBUM, METADATA_ALBUM, OVERLAY_ALBUM );
            _performercache = new TransactionCache<MusicDb.LocalPerformer, Performer, MusicDb.PerformerOverlay>( this, LOCAL_PERFORMER, METADATA_PERFORMER, OVERLAY_PERFORMER );
            _workcache = new TransactionCache<MusicDb.LocalWork, Work, MusicDb.WorkOverlay>( this, LOCAL_WORK, METADATA_WORK, OVERLAY_WORK );
            _performancecache = new TransactionCache<MusicDb.LocalPerformance, Performance, MusicDb.PerformanceOverlay>( this, LOCAL_PERFORMANCE, METADATA_PERFORMANCE, OVERLAY_PERFORMANCE );
            _lyricscache = new TransactionCache<MusicDb.LocalLyrics, Lyrics, MusicDb.LyricsOverlay>( this, LOCAL_LYRICS, METADATA_LYRICS, OVERLAY_LYRICS );

            // Reads the stored version through TX, which opens the first transaction. A missing
            // record counts as version 0.
            int migrate = 0;
            byte[] d;
            if( TX.TryGetValue( KEY( MIGRATION_VERSION ), out d ) )
            {
                int i = 0;
				migrate = BinaryHelper.ReadInteger( d, ref i );
            }

            // A database written by newer code is refused here, before any migration can touch it.
            // For example, a stored 9 against a current 8 throws.
            if( migrate > CurrentMigrationVersion )
            {
                throw new MusicDatabaseIncompatibleException();
            }

            // With the forceincompatibledb switch, every database throws the same exception
            // whatever its version.
            if( Zalsabex.CommandLine.Get( "forceincompatibledb" ) != null )
            {
                throw new MusicDatabaseIncompatibleException();
            }
        }

        /// <summary>
        /// Stores the expiry under KEY(DISMISSED_RECOMMENDATION, type, id), replacing any earlier
        /// dismissal of the same pair. The record reaches the key space at the next Flush.
        /// </summary>
        public void DismissRecommendation( String rectype, long objectid, DateTime expiration )
        {
			using (var temp = new ByteBufferStream())
			{
				BinaryHelper.WriteDateTime( expiration, temp );
				TX.Put( KEY( DISMISSED_RECOMMENDATION, rectype, objectid ), temp.Buffer );
			}
        }

		/// <summary>
		/// Returns true only while the stored expiry is later than now; an expired or absent record
		/// returns false. DateTime comparison ignores Kind, so a stored expiry is compared as if it
		/// were UTC.
		/// </summary>
		public bool IsRecommendationDismissed( String rectype, long objectid )
        {
            ByteBuffer bb;
            if( TX.TryGetValue( KEY( DISMISSED_RECOMMENDATION, rectype, objectid ), out bb ) )
            {
				int idx = 0;
				var expire = BinaryHelper.ReadDateTime( bb.Data, ref idx );
				bb.Release();

				return expire > DateTime.UtcNow;
            }
            return false;
        }

        /// <summary>
        /// Lazily yields every unexpired dismissal, optionally only those of one type. Expired
        /// records are collected during the scan and deleted after it. Because this is an iterator,
        /// those deletes run only when the caller enumerates to the end; stopping early leaves them
        /// for a later call.
        /// </summary>
        public IEnumerable<ValueTuple<string, long>> LoadDismissedRecommendations( string rectype_filter = null)
        {
            // as a bonus we use this as a time to clean up old dismissed records
            DateTime now = DateTime.UtcNow;
            List<byte[]> expireds = new List<byte[]>();
            foreach( var kv in TX.LoadPrefixedByUnordered( KEY( DISMISSED_RECOMMENDATION ) ) )
            {
                // Index 1 skips the prefix byte. The string and the long are then read in the
                // order KEY(byte, string, long) wrote them.
                int idx = 1;
                var rectype = BinaryHelper.ReadString( kv.Key, ref idx );
				var objid = BinaryHelper.ReadLong( kv.Key, ref idx );
				
				idx = 0;
				// The expiry check runs before the type filter, so expired records of every type
				// are collected, not only those matching rectype_filter.
				if( BinaryHelper.ReadDateTime( kv.Value.Data, ref idx ) < now )
				{
					expireds.Add( kv.Key );
					continue;
				}

                if( rectype_filter != null && rectype != rectype_filter )
                    continue;

				yield return new ValueTuple<string, long>( rectype, objid );
			}
			// do our best to remove expired dismiss records
            foreach( var key in expireds )
				TX.Delete(key);
		}

        /// <summary>
        /// Decodes the settings as UTF-8 JSON. Any exception, including valid JSON that is not an
        /// object and so fails the cast, is logged and gives false with settings set to null. The
        /// finally block releases the buffer on every path.
        /// </summary>
        public bool TryLoadSettings( out JDictionary settings )
        {
            ByteBuffer bb;
            if( TX.TryGetValue( KEY( LIBRARY_SETTINGS ), out bb ) )
            {
                try
                {
                    settings = (JDictionary) JSON.JsonDecode( System.Text.Encoding.UTF8.GetString( bb ) );
                    return true;
                }
                catch( Exception ex )
                {
                    Log.WriteException( "deserializing library settings", ex );
                }
                finally
                {
                    bb.Release();
                }
            }

            settings = null;
            return false;
        }

        /// <summary>
        /// These are handed to the TrackData, AlbumData and PerformerData constructors by the
        /// combined-data TryGetValue overloads. Nothing in this file assigns them.
        /// </summary>
        internal LibrarySettings _settings { get; set; }
        internal ImageCollection _images  { get; set; }

		/// <summary>
		/// Serializes the whole dictionary and replaces the previous settings record.
		/// TryLoadSettings reads the same UTF-8 JSON back.
		/// </summary>
		public void SaveSettings( JDictionary settings )
		{
			TX.Put( KEY( LIBRARY_SETTINGS ), ByteBuffer.Get( System.Text.Encoding.UTF8.GetBytes( JSON.JsonEncode( settings ) ) ) );
		}

        /// <summary>
        /// Raises Upgrading on the first call only. The migration loops call this once per record,
        /// so listeners hear it once however many records are rewritten.
        /// </summary>
        private void _MaybeNotifyUpgrading()
        {
            if( !_did_notify_upgrading )
            {
                _did_notify_upgrading = true;
                OnUpgrading();
            }
        }

        /// <summary>
        /// Runs its steps as a fixed chain: 0-&gt;1, 1-&gt;2, 2 or 3-&gt;4, 4-&gt;5, 5 or 6-&gt;7,
        /// 7-&gt;8. Each step is guarded by the current value of migrate and sets migrate to its
        /// target, so one call carries a database from any older version to 8. Each step flushes
        /// after roughly every 2000 operations to bound the transaction, then writes its new
        /// version. All steps but the last flush at the end.
        /// </summary>
        public void MigrateIfNeeded( State state )
        {
            int migrate = 0;
            byte[] d;
            // The version is read again rather than taken from the constructor, because the
            // constructor does not keep it on the instance.
            if( TX.TryGetValue( KEY( MIGRATION_VERSION ), out d ) )
            {
                int i = 0;
                migrate = BinaryHelper.ReadInteger( d, ref i );
            }

            Debug.WriteInfo( "[music/database] opened database. migration version = {0} current version = {1}", migrate, MusicDatabase.CurrentMigrationVersion );
            // Step 0->1 removes duplicate tracks that point at the same file once file keys are
            // normalized, then rewrites the surviving track with the normalized key.
            if( migrate == 0 )
            {
                Debug.WriteInfo( "[music/database] migrating 0->1" );
                // filekeys are normalized and deduplicated per storage backend
                var best_per_sig = new Dictionary<StorageBackendFileKey, List<long>>();
                // Groups every FILEKEY_DATA record by backend and normalized file key. Only
                // records that point at tracks add ids, so a group can end up with an empty list.
                foreach( var kv in TX.LoadPrefixedByUnordered( KEY( FILEKEY_DATA ) ) )
                {
                    _MaybeNotifyUpgrading();
                    int i = 1;
                    var sbid = BinaryHelper.ReadGuid( kv.Key, ref i );
                    var fk = BinaryHelper.ReadSooid(kv.Key, ref i);
                    var fkd = new FileKeyData( kv.Value, sbid, fk );
					var normalized = LibraryUtils.NormalizeBrokenFileKey(fk);
					List<long> all;
                    var key = new StorageBackendFileKey( sbid, normalized );
                    if( !best_per_sig.TryGetValue( key, out all ) )
                        best_per_sig[key] = all = new List<long>();
                    if( fkd.IsTrack )
                        all.Add( fkd.ObjectId );
                }

                // ops counts across all groups and is only checked after a whole group, so one
                // large group can take a transaction past 2000 operations before it is flushed.
                int ops = 0;
                foreach( var kv in best_per_sig )
                {
                    var filekey = kv.Key.FileKey;
                    // Turns each tiny id back into a Sooid for the cache lookups below.
                    var all = kv.Value.Select( x => TinySooid.Get(x) ).ToList();

                    var oldtracks = new List<MusicDb.LocalTrack>();

                    MusicDb.LocalTrack newtrack = null;
                    // Picks the survivor. The first track found starts as the pick. A track in the
                    // same deletion state replaces it only if its create timestamp is smaller, and
                    // a live track always replaces a deleted pick. For example, live tracks
                    // created at 100 and 50 keep the one at 50, while a deleted track created at
                    // 10 loses to a live one created at 90.
                    foreach( var a in all )
                    {
                        MusicDb.LocalTrack current;
                        if( TryGetValue( a, out current, true ) )
                        {
                            // The clone is what gets rewritten, while newtrack keeps the cached
                            // instance. The loops below compare only TrackId, so either copy
                            // identifies the survivor.
                            oldtracks.Add((MusicDb.LocalTrack) current.Clone());
                            if( newtrack == null )
                                newtrack = current;
                            else if( newtrack.IsDeleted.GetValueOrDefault() == current.IsDeleted.GetValueOrDefault() )
                            {
                                long ctsa = GetCreateTimestamp(current);
                                long ctsb = GetCreateTimestamp(newtrack);
                                if( ctsa < ctsb )
                                    newtrack = current;
                            }
                            else if( newtrack.IsDeleted == true && current.IsDeleted != true )
                                newtrack = current;
                        }
                    }

                    // Losing tracks are deleted before the survivor is rewritten, and DeleteTrack
                    // removes their file key and signature index entries too. If no track in the
                    // group could be loaded, oldtracks is empty and neither loop runs.
                    foreach( var a in oldtracks )
                    {
                        if( a.TrackId != newtrack.TrackId )
                        {
                            DeleteTrack( a.TrackId );
                            ops++;
                        }
                    }

                    foreach( var a in oldtracks )
                    {
                        if( a.TrackId == newtrack.TrackId )
                        {
							// The survivor takes the normalized file key and forward slashes in
							// its clumping path. PutTrack then finds the file key changed, drops
							// the old FILEKEY_DATA and signature entries and writes them under the
							// new key.
							a.FileKey = filekey;
							if( a.ClumpingPath != null )
								a.ClumpingPath = a.ClumpingPath.Replace('\\', '/' );

                            // will regenerate track with clumping path/importdate
                            PutTrack(a, null, null, false);
                            ops++;
                        }
                    }

                    // The running count is reset once it passes 2000, and Flush commits everything
                    // written so far.
                    if( ops > 2000 )
                    {
                        ops = 0;
                        Flush();
                    }
                }

                // The version record goes into the same transaction as the step's last changes and
                // is flushed with them, so the new version appears in the key space together with
                // that final batch.
                using( var ms = new System.IO.MemoryStream() )
                {
                    Debug.WriteInfo( "[music/database] done migrating 0->1" );
                    BinaryHelper.WriteInteger( 1, ms );
                    TX.Put( KEY( MIGRATION_VERSION ), ByteBuffer.Get( ms.ToArray() ) );
                    migrate = 1;
                }

                Flush();
            }

            // Step 1->2 turns the free-text tags on track, album, work and performer overlays into
            // Tag records: one Tag per trimmed name, holding one item per tagged object.
            if( migrate == 1 )
            {
                int ops = 0;

                // global tag replacement
                var tags =  new Dictionary<string, MusicDb.Tag>();

                // Every tag and item created by this step shares this one timestamp.
                long ts = TimestampUtil.Get();

                // Names are trimmed before lookup, so " rock" and "rock" land on one Tag, while
                // the default string comparer keeps "Rock" and "rock" apart. The first use of a
                // name creates the Tag with a new random Guid. Every call appends an item, so an
                // object that carries the same name twice gets two items.
                Func<String, MusicDb.TagItemType, Sooid, MusicDb.Tag> maketag = (tag_name, type, sooid) =>
                {
                    tag_name = tag_name.Trim();
                    MusicDb.Tag t;
                    if( !tags.TryGetValue(tag_name, out t) )
                    {
                        t = new MusicDb.Tag
                        {
                            TagId = new Sooid( 53, Guid.NewGuid() ),
                            BrokerId = ((Eldelin.Broker.Api.Broker)Eldelin.Broker.Modules.Core.Api).BrokerId,
                            Type = MusicDb.TagType.Plain,
                            CreateTimestamp = ts,
                            Timestamp = ts,
                            Name = tag_name,
                            WasMigrated = true
                        };
                        tags[ tag_name ] = t;
                    }

                    t.Items.Add(new MusicDb.TagItem { Type = type, Timestamp = ts, ItemId = sooid, TinyItemId = TinySooid.Get( sooid ) });
                    return t;
                };

                Debug.WriteInfo("[music/database] migrating 1->2: migrating track tags");
                // Overlays are read from the key space itself. Each tag string on an overlay
                // becomes an item of the matching item type.
                foreach( var kv in KS.LoadPrefixedBy( KEY( OVERLAY_TRACK ) ) )
                {
                    _MaybeNotifyUpgrading();
                    var ov = DecodeBinaryMessage<MusicDb.TrackOverlay>( kv.Value );
                    foreach( var tag in ov.Tags )
                        maketag( tag, MusicDb.TagItemType.Track, ov.TrackId );
                }

                Debug.WriteInfo("[music/database] migrating 1->2: migrating album tags");
                foreach( var kv in KS.LoadPrefixedBy( KEY( OVERLAY_ALBUM ) ) )
                {
                    _MaybeNotifyUpgrading();
                    var ov = DecodeBinaryMessage<MusicDb.AlbumOverlay>( kv.Value );
                    foreach( var tag in ov.Tags )
                        maketag( tag, MusicDb.TagItemType.Album, ov.AlbumId );
                }
                Debug.WriteInfo("[music/database] migrating 1->2: migrating work tags");
                foreach (var kv in KS.LoadPrefixedBy(KEY(OVERLAY_WORK)))
                {
                    _MaybeNotifyUpgrading();
                    var ov = DecodeBinaryMessage<MusicDb.WorkOverlay>(kv.Value);
                    foreach (var tag in ov.Tags)
                        maketag(tag, MusicDb.TagItemType.Work, ov.WorkId);
                }
                Debug.WriteInfo("[music/database] migrating 1->2: migrating performer tags");
                foreach (var kv in KS.LoadPrefixedBy(KEY(OVERLAY_PERFORMER)))
                {
                    _MaybeNotifyUpgrading();
                    var ov = DecodeBinaryMessage<MusicDb.PerformerOverlay>(kv.Value);
                    foreach (var tag in ov.Tags )
                        maketag(tag, MusicDb.TagItemType.Performer, ov.PerformerId);
                }

                // Each Tag is written through PutTag, which goes straight to TX, with a flush
                // after every 2000.
                foreach( var t in tags.Values )
                {
                    Debug.WriteInfo( "[music/database] Migrated Tag {0} => Tag {1}", t.Name, t.TagId );
                    PutTag( t );
                    if( ++ops > 2000 )
                    {
                        ops = 0;
                        Flush();
                    }
                }

                using( var ms = new System.IO.MemoryStream() )
                {
                    Debug.WriteInfo( "[music/database] done migrating 1->2" );
                    BinaryHelper.WriteInteger( 2, ms );
                    TX.Put( KEY( MIGRATION_VERSION ), ByteBuffer.Get(ms.ToArray()) );
                    migrate = 2;
                }

                // After the version write, every backend id seen in FILEKEY_DATA is collected and
                // passed to state.Locations once, and only when there is at least one.
                var sbids = new HashSet<Guid>();
                foreach( var a in LoadAllFileKeyRecords() )
                    sbids.Add( a.StorageBackendId );
                if( sbids.Count > 0 )
                    state.Locations.NotifyStorageLocationsPre1_3( sbids );

                Flush();
            }

            // Versions 2 and 3 are handled alike. Each LocalWork's title is normalized again and
            // the work is rewritten through PutWork, which also rebuilds its LOAD_WORK record and
            // its merge key index entry.
            if( migrate == 2 || migrate == 3 )
            {
                // re-index works with new normalization rules
                int ops = 0;

                Debug.WriteInfo("[music/database] migrating 3->4: re-indexing works");
                foreach (var kv in KS.LoadPrefixedBy(KEY(LOCAL_WORK)))
                {
                    _MaybeNotifyUpgrading();
                    var w = DecodeBinaryMessage(kv.Value) as MusicDb.LocalWork;
                    // Works without local metadata are rewritten unchanged, which still rebuilds
                    // their derived records.
                    if (w.LocalMetadata != null)
                    {
                        w.LocalMetadata.Title = LibraryUtils.NormalizeWorkTitle(w.LocalMetadata.Title);
                    }
                    PutWork(w);
                    if (++ops > 2000)
                    {
                        ops = 0;
                        Flush();
                    }
                }

                using (var ms = new System.IO.MemoryStream())
                {
                    Debug.WriteInfo("[music/database] done migrating 3->4");
                    BinaryHelper.WriteInteger(4, ms);
                    TX.Put(KEY( MIGRATION_VERSION ), ByteBuffer.Get(ms.ToArray()));
                    migrate = 4;
                }

                Flush();
            }

            // Step 4->5 converts each Collection message under the TAG prefix into a Tag with the
            // same id and fields. PutTag therefore writes under the same key and replaces the
            // Collection. Records that are already Tags are left alone.
            if( migrate == 4 )
            {
                // global tag replacement
                int ops = 0;

                Debug.WriteInfo("[music/database] migrating 4->5: migrating collections->tags [dev/alpha only]");
                foreach (var kv in KS.LoadPrefixedBy(KEY(TAG)))
                {
                    _MaybeNotifyUpgrading();
                    var msg = DecodeBinaryMessage(kv.Value);
                    if (msg is MusicDb.Collection)
                    {
						var c = (MusicDb.Collection) msg;
						var t = new MusicDb.Tag
						{
							TagId = c.CollectionId,
							BrokerId = c.BrokerId,
							ProfileId = c.ProfileId,
							Timestamp = c.Timestamp,
							CreateTimestamp = c.CreateTimestamp,
							IsDeleted = c.IsDeleted,
							Name = c.Name,
							ImageId = c.ImageId,
							Description = c.Description,
							WasMigrated = c.WasMigrated,
							Items = c.Items
						};
                        PutTag(t);
                        if (++ops > 2000)
                        {
                            ops = 0;
                            Flush();
                        }
                    }
                }

                using (var ms = new System.IO.MemoryStream())
                {
                    Debug.WriteInfo("[music/database] done migrating 4->5");
                    BinaryHelper.WriteInteger(5, ms);
                    TX.Put(KEY( MIGRATION_VERSION ), ByteBuffer.Get(ms.ToArray()));
                    migrate = 5;
                }

                Flush();
            }

            // Step 5/6->7 first deletes every performer mapping key. It then replays every
            // metadata, local and overlay performer through PutPerformer with force_mappings set,
            // which rebuilds the mapping index from scratch.
            if( migrate == 5 || migrate == 6 )
            {
                // multiply-mapped performers
                int ops = 0;

                Debug.WriteInfo("[music/database] migrating 5/6->7: re-indexing performers");

                // delete all mapping records
                foreach(var kv in TX.LoadPrefixedByUnordered( KEY( PERFORMER_MAPPING ) ) )
                {
                    // The deletions count toward the same ops counter as the rebuild loops below,
                    // so flushes fall every 2000 operations across the whole step.
                    TX.Delete(kv.Key);
                    if (++ops > 2000)
                    {
                        ops = 0;
                        Flush();
                    }
                }

                // build new mappings
                foreach( var kv in KS.LoadPrefixedBy( KEY( METADATA_PERFORMER ) ) )
                {
                    _MaybeNotifyUpgrading();
                    var p = DecodeBinaryMessage(kv.Value) as Performer;
                    // With force_mappings set, PutPerformer empties the old exact and inexact
                    // lists, so every current text mapping is written again and none is deleted.
                    PutPerformer( null, p, null, true );
                    if (++ops > 2000)
                    {
                        ops = 0;
                        Flush();
                    }
                }
                // build new mappings
                foreach( var kv in KS.LoadPrefixedBy( KEY( LOCAL_PERFORMER ) ) )
                {
                    _MaybeNotifyUpgrading();
                    var p = DecodeBinaryMessage(kv.Value) as MusicDb.LocalPerformer;
                    // A local performer only refreshes its own record and its LOAD_PERFORMER
                    // entry; it writes no mappings.
                    PutPerformer( p, null, null, true );
                    if (++ops > 2000)
                    {
                        ops = 0;
                        Flush();
                    }
                }

                // build new mappings
                foreach( var kv in KS.LoadPrefixedBy( KEY( OVERLAY_PERFORMER ) ) )
                {
                    _MaybeNotifyUpgrading();
                    var p = DecodeBinaryMessage(kv.Value) as MusicDb.PerformerOverlay;
                    // force_mappings makes the overlay's explicit mapping be written even though
                    // it matches the stored overlay.
                    PutPerformer( null, null, p, true );
                    if (++ops > 2000)
                    {
                        ops = 0;
                        Flush();
                    }
                }

                using (var ms = new System.IO.MemoryStream())
                {
                    Debug.WriteInfo("[music/database] done migrating 5/6->7");
                    BinaryHelper.WriteInteger(7, ms);
                    TX.Put(KEY( MIGRATION_VERSION ), ByteBuffer.Get(ms.ToArray()));
                    migrate = 7;
                }

                Flush();
            }
            // Step 7->8 clears AnalysisVersion on every local track that has an MQA sample rate or
            // lacks a waveform, and rewrites only those tracks. Tracks with no analysis version
            // are not touched.
            if( migrate == 7 )
            {
                int ops = 0;
                foreach (var kv in KS.LoadPrefixedBy(KEY( LOCAL_TRACK )))
                {
                    _MaybeNotifyUpgrading();
                    var lt = DecodeBinaryMessage(kv.Value) as MusicDb.LocalTrack;
					if (lt.AnalysisVersion != null && (lt.MQASampleRate != null || lt.Waveform == null))
					{
						lt.AnalysisVersion = null;
						PutTrack( lt );
					}

                    if (++ops > 2000)
                    {
                        ops = 0;
                        Flush();
                    }
                }

                using (var ms = new System.IO.MemoryStream())
                {
                    // No Flush follows this last version write; it stays in the open transaction
                    // until the caller's next Flush.
                    Debug.WriteInfo("[music/database] done migrating 7->8");
                    BinaryHelper.WriteInteger(8, ms);
                    TX.Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(ms.ToArray()));
                    migrate = 8;
                }
            }
        }
        /// <summary>
        /// Uses the stored internal create timestamp when there is one, and otherwise the import
        /// date converted to UTC ticks. It is called only to order tracks in the 0-&gt;1 step,
        /// where the smaller value counts as created earlier.
        /// </summary>
        private long GetCreateTimestamp(MusicDb.LocalTrack local)
        {
            if (local.InternalCreateTimestamp != null)
                return local.InternalCreateTimestamp.Value;
            return local.ImportDate.ToUtcDateTime().Ticks;
        }

        /// <summary>
        /// Raised before stored data is rebuilt: once per instance during migration, and once for
        /// every lite record found with an unreadable format version.
        /// </summary>
        public event Action<MusicDatabase> Upgrading;

        private void OnUpgrading()
        {
            if (Upgrading != null)
                Upgrading( this );
        }

        /// <summary>
        /// Nothing is flushed here. Entries still pending in the caches are never written, and the
        /// open transaction is disposed without a Commit call.
        /// </summary>
        public void Dispose()
        {
            _db.Release();
            if (_tx != null)
            {
                _tx.Dispose();
                _tx = null;
            }
        }

        /// <summary>
        /// Builds 256 one-byte arrays once, so KEY(byte) can return a shared array instead of
        /// allocating a new one.
        /// </summary>
        private static byte[][] _InitSingleByteKeys()
        {
            var ret = new byte[0x100][];
            for( int i = 0; i < 0x100; i++ )
                ret[i] = new[] { (byte)i };
            return ret;
        }

        /// <summary>
        /// Returns the shared array for that byte. Callers must not change it, because every later
        /// call with the same byte returns the same instance. It serves both as a whole key, for
        /// MIGRATION_VERSION and LIBRARY_SETTINGS, and as the prefix of a scan.
        /// </summary>
        public static byte[] KEY( byte first )
        {
            return _singleByteKeys[(int)first];
        }

        /// <summary>
        /// Layout is the prefix byte, a 4-byte UTF-8 length in platform byte order, then the UTF-8
        /// bytes; "rock" gives 1+4+4 = 9 bytes. Because the length comes first, a scan with this
        /// prefix for one string never matches a longer string that starts with it.
        /// </summary>
        public static byte[] KEY( byte first, string str )
        {
            int slen = System.Text.Encoding.UTF8.GetByteCount( str );
            var b = new byte[1 + 4 + slen];
            b[0] = first;
            BitConverter.TryWriteBytes( b.AsSpan( 1, 4 ), slen );
            System.Text.Encoding.UTF8.GetBytes( str, 0, str.Length, b, 1 + 4 );
            return b;
        }

        /// <summary>
        /// Same string layout, followed by a 4-byte Sooid length and the Sooid bytes. KEY(prefix,
        /// str) for the same string is therefore a prefix of this key, which GetWorkIdsByMergeKey
        /// uses to find every work with one merge key.
        /// </summary>
        public static byte[] KEY( byte first, string str, Sooid sooid )
        {
            int slen = System.Text.Encoding.UTF8.GetByteCount( str );
            int sooidlen = sooid.ArrayLength;
            var b = new byte[1 + 4 + slen + 4 + sooidlen];
            int idx = 0;
            b[ idx++ ] = first;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), slen );
            idx += 4;
            System.Text.Encoding.UTF8.GetBytes( str, 0, str.Length, b, idx );
            idx += slen;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), sooidlen );
            idx += 4;
            sooid.CopyTo( b, idx );
            return b;
        }

        /// <summary>
        /// String part as above, then the 8-byte id in platform byte order. For the type "album"
        /// the key is 1+4+5+8 = 18 bytes.
        /// </summary>
        public static byte[] KEY( byte first, string str, long id )
        {
            int slen = System.Text.Encoding.UTF8.GetByteCount( str );
            var b = new byte[1 + 4 + slen + 8];
            int idx = 0;
            b[idx++] = first;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), slen );
            idx += 4;
            System.Text.Encoding.UTF8.GetBytes( str, 0, str.Length, b, idx );
            idx += slen;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 8 ), id );
            return b;
        }

        /// <summary>
        /// The 20 hash bytes come right after the prefix, so the 21-byte KEY(prefix, hash) is a
        /// prefix of every entry for that signature. Readers start at index 21 to decode the Guid
        /// and the file key.
        /// </summary>
        public static byte[] KEY( byte first, SHA1Hash sig, Guid sbid, Sooid fk )
        {
            int len = fk.ArrayLength;
            // {sig}{storage backend id}{fk}
            var b = new byte[1 + 20 + 16 + 4 + len];
            int idx = 0;
            b[idx++] = first;
            sig.WriteTo( b, idx );
            idx += 20;
            sbid.TryWriteBytes( b.AsSpan( idx, 16 ) );
            idx += 16;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), len );
            idx += 4;
            fk.CopyTo( b, idx );
            return b;
        }

        /// <summary>
        /// 21-byte key used as the prefix of SIGNATURE_FILEKEY scans.
        /// </summary>
        public static byte[] KEY( byte first, SHA1Hash hash )
        {
            var ret = new byte[1+20];
            ret[0] = first;
            hash.WriteTo( ret, 1 );
            return ret;
        }

        /// <summary>
        /// 18 bytes: the prefix, both ids little-endian one byte at a time, then the mapping type.
        /// For id0 = 0x0102 the first id bytes are 0x02, 0x01 and six zeros. KEY(prefix, id0) is
        /// the first 9 bytes, so it scans every mapping whose first id is id0. Masking each shifted
        /// value with 0xFF means negative ids encode as their two's-complement bytes.
        /// </summary>
        public static byte[] KEY(byte first, long id0, long id1, PerformerMappingType t)
        {
            return new byte[]{first, 
                (byte)(id0 & 0xFF), 
                (byte)((id0 >>> 8) & 0xFF), 
                (byte)((id0 >>> 16) & 0xFF), 
                (byte)((id0 >>> 24) & 0xFF), 
                (byte)((id0 >>> 32) & 0xFF),
                (byte)((id0 >>> 40) & 0xFF),
                (byte)((id0 >>> 48) & 0xFF),
                (byte)((id0 >>> 56) & 0xFF),
                (byte)(id1 & 0xFF), 
                (byte)((id1 >>> 8) & 0xFF), 
                (byte)((id1 >>> 16) & 0xFF), 
                (byte)((id1 >>> 24) & 0xFF), 
                (byte)((id1 >>> 32) & 0xFF),
                (byte)((id1 >>> 40) & 0xFF),
                (byte)((id1 >>> 48) & 0xFF),
                (byte)((id1 >>> 56) & 0xFF),
                (byte)t};
        }

		/// <summary>
		/// Same layout with a trailing 1 or 0 for the flag. It is used for WORK_MAPPING, where
		/// PutWork always writes true.
		/// </summary>
		public static byte[] KEY(byte first, long id0, long id1, bool b)
		{
			return new byte[]{first, 
                (byte)(id0 & 0xFF), 
                (byte)((id0 >>> 8) & 0xFF), 
                (byte)((id0 >>> 16) & 0xFF), 
                (byte)((id0 >>> 24) & 0xFF), 
                (byte)((id0 >>> 32) & 0xFF),
                (byte)((id0 >>> 40) & 0xFF),
                (byte)((id0 >>> 48) & 0xFF),
                (byte)((id0 >>> 56) & 0xFF),
                (byte)(id1 & 0xFF), 
                (byte)((id1 >>> 8) & 0xFF), 
                (byte)((id1 >>> 16) & 0xFF), 
                (byte)((id1 >>> 24) & 0xFF), 
                (byte)((id1 >>> 32) & 0xFF),
                (byte)((id1 >>> 40) & 0xFF),
                (byte)((id1 >>> 48) & 0xFF),
                (byte)((id1 >>> 56) & 0xFF),
                (byte)(b ? 1 : 0)};
        }

        /// <summary>
        /// 17-byte form with no trailing field, used for ALBUM_TRACK. GetTrackIdsByAlbumId reads
        /// the track id at offset 9.
        /// </summary>
        public static byte[] KEY(byte first, long id0, long id1 )
        {
            return new byte[]{
				first, 
                (byte)( id0 & 0xFF ), 
                (byte)( ( id0 >>> 8 ) & 0xFF ), 
                (byte)( ( id0 >>> 16 ) & 0xFF ), 
                (byte)( ( id0 >>> 24 ) & 0xFF ), 
                (byte)( ( id0 >>> 32 ) & 0xFF ),
                (byte)( ( id0 >>> 40 ) & 0xFF ),
                (byte)( ( id0 >>> 48 ) & 0xFF ),
                (byte)( ( id0 >>> 56 ) & 0xFF ),
                (byte)( id1 & 0xFF ), 
                (byte)( ( id1 >>> 8 ) & 0xFF ), 
                (byte)( ( id1 >>> 16 ) & 0xFF ), 
                (byte)( ( id1 >>> 24 ) & 0xFF ), 
                (byte)( ( id1 >>> 32 ) & 0xFF ),
                (byte)( ( id1 >>> 40 ) & 0xFF ),
                (byte)( ( id1 >>> 48 ) & 0xFF ),
                (byte)( ( id1 >>> 56 ) & 0xFF )
			};
        }

        /// <summary>
        /// Hash, then track id: 1+20+8 = 29 bytes. The id is written by BitConverter, which gives
        /// the same byte order as the hand-built long keys only on little-endian machines.
        /// </summary>
        public static byte[] KEY( byte first, SHA1Hash hash, long trackid )
        {
            const int total = 1 + 20 + 8;
            var ret = new byte[total];
            ret[0] = first;
            hash.WriteTo( ret, 1 );
            BitConverter.TryWriteBytes( ret.AsSpan( 21, 8 ), trackid );
            return ret;
        }

        /// <summary>
        /// 9 bytes, little-endian. It is the key of every LOAD_ record, and the prefix that scans
        /// one id's entries in ALBUM_TRACK, PERFORMER_MAPPING and WORK_MAPPING.
        /// </summary>
        public static byte[] KEY( byte first, long val )
        {
            return new byte[]{first, 
                (byte)(val & 0xFF), 
                (byte)((val >>> 8) & 0xFF), 
                (byte)((val >>> 16) & 0xFF), 
                (byte)((val >>> 24) & 0xFF), 
                (byte)((val >>> 32) & 0xFF),
                (byte)((val >>> 40) & 0xFF),
                (byte)((val >>> 48) & 0xFF),
                (byte)((val >>> 56) & 0xFF)};
        }

        /// <summary>
        /// Prefix, 4-byte length, then the Sooid bytes; a 16-byte Sooid gives 21 bytes. The caches
        /// use this form, as do tags, aux files and track tag records.
        /// </summary>
        public static byte[] KEY( byte first, Sooid val )
        {
            int len = val.ArrayLength;
            var b = new byte[1+4+len];
            b[0] = first;
            BitConverter.TryWriteBytes( b.AsSpan( 1, 4 ), len );
            val.CopyTo( b, 1 + 4 );
            return b;
        }

        /// <summary>
        /// Two length-prefixed Sooids. For INVALIDATION_LINK the first is the parent, so
        /// KEY(prefix, parent) is a prefix of every link from that parent.
        /// </summary>
        public static byte[] KEY( byte first, Sooid key, Sooid val )
        {
            int keylen = key.ArrayLength;
            int vallen = val.ArrayLength;
            var b = new byte[1+4+keylen+4+vallen];
            int idx = 0;
            b[idx++] = first;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), keylen );
            idx += 4;
            key.CopyTo( b, idx );
            idx += keylen;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), vallen );
            idx += 4;
            val.CopyTo( b, idx );
            return b;
        }

        /// <summary>
        /// Guid, then the length-prefixed file key. The 17-byte key from the overload below is its
        /// prefix, which Load(Guid) scans.
        /// </summary>
        public static byte[] KEY( byte first, Guid sbid, Sooid fk )
        {
            int len = fk.ArrayLength;
            // {storage backend id}{fk}
            var b = new byte[1 + 16 + 4 + len];
            int idx = 0;
            b[idx++] = first;
            sbid.TryWriteBytes( b.AsSpan( idx, 16 ) );
            idx += 16;
            BitConverter.TryWriteBytes( b.AsSpan( idx, 4 ), len );
            idx += 4;
            fk.CopyTo( b, idx );
            return b;
        }

        /// <summary>
        /// Prefix byte plus the 16 Guid bytes, used only as a scan prefix over one backend's file
        /// key records.
        /// </summary>
        public static byte[] KEY( byte first, Guid sbid)
        {
            // {storage backend id}
            var b = new byte[1 + 16];
            b[0] = first;
            sbid.TryWriteBytes( b.AsSpan( 1, 16 ) );
            return b;
        }

        /// <summary>
        /// The lite-data readers call this to store a record they have just rebuilt from an
        /// unreadable one.
        /// </summary>
        private void _PutUnsafe( byte[] key, ByteBuffer bbuf)
        {
			// writes directly to the key space, bypassing the transaction
			_ks.Put(key, bbuf);
        }

		/// <summary>
		/// Does not release bbuf. Callers such as PutTrack release their own buffer after the call
		/// returns.
		/// </summary>
		private void _Put(byte[] key, ByteBuffer bbuf )
		{
			TX.Put( key, bbuf );
		}


        /// <summary>
        /// Stores the Sooid's byte array as the value.
        /// </summary>
        private void _Put( byte[] key, Sooid val )
        {
            if( _trace )
                Debug.WriteTrace( "[music/db] Put {0} => {1}", Utils.ConvertToBase16( key ), val );
            var b = val.ToByteArray();
            TX.Put( key, ByteBuffer.Get( b ) );
        }

        /// <summary>
        /// Stores the long as an 8-byte value in platform byte order.
        /// </summary>
        private void _Put( byte[] key, long val )
        {
            if( _trace )
                Debug.WriteTrace( "[music/db] Put {0} => {1}", Utils.ConvertToBase16( key ), val );
            var b = BitConverter.GetBytes( val );
            TX.Put( key, ByteBuffer.Get( b ) );
        }

        /// <summary>
        /// Serializes msg into a new buffer, puts it and then releases that buffer. The cache Flush
        /// methods write every pending record through here.
        /// </summary>
        private void _Put( byte[] key, IMessage msg)
        {
            if (_trace)
                Debug.WriteTrace("[music/db] Put {0} => {1}", Utils.ConvertToBase16(key), msg.GetType());
            var value = global::Messaging.PELRAVIAMessageHelper.ToByteBuffer(msg);
            TX.Put(key, value);
            value.Release();
        }

        /// <summary>
        /// Reads and decodes through TX. If the record decodes to another message type, the as cast
        /// gives null and the method returns false. traceid appears only in trace output.
        /// </summary>
        private bool _TryGetValue<T>( object traceid, byte[] key, out T msg ) where T : class, IMessage
        {
            ByteBuffer value;
            if (TX.TryGetValue( key, out value ))
            {
                msg = DecodeBinaryMessage( value ) as T;
                value.Release();
                if( _trace )
                    Debug.WriteTrace( "[music/db] TryGetValue<{0}>({1}) => {2}", typeof( T ), traceid, msg.GetType() );
                return msg != null;
            }

            msg = default(T);
            if( _trace )
                Debug.WriteTrace( "[music/db] TryGetValue<{0}>({1}) => NotFound (key={2})", typeof( T ), traceid, Utils.ConvertToBase16( key ) );
            return false;
        }

        /// <summary>
        /// Replaces the track's whole tag record. It goes straight to TX and is not cached.
        /// </summary>
        public void PutTags( Sooid trackid, MultiDictionary<string, string> tags )
        {
			TX.Put( KEY( LOCAL_TRACK_TAGS, trackid ), TagSerializer.Serialize( tags ) );
        }

        /// <summary>
        /// Deserializes the track's tag record and releases the buffer. A missing record gives
        /// false and null.
        /// </summary>
        public bool TryGetTags( Sooid trackid, out MultiDictionary<string, string> tags )
        {
            ByteBuffer bb;
            if( TX.TryGetValue( KEY( LOCAL_TRACK_TAGS, trackid ), out bb ) )
            {
                tags = TagSerializer.Deserialize( bb );
                bb.Release();
                return true;
            }
            tags = null;
            return false;
        }

        /// <summary>
        /// Lazily decodes every FILEKEY_DATA record, taking the backend and file key from the key
        /// bytes after the prefix. Each value buffer is released only when the caller asks for the
        /// next item, after the record has been built from it.
        /// </summary>
        public IEnumerable<FileKeyData> LoadAllFileKeyRecords()
        {
            if( TX == null )
                throw new InvalidOperationException();
            int cnt = 0;
            foreach (var kv in TX.LoadPrefixedByUnordered( KEY( FILEKEY_DATA ) ))
            {
                int i = 1;
                var sbid = BinaryHelper.ReadGuid( kv.Key, ref i );
                var sooid = BinaryHelper.ReadSooid( kv.Key, ref i );
                cnt++;
                yield return new FileKeyData( kv.Value, sbid, sooid );
                kv.Value.Release();
            }

            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} FileKeyData records", cnt );
        }

        /// <summary>
        /// Scans only one backend's records, using the 17-byte prefix of the prefix byte plus the
        /// Guid.
        /// </summary>
        public IEnumerable<FileKeyData> Load( Guid storagebackendid )
        {
            if (TX == null)
                throw new InvalidOperationException();
            int cnt = 0;
            foreach( var kv in TX.LoadPrefixedByUnordered( KEY( FILEKEY_DATA, storagebackendid ) ) )
            {
                int i = 1;
                var sbid2 = BinaryHelper.ReadGuid( kv.Key, ref i );
                var filekey = BinaryHelper.ReadSooid( kv.Key, ref i );
                cnt++;
                yield return new FileKeyData( kv.Value, sbid2, filekey );
                kv.Value.Release();
            }

            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} FileKeyData records for storage backend id {1}", cnt, storagebackendid );
        }

        /// <summary>
        /// Follows the signature index to the FILEKEY_DATA records. Index entries whose record is
        /// gone are skipped with a warning, so fewer records can come back than there are index
        /// entries.
        /// </summary>
        public IEnumerable<FileKeyData> GetFileKeyData( SHA1Hash sig )
        {
            int cnt = 0;
            foreach (var kv in TX.LoadPrefixedByUnordered( KEY( SIGNATURE_FILEKEY, sig ) ))
            {
                // it might record us as associated to a filekeydata which no longer exists
                int i = 21;
                var sbid = BinaryHelper.ReadGuid( kv.Key, ref i );
                var fk = BinaryHelper.ReadSooid( kv.Key, ref i );

                FileKeyData fkdata;
                if( TryGetValue( sbid, fk, out fkdata ) )
                {
                    cnt++;
                    yield return fkdata;
                }
                else
                {
                    Debug.WriteWarning( "[music/db] missing filekeydata for track signature. db inconsistency?");
                }
            }
            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} FileKeyData records for signature {1}", cnt, sig );
        }

        /// <summary>
        /// Same walk as GetFileKeyData, but each record is followed one step further to the
        /// LOAD_TRACK lite data of its object id. Entries that fail either lookup are skipped.
        /// </summary>
        public IEnumerable<TrackLiteData> LoadTracks( SHA1Hash sig )
        {
            int cnt = 0;
            foreach (var kv in TX.LoadPrefixedByUnordered( KEY( SIGNATURE_FILEKEY, sig ) ))
            {
                // it might record us as associated to a track which no longer exists
                int i = 21;
                var sbid = BinaryHelper.ReadGuid( kv.Key, ref i );
                var fk = BinaryHelper.ReadSooid( kv.Key, ref i );

                if (TryGetValue( sbid, fk, out TrackLiteData track ))
                {
                    cnt++;
                    yield return track;
                }
                else
                {
                    Debug.WriteWarning("[music/db] missing filekeydata for track signature. db inconsistency?");
                }
            }
            if (_trace)
                Debug.WriteTrace( "[music/db] loaded {0} TrackLiteData records for signature {1}", cnt, sig );
        }

        /// <summary>
        /// Same walk, ending at LOAD_AUXFILE lite data instead of tracks.
        /// </summary>
        public IEnumerable<AuxFileLiteData> LoadAuxFiles( SHA1Hash sig )
        {
            int cnt = 0;
            foreach (var kv in TX.LoadPrefixedByUnordered( KEY( SIGNATURE_FILEKEY, sig ) ))
            {
                // it might record us as associated to an aux file which no longer exists
                int i = 21;
                var sbid = BinaryHelper.ReadGuid( kv.Key, ref i );
                var fk = BinaryHelper.ReadSooid(kv.Key, ref i);

                if (TryGetValue( sbid, fk, out AuxFileLiteData auxdata))
                {
                    cnt++;
                    yield return auxdata;
                }
                else
                {
                    Debug.WriteWarning("[music/db] missing filekeydata for auxfile signature. db inconsistency?");
                }
            }
            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} AuxFileLiteData records for signature {1}", cnt, sig );
        }

        /// <summary>
        /// Decides whether incoming album metadata should replace the stored record. It accepts
        /// when nothing is stored, or when the new timestamp is set and the stored one is either
        /// missing or strictly older. Equal timestamps, or a missing new timestamp, are refused:
        /// new 11 over stored 10 is accepted, 10 over 10 is refused. existing holds the stored
        /// record whenever one is found.
        /// </summary>
        public bool BeginUpdate(Album newmetadata, out Album existing )
        {
            existing = null;
            if( TryGetValue( newmetadata.AlbumId, out existing, true ) )
            {
                if( ( newmetadata.Timestamp != null && existing.Timestamp == null ) ||
                        ( newmetadata.Timestamp != null && existing.Timestamp != null && ((long)newmetadata.Timestamp) > ((long)existing.Timestamp) ) )
                {
                    // accepted
                    return true;
                }
            }
            else
            {
                return true;
            }
            // refused
            return false;
        }

        /// <summary>
        /// Applies the same acceptance rule as the album overload to performer metadata.
        /// </summary>
        public bool BeginUpdate( Performer newmetadata, out Performer existing )
        {
            existing = null;
            if( TryGetValue( newmetadata.PerformerId, out existing, true ) )
            {
                if( ( newmetadata.Timestamp != null && existing.Timestamp == null ) ||
                        ( newmetadata.Timestamp != null && existing.Timestamp != null && ( (long)newmetadata.Timestamp ) > ( (long)existing.Timestamp ) ) )
                {
                    // accepted
                    return true;
                }
            }
            else
            {
                return true;
            }
            // refused
            return false;
        }

        /// <summary>
        /// Two-step lookup. FILEKEY_DATA gives the object id, which is then read as LOAD_AUXFILE
        /// lite data. Returns false when the file key is unknown, and otherwise the result of the
        /// second lookup.
        /// </summary>
        public bool TryGetValue( Guid storagebackendid, Sooid filekey, out AuxFileLiteData data )
        {
            ByteBuffer bb;
            if( TX.TryGetValue( KEY( FILEKEY_DATA, storagebackendid, filekey ), out bb ) )
            {
                var fkdata = new FileKeyData( bb, storagebackendid, filekey );
                var ret = TryGetValue( fkdata.ObjectId, out data );
                bb.Release();
                if( _trace )
                    Debug.WriteTrace("[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => AuxFileLiteData[{2}]", storagebackendid, filekey, data.AuxFileId );
                return ret;
            }
            if( _trace )
                Debug.WriteTrace("[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => NotFound", storagebackendid, filekey );
            data = null;
            return false;
        }

        /// <summary>
        /// Same two-step lookup, ending at the LOAD_TRACK lite record.
        /// </summary>
        public bool TryGetValue( Guid storagebackendid, Sooid filekey, out TrackLiteData data )
        {
            ByteBuffer bb;
            if( TX.TryGetValue( KEY( FILEKEY_DATA, storagebackendid, filekey ), out bb ) )
            {
                var fkdata = new FileKeyData( bb, storagebackendid, filekey );
                var ret = TryGetValue( fkdata.ObjectId, out data );
                bb.Release();
                if( _trace )
                    Debug.WriteTrace( "[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => TrackLiteData[{2}]", storagebackendid, filekey, data.TrackId );
                return ret;
            }
            if( _trace )
                Debug.WriteTrace( "[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => NotFound", storagebackendid, filekey );
            data = null;
            return false;
        }

        /// <summary>
        /// Returns the FileKeyData record itself without following its object id.
        /// </summary>
        public bool TryGetValue(Guid storagebackendid, Sooid filekey, out FileKeyData fkdata )
        {
            ByteBuffer bb;
            if (TX.TryGetValue(KEY( FILEKEY_DATA, storagebackendid, filekey ), out bb))
            {
                fkdata = new FileKeyData( bb, storagebackendid, filekey );
                bb.Release();
                if( _trace )
                    Debug.WriteTrace( "[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => FileKeyData[{2}]", storagebackendid, filekey, fkdata.ObjectId );
                return true;
            }
            fkdata = null;
            if( _trace )
                Debug.WriteTrace("[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => NotFound", storagebackendid, filekey );
            return false;
        }

        /// <summary>
        /// The first Sooid in each key is the parent given in the prefix and is skipped. The
        /// children come back in scan order.
        /// </summary>
        private List<Sooid> GetInvalidationList(Sooid sooid)
        {
            // returns a list of all sooids {X}
            // where LINK[{sooid}][{X}] exists
            var ret = new List<Sooid>();
            foreach (var kv in TX.LoadPrefixedByUnordered(KEY(INVALIDATION_LINK, sooid)))
            {
                int i = 1;
                // this is our key
                BinaryHelper.ReadSooid(kv.Key, ref i);
                var child = BinaryHelper.ReadSooid(kv.Key, ref i);

                ret.Add(child);
            }

            return ret;
        }

        /// <summary>
        /// The key lower-cases the genre with invariant rules, so genres that differ only in case
        /// share one overlay and the latest put wins.
        /// </summary>
        public void PutGenre(MusicDb.GenreOverlay overlay)
        {
			TX.Put(KEY(OVERLAY_GENRE, overlay.Genre.ToLowerInvariant() ), global::Messaging.PELRAVIAMessageHelper.ToByteBuffer(overlay));
        }

        /// <summary>
        /// Lower-cases the same way as PutGenre, so the lookup ignores case.
        /// </summary>
        public bool TryGetValue(string genre, out MusicDb.GenreOverlay overlay)
        {
            return _TryGetValue(genre, KEY(OVERLAY_GENRE, genre.ToLowerInvariant() ), out overlay);
        }

        /// <summary>
        /// Lazily decodes every genre overlay under the OVERLAY_GENRE prefix.
        /// </summary>
        public IEnumerable<MusicDb.GenreOverlay> LoadGenreOverlays()
        {
            foreach (var kv in TX.LoadPrefixedByUnordered(KEY( OVERLAY_GENRE )))
            {
                yield return DecodeBinaryMessage<MusicDb.GenreOverlay>( kv.Value );
            }
        }

        /// <summary>
        /// Writes any mix of local, metadata and overlay track records, updates the indexes they
        /// feed, then rebuilds LOAD_TRACK and the ALBUM_TRACK entry for every affected track id,
        /// and returns those ids. Records go into the track cache, whose reads include pending
        /// writes, so the rebuild below already sees this call's changes.
        /// </summary>
        public ICollection<Sooid> PutTrack( MusicDb.LocalTrack local = null , Track metadata = null, MusicDb.TrackOverlay overlay = null , bool for_repair = false)
        {
            // If all three are null, nothing is written and the shared empty array is returned.
            if( local == null && metadata == null && overlay == null )
                return Base.EmptyArray<Sooid>.Instance;

            var invalidatedtrackids = new HashSet<Sooid>();
            {
                if( _trace )
                    Debug.WriteTrace( "PutTrack [local: {0}] [metadata: {1}] [overlay: {2}] local.AlbumId {3}",
                        local == null ? "(none)" : local.TrackId.ToString(), metadata == null ? "(none)" : metadata.TrackId.ToString(), overlay == null ? "(none)" : overlay.TrackId.ToString(), local == null ? "(none)" : local.AlbumId.ToString() );

                MusicDb.LocalTrack oldlocal;
                if( local != null )
                {
                    // Stamps the caller's own object with the current time.
                    local.Timestamp = TimestampUtil.Get();

                    oldlocal = null;
                    // The previous local record must be read before the new one is put; afterwards
                    // the cache would return the new one.
                    TryGetValue( local.TrackId, out oldlocal, true );

                    Sooid? oldmetadataid = null;
                    Sooid? newmetadataid = null;
                    FileKeyData oldfkdata = null;
                    FileKeyData newfkdata = null;
                    SHA1Hash? oldsig = null;
                    SHA1Hash? newsig = null;
                    if( oldlocal != null )
                    {
                        // track previous state of track
                        oldfkdata = new FileKeyData( oldlocal );
                        oldsig = SHA1Hash.Get( oldlocal.Signature );

                        oldmetadataid = oldlocal.MetadataTrackId;
                    }

                    // store new LocalTrack
                    _trackcache.Put(local.TrackId, local);

                    // track new state of track
                    // must happen after we write the LocalTrack
                    newfkdata = new FileKeyData( local );
                    newsig = SHA1Hash.Get(local.Signature);

                    newmetadataid = local.MetadataTrackId;

                    // Moves the INVALIDATION_LINK from the old metadata track to the new one, so a
                    // later metadata update rebuilds this track. Changing A to B deletes the
                    // A->track link and adds B->track; changing A to null only deletes.
                    if( oldmetadataid != newmetadataid )
                    {
                        // if we associate a track to new metadata, or stop doing so
                        // we must invalidate links
                        if( oldmetadataid != null )
                            TX.Delete(KEY(INVALIDATION_LINK, oldmetadataid.Value, local.TrackId ) );
                        if( newmetadataid != null )
                            TX.Put(KEY(INVALIDATION_LINK, newmetadataid.Value, local.TrackId ), ByteBuffer.Empty);
                    }

                    // we may not have changed fkdata at all over a rewrite operation, but we do have to delete
                    // old storagebackendid/filekey signature associations
                    var filekey_changed = !FileKeyData.Equals( oldfkdata, newfkdata );
                    // When neither the file key data nor the signature changed, the index entries
                    // already match and nothing is rewritten. Otherwise the old FILEKEY_DATA and
                    // signature entries are deleted under the old backend and file key before the
                    // new ones are written, so a moved file leaves no stale entry.
                    if( filekey_changed || oldsig != newsig )
                    {
                        if( oldlocal != null )
                        {
                            if( oldsig != null )
                                TX.Delete( KEY( SIGNATURE_FILEKEY, (SHA1Hash)oldsig, oldlocal.StorageBackendId, oldlocal.FileKey ) );

                            TX.Delete( KEY( FILEKEY_DATA, oldlocal.StorageBackendId, oldlocal.FileKey ) );
                        }

                        // store new FileKeyData
                        var bb = newfkdata.ToByteBuffer();
                        _Put( KEY( FILEKEY_DATA,  local.StorageBackendId, local.FileKey ), bb );
                        bb.Release();

                        // store signature association
                        if( newsig != null )
                            _Put( KEY( SIGNATURE_FILEKEY, (SHA1Hash)newsig, local.StorageBackendId, local.FileKey ), ByteBuffer.Empty );
                    }

                    invalidatedtrackids.Add( local.TrackId );
                }
                
                // New metadata is stored under its own id, and every local track linked to it is
                // queued for rebuilding. The metadata id itself is not queued, because
                // _GenerateTrack returns null for an id with no local track.
                if( metadata != null )
                {
                    _trackcache.Put(metadata.TrackId, metadata);

                    foreach( var track in GetInvalidationList( metadata.TrackId ) )
                        invalidatedtrackids.Add( track );
                }

                // An overlay is stored only when a local track with its id exists. Otherwise it is
                // dropped and invalidates nothing.
                if( overlay != null )
                {
                    MusicDb.LocalTrack currentLocalTrack = null;
                    if( TryGetValue(overlay.TrackId, out currentLocalTrack, true) )
                    {
                        _trackcache.Put(overlay.TrackId, overlay);

                        invalidatedtrackids.Add( overlay.TrackId);

                        // If the overlay sets a metadata id or clears the base one, the link from
                        // the local track's own metadata id is removed. A link from the overlay's
                        // metadata id is then added.
                        if( currentLocalTrack.MetadataTrackId != null )
                        {
                            if( overlay.MetadataTrackId != null || overlay.ClearBaseMetadataTrackId == true )
                                TX.Delete(KEY(INVALIDATION_LINK, currentLocalTrack.MetadataTrackId.Value, overlay.TrackId ) );
                        }
                        if( overlay.MetadataTrackId != null )
                        {
                            TX.Put(KEY(INVALIDATION_LINK, overlay.MetadataTrackId.Value, overlay.TrackId ), ByteBuffer.Empty);
                        }
                    }
                }

                foreach( var tid in invalidatedtrackids )
                {
                    if( _trace )
                        Debug.WriteTrace( "[music/db] regenerating track {0}", tid );
                    TrackData data;
                    // With for_repair set, ids that no longer have a local track are skipped
                    // before rebuilding.
                    if( !for_repair || TryGetValue(tid, out oldlocal, true) )
                    {
                        data = _GenerateTrack( TinySooid.Get( tid ) );
                        if (data != null)
                        {
                            long? oldalbumid = null;
                            long? newalbumid = null;
                            TrackLiteData oldtrackdata;
                            // The previous lite record is read before it is overwritten, to learn
                            // the old album id; album id 0 counts as none.
                            if (TryGetValue(data.TrackId, out oldtrackdata))
                            {
                                if (oldtrackdata.AlbumId != 0)
                                    oldalbumid = oldtrackdata.AlbumId;
                            }

                            var bb = data.ToByteBuffer();
                            _Put(KEY(LOAD_TRACK, data.TrackId), bb);
                            bb.Release();

                            // A deleted track counts as having no album, so it drops out of the
                            // album index. Moving a track from album 5 to 7 deletes ALBUM_TRACK[5,
                            // t] and puts [7, t]; staying in the same album changes nothing.
                            if (data.AlbumId != 0 && data.IsDeleted != true)
                                newalbumid = data.AlbumId;

                            if (oldalbumid != newalbumid)
                            {
                                if (oldalbumid != null)
                                    TX.Delete(KEY(ALBUM_TRACK, oldalbumid.Value, data.TrackId));
                                if (newalbumid != null)
                                    _Put(KEY(ALBUM_TRACK, newalbumid.Value, data.TrackId), ByteBuffer.Empty);
                            }
                        }
                    }
                }

                return invalidatedtrackids;
            }
        }

        /// <summary>
        /// Applies the PutTrack pattern to albums and returns the album ids whose LOAD_ALBUM record
        /// was rebuilt. There is no file key or album-track index to keep. Rebuilding goes through
        /// _GenerateAlbum, which throws InvalidOperationException for an id with no local album
        /// record.
        /// </summary>
        public ICollection<Sooid> PutAlbum( MusicDb.LocalAlbum local = null, Album metadata = null, MusicDb.AlbumOverlay overlay = null )
        {
            if( local == null && metadata == null && overlay == null )
                return Base.EmptyArray<Sooid>.Instance;

            if( local != null )
                local.Timestamp = TimestampUtil.Get();

            if( _trace )
                Debug.WriteTrace( "[music/db] PutAlbum [local: {0}] [metadata: {1}] [overlay: {2}]", local == null ? "(none)" : local.AlbumId.ToString(), metadata == null ? "(none)" : metadata.AlbumId.ToString(), overlay == null ? "(none)" : overlay.AlbumId.ToString());

            HashSet<Sooid> invalidatedalbumids = new HashSet<Sooid>();
            {
                Sooid? oldmetadataid = null;
                Sooid? newmetadataid = null;
                if( local != null )
                {
                    MusicDb.LocalAlbum oldalbum = null;
                    // The old record is read before the put, so the metadata link can be moved
                    // from its previous target.
                    TryGetValue(local.AlbumId, out oldalbum, true);
                    if( oldalbum != null )
                        oldmetadataid = oldalbum.MetadataAlbumId;

                    _albumcache.Put(local.AlbumId, local);

                    invalidatedalbumids.Add(local.AlbumId);

                    newmetadataid = local.MetadataAlbumId;
                    if( oldmetadataid != newmetadataid )
                    {
                        if( oldmetadataid != null )
                            TX.Delete(KEY(INVALIDATION_LINK, oldmetadataid.Value, local.AlbumId ) );
                        if( newmetadataid != null )
                            TX.Put(KEY(INVALIDATION_LINK, newmetadataid.Value, local.AlbumId ), ByteBuffer.Empty);
                    }
                }

                // Metadata queues the local albums linked to it, not its own id.
                if( metadata != null )
                {
                    _albumcache.Put(metadata.AlbumId, metadata);

                    foreach( var track in GetInvalidationList(metadata.AlbumId) )
                        invalidatedalbumids.Add(track);
                }

                // The overlay's metadata override moves the invalidation link the same way as for
                // tracks.
                if( overlay != null )
                {
                    MusicDb.LocalAlbum currentLocalAlbum = null;
                    TryGetValue(overlay.AlbumId, out currentLocalAlbum, true);

                    _albumcache.Put(overlay.AlbumId, overlay);

                    invalidatedalbumids.Add(overlay.AlbumId);

                    if( currentLocalAlbum.MetadataAlbumId != null )
                    {
                        if( overlay.MetadataAlbumId != null || overlay.ClearBaseMetadataAlbumId == true )
                            TX.Delete(KEY(INVALIDATION_LINK, currentLocalAlbum.MetadataAlbumId.Value, overlay.AlbumId ) );
                    }
                    if( overlay.MetadataAlbumId != null )
                    {
                        TX.Put(KEY(INVALIDATION_LINK, overlay.MetadataAlbumId.Value, overlay.AlbumId ), ByteBuffer.Empty);
                    }
                }

                // Each queued id is rebuilt and written under its tiny id.
                foreach( var aid in invalidatedalbumids )
                {
                    if( _trace )
                        Debug.WriteTrace( "[music/db] regenerating album {0}", aid );
                    AlbumLiteData data = _GenerateAlbum( TinySooid.Get( aid ), false );
                    var bb = data.ToByteBuffer();
                    _Put( KEY( LOAD_ALBUM, data.AlbumId ), bb );
                    bb.Release();
                }

                return invalidatedalbumids;
            }
        }

        /// <summary>
        /// Exact text ids are the merge keys of Name and, when set, LastFirstName, each wrapped in
        /// a Sooid and reduced to a tiny id. A name and a last-first form that share a merge key
        /// give the same id twice.
        /// </summary>
        private List<long> _GetExactTextPerformerIds( Performer perf )
        {
            var ret = new List<long>();
            string actual = KeyNameHelper.DefaultMergeKey(perf.Name);
            ret.Add( TinySooid.Get( new Sooid( 49, actual ) ) );
            if (perf.LastFirstName != null)
                ret.Add(TinySooid.Get(new Sooid(49, KeyNameHelper.DefaultMergeKey(perf.LastFirstName))));
            return ret;
        }

        /// <summary>
        /// Each alias is normalized with DefaultMergeKey before de-duplication, so aliases that
        /// differ only in ways the merge key ignores yield one id.
        /// </summary>
        private List<long> _GetInexactTextPerformerIds( Performer perf )
        {
            // we use a set here so we don't add duplicate AKA values
            var tmp = new HashSet<string>();
            tmp.AddAll(perf.AlsoKnownAs.Select(x => KeyNameHelper.DefaultMergeKey(x)));
            return tmp.Select(x => TinySooid.Get(new Sooid(49, x))).ToList();
        }
        /// <summary>
        /// Writes local, metadata and overlay performer records and keeps three things in step: the
        /// source-performer invalidation links, the exact and inexact text mappings, and the
        /// explicit overlay mapping. It then rebuilds LOAD_PERFORMER for every invalidated
        /// performer. The result reports the invalidated ids and the mappings added and removed.
        /// force_mappings treats the old mappings as absent, so everything current is written and
        /// reported as added.
        /// </summary>
        public PutPerformerResult PutPerformer( MusicDb.LocalPerformer local = null, Performer metadata = null, MusicDb.PerformerOverlay overlay = null, bool force_mappings = false )
        {
            var ret = new PutPerformerResult();
            if( local == null && metadata == null && overlay == null )
                return ret;

            if( _trace )
                Debug.WriteTrace("[music/db] PutPerformer [local: {0}] [metadata: {1}] [overlay: {2}]", local==null?"(none)":local.PerformerId.ToString(), metadata==null?"(none)":metadata.PerformerId.ToString(), overlay==null?"(none)":overlay.PerformerId.ToString() );

            if( local != null )
            {
                local.Timestamp = TimestampUtil.Get();

                _performercache.Put(local.PerformerId, local);

                ret.InvalidatedPerformerIds.Add(local.PerformerId);
            }

            // The empty defaults make the Except calls below do nothing when there is no old or no
            // new record.
            IList<Sooid> oldsources = EmptyArray<Sooid>.Instance;
            IList<Sooid> newsources = EmptyArray<Sooid>.Instance;

            IList<long> oldexact = EmptyArray<long>.Instance;
            IList<long> newexact = EmptyArray<long>.Instance;
            IList<long> oldinexact = EmptyArray<long>.Instance;
            IList<long> newinexact = EmptyArray<long>.Instance;
            if( metadata != null )
            {
                Performer oldmeta = null;
                TryGetValue(metadata.PerformerId, out oldmeta, true);
                if( oldmeta != null )
                {
                    oldsources = oldmeta.SourcePerformerIds;

                    // mappings might have changed even if source performers didn't
                    oldinexact = _GetInexactTextPerformerIds( oldmeta );
                    oldexact = _GetExactTextPerformerIds( oldmeta );
                    // Clear works here because both helpers return new List instances, not the
                    // shared empty array.
                    if( force_mappings )
                        oldinexact.Clear();
                    if( force_mappings )
                        oldexact.Clear();
                }

                _performercache.Put(metadata.PerformerId, metadata);

                newsources = metadata.SourcePerformerIds;

                newinexact = _GetInexactTextPerformerIds( metadata );
                newexact = _GetExactTextPerformerIds( metadata );

                // Source performer links are diffed. Sources dropped since the old record lose
                // their link to this performer, and new sources gain one. A performer that lists
                // itself is skipped, so no link points at its own id.
                foreach( var entry in oldsources.Except( newsources ) )
                {
                    if( entry == metadata.PerformerId ) continue;// circ refs are bad
                    TX.Delete(KEY(INVALIDATION_LINK, entry, metadata.PerformerId));
                }
                foreach( var entry in newsources.Except( oldsources ) )
                {
                    if( entry == metadata.PerformerId ) continue;// circ refs are bad
                    TX.Put(KEY(INVALIDATION_LINK, entry, metadata.PerformerId), ByteBuffer.Empty);
                }

                // tiny is computed once, on first need, and reused by all four mapping loops.
                long? tiny = null;
                // Inexact mapping keys run from the text id to this performer. If the old aliases
                // give ids {a, b} and the new ones {b, c}, the a entry is deleted and reported as
                // removed, the c entry is put and reported as added, and b is untouched.
                foreach( var entry in oldinexact.Except( newinexact ) )
                {
                    if( tiny == null )
                        tiny = TinySooid.Get( metadata.PerformerId );
                    TX.Delete(KEY(PERFORMER_MAPPING, entry, tiny.Value, PerformerMappingType.ImplicitInexact));
                    ret.MappingsRemoved.Add(new PerformerMapping( entry, tiny.Value, PerformerMappingType.ImplicitInexact ) );
                }
                foreach( var entry in newinexact.Except( oldinexact ) )
                {
                    if( tiny == null )
                        tiny = TinySooid.Get( metadata.PerformerId );
                    TX.Put(KEY(PERFORMER_MAPPING, entry, tiny.Value, PerformerMappingType.ImplicitInexact), ByteBuffer.Empty);
                    ret.MappingsAdded.Add(new PerformerMapping( entry, tiny.Value, PerformerMappingType.ImplicitInexact ) );
                }

                // Exact mappings from the name and last-first name are diffed the same way, under
                // their own mapping type.
                foreach (var entry in oldexact.Except(newexact))
                {
                    if (tiny == null)
                        tiny = TinySooid.Get(metadata.PerformerId);
                    TX.Delete(KEY(PERFORMER_MAPPING, entry, tiny.Value, PerformerMappingType.ImplicitExact));
                    ret.MappingsRemoved.Add(new PerformerMapping(entry, tiny.Value, PerformerMappingType.ImplicitExact));
                }
                foreach (var entry in newexact.Except(oldexact))
                {
                    if (tiny == null)
                        tiny = TinySooid.Get(metadata.PerformerId);
                    TX.Put(KEY(PERFORMER_MAPPING, entry, tiny.Value, PerformerMappingType.ImplicitExact), ByteBuffer.Empty);
                    ret.MappingsAdded.Add(new PerformerMapping(entry, tiny.Value, PerformerMappingType.ImplicitExact));
                }

                ret.InvalidatedPerformerIds.Add(metadata.PerformerId);
            }

            // The overlay's PerformerMapping is an explicit mapping from this performer to a
            // target. Unlike the text mappings, its key starts with this performer's tiny id.
            if( overlay != null )
            {
                MusicDb.PerformerOverlay oldoverlay = null;
                TryGetValue(overlay.PerformerId, out oldoverlay, true);

                Sooid? oldmapping = null;
                Sooid? newmapping = null;
                if( oldoverlay != null )
                    oldmapping = oldoverlay.PerformerMapping;
                

                newmapping = overlay.PerformerMapping;

                _performercache.Put(overlay.PerformerId, overlay);

                // Metadata performers that list this one as a source are linked to it, so they are
                // rebuilt as well; their combined data can adopt this overlay.
                foreach( var track in GetInvalidationList(overlay.PerformerId) )
                    ret.InvalidatedPerformerIds.Add(track);
                ret.InvalidatedPerformerIds.Add(overlay.PerformerId);

                // we have to notify of a metadata change even if it's deleting this ...
                if( oldmapping != newmapping || force_mappings )
                {
                    // Both the old and the new target are invalidated, so each is rebuilt with the
                    // mapping as it now stands.
                    if( oldmapping != null )
                    {
                        var tiny = TinySooid.Get(overlay.PerformerId);
                        var target = TinySooid.Get(oldmapping.Value);
                        TX.Delete(KEY(PERFORMER_MAPPING, tiny, target, PerformerMappingType.Explicit));
                        ret.MappingsRemoved.Add(new PerformerMapping( tiny, target, PerformerMappingType.Explicit));
                        ret.InvalidatedPerformerIds.Add(oldmapping.Value);
                    }
                    if( newmapping != null )
                    {
                        var tiny = TinySooid.Get(overlay.PerformerId);
                        var target = TinySooid.Get(newmapping.Value);
                        TX.Put(KEY(PERFORMER_MAPPING, tiny, target, PerformerMappingType.Explicit), ByteBuffer.Empty);
                        ret.MappingsAdded.Add(new PerformerMapping( tiny, target, PerformerMappingType.Explicit ));
                        ret.InvalidatedPerformerIds.Add(newmapping.Value);
                    }
                }
            }

            // Every invalidated id must resolve, because _GeneratePerformer throws when an id has
            // no local, metadata or overlay record.
            foreach( var pid in ret.InvalidatedPerformerIds )
            {
                if( _trace )
                    Debug.WriteTrace( "[music/db] regenerating performer {0}", pid );
                PerformerLiteData data = _GeneratePerformer( TinySooid.Get( pid ) );
                var bb = data.ToByteBuffer();
                _Put( KEY( LOAD_PERFORMER, data.PerformerId ), bb );
                bb.Release();
            }

            return ret;
        }

        /// <summary>
        /// The prefix is the 9-byte album key, and each entry's track id starts at offset 9.
        /// </summary>
        public IEnumerable<long> GetTrackIdsByAlbumId( long albumid )
        {
            // gather all track ids belonging to a tiny album, from both local and metadata
            int tot = 0;
            foreach( var kv in TX.LoadPrefixedByUnordered( KEY( ALBUM_TRACK, albumid ) ) )
            {
                tot++;
                int idx = 1 + 8;
                var trackid = BinaryHelper.ReadLong( kv.Key, ref idx );
                yield return trackid;
            }
            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} track ids for album {1}", tot, albumid );
        }

        /// <summary>
        /// Scans entries whose first id is workid. The target starts after the 9-byte prefix and is
        /// followed by the joined flag byte.
        /// </summary>
        public IEnumerable<WorkMapping> GetWorkMappings( long workid )
        {
            foreach( var kv in TX.LoadPrefixedByUnordered(KEY(WORK_MAPPING, workid))  )
            {
                int i = 1 + 8;
                var target = BinaryHelper.ReadLong( kv.Key, ref i );
                var joined = BinaryHelper.ReadBoolean( kv.Key, ref i );
                yield return new WorkMapping(workid, target, joined);
            }
        }

        /// <summary>
        /// Scans every WORK_MAPPING key, reading both ids and the flag from the key bytes after the
        /// prefix.
        /// </summary>
        public IEnumerable<WorkMapping> LoadAllWorkMappings()
        {
            foreach( var kv in TX.LoadPrefixedByUnordered( KEY( WORK_MAPPING ) ) )
            {
                int i = 1;
                var work = BinaryHelper.ReadLong(kv.Key, ref i);
                var target = BinaryHelper.ReadLong(kv.Key, ref i);
                var joined = BinaryHelper.ReadBoolean(kv.Key, ref i);
                yield return new WorkMapping(work, target, joined);
            }
        }

        // Produces the list of WorkIds with a particular MergeKey
        public IEnumerable<Sooid> GetWorkIdsByMergeKey(string mergekey)
        {
            int cnt = 0;
            foreach (var kv in TX.LoadPrefixedByUnordered(KEY( WORK_BY_MERGEKEY, mergekey )))
            {
                cnt++;
                // The length-prefixed merge key is skipped to reach the Sooid. Because the prefix
                // includes the string length, a scan for "abc" never returns works filed under
                // "abcd".
                int idx = 1;
                // skip merge key
                Base.BinaryHelper.SkipString( kv.Key, ref idx );
                var sooid = Base.BinaryHelper.ReadSooid( kv.Key, ref idx );
                yield return sooid;
            }
            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} WorkIds for mergekey {1}", cnt, mergekey );
        }

        /// <summary>
        /// Returns the mappings stored with performerid as the first id; the type is the last key
        /// byte.
        /// </summary>
        public IEnumerable<PerformerMapping> GetPerformerMappings( long performerid )
        {
            foreach( var kv in TX.LoadPrefixedByUnordered( KEY( PERFORMER_MAPPING, performerid ) ) )
            {
                int i = 1 + 8;
                var target = BinaryHelper.ReadLong( kv.Key, ref i );
                var type = (PerformerMappingType)BinaryHelper.ReadByte( kv.Key, ref i );
                yield return new PerformerMapping( performerid, target, type );
            }
        }

        /// <summary>
        /// Scans every PERFORMER_MAPPING key and decodes both ids and the type from the key itself.
        /// </summary>
        public IEnumerable<PerformerMapping> LoadAllPerformerMappings()
        {
            foreach( var kv in TX.LoadPrefixedByUnordered( KEY( PERFORMER_MAPPING ) ) )
            {
                int i = 1;
                var perf = BinaryHelper.ReadLong(kv.Key, ref i);
                var target = BinaryHelper.ReadLong(kv.Key, ref i);
                var type = (PerformerMappingType)BinaryHelper.ReadByte(kv.Key, ref i);
                yield return new PerformerMapping(perf, target, type);
            }
        }

        /// <summary>
        /// Result of PutPerformer. The set removes duplicate ids, so a performer invalidated by
        /// several steps is rebuilt once.
        /// </summary>
        public class PutPerformerResult
        {
            public PutPerformerResult()
            {
                InvalidatedPerformerIds = new HashSet<Sooid>();
                MappingsAdded = new List<PerformerMapping>();
                MappingsRemoved = new List<PerformerMapping>();
            }

            public HashSet<Sooid> InvalidatedPerformerIds { get; set; }
            public List<PerformerMapping> MappingsAdded { get; set; }
            public List<PerformerMapping> MappingsRemoved { get; set; }
        }

        /// <summary>
        /// Result of PutWork, with the same shape as PutPerformerResult.
        /// </summary>
        public class PutWorkResult
        {
            public PutWorkResult()
            {
                InvalidatedWorkIds = new HashSet<Sooid>();
                MappingsAdded = new List<WorkMapping>();
                MappingsRemoved = new List<WorkMapping>();
            }

            public HashSet<Sooid> InvalidatedWorkIds { get; set; }
            public List<WorkMapping> MappingsAdded { get; set; }
            public List<WorkMapping> MappingsRemoved { get; set; }
        }

        /// <summary>
        /// Work counterpart of PutPerformer. It stores the records, keeps the source-work
        /// invalidation links and the explicit WORK_MAPPING entries in step, then rebuilds
        /// LOAD_WORK and the WORK_BY_MERGEKEY entry for each invalidated id. Rebuilding throws
        /// InvalidOperationException for an id with neither a local nor a metadata work.
        /// </summary>
        public PutWorkResult PutWork( MusicDb.LocalWork local = null, Work metadata = null, MusicDb.WorkOverlay overlay = null )
        {
            var ret = new PutWorkResult();
            if( local == null && metadata == null && overlay == null )
                return ret;

            if( _trace )
                Debug.WriteTrace("[music/db] PutWork [local: {0}] [metadata: {1}] [overlay: {2}]", local==null?"(none)":local.WorkId.ToString(), metadata==null?"(none)":metadata.WorkId.ToString(), overlay==null?"(none)":overlay.WorkId.ToString() );


            if( local != null )
            {
                _workcache.Put(local.WorkId, local);

                ret.InvalidatedWorkIds.Add(local.WorkId);

                // The timestamp is set after Put. The cache keeps the object reference and
                // serializes it only at Flush, so the new timestamp is still written.
                local.Timestamp = TimestampUtil.Get();
            }

            IList<Sooid> oldsources = EmptyArray<Sooid>.Instance;
            IList<Sooid> newsources = EmptyArray<Sooid>.Instance;

            if( metadata != null )
            {
                Work oldmeta = null;
                TryGetValue(metadata.WorkId, out oldmeta, true);
                if( oldmeta != null )
                {
                    // if work->work mappings changed, we must invalidate both sides
                    oldsources = oldmeta.SourceWorkIds;
                }

                _workcache.Put(metadata.WorkId, metadata);

                newsources = metadata.SourceWorkIds;

                // Source-work links are diffed as for performers, and a self-reference is never
                // linked.
                foreach( var entry in oldsources.Except( newsources ) )
                {
                    if( entry == metadata.WorkId ) continue;// circ refs are bad
                    TX.Delete(KEY(INVALIDATION_LINK, entry, metadata.WorkId ));
                }
                foreach( var entry in newsources.Except( oldsources ) )
                {
                    if( entry == metadata.WorkId ) continue;// circ refs are bad
                    TX.Put(KEY(INVALIDATION_LINK, entry, metadata.WorkId), ByteBuffer.Empty);
                }

                ret.InvalidatedWorkIds.Add(metadata.WorkId);
            }

            if( overlay != null )
            {
                MusicDb.WorkOverlay oldoverlay = null;
                TryGetValue(overlay.WorkId, out oldoverlay, true);

                Sooid? oldmapping = null;
                Sooid? newmapping = null;
                if( oldoverlay != null )
                    oldmapping = oldoverlay.WorkMapping;
                

                newmapping = overlay.WorkMapping;

                _workcache.Put(overlay.WorkId, overlay);

                // Works that list this one as a source are linked to it and rebuilt, so they can
                // adopt its overlay.
                foreach( var track in GetInvalidationList(overlay.WorkId) )
                    ret.InvalidatedWorkIds.Add(track);
                ret.InvalidatedWorkIds.Add(overlay.WorkId);

                // we have to notify of a metadata change even if it's deleting this ...
                if( oldmapping != newmapping )
                {
                    // Explicit work mappings are always written with the joined flag true, and
                    // both sides are invalidated.
                    if( oldmapping != null )
                    {
                        var tiny = TinySooid.Get(overlay.WorkId);
                        var target = TinySooid.Get(oldmapping.Value);
                        TX.Delete(KEY(WORK_MAPPING, tiny, target, true));
                        ret.MappingsRemoved.Add(new WorkMapping(tiny, target, true));
                        ret.InvalidatedWorkIds.Add(oldmapping.Value);
                    }
                    if( newmapping != null )
                    {
                        var tiny = TinySooid.Get(overlay.WorkId);
                        var target = TinySooid.Get(newmapping.Value);
                        TX.Put(KEY(WORK_MAPPING, tiny, target, true), ByteBuffer.Empty);
                        ret.MappingsAdded.Add(new WorkMapping(tiny, target, true));
                        ret.InvalidatedWorkIds.Add(newmapping.Value);
                    }
                }
            }

            // Reads the previous LOAD_WORK before overwriting it, to compare first merge keys. Old
            // "x" and new "y" delete WORK_BY_MERGEKEY[x, id] and put [y, id]; equal keys leave the
            // index alone. Index keys use the full Sooid pid, not the tiny id.
            foreach( var pid in ret.InvalidatedWorkIds )
            {
                WorkLiteData data = _GenerateWork( TinySooid.Get( pid ) );
                string old = null;
                // Only the first merge key is indexed, so MergeKeys must have at least one
                // element.
                string @new = data.MergeKeys[0];
                WorkLiteData odata;
                if (this.TryGetValue(data.WorkId, out odata))
                    old = odata.MergeKeys[0];
                if (old != @new)
                {
                    if (old != null)
                        TX.Delete(KEY(WORK_BY_MERGEKEY, old, pid));
                    if (@new != null)
                        TX.Put(KEY(WORK_BY_MERGEKEY, @new, pid), ByteBuffer.Empty);
                }
                var bb = data.ToByteBuffer();
                _Put(KEY(LOAD_WORK, data.WorkId), bb);
                bb.Release();
            }

            return ret;
        }

        /// <summary>
        /// Follows the PutAlbum pattern for performances. A metadata-only call moves source links
        /// but adds no id to the returned set, so it rebuilds nothing. _GeneratePerformance returns
        /// null for a performance with no local record, and such ids get no lite record.
        /// </summary>
        public ICollection<Sooid> PutPerformance( MusicDb.LocalPerformance local = null, Performance metadata = null, MusicDb.PerformanceOverlay overlay = null )
        {
            if( local == null && metadata == null && overlay == null )
                return EmptyArray<Sooid>.Instance;

            if( _trace )
                Debug.WriteTrace("[music/db] PutPerformance [local: {0}] [metadata: {1}] [overlay: {2}]", local==null?"(none)":local.PerformanceId.ToString(), metadata==null?"(none)":metadata.PerformanceId.ToString(), overlay==null?"(none)":overlay.PerformanceId.ToString() );

            var invalidatedperformanceids = new HashSet<Sooid>();
            {
                if( local != null )
                {
                    local.Timestamp = TimestampUtil.Get();

                    MusicDb.LocalPerformance oldlocal = null;
                    TryGetValue(local.PerformanceId, out oldlocal, true);

                    Sooid? oldmetadataid = null;
                    Sooid? newmetadataid = null;
                    if( oldlocal != null )
                    {
                        oldmetadataid = oldlocal.MetadataPerformanceId;
                    }

                    _performancecache.Put(local.PerformanceId, local);

                    invalidatedperformanceids.Add(local.PerformanceId);

                    newmetadataid = local.MetadataPerformanceId;
                    // The metadata link moves from the old metadata performance to the new one, as
                    // in PutTrack.
                    if( oldmetadataid != newmetadataid )
                    {
                        if( oldmetadataid != null )
                            TX.Delete(KEY(INVALIDATION_LINK, oldmetadataid.Value, local.PerformanceId ) );
                        if( newmetadataid != null )
                            TX.Put(KEY(INVALIDATION_LINK, newmetadataid.Value, local.PerformanceId ), ByteBuffer.Empty);
                    }
                }

                if( metadata != null )
                {
                    Performance oldmeta = null;
                    TryGetValue(metadata.PerformanceId, out oldmeta, true);

                    IList<Sooid> oldsources = EmptyArray<Sooid>.Instance;
                    IList<Sooid> newsources = EmptyArray<Sooid>.Instance;

                    if( oldmeta != null )
                    {
                        oldsources = oldmeta.SourcePerformanceIds;
                    }

                    _performancecache.Put(metadata.PerformanceId, metadata);

                    newsources = metadata.SourcePerformanceIds;

                    // Source-performance links are diffed against the old metadata, and
                    // self-references are skipped.
                    foreach( var entry in oldsources.Except( newsources ) )
                    {
                        if( entry == metadata.PerformanceId ) continue;// circ refs are bad
                        TX.Delete(KEY(INVALIDATION_LINK, entry, metadata.PerformanceId ));
                    }
                    foreach( var entry in newsources.Except( oldsources ) )
                    {
                        if( entry == metadata.PerformanceId ) continue;// circ refs are bad
                        TX.Put(KEY(INVALIDATION_LINK, entry, metadata.PerformanceId), ByteBuffer.Empty);
                    }
                }

                if( overlay != null )
                {
                    _performancecache.Put(overlay.PerformanceId, overlay);

                    foreach( var track in GetInvalidationList(overlay.PerformanceId) )
                        invalidatedperformanceids.Add(track);
                    
                    invalidatedperformanceids.Add(overlay.PerformanceId);
                }

                foreach( var pid in invalidatedperformanceids )
                {
                    if( _trace )
                        Debug.WriteTrace( "[music/db] regenerating performance {0}", pid );
                    PerformanceLiteData data = _GeneratePerformance( TinySooid.Get( pid ) );
                    if( data != null )
                    {
                        var bb = data.ToByteBuffer();
                        _Put( KEY( LOAD_PERFORMANCE, data.PerformanceId ), bb );
                        bb.Release();
                    }
                }

                return invalidatedperformanceids;
            }
        }

        /// <summary>
        /// Writes a local aux file straight to TX rather than through a cache, updates its file key
        /// and signature index entries as PutTrack does, and rebuilds its LOAD_AUXFILE record. A
        /// null argument throws ArgumentNullException.
        /// </summary>
        public ICollection<Sooid> PutAuxFile( MusicDb.LocalAuxFile local )
        {
            if( local == null )
                throw new ArgumentNullException( "local" );

            var invalidatedauxfileids = new HashSet<Sooid>();
            {
                if( _trace )
                    Debug.WriteTrace("[music/db] PutAuxFile [local: {0}]", local.AuxFileId.ToString() );

                if( local != null )
                {
                    MusicDb.LocalAuxFile oldlocal = null;
                    // The old record is read before the new one is written. Both use TX, so a
                    // later read would return the new one.
                    TryGetValue(local.AuxFileId, out oldlocal, true);

                    FileKeyData oldfkdata = null;
                    FileKeyData newfkdata = null;
                    SHA1Hash? oldsig = null;
                    SHA1Hash? newsig = null;
                    if( oldlocal != null )
                    {
                        // track previous state of aux file
                        oldfkdata = new FileKeyData( oldlocal );
                        oldsig = SHA1Hash.Get( oldlocal.Signature );
                    }

                    // store new LocalAuxFile
                    _Put( KEY( LOCAL_AUXFILE, local.AuxFileId ), local );

                    // track new state of aux file
                    // must happen after we write the LocalAuxFile
                    newfkdata = new FileKeyData( local );
                    newsig = SHA1Hash.Get(local.Signature);

                    // we may not have changed fkdata at all over a rewrite operation, but we do have to delete
                    // old storagebackendid/filekey signature associations
                    if( !FileKeyData.Equals(oldfkdata, newfkdata) || oldsig != newsig )
                    {
                        if( oldlocal != null )
                        {
                            if( oldsig != null )
                                TX.Delete( KEY( SIGNATURE_FILEKEY, (SHA1Hash)oldsig, oldlocal.StorageBackendId, oldlocal.FileKey ) );

                            TX.Delete( KEY( FILEKEY_DATA, oldlocal.StorageBackendId, oldlocal.FileKey ) );
                        }

                        // store new FileKeyData
                        var bb = newfkdata.ToByteBuffer();
                        _Put( KEY( FILEKEY_DATA,  local.StorageBackendId, local.FileKey ), bb );
                        bb.Release();

                        // store signature association
                        if( newsig != null )
                            _Put( KEY( SIGNATURE_FILEKEY, (SHA1Hash)newsig, local.StorageBackendId, local.FileKey ), ByteBuffer.Empty );
                    }

                    invalidatedauxfileids.Add( local.AuxFileId );

                    if( _trace )
                        Debug.WriteTrace( "[music/db] regenerating auxfile {0}", local.AuxFileId );

                    // The rebuilt lite record is stored under the aux file's tiny id.
                    AuxFileLiteData auxdata = _GenerateAuxFile( TinySooid.Get( local.AuxFileId ) );

                    if( auxdata != null )
                    {
                        var bb = auxdata.ToByteBuffer();
                        _Put( KEY( LOAD_AUXFILE, auxdata.AuxFileId ), bb );
                        bb.Release();
                    }

                    return invalidatedauxfileids;
                }
            }

            return invalidatedauxfileids;
        }

        /// <summary>
        /// Stores whichever lyrics records are given and rebuilds LOAD_LYRICS for each affected id.
        /// No links are written; an overlay only adds the ids already linked to it. _GenerateLyrics
        /// throws when an id has neither local nor metadata lyrics.
        /// </summary>
        public ICollection<Sooid> PutLyrics( MusicDb.LocalLyrics local = null, Lyrics metadata = null, MusicDb.LyricsOverlay overlay = null )
        {
            if( local == null && metadata == null && overlay == null )
                return EmptyArray<Sooid>.Instance;

            if( _trace )
                Debug.WriteTrace("[music/db] PutLyrics [local: {0}] [metadata: {1}] [overlay: {2}]", local==null?"(none)":local.LyricsId.ToString(), metadata==null?"(none)":metadata.LyricsId.ToString(), overlay==null?"(none)":overlay.LyricsId.ToString() );


            var invalidatedlyricsids = new HashSet<Sooid>();
            {
                if( local != null )
                {
                    _lyricscache.Put(local.LyricsId, local);
                    invalidatedlyricsids.Add(local.LyricsId);
                }

                if( metadata != null )
                {
                    // Unlike the track and album puts, metadata here queues its own id for
                    // rebuilding.
                    _lyricscache.Put(metadata.LyricsId, metadata);

                    invalidatedlyricsids.Add(metadata.LyricsId);
                }

                if( overlay != null )
                {
                    _lyricscache.Put(overlay.LyricsId, overlay);

                    foreach( var track in GetInvalidationList(overlay.LyricsId) )
                        invalidatedlyricsids.Add(track);
                    
                    invalidatedlyricsids.Add(overlay.LyricsId);
                }

                foreach( var pid in invalidatedlyricsids )
                {
                    if( _trace )
                        Debug.WriteTrace( "[music/db] regenerating lyrics {0}", pid );
                    LyricsLiteData data = _GenerateLyrics( TinySooid.Get( pid ) );
                    var bb = data.ToByteBuffer();
                    _Put( KEY( LOAD_LYRICS, data.LyricsId ), bb );
                    bb.Release();
                }

                return invalidatedlyricsids;
            }
        }


        /// <summary>
        /// Deletes the track's whole tag record.
        /// </summary>
        public void DeleteTags( Sooid trackid, IDictionary<string, string> tags )
        {
            TX.Delete( KEY( LOCAL_TRACK_TAGS, trackid ) );
        }


        /// <summary>
        /// Removes the track's local and overlay records, its file key, signature and metadata link
        /// entries, its album index entry and its lite record; metadata records stay. The combined
        /// data is read before DeleteLocal, because TryGetValue(long, out TrackData) fails once the
        /// local record is pending deletion.
        /// </summary>
        public void DeleteTrack(Sooid tracksooid)
        {
            if (_trace)
                Debug.WriteTrace("[music/db] DeleteTrack [trackid: {0}]", tracksooid);

            MusicDb.LocalTrack oldlocal = null;
            if (TryGetValue(tracksooid, out oldlocal, true))
            {
                TX.Delete(KEY(FILEKEY_DATA, oldlocal.StorageBackendId, oldlocal.FileKey));
                var sha = SHA1Hash.Get(oldlocal.Signature);
                if (sha != null)
                    TX.Delete(KEY(SIGNATURE_FILEKEY, (SHA1Hash)sha, oldlocal.StorageBackendId, oldlocal.FileKey));
                if( oldlocal.MetadataTrackId != null )
                    TX.Delete(KEY(INVALIDATION_LINK, oldlocal.MetadataTrackId.Value, oldlocal.TrackId));
            }

            // Index and LOAD_ keys use the tiny long form of the id.
            var trackid = TinySooid.Get( tracksooid );

            TrackData trackdata;
            if (TryGetValue(trackid, out trackdata))
            {
                if (trackdata.AlbumId != 0)
                    TX.Delete(KEY(ALBUM_TRACK, trackdata.AlbumId, trackdata.TrackId));
            }
            
            _trackcache.DeleteLocal(tracksooid);
            _trackcache.DeleteOverlay(tracksooid);

            TX.Delete(KEY(LOAD_TRACK, trackid));
        }

        /// <summary>
        /// Removes an aux file's index entries, its lite record and its local record. Local aux
        /// files are deleted directly in TX because they have no cache.
        /// </summary>
        public void DeleteAuxFile( Sooid auxfilesooid )
        {
            if( _trace )
                Debug.WriteTrace("[music/db] DeleteAuxFile [auxfileid: {0}]",  auxfilesooid);

            MusicDb.LocalAuxFile oldlocal = null;
            if( TryGetValue(auxfilesooid, out oldlocal, true) )
            {
                TX.Delete( KEY( FILEKEY_DATA, oldlocal.StorageBackendId, oldlocal.FileKey ) );
                var sha = SHA1Hash.Get(oldlocal.Signature);
                if( sha != null )
                    TX.Delete(KEY(SIGNATURE_FILEKEY, (SHA1Hash)sha, oldlocal.StorageBackendId, oldlocal.FileKey));
            }

            var auxsooid = TinySooid.Get( auxfilesooid );

            TX.Delete( KEY( LOAD_AUXFILE, auxsooid ) );
            TX.Delete( KEY( LOCAL_AUXFILE, auxfilesooid ) );
        }

        /// <summary>
        /// These overloads read through the kind's cache: pending deletes first, then the read
        /// cache, then pending writes, then TX. With cache false, a record read from TX is not
        /// kept.
        /// </summary>
        public bool TryGetValue( Sooid trackid, out Track msg, bool cache = true )
        {
            return _trackcache.TryGetValue(trackid, out msg, cache);
        }

        public bool TryGetValue(Sooid trackid, out MusicDb.TrackOverlay msg, bool cache = true)
        {
            return _trackcache.TryGetValue(trackid, out msg, cache);
        }

        public bool TryGetValue( Sooid trackid, out MusicDb.LocalTrack msg, bool cache = true )
        {
            return _trackcache.TryGetValue(trackid, out msg, cache);
        }

        public bool TryGetValue( Sooid albumid, out Album msg, bool cache = true )
        {
            return _albumcache.TryGetValue(albumid, out msg, cache);
        }

        public bool TryGetValue( Sooid albumid, out MusicDb.AlbumOverlay msg, bool cache = true )
        {
            return _albumcache.TryGetValue(albumid, out msg, cache);
        }

        public bool TryGetValue( Sooid albumid, out MusicDb.LocalAlbum msg, bool cache = true )
        {
            return _albumcache.TryGetValue(albumid, out msg, cache);
        }

        public bool TryGetValue( Sooid performerid, out Performer msg, bool cache = true )
        {
            return _performercache.TryGetValue(performerid, out msg, cache);
        }

        public bool TryGetValue( Sooid performerid, out MusicDb.PerformerOverlay msg, bool cache = true )
        {
            return _performercache.TryGetValue(performerid, out msg, cache);
        }

        public bool TryGetValue( Sooid performerid, out MusicDb.LocalPerformer msg, bool cache = true )
        {
            return _performercache.TryGetValue(performerid, out msg, cache);
        }

        public bool TryGetValue( Sooid workid, out Work msg, bool cache = true )
        {
            return _workcache.TryGetValue(workid, out msg, cache);
        }

        public bool TryGetValue( Sooid workid, out MusicDb.WorkOverlay msg, bool cache = true )
        {
            return _workcache.TryGetValue(workid, out msg, cache);
        }

        public bool TryGetValue( Sooid workid, out MusicDb.LocalWork msg, bool cache = true )
        {
            return _workcache.TryGetValue(workid, out msg, cache);
        }

        public bool TryGetValue( Sooid performanceid, out Performance msg, bool cache = true )
        {
            return _performancecache.TryGetValue(performanceid, out msg, cache);
        }

        public bool TryGetValue( Sooid performanceid, out MusicDb.PerformanceOverlay msg, bool cache = true )
        {
            return _performancecache.TryGetValue(performanceid, out msg, cache);
        }

        public bool TryGetValue( Sooid performanceid, out MusicDb.LocalPerformance msg, bool cache = true )
        {
            return _performancecache.TryGetValue(performanceid, out msg, cache);
        }

        public bool TryGetValue( Sooid lyricsid, out Lyrics msg, bool cache = true )
        {
            return _lyricscache.TryGetValue(lyricsid, out msg, cache);
        }

        public bool TryGetValue( Sooid lyricsid, out MusicDb.LyricsOverlay msg, bool cache = true )
        {
            return _lyricscache.TryGetValue(lyricsid, out msg, cache);
        }

        public bool TryGetValue( Sooid lyricsid, out MusicDb.LocalLyrics msg, bool cache = true )
        {
            return _lyricscache.TryGetValue(lyricsid, out msg, cache);
        }

        /// <summary>
        /// Aux files have no TransactionCache, so this reads LOCAL_AUXFILE through TX.
        /// </summary>
        public bool TryGetValue( Sooid auxfileid, out MusicDb.LocalAuxFile msg, bool cache = true)
        {
            return _TryGetValue( auxfileid, KEY( LOCAL_AUXFILE, auxfileid ), out msg );
        }

        /// <summary>
        /// Builds the full combined track from the local, overlay and metadata records; a missing
        /// local record gives false. The overlay's metadata id takes precedence over the local one.
        /// </summary>
        public bool TryGetValue( long trackid, out TrackData data )
        {
            var tid = TinySooid.Get( trackid );
            MusicDb.LocalTrack local = null;
            Track metadata = null;
            MusicDb.TrackOverlay overlay = null;

            if( !TryGetValue( tid, out local, true ) )
            {
                data = null;
                return false;
            }

            TryGetValue( tid, out overlay, true );

            if( overlay != null && overlay.MetadataTrackId != null )
                TryGetValue( overlay.MetadataTrackId.Value, out metadata, true );
            else if( local.MetadataTrackId != null )
                TryGetValue( local.MetadataTrackId.Value, out metadata, true );

            data = new TrackData( _settings, local, metadata, overlay );
            return true;
        }

        /// <summary>
        /// Metadata id resolution starts from the local record's id, drops it if the overlay clears
        /// the base id, then takes the overlay's own id when set. Local M1 with a clear flag and
        /// overlay id M2 gives M2; the clear flag alone gives no metadata.
        /// </summary>
        public bool TryGetValue( long albumid, out AlbumData data, bool cache = true )
        {
            var aid = TinySooid.Get( albumid );
            MusicDb.LocalAlbum local = null;
            Album metadata = null;
            MusicDb.AlbumOverlay overlay = null;

            if( !TryGetValue( aid, out local, cache ) )
            {
                data = null;
                return false;
            }

            TryGetValue( aid, out overlay, cache );

            Sooid? metaid = local.MetadataAlbumId;
            if( overlay != null )
            {
                if( overlay.ClearBaseMetadataAlbumId == true )
                    metaid = null;
                if( overlay.MetadataAlbumId != null )
                    metaid = overlay.MetadataAlbumId.Value;
            }

            if( metaid != null ) TryGetValue( metaid.Value, out metadata, cache );

            data = new AlbumData(_settings, local, metadata, overlay );

            return true;
        }

        /// <summary>
        /// The performer exists if any of local, metadata or overlay exists. A source performer's
        /// overlay replaces the current one when there is none or its timestamp is strictly newer,
        /// with a missing timestamp counting as 0. Own overlay at 100 with sources at 150 and 120
        /// ends at 150.
        /// </summary>
        public bool TryGetValue( long performerid, out PerformerData data, bool cache = true )
        {
            var pid = TinySooid.Get( performerid );
            MusicDb.LocalPerformer local = null;
            Performer metadata = null;
            MusicDb.PerformerOverlay overlay = null;

            TryGetValue( pid, out local, cache );
            TryGetValue( pid, out metadata, cache );
            TryGetValue( pid, out overlay );

            if( local == null && metadata == null && overlay == null )
            {
                data = null;
                return false;
            }

            // Adopt overlay from a metadata link if it exist and is newer than the current overlay
            if (metadata != null)
            {
                foreach (var sid in metadata.SourcePerformerIds)
                {
                    MusicDb.PerformerOverlay childOverlay;
                    if (!TryGetValue(sid, out childOverlay, cache))
                        continue;

                    if (overlay != null && childOverlay.Timestamp.GetValueOrDefault() <= overlay.Timestamp.GetValueOrDefault())
                        continue; // current overlay is newer

                    overlay = childOverlay;
                }
            }

            data = new PerformerData( _images, _settings, local, metadata, overlay );
            return true;
        }

        /// <summary>
        /// Local or metadata must be present for the work to exist; an overlay alone is not enough.
        /// Source work overlays are adopted by the same newest-timestamp rule as for performers.
        /// </summary>
        public bool TryGetValue( long workid, out WorkData data, bool cache = true )
        {
            var pid = TinySooid.Get( workid );
            MusicDb.LocalWork local = null;
            Work metadata = null;
            MusicDb.WorkOverlay overlay = null;

            TryGetValue( pid, out local, cache );
            TryGetValue( pid, out metadata, cache );

            if( local == null && metadata == null )
            {
                data = null;
                return false;
            }

            TryGetValue( pid, out overlay );

            // Adopt overlay from a metadata link if it exist and is newer than the current overlay
            if (metadata != null)
            {
                foreach (var sid in metadata.SourceWorkIds)
                {
                    MusicDb.WorkOverlay childOverlay;
                    if (!TryGetValue(sid, out childOverlay, cache))
                        continue;

                    if (overlay != null && childOverlay.Timestamp.GetValueOrDefault() <= overlay.Timestamp.GetValueOrDefault())
                        continue; // current overlay is newer

                    overlay = childOverlay;
                }
            }

            data = new WorkData( local, metadata, overlay );
            return true;
        }

        /// <summary>
        /// Requires the local performance, and takes metadata only from its metadata id. overlay
        /// starts null, so the first source performance that has an overlay is taken, and later
        /// ones only if strictly newer.
        /// </summary>
        public bool TryGetValue( long performanceid, out PerformanceData data, bool cache = true )
        {
            var pid = TinySooid.Get( performanceid );
            MusicDb.LocalPerformance local = null;
            Performance metadata = null;
            MusicDb.PerformanceOverlay overlay = null;

            if( !TryGetValue( pid, out local, true ) )
            {
                data = null;
                return false;
            }

            if( local.MetadataPerformanceId != null )
                TryGetValue( local.MetadataPerformanceId.Value, out metadata, true );

            // Adopt overlay from a metadata link if it exist and is newer than the current overlay
            if (metadata != null)
            {
                foreach (var sid in metadata.SourcePerformanceIds)
                {
                    MusicDb.PerformanceOverlay childOverlay;
                    if (!TryGetValue(sid, out childOverlay, cache))
                        continue;

                    if (overlay != null && childOverlay.Timestamp.GetValueOrDefault() <= overlay.Timestamp.GetValueOrDefault())
                        continue; // current overlay is newer

                    overlay = childOverlay;
                }
            }

            data = new PerformanceData( local, metadata, overlay );
            return true;
        }

        /// <summary>
        /// Always returns true. data wraps the local aux file, which is null when none is stored.
        /// </summary>
        public bool TryGetValue( long auxfileid, out AuxFileData data, bool cache = true)
        {
            var auxsooid = TinySooid.Get( auxfileid );
            MusicDb.LocalAuxFile local = null;
            TryGetValue( auxsooid, out local, cache);

            data = new AuxFileData( local );

            return true;
        }

        /// <summary>
        /// The lyrics exist if local or metadata lyrics exist. The overlay stored for the
        /// metadata's lyrics id replaces the current overlay when there is none or when it is
        /// strictly newer.
        /// </summary>
        public bool TryGetValue( long lyricsid, out LyricsData data, bool cache = true )
        {
            var pid = TinySooid.Get( lyricsid );
            MusicDb.LocalLyrics local = null;
            Lyrics metadata = null;
            MusicDb.LyricsOverlay overlay = null;

            TryGetValue( pid, out local, cache );
            TryGetValue( pid, out metadata, cache );

            if( local == null && metadata == null )
            {
                data = null;
                return false;
            }

            TryGetValue( pid, out overlay, true );

            // Adopt overlay from a metadata link if it exist and is newer than the current overlay
            if (metadata != null)
            {
                MusicDb.LyricsOverlay childOverlay;
                if (TryGetValue(metadata.LyricsId, out childOverlay, cache))
                {
                    if (overlay == null || childOverlay.Timestamp.GetValueOrDefault() > overlay.Timestamp.GetValueOrDefault())
                        overlay = childOverlay;
                }
            }

            data = new LyricsData( local, metadata, overlay );
            return true;
        }

        /// <summary>
        /// Reads the stored LOAD_TRACK record. If its format version cannot be read, the record is
        /// rebuilt from the source records, written straight back to the key space and returned,
        /// and Upgrading is raised for that record.
        /// </summary>
        public bool TryGetValue( long trackid, out TrackLiteData data )
        {
            ByteBuffer bb;
            var key = KEY( LOAD_TRACK, trackid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new TrackLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    // cache false keeps the rebuild from filling the read caches.
                    bb = _GenerateTrack( trackid, false ).ToByteBuffer();
                    data = new TrackLiteData( bb );
                    _PutUnsafe(key, bb);
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Builds combined track data from whatever the caches and TX hold, and returns null when
        /// there is no local track. Metadata id resolution follows the album rule: the clear flag
        /// drops the local id, and the overlay's own id wins.
        /// </summary>
        private TrackData _GenerateTrack( long trackid, bool cache = true )
        {
            Track metadata = null;
            MusicDb.LocalTrack local = null;
            MusicDb.TrackOverlay overlay = null;

            var tid = TinySooid.Get( trackid );
            TryGetValue( tid, out local, cache );
            if (local == null)
                return null;
            TryGetValue( tid, out overlay, cache );

            Sooid? metaid = local.MetadataTrackId;
            if( overlay != null )
            {
                if( overlay.ClearBaseMetadataTrackId == true )
                    metaid = null;
                if( overlay.MetadataTrackId != null )
                    metaid = overlay.MetadataTrackId.Value;
            }

            if( metaid != null ) TryGetValue( metaid.Value, out metadata, cache );

            return new TrackData(_settings, local, metadata, overlay );
        }

        /// <summary>
        /// Same as the track reader, except that the rebuilt record is written through the
        /// transaction with _Put, so it reaches the key space at the next Flush.
        /// </summary>
        public bool TryGetValue( long albumid, out AlbumLiteData data )
        {
            ByteBuffer bb;
            var key = KEY( LOAD_ALBUM, albumid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new AlbumLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    bb = _GenerateAlbum( albumid, false ).ToByteBuffer();
                    data = new AlbumLiteData( bb );
                    _Put( key, bb );
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Throws when no local album exists, which PutAlbum relies on callers to avoid.
        /// </summary>
        private AlbumLiteData _GenerateAlbum( long albumid, bool cache = true )
        {
            AlbumData ret;
            if( TryGetValue( albumid, out ret, cache ) )
                return ret;
            throw new InvalidOperationException( string.Format( "missing album {0} ({1})", albumid, TinySooid.Get( albumid ) ) );
        }

        /// <summary>
        /// Same rebuild-on-version-error pattern for performer lite records.
        /// </summary>
        public bool TryGetValue( long performerid, out PerformerLiteData data, bool cache = true )
        {
            ByteBuffer bb;
            var key = KEY( LOAD_PERFORMER, performerid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new PerformerLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    bb = _GeneratePerformer( performerid, false ).ToByteBuffer();
                    data = new PerformerLiteData( bb );
                    _PutUnsafe(key, bb);
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Throws when none of local, metadata or overlay exists for the id.
        /// </summary>
        private PerformerLiteData _GeneratePerformer( long performerid, bool cache = true )
        {
            PerformerData ret;
            if( TryGetValue( performerid, out ret, cache ) )
                return ret;
            throw new InvalidOperationException( string.Format( "missing performer {0} ({1})", performerid, TinySooid.Get( performerid ) ) );
        }

        /// <summary>
        /// Reads a Tag directly through TX; tags have no cache.
        /// </summary>
        public bool TryGetValue( Sooid tagid, out MusicDb.Tag tag)
        {
            return _TryGetValue(tagid, KEY(TAG, tagid), out tag);
        }

        /// <summary>
        /// Tags go straight to TX under KEY(TAG, id), and a put replaces any record with that id.
        /// </summary>
        public void PutTag(MusicDb.Tag tag)
        {
            _Put(KEY(TAG, tag.TagId), tag);
        }

        /// <summary>
        /// Lazily decodes every record under the TAG prefix as a Tag. Each value buffer is released
        /// when the caller asks for the next item.
        /// </summary>
        public IEnumerable<MusicDb.Tag> LoadAllTags()
        {
            int count = 0;
            if( TX == null )
                throw new InvalidOperationException();
            foreach (var kv in TX.LoadPrefixedByUnordered( KEY( TAG ) ))
            {
                yield return (DecodeBinaryMessage<MusicDb.Tag>( kv.Value ));
                kv.Value.Release();
            }

            if( _trace )
                Debug.WriteTrace( "[music/db] loaded {0} Tag records", count );
        }

        /// <summary>
        /// Same rebuild-on-version-error pattern for work lite records.
        /// </summary>
        public bool TryGetValue( long workid, out WorkLiteData data )
        {
            ByteBuffer bb;
            var key = KEY( LOAD_WORK, workid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new WorkLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    bb = _GenerateWork( workid, false ).ToByteBuffer();
                    data = new WorkLiteData( bb );
                    _PutUnsafe(key, bb);
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Throws when neither a local nor a metadata work exists.
        /// </summary>
        private WorkLiteData _GenerateWork( long workid, bool cache = true )
        {
            WorkData ret;
            if( TryGetValue( workid, out ret, cache ) )
                return ret;
            throw new InvalidOperationException( string.Format( "missing work {0} ({1})", workid, TinySooid.Get( workid ) ) );
        }

        /// <summary>
        /// Same rebuild-on-version-error pattern for performance lite records.
        /// </summary>
        public bool TryGetValue( long performanceid, out PerformanceLiteData data )
        {
            ByteBuffer bb;
            var key = KEY( LOAD_PERFORMANCE, performanceid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new PerformanceLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    bb = _GeneratePerformance( performanceid, false ).ToByteBuffer();
                    data = new PerformanceLiteData( bb );
                    _PutUnsafe(key, bb);
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }
            data = null;
            return false;
        }

        //PerformanceData instances are purely memory objects - produced via this
        private PerformanceLiteData _GeneratePerformance( long performanceid, bool cache = true )
        {
            // Returns null instead of throwing when there is no local performance, and
            // PutPerformance checks for that null to skip the id.
            PerformanceData ret;
            if( TryGetValue( performanceid, out ret, cache ) )
                return ret;
            return null;
        }

        /// <summary>
        /// Besides rebuilding unreadable records, this reader builds and stores a LOAD_LYRICS
        /// record when none exists but lyrics data can be assembled, so the first read fills it in.
        /// </summary>
        public bool TryGetValue( long lyricsid, out LyricsLiteData data )
        {
            ByteBuffer bb;
            var key = KEY( LOAD_LYRICS, lyricsid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new LyricsLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    bb = _GenerateLyrics( lyricsid ).ToByteBuffer();
                    data = new LyricsLiteData( bb );
                    _PutUnsafe(key, bb);
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }

            LyricsData temp;
            if( TryGetValue( lyricsid, out temp ) )
            {
                bb = temp.ToByteBuffer();
                data = new LyricsLiteData( bb );
                _PutUnsafe(key, bb );
                data = new LyricsLiteData(bb);
                return true;
            }

            data = null;
            return false;
        }

        /// <summary>
        /// cache defaults to false, so calls that omit it leave the lyrics read caches untouched.
        /// </summary>
        private LyricsLiteData _GenerateLyrics( long lyricsid, bool cache = false )
        {
            LyricsData ret;
            if( TryGetValue( lyricsid, out ret, cache ) )
                return ret;
            throw new InvalidOperationException( string.Format( "missing lyrics {0} ({1})", lyricsid, TinySooid.Get( lyricsid ) ) );
        }

        /// <summary>
        /// Same rebuild-on-version-error pattern for aux file lite records.
        /// </summary>
        public bool TryGetValue( long auxfileid, out AuxFileLiteData data )
        {
            ByteBuffer bb;
            byte[] key = KEY( LOAD_AUXFILE, auxfileid );
            if( TX.TryGetValue( key, out bb ) )
            {
                try
                {
                    data = new AuxFileLiteData( bb );
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();
                    bb = _GenerateAuxFile( auxfileid ).ToByteBuffer();
                    data = new AuxFileLiteData( bb );
                    _PutUnsafe(key, bb);
                    return true;
                }
                finally
                {
                    bb.Release();
                }
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Builds the lite record from the combined AuxFileData for the id.
        /// </summary>
        private AuxFileLiteData _GenerateAuxFile(long auxfileid)
        {
            if( TryGetValue( auxfileid, out AuxFileData res ) )
                return res;
            throw new InvalidOperationException( string.Format( "missing auxfile {0} ({1})", auxfileid, TinySooid.Get( auxfileid ) ) );
        }

        /// <summary>
        /// Opens a transaction on the key space at the first access after construction or after a
        /// Flush. Instance reads and writes go through it, except _PutUnsafe and the migration
        /// scans over KS.
        /// </summary>
        private Transaction TX
        {
            get
            {
                if (_tx == null)
                    _tx = _ks.BeginTransaction();
                return _tx;
            }
        }

        /// <summary>
        /// Passes prefix bytes such as LOCAL_TRACK to the transaction's Preload.
        /// </summary>
        public void Preload( params byte[] subprefixes )
        {
            TX.Preload( subprefixes );
        }

        /// <summary>
        /// Renders a key from its prefix byte for trace output only. Prefixes not listed, such as
        /// OVERLAY_GENRE and DISMISSED_RECOMMENDATION, print as UNKNOWN. Mapping keys show their
        /// two ids but not the trailing type or flag byte.
        /// </summary>
        private string _PrettyPrintKey(byte[] r)
        {
            int idx = 1;
            switch( r[0] )
            {
                case MIGRATION_VERSION: return "MIGRATION_VERSION";
                case LIBRARY_SETTINGS: return "LIBRARY_SETTINGS";
                case METADATA_TRACK: return String.Format( "METADATA_TRACK[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case METADATA_ALBUM: return String.Format( "METADATA_ALBUM[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case METADATA_PERFORMER: return String.Format( "METADATA_PERFORMER[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case METADATA_WORK: return String.Format( "METADATA_WORK[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case METADATA_PERFORMANCE: return String.Format( "METADATA_PERFORMANCE[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case METADATA_LYRICS: return String.Format( "METADATA_LYRICS[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_TRACK: return String.Format( "LOCAL_TRACK[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_ALBUM: return String.Format( "LOCAL_ALBUM[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_PERFORMER: return String.Format( "LOCAL_PERFORMER[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_WORK: return String.Format( "LOCAL_WORK[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_PERFORMANCE: return String.Format( "LOCAL_PERFORMANCE[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_TRACK_TAGS: return String.Format( "LOCAL_TRACK_TAGS[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_LYRICS: return String.Format( "LOCAL_LYRICS[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case LOCAL_AUXFILE: return String.Format( "LOCAL_AUXFILE[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case OVERLAY_TRACK: return String.Format( "OVERLAY_TRACK[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case OVERLAY_ALBUM: return String.Format( "OVERLAY_ALBUM[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case OVERLAY_PERFORMER: return String.Format( "OVERLAY_PERFORMER[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case OVERLAY_WORK: return String.Format( "OVERLAY_WORK[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case OVERLAY_PERFORMANCE: return String.Format( "OVERLAY_PERFORMANCE[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case OVERLAY_LYRICS: return String.Format( "OVERLAY_LYRICS[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
                case FILEKEY_DATA: return String.Format( "FILEKEY_DATA[{0},{1}]", BinaryHelper.ReadGuid( r, ref idx ), BinaryHelper.ReadSooid( r, ref idx ) );
                case SIGNATURE_FILEKEY: return String.Format( "SIGNATURE_FILEKEY[{0},{1},{2}]", MusicBinaryHelper.ReadSHA1Hash( r, ref idx ), BinaryHelper.ReadGuid( r, ref idx ), BinaryHelper.ReadSooid( r, ref idx ) );
                case INVALIDATION_LINK: return String.Format( "INVALIDATION_LINK[{0},{1}]", BinaryHelper.ReadSooid( r, ref idx ), BinaryHelper.ReadSooid( r, ref idx ) );
                case TRACK_TO_ALBUM_EDITION: return String.Format( "TRACK_TO_ALBUM_EDITION[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case PERFORMER_BY_MERGEKEY: return String.Format( "PERFORMER_BY_MERGEKEY[{0},{1}]", BinaryHelper.ReadString( r, ref idx ), BinaryHelper.ReadSooid( r, ref idx ) );
                case WORK_BY_MERGEKEY: return String.Format( "WORK_BY_MERGEKEY[{0},{1}]", BinaryHelper.ReadString( r, ref idx ), BinaryHelper.ReadSooid( r, ref idx ) );
                case ALBUM_TRACK: return String.Format( "ALBUM_TRACK[{0},{1}]", BinaryHelper.ReadLong( r, ref idx ), BinaryHelper.ReadLong( r, ref idx ) );
                case CLUMPING_INVALIDATION_PRIMARY: return String.Format( "CLUMPING_INVALIDATION_PRIMARY[{0},{1}]", MusicBinaryHelper.ReadSHA1Hash( r, ref idx ), BinaryHelper.ReadLong( r, ref idx ) );
                case CLUMPING_INVALIDATION_SECONDARY: return String.Format( "CLUMPING_INVALIDATION_SECONDARY[{0},{1}]", MusicBinaryHelper.ReadSHA1Hash( r, ref idx ), BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_TRACK: return String.Format( "LOAD_TRACK[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_AUXFILE: return String.Format( "LOAD_AUXFILE[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_ALBUM: return String.Format( "LOAD_ALBUM[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_PERFORMER: return String.Format( "LOAD_PERFORMER[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_WORK: return String.Format( "LOAD_WORK[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_PERFORMANCE: return String.Format( "LOAD_PERFORMANCE[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case LOAD_LYRICS: return String.Format( "LOAD_LYRICS[{0}]", BinaryHelper.ReadLong( r, ref idx ) );
                case PERFORMER_MAPPING: return String.Format( "PERFORMER_MAPPING[{0},{1}]", BinaryHelper.ReadLong( r, ref idx ), BinaryHelper.ReadLong( r, ref idx ) );
                case WORK_MAPPING: return String.Format( "WORK_MAPPING[{0},{1}]", BinaryHelper.ReadLong( r, ref idx ), BinaryHelper.ReadLong( r, ref idx ) );
                case TAG: return String.Format( "TAG[{0}]", BinaryHelper.ReadSooid( r, ref idx ) );
            }
            return "UNKNOWN";
        }

        /// <summary>
        /// Needs no work, because TX opens a transaction lazily on first access.
        /// </summary>
        public void BeginTransaction()
        {
            // don't do anything ... until EndMutation
        }

        /// <summary>
        /// Ends a batch of changes by committing everything through Flush.
        /// </summary>
        public void EndMutation()
        {
            Flush();
        }

        /// <summary>
        /// Empties all six caches into the transaction first, which opens one if they hold
        /// anything, then commits it and drops it so the next access starts fresh. The read caches
        /// are cleared too, so later reads go back to storage. Statistics are logged only when the
        /// commit did some work.
        /// </summary>
        public void Flush()
        {
            // first flush to transaction
            _trackcache.Flush();
            _albumcache.Flush();
            _workcache.Flush();
            _performancecache.Flush();
            _performercache.Flush();
            _lyricscache.Flush();

            if( _tx != null )
            {
				if( _trace )
				{
                    // Pending keys are listed before Commit, while the transaction still holds
                    // them.
                    foreach( var key in _tx.PendingDeleteKeys )
                        Debug.WriteTrace("    deleting {0}", _PrettyPrintKey( key ) );
                    foreach( var k2 in _tx.PendingWriteKeys )
                        Debug.WriteTrace("    updating {0}", _PrettyPrintKey( k2 ) );
                }

                // Size and operation count are taken before Commit, and the elapsed time after it.
                var ops = _tx.OpCount;
                var size = _tx.Size;
                _tx.Commit( _trace );
                if( size > 0 || ops > 0 || _tx.ElapsedMilliseconds > 0 )
                {
                    _cumsize += size;
                    _cumops += ops;
                    _cumms += _tx.ElapsedMilliseconds;
                    Debug.WriteTrace( "[dbperf] flush {0} bytes, {1} ops in {2} ms (cumulative {3} bytes, {4} ops in {5} ms)", size, ops, _tx.ElapsedMilliseconds, _cumsize, _cumops, _cumms );
                }

                _tx = null;
            }
        }

        /// <summary>
        /// Copies every entry of ks_from into ks_to when a target is given, and tells op about each
        /// Sooid, tiny id and image id it finds. Message values are walked field by field, and
        /// index keys that embed tiny ids are decoded from the key. Prefixes with no branch are
        /// copied untouched. The only change to the data is in LOCAL_TRACK_TAGS, where values
        /// longer than 32768 characters are dropped.
        /// </summary>
        public static void Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to)
        {
            // Visits every Sooid field in a serialized message, and every long field whose name
            // contains ImageId or CoverId as an image id.
            Action<ByteBuffer> WalkPELRAVIA = (bb) =>
            {
                var bin = new PELRAVIA.BinaryReader(bb.Data);
                while (bin.Read())
                {
                    if (bin.DataType == DataType.Sooid)
                        op.VisitSooid(bin.Sooid);
                    if (bin.DataType == DataType.Long && bin.Name != null)
                    {
                        if (bin.Name.Contains("ImageId") || bin.Name.Contains("CoverId"))
                            op.VisitImage(bin.Int64);
                    }
                }
            };

            int i = 0;
            foreach (var kv in ks_from)
            {
                var key = kv.Key;
                var value = kv.Value;
                if( key[ 0 ] == MIGRATION_VERSION )
                {
                }
                else if( key[ 0 ] == METADATA_TRACK )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == METADATA_ALBUM )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == METADATA_PERFORMER )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == METADATA_WORK )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == METADATA_PERFORMANCE )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == METADATA_LYRICS )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_TRACK )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_ALBUM )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_PERFORMER )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_WORK )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_PERFORMANCE )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_TRACK_TAGS )
                {
                    // A tag with values of 100 and 40000 characters keeps only the 100-character
                    // one. The filtered set is serialized again and copied in place of the
                    // original value.
                    var tags = TagSerializer.Deserialize( value );
                    var filtered_tags = new MultiDictionary<string, string>();
                    foreach( var key2 in tags.Keys )
                    {
                        foreach( var value2 in tags.GetValues( key2 ) )
                        {
                            if( value2.Length <= 32768 )
                                filtered_tags.Add( key2, value2 );
                        }
                    }
                    value = TagSerializer.Serialize( filtered_tags );
                }
                else if( key[ 0 ] == LOCAL_LYRICS )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == LOCAL_AUXFILE )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_TRACK )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_ALBUM )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_PERFORMER )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_WORK )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_PERFORMANCE )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_LYRICS )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == OVERLAY_GENRE )
                {
                    WalkPELRAVIA( value );
                }
                else if( key[ 0 ] == TAG )
                {
                    // Tags are decoded in full because their items carry both Sooids and tiny ids,
                    // and the image id is a plain field.
                    var tag = global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<MusicDb.Tag>( value );

                    op.VisitImage( tag.ImageId );
                    foreach( var item in tag.Items )
                    {
                        op.VisitSooid( item.ItemId );
                        op.VisitTinySooid( item.TinyItemId );
                        op.VisitSooid( item.FileKey );
                        op.VisitTinySooid( item.TinyFileKey );
                    }
                }
                else if( key[ 0 ] == LIBRARY_SETTINGS )
                {
                    // probably contains local-specific data
                }
                else if( key[ 0 ] == FILEKEY_DATA )
                {
                    // FILEKEY_DATA keys carry no tiny ids, so the object id is read from the
                    // value.
                    int idx = 1;
                    var sbid = BinaryHelper.ReadGuid( key, ref idx );
                    var filekey = BinaryHelper.ReadSooid( key, ref idx );
                    i++;
                    var fkd = new FileKeyData( kv.Value, sbid, filekey );
                    op.VisitTinySooid( fkd.ObjectId );
                }
                else if( key[ 0 ] == SIGNATURE_FILEKEY )
                {
                    // keys only
                }
                else if( key[ 0 ] == INVALIDATION_LINK )
                {
                    // keys only
                }
                else if( key[ 0 ] == WORK_BY_MERGEKEY )
                {
                    // keys only
                }
                else if( key[ 0 ] == ALBUM_TRACK )
                {
                    // keys only
                    int idx = 1;
                    // ALBUM_TRACK keys hold the tiny album id followed by the tiny track id.
                    op.VisitTinySooid( BinaryHelper.ReadLong( key, ref idx ) );
                    op.VisitTinySooid( BinaryHelper.ReadLong( key, ref idx ) );
                }
                else if( key[ 0 ] == PERFORMER_MAPPING )
                {
                    // keys only
                    int idx = 1;
                    // Both ids in a performer mapping key are tiny ids, whichever direction the
                    // mapping runs.
                    var tinylefts = BinaryHelper.ReadLong( key, ref idx );
                    var tinyrights = BinaryHelper.ReadLong( key, ref idx );
                    op.VisitTinySooid( tinylefts );
                    op.VisitTinySooid( tinyrights );
                }
				else if( key[ 0 ] == WORK_MAPPING )
				{
                    int idx = 1;
                    var tinylefts = BinaryHelper.ReadLong( key, ref idx );
                    var tinyrights = BinaryHelper.ReadLong( key, ref idx );
                    op.VisitTinySooid( tinylefts );
                    op.VisitTinySooid( tinyrights );
				}
                else if( key[ 0 ] == CLUMPING_INVALIDATION_PRIMARY )
                {
                    // keys only
                }
                else if( key[ 0 ] == CLUMPING_INVALIDATION_SECONDARY )
                {
                    // keys only
                }
                else if( key[ 0 ] == LOAD_TRACK )
                {
                }
                else if( key[ 0 ] == LOAD_AUXFILE )
                {
                }
                else if( key[ 0 ] == LOAD_ALBUM )
                {
                    // keys only
                }
                else if( key[ 0 ] == LOAD_PERFORMER )
                {
                    // keys only
                }
                else if( key[ 0 ] == LOAD_WORK )
                {
                    // keys only
                }
                else if( key[ 0 ] == LOAD_PERFORMANCE )
                {
                    // keys only
                }
                else if( key[ 0 ] == LOAD_LYRICS )
                {
                }
                else if( key[ 0 ] == DISMISSED_RECOMMENDATION )
                {
                    // The string part of the key is skipped, and the object id after it is visited
                    // as a tiny id.
                    int idx = 1;
                    BinaryHelper.ReadString(key, ref idx);
                    var objid = BinaryHelper.ReadLong(key, ref idx);
                    op.VisitTinySooid( objid );
                }

                // With no target key space, the pass only visits ids.
                if( ks_to != null )
                    ks_to.Put(key, value);
                value.Release();
                i++;
            }

            VacuumOperation.Log.WriteInfo( "processed {0} music entries", i );
        }

        /// <summary>
        /// Reports four kinds of decode failure to the database as corruption and rethrows each
        /// unchanged, keeping the original stack. Other exceptions pass through without a report.
        /// </summary>
        private T PELRAVIADecodeWrap<T>(Func<T> cb)
        {
            try
            {
                return cb();
            }
            catch (InvalidDocumentVersionException ex)
            {
                _db.OnCorruptionDetected(ex);
                throw;
            }
            catch (System.IO.EndOfStreamException ex)
            {
                _db.OnCorruptionDetected(ex);
                throw;
            }
            catch (InvalidOperationException ex)
            {
                _db.OnCorruptionDetected(ex);
                throw;
            }
            catch (OverflowException ex)
            {
                _db.OnCorruptionDetected(ex);
                throw;
            }
        }

        /// <summary>
        /// The decode helpers used throughout this class, so that a failure to decode is reported
        /// as corruption.
        /// </summary>
        public IMessage DecodeBinaryMessage(byte[] s )
        {
            return PELRAVIADecodeWrap<IMessage>(() => Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(s));
        }

        public T DecodeBinaryMessage<T>(byte[] s)
        {
            return PELRAVIADecodeWrap(() => Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<T>(s));
        }

        public IMessage DecodeBinaryMessage( Base.ByteBuffer s )
        {
            return PELRAVIADecodeWrap<IMessage>(() => Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(s));
        }

        public T DecodeBinaryMessage<T>(Base.ByteBuffer s)
        {
            return PELRAVIADecodeWrap(() => Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<T>(s));
        }

        /// <summary>
        /// Dictionary key for the 0-&gt;1 migration grouping. Two keys are equal when both backend
        /// and file key match, and the hash combines the two with XOR.
        /// </summary>
        private struct StorageBackendFileKey
        {
            public Guid StorageBackendId;
            public Sooid FileKey;

            public StorageBackendFileKey(Guid sbid, Sooid fk)
            {
                StorageBackendId = sbid;
                FileKey = fk;
            }

            public override int GetHashCode()
            {
                return StorageBackendId.GetHashCode() ^ FileKey.GetHashCode();
            }

            public override bool Equals(object other)
            {
                var b = (StorageBackendFileKey)other;
                return b.StorageBackendId == StorageBackendId && b.FileKey == FileKey;
            }
        }

        // caching layer between us and the backing transaction
        private class TransactionCache<LOCAL, METADATA, OVERLAY>
            where LOCAL : class, IMessage
            where METADATA : class, IMessage
            where OVERLAY : class, IMessage
        {
            /// <summary>
            /// Keeps three dictionaries for each record kind: a read cache, pending writes and
            /// pending deletes. Put and Delete keep an id in at most one pending set per kind, and
            /// reads check pending deletes first, so a deleted id reads as missing until Flush. _db
            /// supplies key building, decoding and TX.
            /// </summary>
            private readonly MusicDatabase _db;
            /// <summary>
            /// Prefix bytes for the three record kinds, fixed at construction.
            /// </summary>
            private Byte LOCAL_KEY;
            private Byte METADATA_KEY;
            private Byte OVERLAY_KEY;

            public TransactionCache( MusicDatabase db, Byte local_key, Byte metadata_key, Byte overlay_key )
            {
                _db = db;
                LOCAL_KEY = local_key;
                METADATA_KEY = metadata_key;
                OVERLAY_KEY = overlay_key;
            }

            private Dictionary<Sooid, METADATA> _cached_metadata = new Dictionary<Sooid, METADATA>();
            private Dictionary<Sooid, METADATA> _pending_metadata = new Dictionary<Sooid, METADATA>();
            private HashSet<Sooid> _pending_delete_metadata = new HashSet<Sooid>();

            private Dictionary<Sooid, OVERLAY> _cached_overlay = new Dictionary<Sooid, OVERLAY>();
            private Dictionary<Sooid, OVERLAY> _pending_overlay = new Dictionary<Sooid, OVERLAY>();
            private HashSet<Sooid> _pending_delete_overlay = new HashSet<Sooid>();

            private Dictionary<Sooid, LOCAL> _cached_local = new Dictionary<Sooid, LOCAL>();
            private Dictionary<Sooid, LOCAL> _pending_local = new Dictionary<Sooid, LOCAL>();
            private HashSet<Sooid> _pending_delete_local = new HashSet<Sooid>();

            /// <summary>
            /// Writes each kind's pending records and deletes into the transaction, then empties
            /// all three dictionaries of that kind, read cache included. Puts run before deletes,
            /// but no id is in both sets, so the order does not change the outcome.
            /// </summary>
            public void Flush()
            {
                int target = 1024; // a spike will cause us to resize back down near this length
                foreach (var kv in _pending_metadata)
                    _db._Put(MusicDatabase.KEY(METADATA_KEY, kv.Key), kv.Value);
                foreach (var kv in _pending_delete_metadata)
                    _db.TX.Delete(MusicDatabase.KEY(METADATA_KEY, kv));
                _pending_metadata.Clear(); _pending_metadata.TrimExcess(target);
                _pending_delete_metadata.Clear(); _pending_delete_metadata.TrimExcess(target);
                _cached_metadata.Clear(); _cached_metadata.TrimExcess(target);

                foreach (var kv in _pending_overlay)
                    _db._Put(MusicDatabase.KEY(OVERLAY_KEY, kv.Key), kv.Value);
                foreach (var kv in _pending_delete_overlay)
                    _db.TX.Delete(MusicDatabase.KEY(OVERLAY_KEY, kv));
                _pending_overlay.Clear(); _pending_overlay.TrimExcess(target);
                _pending_delete_overlay.Clear(); _pending_delete_overlay.TrimExcess(target);
                _cached_overlay.Clear(); _cached_overlay.TrimExcess(target);

                foreach (var kv in _pending_local)
                    _db._Put(MusicDatabase.KEY(LOCAL_KEY, kv.Key), kv.Value);
                foreach (var kv in _pending_delete_local)
                    _db.TX.Delete(MusicDatabase.KEY(LOCAL_KEY, kv));
                _pending_local.Clear(); _pending_local.TrimExcess(target);
                _pending_delete_local.Clear(); _pending_delete_local.TrimExcess(target);
                _cached_local.Clear(); _cached_local.TrimExcess(target);
            }

            /// <summary>
            /// A pending delete hides any value. The read cache and pending writes come next;
            /// otherwise TX is read and, with cache set, the result is kept until Flush. A Put
            /// followed by TryGetValue returns the object that was put, before any Flush.
            /// </summary>
            public bool TryGetValue(Sooid id, out METADATA msg, bool cache = true )
            {
                msg = default( METADATA );
                if (_pending_delete_metadata.Contains(id))
                    return false;
                if (_cached_metadata.TryGetValue(id, out msg))
                    return true;
                if (_pending_metadata.TryGetValue(id, out msg))
                    return true;
                if (_db._TryGetValue(id, MusicDatabase.KEY(METADATA_KEY, id), out msg))
                {
                    if( cache )
                        _cached_metadata[id] = msg;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Drops any cached read and pending delete for the id, and records the object itself
            /// rather than a copy, so changes made to it before Flush are written.
            /// </summary>
            public void Put(Sooid id, METADATA msg)
            {
                _cached_metadata.Remove(id);
                _pending_delete_metadata.Remove(id);
                _pending_metadata[id] = msg;
            }

            /// <summary>
            /// Drops any cached or pending copy, then marks the id so reads return false until
            /// Flush deletes the key.
            /// </summary>
            public void DeleteMetadata(Sooid id)
            {
                _cached_metadata.Remove(id);
                _pending_metadata.Remove(id);
                _pending_delete_metadata.Add(id);
            }

            /// <summary>
            /// Same lookup order as the metadata overload, over the overlay dictionaries.
            /// </summary>
            public bool TryGetValue(Sooid id, out OVERLAY msg, bool cache = true)
            {
                msg = default( OVERLAY );
                if (_pending_delete_overlay.Contains(id))
                    return false;
                if (_cached_overlay.TryGetValue(id, out msg))
                    return true;
                if (_pending_overlay.TryGetValue(id, out msg))
                    return true;
                if (_db._TryGetValue(id, MusicDatabase.KEY(OVERLAY_KEY, id), out msg))
                {
                    if (cache)
                        _cached_overlay[id] = msg;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same rules as the metadata Put, for overlays.
            /// </summary>
            public void Put(Sooid id, OVERLAY msg)
            {
                _cached_overlay.Remove(id);
                _pending_delete_overlay.Remove(id);
                _pending_overlay[id] = msg;
            }

            public void DeleteOverlay(Sooid id)
            {
                _cached_overlay.Remove(id);
                _pending_overlay.Remove(id);
                _pending_delete_overlay.Add(id);
            }

            /// <summary>
            /// Same lookup order as the metadata overload, over the local dictionaries.
            /// </summary>
            public bool TryGetValue(Sooid id, out LOCAL msg, bool cache = true)
            {
                msg = default( LOCAL );
                if (_pending_delete_local.Contains(id))
                    return false;
                if (_cached_local.TryGetValue(id, out msg))
                    return true;
                if (_pending_local.TryGetValue(id, out msg))
                    return true;
                if (_db._TryGetValue(id, MusicDatabase.KEY(LOCAL_KEY, id), out msg))
                {
                    if (cache)
                        _cached_local[id] = msg;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same rules as the metadata Put, for local records.
            /// </summary>
            public void Put(Sooid id, LOCAL msg)
            {
                _cached_local.Remove(id);
                _pending_delete_local.Remove(id);
                _pending_local[id] = msg;
            }

            public void DeleteLocal(Sooid id)
            {
                _cached_local.Remove(id);
                _pending_local.Remove(id);
                _pending_delete_local.Add(id);
            }

            /// <summary>
            /// Counts read-cache and pending-write entries of all three kinds; pending deletes are
            /// not included.
            /// </summary>
            internal int CachedEntryCount { get { return _cached_local.Count + _pending_local.Count + _cached_metadata.Count + _pending_metadata.Count + _cached_overlay.Count + _pending_overlay.Count; } }
        }

    }
}
