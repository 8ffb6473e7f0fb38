/*
 * Holds the library's in-memory state. It contains entity dictionaries keyed by id or name,
 * multi-maps for reverse lookups, per-profile data tables, a string deduplication table, and the
 * setting bits and counters used by memory reporting and maintenance GC. The constructor takes the
 * state, image, playback, API and playlist collaborators, points the API and playlist manager back
 * at this library, and subscribes to image-not-found events. When an image is missing, that
 * handler clears the cached metadata image of each album using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using Eldelin.Broker.Audio;
using Metadata.Messages;
using Base;
using Zalsabex.Media;
using Eldelin.Broker.Transport.Music;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// Gates all memory reporting. Both entry points return immediately when this bit reads
        /// false.
        /// </summary>
        private Bit _enableLogging = Bits.Get("zalsabex.broker.core.memory_stats");
        /// <summary>
        /// CPU baseline for ordinary reports. A timestamp of zero means no sample has been taken
        /// yet.
        /// </summary>
        private TimeSpan _prevCpuTime;
        private long _prevTimestamp;
        /// <summary>
        /// Because the field is ThreadStatic, each thread gets its own builder, created lazily on
        /// that thread's first report.
        /// </summary>
        [ThreadStatic] private static System.Text.StringBuilder _sb;
        /// <summary>
        /// Guards the GC-report CPU baseline below, since GC snapshots can be reported from any
        /// thread.
        /// </summary>
        private readonly object _gcCpuLock = new object();
        private TimeSpan _gcPrevCpuTime;
        private long _gcPrevTimestamp;

        // Maintenance-window GC: issue a compacting blocking GC at the end of a
        // heavy-work window (status RUNNING→IDLE) so retained pages the process
        // loads during the window (deserialized metadata, dedup strings, etc.)
        // get returned to the OS rather than stranded on the heap.
        private readonly Bit _bit_maintgc = Bits.Get("zalsabex.broker.core.maintenance_window_gc");
        /// <summary>
        /// Read as a string that defaults to threshold. Only everyn changes the behavior.
        /// </summary>
        private readonly Bit _bit_maintgc_mode = Bits.Get("zalsabex.broker.core.maintenance_window_gc_mode");
        /// <summary>
        /// Growth threshold in MiB, defaulting to 512 when read.
        /// </summary>
        private readonly Bit _bit_maintgc_thresh = Bits.Get("zalsabex.broker.core.maintenance_window_gc_threshold_mb");
        /// <summary>
        /// Window interval for everyn mode, defaulting to 1 and clamped to at least 1 when read.
        /// </summary>
        private readonly Bit _bit_maintgc_everyn = Bits.Get("zalsabex.broker.core.maintenance_window_gc_every_n");
        /// <summary>
        /// Heap size in bytes at the last successful baseline capture. Zero means none, and the
        /// current heap is then used instead.
        /// </summary>
        private long _maintgc_baseline_bytes;
        /// <summary>
        /// Counts every maintenance-window decision step, including skipped ones. It drives everyn
        /// mode and labels the log lines.
        /// </summary>
        private int _maintgc_window_counter;
        /// <summary>
        /// 1,048,576 bytes. Used to convert sizes to MiB in logs and thresholds.
        /// </summary>
        private const long MB = 1024L * 1024L;

        /// <summary>
        /// Profile tables keyed by a long id, each holding an array of per-profile records. Their
        /// counts feed the dicts.profile estimate at 48 bytes per entry.
        /// </summary>
        private readonly Dictionary<long, LibraryProfileRatingData[]> _profile_rating_data = new Dictionary<long, LibraryProfileRatingData[]>();
        private readonly Dictionary<long, LibraryProfileFavoriteBanData[]> _profile_favoriteban_data = new Dictionary<long, LibraryProfileFavoriteBanData[]>();
        private readonly Dictionary<FolderKey, LibraryProfileFavoriteBanData[]> _folder_favoriteban_data = new Dictionary<FolderKey, LibraryProfileFavoriteBanData[]>();
        private readonly Dictionary<long, LibraryProfileListenLaterData[]> _profile_listenlater_data = new Dictionary<long, LibraryProfileListenLaterData[]>();
        private readonly Dictionary<long, LibraryProfileLastPlay[]> _profile_plays = new Dictionary<long, LibraryProfileLastPlay[]>();
        private readonly Dictionary<System.Guid, int> _profile_playcount=new Dictionary<System.Guid,int>();

        //constructor:
        private readonly ImageCollection _images;
        private readonly LibraryApi _api;
        private readonly IPlaylistManager _playlistapi;
        private readonly PlaybackManager _playbackmanager;
        private readonly State _state;
        /// <summary>
        /// Starts true and is cleared only by assignment, so IsInitialLoad reports true until then.
        /// </summary>
        private bool _is_initial_load = true;
        /// <summary>
        /// Defaults to true, so CheckForLoadFailure throws until a successful load sets this to
        /// false.
        /// </summary>
        private bool _load_failed = true;

        private bool _recentlyAddedSeeded;
        /// <summary>
        /// Width of the recently-added window in days, against which album LatestAdded times are
        /// compared.
        /// </summary>
        private const int RecentlyAddedWindowDays = 45;

        private LibraryMutationEnv _env;
        private MusicStorageManager _storagemanager;
        private LibraryIndex _index;
        private GenreHierarchy _genrehierarchy;
        private GenreMappings _genremappings;
        private Slurp _slurp;
        private LibraryTagManager _tagmanager;
        private Eldelin.Metadata.Proxy _legacymdproxy;
        private MobileSyncManager _mobilesyncmanager;
        private MusicDatabase _db;
        private Database _brokerdb;
        private ProfileDb _profiledb;
        private PlaylistDb _playlistdb;
        private LibraryTasteSummary _tastesummary;
        private LibrarySettings _settings;
        private Identification _identification;
        private UpdateMetadata _updatemetadata;
        private LibraryAdditionalImages _additionalimages;
        private LibraryAnalysis _analysis;
        private LibraryReTagExtract _retagextract;
        private LibraryFolderImages _folderimages;

        private bool _query_simulation_init_done;
        private bool _query_simulation_needs_cleaning;
        private bool _upgrading;
        private bool _all_credit_roles_loaded;
        private long _library_endmutations_since_stats;
        private const int SIMULATIONS_PER_GROUP = 50;
        private int _qeury_endmutation_loops = 2000;
        private List<QueryPerformanceSimulator> _query_simulations = new List<QueryPerformanceSimulator>();
        private List<QueryPerformanceParams> _query_simulation_params_queue = new List<QueryPerformanceParams>();

        /// <summary>
        /// Read with a default of true, so 404 clearing stays on unless the bit is explicitly set
        /// to false.
        /// </summary>
        private Bit _bit_clear_album_image_on_404 = Bits.Get("zalsabex.broker.core.clear_album_image_on_404");
        private DateTime _last_library_stats_log = DateTime.MinValue;
        private HashSet<long> _visited_mapping_performers = new HashSet<long>();
        private HashSet<long> _visited_mapping_works = new HashSet<long>();

        private readonly Dictionary<long, LibraryPerformer> _performers = new Dictionary<long, LibraryPerformer>();
        private readonly Dictionary<long, LibraryAlbum> _albums = new Dictionary<long, LibraryAlbum>();
        // Live set of loaded albums whose LatestAdded client time is within
        // the RecentlyAdded time window.  See LibraryAlbum.InRecentlyAddedSet
        // for the invariant.  Touched only through the centralized mutation
        // pipeline and seed points.
        private readonly HashSet<LibraryAlbum> _recentlyAddedAlbums = new HashSet<LibraryAlbum>();
        /// <summary>
        /// Internal rather than private so other broker types can read the track table directly.
        /// Service tracks are kept separately and counted together with these in memory reports.
        /// </summary>
        internal readonly Dictionary<long, LibraryTrack> _tracks = new Dictionary<long, LibraryTrack>();
        private readonly Dictionary<long, LibraryTrack> _servicetracks = new Dictionary<long, LibraryTrack>();
        private readonly Dictionary<long, LibraryAlbum> _servicealbums = new Dictionary<long, LibraryAlbum>();
        private readonly Dictionary<long, LibraryPerformance> _performances = new Dictionary<long, LibraryPerformance>();
        private readonly Dictionary<long, LibraryWork> _works = new Dictionary<long, LibraryWork>();
        /// <summary>
        /// Genres are matched with LibraryGenre.NameComparer. The other string-keyed tables use the
        /// default ordinal, case-sensitive comparison.
        /// </summary>
        private readonly Dictionary<string, LibraryGenre> _genres = new Dictionary<string, LibraryGenre>(LibraryGenre.NameComparer);
        private readonly Dictionary<string, LibraryLabel> _labels = new Dictionary<string, LibraryLabel>();
        private readonly Dictionary<string, LibraryCountry> _countries = new Dictionary<string, LibraryCountry>();
        private readonly Dictionary<FolderKey, LibraryFolder> _folders = new Dictionary<FolderKey, LibraryFolder>();
        private readonly Dictionary<SkippedFileKey, SkippedFile> _skippedfiles = new Dictionary<SkippedFileKey, SkippedFile>();
        private readonly Dictionary<string, LibraryPlace> _places = new Dictionary<string, LibraryPlace>();
        private readonly Dictionary<string, LibraryPeriod> _periods = new Dictionary<string, LibraryPeriod>();
        private readonly Dictionary<string, LibraryForm> _forms = new Dictionary<string, LibraryForm>();
        private readonly Dictionary<string, LibraryCreditRole> _creditroles = new Dictionary<string, LibraryCreditRole>();

        internal readonly Dictionary<long, LibraryAuxFile> _auxfiles = new Dictionary<long, LibraryAuxFile>();
        private readonly Dictionary<Guid, LibraryProfileHistory> _historycache = new Dictionary<Guid, LibraryProfileHistory>();

        private readonly QueryManager _querymanager = new QueryManager(true, true);

        /// <summary>
        /// Maps an album id to the albums that mark themselves as duplicates of it, so
        /// GetInverseUserIsDuplicateOf can answer which albums point at a given one.
        /// </summary>
        private readonly MultiDictionary<long, LibraryAlbum> _inverse_userisduplicateof = new MultiDictionary<long, LibraryAlbum>();
        private readonly MultiDictionary<long, LibraryAlbum> _imagetoalbum = new MultiDictionary<long, LibraryAlbum>();
        private readonly MultiDictionary<long, LibraryTrack> _tracks_by_recording = new MultiDictionary<long, LibraryTrack>();
        private readonly MultiDictionary<long, LibraryTrack> _tracks_by_roonid = new MultiDictionary<long, LibraryTrack>();
        private readonly MultiDictionary<long, LibraryAlbum> _albums_by_roonid = new MultiDictionary<long, LibraryAlbum>();

        /// <summary>
        /// Maps each string to the single instance kept for it, so equal strings read at different
        /// times can share one object.
        /// </summary>
        internal readonly Dictionary<string, string> _deduper = new Dictionary<string, string>();

        // Fields populated by Library::Clumping after each run. Enables targeted, narrow
        // invalidations on relevant mutations.
        // On Start Playing, the track should be invalidated from Primary
        // On mutations that concern clumping keys, they should be invalidated from Secondary
        // (Either because their Primary(listen key) or Secondary(display key) has changed)
        internal readonly MultiDictionary<SHA1Hash, LibraryTrack> _clumping_invalidation_primary = new MultiDictionary<SHA1Hash, LibraryTrack>();
        internal readonly MultiDictionary<SHA1Hash, LibraryTrack> _clumping_invalidation_secondary = new MultiDictionary<SHA1Hash, LibraryTrack>();
        internal readonly MultiDictionary<SHA1Hash, LibraryAuxFile> _clumping_invalidation_auxfiles = new MultiDictionary<SHA1Hash, LibraryAuxFile>();
        // The identical reasoning applies to Canonical mappings 
        internal readonly MultiValueDictionary<long, PerformerMapping> _performer_mappings = new MultiValueDictionary<long, PerformerMapping>(null);
        internal readonly MultiValueDictionary<long, PerformerMapping> _performer_mappings_inv = new MultiValueDictionary<long, PerformerMapping>(null);
        internal readonly MultiValueDictionary<long, long> _performer_dependencies = new MultiValueDictionary<long, long>(null);
        internal readonly MultiValueDictionary<long, WorkMapping> _work_mappings = new MultiValueDictionary<long, WorkMapping>(null);
        internal readonly MultiValueDictionary<long, WorkMapping> _work_mappings_inv = new MultiValueDictionary<long, WorkMapping>(null);
        internal readonly MultiValueDictionary<long, long> _work_dependencies = new MultiValueDictionary<long, long>(null);
        // Collation-merge support: survives the work_mappings clean-slate so it can be
        // consulted immediately at track[upsert] time.
        internal readonly MultiDictionary<WorkMergeKey, LibraryWork> _works_by_mergekey = new MultiDictionary<WorkMergeKey, LibraryWork>();
        // Always maintained incrementally (unlike the clean-slate _work_mappings_inv) — consulted
        // on every clump mutation to translate PerformerMapping additions/removals into
        // LibraryPerformance PerformerCluster/Version adds and removes.
        internal readonly MultiDictionary<LibraryWork, LibraryPerformance> _performances_by_work = new MultiDictionary<LibraryWork, LibraryPerformance>();

        //public:
        public event System.Action<Library> PlaysDeleted;
        public event System.Action<Library, Play> PlayRecorded;
        public event System.Action<Library, Recent> RecentRecorded;
        public event System.Action<Library, System.Guid, long> RecentDeleted; // guid of recent, rev of recent deleted

        /// <summary>
        /// The back-references are set after all fields are stored, so the API and playlist manager
        /// see a library whose collaborators are already in place.
        /// </summary>
        public Library( State state, ImageCollection images, PlaybackManager playbackmanager, LibraryApi api, IPlaylistManager playlistapi )
        {
            _state = state;
            _images = images;
            _playbackmanager = playbackmanager;
            _api = api;
            _playlistapi = playlistapi;
            _api.Library = this;
            _playlistapi.Library = this;
            // After construction, a missing image triggers ev_imagenotfound for each such event.
            _images.ImageNotFound += ev_imagenotfound;
        }

        private void ev_imagenotfound( long imageid )
        {
            Log.WriteTrace( $"[library] Image {imageid} not found" );
            if( !_bit_clear_album_image_on_404.GetBool( true ) )
            {
                return;
            }
            // Every album mapped to the missing image is handled. An album counts as cleared only
            // if its local record links to a metadata album that can also be loaded.
            foreach( var album in GetAlbumsByImageId( imageid ) )
            {
                bool cleared = false;
                var albumsooid = TinySooid.Get( album.AlbumId );
                MusicDb.LocalAlbum localalbum;
                if( _db.TryGetValue( albumsooid, out localalbum, true ) && localalbum.MetadataAlbumId.HasValue )
                {
                    Eldelin.Msg.Metadata.Album metadataalbum;
                    if( _db.TryGetValue( localalbum.MetadataAlbumId.Value, out metadataalbum, true ) )
                    {
                        // Dropping UserData and pushing the album through UpdateAlbum replaces the
                        // stored metadata album with one that has no cached image data.
                        metadataalbum.UserData = null;
                        UpdateAlbum( null, metadataalbum, null );
                        cleared = true;
                    }
                }
                if( cleared )
                {
                    Log.WriteTrace( $"[library]     clearing metadata image cache for {album}" );
                }
                else
                {
                    Log.WriteTrace( $"[library]     could not clear metadata image cache for {album}" );
                }
            }
        }

        /// <summary>
        /// Guard for operations that must not run on state from a failed or unfinished load.
        /// Because _load_failed starts true, it throws until the load flag is cleared.
        /// </summary>
        private void CheckForLoadFailure()
        {
            if( _load_failed )
            {
                throw new InvalidOperationException( "broker db load previously failed. refusing to continue" );
            }
        }

        /// <summary>
        /// Registers the reverse link in the multi-map. RemoveUserIsDuplicateOf must be called with
        /// the same pair to undo it.
        /// </summary>
        public void AddUserIsDuplicateOf( LibraryAlbum album, long is_duplicate_of_album_id )
        {
            _inverse_userisduplicateof.Add( is_duplicate_of_album_id, album );
        }

        public void RemoveUserIsDuplicateOf( LibraryAlbum album, long is_duplicate_of_album_id )
        {
            _inverse_userisduplicateof.Remove( is_duplicate_of_album_id, album );
        }

        public IEnumerable<LibraryAlbum> GetInverseUserIsDuplicateOf( long album_id )
        {
            return _inverse_userisduplicateof.GetValues( album_id );
        }

        /// <summary>
        /// Lookup only: it returns the stored instance if one exists and otherwise returns s itself
        /// without recording it.
        /// </summary>
        public string DedupeNoPersist( string s )
        {
            if( s == null )
            {
                return null;
            }
            if( _deduper.TryGetValue( s, out var sDetachedValue ) )
            {
                return sDetachedValue;
            }
            return s;
        }

        /// <summary>
        /// For example, the first call with "Jazz" stores that instance. A later call with an equal
        /// but separate "Jazz" string returns the first instance, so the second one can be
        /// collected. Null is passed through and never stored.
        /// </summary>
        public string Dedupe( string s )
        {
            if( s == null )
            {
                return null;
            }
            if( _deduper.TryGetValue( s, out var sDetachedValue ) )
            {
                return sDetachedValue;
            }
            _deduper[ s ] = s;
            return s;
        }

        /// <summary>
        /// Returns false when there is no lyrics record for the id, and otherwise returns the
        /// record's own HasLRC value.
        /// </summary>
        public bool HasLRC( long lyricsid )
        {
            LyricsLiteData data;
            if( _db.TryGetValue( lyricsid, out data ) )
            {
                return data.HasLRC;
            }
            return false;
        }
    }
}
