/*
 * Loads or reloads the music library against a broker database. If a database was already
 * attached, Init first disposes the previous components and empties every in-memory index and
 * profile table. It then builds new storage, database, playlist, profile and worker objects and
 * replays saved profile data before loading files. Progress and failure are reported through
 * _state.LoadStatus, and a failed load sets _load_failed, which IsLoadFailed and IsAvailable
 * expose. OnUpgrading is wired to the database's Upgrading event, so a migration during the first
 * load is reported.
 */
using System;
using System.Linq;

using Base;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// The new interface for the this.  It used to be that you could just say new Library(status) but
        /// that support has been removed now because it is much easier to simply say, "look, there is
        /// enough storage to boot (whatever that means) but let's not try to do this whole load shebang
        /// (that was all sorts of confusing) until later".  In any case in a couple minutes you instruct
        /// the library to try to load it!
        /// </summary>
        public void Init(Database db)
        {
            // Make sure we clear out any old stuff in case this is a reload.
            
            if (_brokerdb != null)
            {
                // Reaching this teardown means an earlier Init set _brokerdb, and that earlier
                // Init also created _storagemanager, which is why Disable is called without a null
                // check.
                if (_mobilesyncmanager != null)
                    _mobilesyncmanager.Dispose();

                _storagemanager.Disable();

                _identification?.Dispose();
                _updatemetadata?.Dispose();
                _analysis?.Dispose();
                _retagextract?.Dispose();
                _additionalimages?.Dispose();
                _folderimages?.Dispose();
                _tastesummary?.Dispose();

                // These workers are rebuilt further down when the new database is present.
                _identification = null;
                _updatemetadata = null;
                _analysis = null;
                _folderimages = null;
                _additionalimages = null;
                _tagmanager = null;

                // Database handles are released after the workers. Setting them to null means a
                // reload that fails before reassignment leaves no old handle reachable through
                // these fields.
                _db?.Dispose();
                _playlistdb?.Dispose();
                _profiledb?.Dispose();
                _slurp?.Dispose();

                _db = null;
                _playlistdb = null;
                _profiledb = null;
                _slurp = null;

                // Every lookup table is emptied so the reload fills it from the new database
                // instead of mixing in entities from the old one.
                _deduper.Clear();
                _clumping_invalidation_primary.Clear();
                _clumping_invalidation_secondary.Clear();
                _inverse_userisduplicateof.Clear();

                _profile_favoriteban_data.Clear();
                _folder_favoriteban_data.Clear();
                _profile_listenlater_data.Clear();
                _profile_rating_data.Clear();
                _profile_plays.Clear();
                _profile_playcount.Clear();

                _performers.Clear();
                _albums.Clear();
                _tracks.Clear();
                _servicetracks.Clear();
                _servicealbums.Clear();
                _imagetoalbum.Clear();
                _performances.Clear();
                _works.Clear();
                _genres.Clear();
                _labels.Clear();
                _auxfiles.Clear();
                _countries.Clear();
                _folders.Clear();
                _skippedfiles.Clear();
                _places.Clear();
                _periods.Clear();
                _forms.Clear();
                // Resetting this flag lets EnsureLoadAllCreditRoles fill _creditroles again after
                // the clear.
                _all_credit_roles_loaded = false;
                _creditroles.Clear();
                // Dropping cached histories means GetHistory builds fresh ones for the reloaded
                // data.
                _historycache.Clear();
                _playlistapi.Clear();
                _deduper.Clear();
                _clumping_invalidation_primary.Clear();
                _clumping_invalidation_secondary.Clear();
                _performer_mappings.Clear();
                _performer_mappings_inv.Clear();
                _performer_dependencies.Clear();
                _work_mappings.Clear();
                _work_mappings_inv.Clear();
                _work_dependencies.Clear();
                
                
                _works_by_mergekey.Clear();
                _performances_by_work.Clear();
                _index?.Dispose();
            }

            // A new metadata proxy is built on every call, including when db is null.
            _legacymdproxy = new Eldelin.Metadata.Proxy(_state.HttpCache, null);

            _brokerdb    = db;
            // LoadStatus is told loading has started before any work, so the failure notifications
            // in the catch below always follow a loading notification.
            _state.LoadStatus.NotifyIsLibraryLoading(true);

            SentryHelper.AddBreadcrumb("Library loading started", "library", Crumb.Info, "Init");
            
            // Marks the first load so that OnUpgrading reports database migrations that happen
            // during it.
            _is_initial_load = true;

            _load_failed = false;

            // The storage manager is created even without a database, and the API object is
            // pointed at the same instance.
            _storagemanager = new MusicStorageManager(_state, _state.Storage, _state.Images, this);

            _api._storagemanager = _storagemanager;

            // Mobile sync exists only when the configuration supports it, which is why other
            // methods reach it through ?.
            if (_state.Config.MobileSupported)
                _mobilesyncmanager = new MobileSyncManager(_state, this);

            if (_brokerdb != null)
            {
                try
                {
                    _db = new MusicDatabase(_brokerdb);
                    // The same LibrarySettings instance is stored on both the library and the
                    // database wrapper.
                    _db._settings = _settings = new LibrarySettings(this);
                    _db._images = _images;

                    // The handler is attached before MigrateIfNeeded so that an upgrade started by
                    // the migration reaches OnUpgrading.
                    _db.Upgrading += _ => OnUpgrading();
                    
                    _db.MigrateIfNeeded(_state);

                    _playlistdb = new PlaylistDb(_state, _brokerdb);
                    _playlistdb.MigrateIfNeeded();

                    _profiledb = new ProfileDb(_state, _brokerdb);
                    _genrehierarchy = new GenreHierarchy(this, _brokerdb.DataDirectory);
                    _genremappings = new GenreMappings(this, _brokerdb.DataDirectory);

                    _slurp = new Slurp(_state, this);
                    _identification = new Identification(_state, this);
                    _updatemetadata = new UpdateMetadata(_state, this);
                    // _env must exist before the _Load* calls below, because each of them starts
                    // with _DirtyAll, which dirties entities through _env.
                    _env = new LibraryMutationEnv(this);
                    _index = new LibraryIndex(this);
                    _additionalimages = new LibraryAdditionalImages(_state, this);

                    _analysis = new LibraryAnalysis(_state, this);
                    _retagextract = new LibraryReTagExtract(_state, this);
                    _folderimages = new LibraryFolderImages(_state, this);
                    _tagmanager = new LibraryTagManager(_state, this);
                    _tastesummary = new LibraryTasteSummary(_state, this);

                    LogMemoryReport("init.before_load");

                    // Profile plays, favorite and ban data, listen-later marks, ratings and
                    // mappings are loaded before _LoadFiles. The profile loaders replay their rows
                    // in bulk mode, so per-row dirtying is skipped.
                    _LoadProfilePlays();
                    _LoadProfileFavoriteBanData();
                    _LoadFolderFavoriteBanData();
                    _LoadProfileListenLaterData();
                    _LoadProfileRatingData();
                    _LoadPerformerMappings();
                    _LoadWorkMappings();

                    LogMemoryReport("init.after_profiles_mappings");

                    _LoadFiles();

                    _genrehierarchy.Load();
                    _genremappings.Load();

                    // Debug switch that queues every non-deleted track record for retention so
                    // that all tracks are loaded.
                    if (Zalsabex.CommandLine.Get("forceloadstorage") != null)
                    {
                        Debug.WriteInfo("==================================");
                        Debug.WriteInfo("Loading ALL tracks (for debugging)");
                        Debug.WriteInfo("==================================");

                        var tracks = _db.LoadAllFileKeyRecords().Where(x => x.IsTrack && !x.IsDeleted).Select(x => x.ObjectId);
                        _env.QueueRetainTracks(tracks);
                    }

                    // Debug switch that reports the database as corrupt at startup.
                    if (Zalsabex.CommandLine.Get("simulatestartupcorruptdatabase") != null)
                        _state.NotifyIsDatabaseCorrupt();
                }
                catch (Exception ex)
                {
                    // Any exception from construction, migration or loading lands here. The
                    // library stays marked failed until a later Init resets _load_failed.
                    Base.Log.WriteException("Library.Init", ex); 

                    _load_failed = true;

                    _state.LoadStatus.NotifyIsLibraryLoadFailed(true);

                    // An incompatible database is reported in addition to the general failure
                    // flag.
                    if (ex is MusicDatabaseIncompatibleException)
                        _state.LoadStatus.NotifyIsLibraryLoadIncompatible(true);
                    
                    // Returning here skips ForceDirty, so a failed load does not force dirtying.
                    return;
                }
            }

            // The null check covers a call without a database, where _env may never have been
            // created.
            _env?.ForceDirty();
        }

        public bool IsLoadFailed
        {
            get { return _load_failed; }
        }

        public bool IsAvailable
        {
            // Being available needs both a load that did not fail and an attached database. Init
            // with a null db leaves this false even though _load_failed is false.
            get { return !_load_failed && _brokerdb != null; }
        }

        internal void OnUpgrading()
        {
            // Once _upgrading is set, repeated Upgrading events are ignored, so LoadStatus is
            // notified a single time.
            if (_is_initial_load && !_upgrading)
            {
                Debug.WriteInfo("Is Upgrading @ " + Environment.StackTrace);

                _upgrading = true;

                _state.LoadStatus.NotifyIsLibraryUpgradingDatabase(true);
            }
        }
    }
}
