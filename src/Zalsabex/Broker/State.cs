/*
 * Central broker state that owns the worker threads, the modules built on them, and the per-user
 * database that is swapped into those modules. The constructor starts the threads and runs two
 * synchronous init passes on each through Send; Init then posts asynchronous passes that hand the
 * current database to the modules. A login edge from NotifyIsLoggedIn is handled on the misc
 * thread: it decides whether to vacuum, takes a store lock, chooses a storage engine and may run a
 * SQLite migration on a background thread that keeps the lock, and InitializeDatabase finally
 * moves every module onto the new database. The SharedState calls control which thread may mutate
 * or read each thread's state. The rest of the code provisions and controls a profiling facility
 * through loopback HTTP, pumps capture uploads with retry and backoff, and pushes service URL
 * overrides from Bits into the service proxies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Analytics;
using PribeNia;
using Zalsabex.BitsManagement;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.ClientUpgrades;
using Zalsabex.Broker.Distributed;
using Zalsabex.Broker.Dropbox;
using Zalsabex.Broker.FileBrowser;
using Zalsabex.Broker.KKBox;
using Zalsabex.Broker.Messaging;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Mobile;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Music.Radio;
using Zalsabex.Broker.Zenvenex;
using Zalsabex.Broker.Qobuz;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Broker.Sharing;
using Zalsabex.Broker.Songkick;
using Zalsabex.Broker.Tidal;
using Zalsabex.Broker.Transport;
using Zalsabex.Broker.Web;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Zalsabex.Media;
using Zalsabex.Media.FTMSIB;
using Zalsabex.Metadata;
using Zalsabex.Metadata.Identifier;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.BrowseService;
using Zalsabex.ServiceProxies.DiscoverService;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.DropsDiscovery;
using Zalsabex.ServiceProxies.InternetRadioService;
using Zalsabex.ServiceProxies.KKBoxService;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.MetadataTextService;
using Zalsabex.ServiceProxies.OauthcbService;
using Zalsabex.ServiceProxies.QobuzService;
using Zalsabex.ServiceProxies.SearchService;
using Zalsabex.ServiceProxies.TidalService;
using Zalsabex.Storage;
using Eldelin;
using Eldelin.SOOD;
using Eldelin.Broker;
using Sqlite.KvMigration;
using RemoteImport = Zalsabex.Broker.Distributed.RemoteImport;
using Status = Base.Status;
using BaseProxy = Zalsabex.ServiceProxies.BaseProxy;
using File = System.IO.File;
using Stream = System.IO.Stream;

namespace Zalsabex.Broker
{
    /// <summary>
    /// One instance is passed as `this` to every module constructor. Most fields are assigned
    /// inside the per-thread init passes, not in the constructor, so a getter can return null if it
    /// is read before the matching pass has run.
    /// </summary>
    public sealed class State
    {
        /// <summary>
        /// Guards only the lazy creation of the HTTP cache in the HttpCache getter; nothing else
        /// locks on it.
        /// </summary>
        private readonly object _lazylock;
        private readonly BrokerConfig _config;
        private readonly ImageCollection _images;
        private readonly StorageManager _storage;
        private readonly RootPlaybackManager _playbackmanager;
        private readonly RootARCTelemetryReporter _arctelemetryreporter;
        /// <summary>
        /// Not readonly because the HttpCache getter fills it on first use, under _lazylock.
        /// </summary>
        private HttpCache _httpcache;
        private readonly SynchronizationContextThread _mediathread;
        private readonly SynchronizationContextThread _miscthread;
        private readonly SynchronizationContextThread _transportthread;
        private readonly RemotingClientContext _remotingthread;
        private readonly SynchronizationContextThread _roonapithread;
        private readonly SynchronizationContextThread _mobilethread;
        private Zalsabex.Broker.ZalsabexApi.Module _roonapi;
        private Zalsabex.Broker.Mobile.Module _mobile;
        private Zalsabex.Broker.Transport.Module _transport;
        private Diagnostics _diagnostics;
        private Updates _updates;
        private Settings _settings;
        private LocationManager _locations;
        private BackgroundWork _backgroundwork;
        private LoadStatus _loadstatus;
        /// <summary>
        /// Set by the constructor when MigrateToSingleDatabase throws StorageOpenRefusedException.
        /// After that, VacuumAndOpen turns every user-database open into a load failure instead of
        /// opening anything.
        /// </summary>
        private bool _migration_refused;
        /// <summary>
        /// Counts login edges and is only changed on the misc thread. Each posted database open
        /// carries the value it was given, and InitializeUserDatabase drops any open whose value is
        /// no longer current. Example: logins arrive as edges 1 and 2 before edge 1's open runs;
        /// that open sees 1 != 2 and returns, and only edge 2 opens a database.
        /// </summary>
        private int _loginedge;
        /// <summary>
        /// The login edge that was turned away because a storage migration was running. It starts
        /// at -1, so it matches no real edge until one is refused, and SqliteMigration.Continue
        /// compares it with the migrating edge once the migration ends.
        /// </summary>
        private int _refusedloginedge;
        /// <summary>
        /// The user id of the latest login edge; it is replayed through NotifyIsLoggedIn when a
        /// migration finishes after a later login.
        /// </summary>
        private string _loginuserid;
        /// <summary>
        /// Holds the SQLite migration offer that is published to LoadStatus. Every login edge
        /// clears it, so an offer made for the previous user is not shown for the next one.
        /// </summary>
        private SqliteMigration.OfferSlot _sqlitemigrationoffer;
        /// <summary>
        /// True when the process was started with the purgeall option. The Purge arm clears it once
        /// the purge succeeds, so later decisions in this process no longer ask for a purge.
        /// </summary>
        private bool _purgeallpending;
        private ClientData _clientdata;
        private Accounts _accounts;
        private ApiRoot _apiroot;
        private GeoLocation _geolocation;
        private Backups _backups;
        private Zalsabex.Broker.FileBrowser.Module _filebrowser;
        private Zalsabex.Broker.ClientUpgrades.Module _clientupgrades;
        private Zalsabex.Broker.Messaging.Module _messaging;
        private Zalsabex.Broker.Sharing.Module _sharing;
        private Zalsabex.Broker.Web.Module _web;
        private Zalsabex.Broker.Music.Module _music;
        private Zalsabex.Broker.Tidal.Module _tidal;
        private Zalsabex.Broker.Qobuz.Module _qobuz;
        private Zalsabex.Broker.KKBox.Module _kkbox;
        private Zalsabex.Broker.Zenvenex.Module _zenvenex;
        private Zalsabex.Broker.Dropbox.Module _dropbox;
        private Zalsabex.Broker.Radio.Module _radio;
        private Zalsabex.Broker.Metadata.Module _metadata;
        private Zalsabex.Broker.Songkick.Module _songkick;
        private Universe _universe;
        private bool _server_enabled;
        private bool _remote_enabled;
        private Zalsabex.Broker.Distributed.DistributedBroker _distributedbroker;
        private Zalsabex.Broker.Distributed.Server _server;
        private RemoteImport _remoteimport;
        /// <summary>
        /// Set of (broker, location) pairs whose media is available. Every read and write locks the
        /// set itself.
        /// </summary>
        private readonly HashSet<LocationIdAndBrokerId> _mediaavailablelocations;
        private Database _database;
        /// <summary>
        /// Set at the end of the async media init pass. Until then InitializeDatabase leaves the
        /// media modules alone, because that pass reads _database itself when it runs.
        /// </summary>
        private bool _did_init_media;
        /// <summary>
        /// The transport-thread counterpart of _did_init_media, set once the transport module has
        /// received its first database.
        /// </summary>
        private bool _did_init_transport;
        /// <summary>
        /// Backing store for the DatabaseChanged event; handlers are added and removed through the
        /// event accessors.
        /// </summary>
        private CallingThreadEvent<Action<Database>> DatabaseChangedEvent;
        /// <summary>
        /// Defaults to AppEnvironment.Exit in the constructor; ExitProcess calls it after the
        /// shutdown close has run.
        /// </summary>
        internal Action<int> ProcessExit;
        internal ShutdownClose ShutdownClose;
        /// <summary>
        /// Keeps the time-callback delegate referenced for the lifetime of this object. A delegate
        /// passed to native code only as a temporary could be collected while the native side still
        /// calls it.
        /// </summary>
        private ZalsabexPlatform.TimeCallback cb_time_del;
        private CallingThreadEvent<Action<State>> IsMediaAvailableChangedEvent;
        /// <summary>
        /// Zero until the first call to HaltBrokerThreads swaps it to 1 atomically; later calls see
        /// 1 and return.
        /// </summary>
        private int _halting;

        public AppType AppType
        {
            get { return Config.AppType; }
        }

        public SynchronizationContextThread TransportThread
        {
            get { return _transportthread; }
        }

        public SynchronizationContextThread MiscThread
        {
            get { return _miscthread; }
        }

        public SynchronizationContextThread MediaThread
        {
            get { return _mediathread; }
        }

        public RemotingClientContext RemotingThread
        {
            get { return _remotingthread; }
        }

        public SynchronizationContextThread ZalsabexApiThread
        {
            get { return _roonapithread; }
        }

        public SynchronizationContextThread MobileThread
        {
            get { return _mobilethread; }
        }

        public Settings Settings
        {
            get { return _settings; }
        }

        public BrokerConfig Config
        {
            get { return _config; }
        }

        public Updates Updates
        {
            get { return _updates; }
        }

        public Diagnostics Diagnostics
        {
            get { return _diagnostics; }
        }

        public ImageCollection Images
        {
            get { return _images; }
        }

        public StorageManager Storage
        {
            get { return _storage; }
        }

        public Accounts Accounts
        {
            get { return _accounts; }
        }

        public GeoLocation GeoLocation
        {
            get { return _geolocation; }
        }

        public LocationManager Locations
        {
            get { return _locations; }
        }

        public Zalsabex.Broker.Distributed.Server Server
        {
            get { return _server; }
        }

        public Zalsabex.Broker.Api.DistributedBroker DistributedBroker
        {
            get { return _distributedbroker; }
        }

        public RemoteImport RemoteImport
        {
            get { return _remoteimport; }
        }

        /// <summary>
        /// Process-wide singleton, exposed here so callers can reach it through State.
        /// </summary>
        public NetworkReachability NetworkReachability
        {
            get { return NetworkReachability.Instance; }
        }

        public SystemNotification SystemNotification
        {
            get { return SystemNotification.Instance; }
        }

        public Zalsabex.Broker.Music.Module Music
        {
            get { return _music; }
        }

        public Zalsabex.Broker.Transport.Module Transport
        {
            get { return _transport; }
        }

        public Zalsabex.Broker.Tidal.Module Tidal
        {
            get { return _tidal; }
        }

        public Zalsabex.Broker.Qobuz.Module Qobuz
        {
            get { return _qobuz; }
        }

        public Zalsabex.Broker.KKBox.Module KKBox
        {
            get { return _kkbox; }
        }

        public Zalsabex.Broker.Zenvenex.Module Zenvenex
        {
            get { return _zenvenex; }
        }

        public Zalsabex.Broker.Dropbox.Module Dropbox
        {
            get { return _dropbox; }
        }

        public Zalsabex.Broker.FileBrowser.Module FileBrowser
        {
            get { return _filebrowser; }
        }

        public Zalsabex.Broker.ClientUpgrades.Module ClientUpgrades
        {
            get { return _clientupgrades; }
        }

        public Zalsabex.Broker.Messaging.Module Messaging
        {
            get { return _messaging; }
        }

        public Zalsabex.Broker.Sharing.Module Sharing
        {
            get { return _sharing; }
        }

        public Zalsabex.Broker.Metadata.Module Metadata
        {
            get { return _metadata; }
        }

        public Zalsabex.Broker.Songkick.Module Songkick
        {
            get { return _songkick; }
        }

        public BackgroundWork BackgroundWork
        {
            get { return _backgroundwork; }
        }

        public LoadStatus LoadStatus
        {
            get { return _loadstatus; }
        }

        public ClientData ClientData
        {
            get { return _clientdata; }
        }

        internal Zalsabex.Broker.Radio.Module Radio
        {
            get { return _radio; }
        }

        /// <summary>
        /// Comes from the broker config, so it is fixed for the life of the process;
        /// UpdateInternetDiscovery and NotifyShutdown build the device id from the same value.
        /// </summary>
        public Guid BrokerId
        {
            get
            {
                return _config.UniqueId;
            }
        }

        public Root ApiRoot
        {
            get { return _apiroot; }
        }

        public string MachineName
        {
            get
            {
                return _settings.MachineName;
            }
        }

        public Zalsabex.Broker.ZalsabexApi.Module ZalsabexApi
        {
            get { return _roonapi; }
        }

        public Zalsabex.Broker.Mobile.Module Mobile
        {
            get { return _mobile; }
        }

        public Universe Universe
        {
            get { return _universe; }
        }

        public Backups Backups
        {
            get { return _backups; }
        }

        public Zalsabex.Broker.Web.Module Web
        {
            get { return _web; }
        }

        internal Database Database
        {
            get { return _database; }
        }

        /// <summary>
        /// Built from the distributed server's HTTP port on the loopback address, so it is only
        /// usable after the misc sync pass has created _server.
        /// </summary>
        public string LocalBaseUrl
        {
            get { return "http://127.0.0.1:" + _server.HttpPort; }
        }

        public event Action<Database> DatabaseChanged
        {
            add { DatabaseChangedEvent.Add(value); }
            remove { DatabaseChangedEvent.Remove(value); }
        }

        /// <summary>
        /// Returns null when no storage backend is registered under that id. Otherwise the numeric
        /// file key is converted through TinySooid.Get and the backend is asked for its local path
        /// synchronously.
        /// </summary>
        public string GetLocalStoragePath(Guid storagebackendid, long filekey)
        {
            IStorageBackend backend = _storage.GetStorageBackendById(storagebackendid);
            if (backend == null)
                return null;
            return backend.GetLocalPathSync(TinySooid.Get(filekey));
        }

        /// <summary>
        /// Publishes this broker's device record under the id "broker/" plus the config's unique
        /// id, the same id NotifyShutdown removes. The user id field is null while no account is
        /// signed in, because of the null-conditional chain. With force set, the registration is
        /// pushed at once rather than waiting for its own schedule.
        /// </summary>
        internal void UpdateInternetDiscovery(bool force = false)
        {
            ServiceRegistration registration = ServiceManager.Registration; ;
            string deviceid = "broker/" + Config.UniqueId.ToString();
            string[] addresses = new[] { "addr:__ADDR__" };
            JDictionary information = new JDictionary
            {
                { "name", Settings.MachineName },
                { "deviceType", Settings.DeviceType.ToString() },
                { "deviceClass", Settings.DeviceClass.ToString() },
                { "isDev", AppEnvironment.IsDevEnvironment },
                { "displayVersion", Debug.Version.DisplayValue },
                { "osVersion", AppEnvironment.OSVersion },
                { "product", Debug.Product },
                { "userId", Accounts?.Account?.UserId },
                { "machineId", MachineId.GetMachineId().ToString() }
            };

            registration.AddOrUpdateDevice(deviceid, addresses, information);
            if (force)
                ServiceManager.Registration.ForceUpdate(false);
        }

        /// <summary>
        /// Runs open and returns true only if it returns without throwing. Each failure kind sets a
        /// different LoadStatus flag: an incompatible version sets both the incompatible and the
        /// failed flags, an undecodable record marks the database corrupt, a full or unwritable
        /// store marks storage unavailable, and anything else counts as a plain load failure.
        /// Filtered catches come before their unfiltered twins, so a StorageOpenRefusedException is
        /// only treated as a storage problem when the migration layer recognises its inner
        /// exception as one.
        /// </summary>
        internal bool OpenPublishingFailure(Action open, string dbdir, Database.StorageEngine engine, Func<string, long?> freeSpace = null)
        {
            try
            {
                open();
                return true;
            }
            catch (IncompatibleDatabaseVersionException ex)
            {
                _loadstatus.NotifyIsLibraryLoadIncompatible(ex.Refusal);
                _loadstatus.NotifyIsLibraryLoadFailed(true);
            }
            catch (StoreLockException ex) when (ex.IsStorageUnavailable)
            {
                PublishStorageUnavailable(ex);
            }
            catch (StoredRecordCorruptException ex)
            {
                Log.WriteError("[broker] the database holds a record that does not decode: {0}", ex);
                _loadstatus.NotifyIsDatabaseCorrupt(true);
            }
            catch (StorageOpenRefusedException ex) when (Sqlite.KvMigration.StoreMigration.IsSqliteStorageUnavailable(ex.InnerException, dbdir, freeSpace))
            {
                PublishStorageUnavailable(ex);
            }
            catch (StorageOpenRefusedException ex)
            {
                // a full disk or an unwritable directory is its own failure,
                // not damage, and is not what that notice means.
                Log.WriteError("[broker] storage layer refused to open the database: {0}", ex);
                _loadstatus.NotifyIsLibraryLoadFailed(true);
            }
            catch (LevelDb.Exception ex) when (ex.IsStorageUnavailable)
            {
                // The engine could not open the database, and not because the
                // bits are damaged: the disk is full, or the directory will not
                // take a write. Rebuilding would lose the library to a failure
                // the user can fix, then use.
                PublishStorageUnavailable(ex);
            }
            catch (Exception ex)
            {
                Log.WriteError("[broker] could not open the {0} database at {1}: {2}",
                               engine,
                               dbdir,
                               ex);

                _loadstatus.NotifyIsLibraryLoadFailed(true);
            }

            return false;
        }

        // left unset, a client that supported the notice would treat
        // storage-unavailable as not a problem at all, and just carry on.
        private void PublishStorageUnavailable(Exception e)
        {
            Log.WriteError("[broker] database storage is full or not writable, could not open the database: {0}", e);
            _loadstatus.NotifyIsDatabaseStorageUnavailable(true);
        }

        // the lease has to outlive this method: the thread runs on its own
        // stack, after this frame is gone, and the Database it opens is what
        // will own the lock from then on. A `using` here would release it the
        // moment Queue returned, which is what this whole thing exists to stop.
        internal static void QueueHoldingLock(StoreLease lease, string name, Action<StoreLease> work)
        {
            // Take moves the lock out of the caller's lease into mine. The caller's own disposal
            // of its lease then has nothing to release, and the background work becomes the only
            // owner.
            StoreLock mine = lease.Take();
            try
            {
                global::ThreadUtil.QueueUserWorkItemLongRunning(
                    delegate
                    {
                        using StoreLease held = new StoreLease(mine);
                        work(held);
                    },
                    name);
            }
            catch
            {
                // Queued never ran, so this thread is what still owes the release.
                mine.Dispose();
                throw;
            }
        }

        // what QueueHoldingLock is to a background thread, this is to the misc
        // thread: the continuation is Posted, and runs as its own closure after
        // this frame has returned, so the lease's owner has to ride in with it.
        // The whole point of routing a continuation through here rather than
        // through the caller's own `using` is that the continuation is the one
        // that learns whether the migration won or was cancelled, and releasing
        // early would have nothing left to learn that from.
        internal void PostHoldingLock(StoreLease lease, Action<StoreLease> work)
        {
            // Same hand-over as in QueueHoldingLock: after Take, only the posted closure owns the
            // lock.
            StoreLock mine = lease.Take();
            try
            {
                _miscthread.Post(
                    delegate ()
                    {
                        using StoreLease held = new StoreLease(mine);
                        work(held);
                    });
            }
            catch
            {
                // Never posted, so nothing reaches the delegate to release it.
                mine.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A null user id means no licensed account; InitializeUserDatabase then drops the database
        /// instead of opening one. The bookkeeping that follows the checks runs on the misc thread,
        /// where _loginedge and _loginuserid are kept.
        /// </summary>
        internal void NotifyIsLoggedIn(string userid)
        {
            if (userid != null)
                _loadstatus.SetInitialState();

            // The dottrace toggles are persisted in the individual-bits KV, which
            // this broker (service=core) does not see until the account keys are
            // served; that is also why the config-server check is deferred past a
            // single-shot startup, and below to real login edges.
            if (userid != null)
                RefreshDottraceOnLoginEdge();

            _miscthread.Post(delegate ()
                             {
                                 DeviceMap.Instance.ChangeMyInfo("userid", userid);
                                 EventManager.Instance.AddUserId("zalsabex:" + userid);
                                 LogInfo.Update(this);
                                 DateTime vacnow = DateTime.UtcNow;
                                 // The incremented value is captured per edge; every posted
                                 // InitializeUserDatabase call below carries it so a later login
                                 // can supersede this one.
                                 int loginedge = ++_loginedge;
                                 _loginuserid = userid;
                                 // Drops any migration offer left over from the previous user
                                 // before a new decision is made for this one.
                                 _sqlitemigrationoffer.Clear();

                                 // The vacuum timestamp lives in the user's database
                                 // directory, so it has to know which engine is
                                 // active before it can read or write it.
                                 var sqliteswitch = SqliteMigration.Switch(Database.SqliteStorageEnabled, userid == null ? null : UsersDatabaseLocation(userid), _purgeallpending, null);

                                 // The vacuum command-line option forces a vacuum on every login
                                 // edge, regardless of the timed interval. The cleaning notice is
                                 // raised first, and the open is posted to run in a later
                                 // misc-thread turn.
                                 if (CommandLine.Get("vacuum") != null)
                                 {
                                     // The notice is shown only when a vacuum will really run: a
                                     // signed-in user, a LevelDB decision, and a LevelDB vacuum
                                     // that does work.
                                     if (ShouldVacuumDatabase(userid, sqliteswitch))
                                         LoadStatus.NotifyIsLibraryCleaningDatabase(true);

                                     _miscthread.Post(
                                         delegate ()
                                         {
                                             InitializeUserDatabase(true, userid, vacnow, loginedge, sqliteswitch);
                                         });

                                     return;
                                 }

                                 // The Bits value is read with the arguments 0, 0 and 365 * 10
                                 // (3650), and any result of 0 skips the timed vacuum entirely.
                                 int interval =
                                     Bits.Get("zalsabex.broker.vacuum_db_interval_days")
                                         .GetInt(0, 0, 365 * 10);

                                 if (userid != null && interval > 0)
                                 {
                                     // The timestamp file lives in the user's own database
                                     // directory, next to the store it describes.
                                     string usermapdir = UsersDatabaseLocation(userid);

                                     string lastvacuumfile = Path.Combine(usermapdir, "lastvacuum");

                                     var maxage = TimeSpan.FromDays(interval);

                                     // MinValue stands for never vacuumed. With no file and an
                                     // interval of 30 days, vacnow minus MinValue is far larger
                                     // than 30 days, so the first login vacuums.
                                     DateTime lastvacuum = DateTime.MinValue;

                                     if (File.Exists(lastvacuumfile))
                                     {
                                         try
                                         {
                                             string text = File.ReadAllText(lastvacuumfile);

                                             // Round-trip parsing matches the "o" format that
                                             // VacuumAndOpen writes, so the value keeps its UTC
                                             // kind.
                                             lastvacuum = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                                         }
                                         catch (Exception e)
                                         {
                                             // An unreadable timestamp opens the database without
                                             // vacuuming this time rather than guessing.
                                             Log.WriteWarning("[broker] failed to load " + lastvacuumfile + ": " + e.Message);
                                             InitializeUserDatabase(false, userid, vacnow, loginedge, sqliteswitch);
                                             return;
                                         }
                                     }

                                     // Example: with a 7-day interval and a last vacuum 10 days
                                     // ago, 10 days is greater than 7, so the vacuum is posted; 5
                                     // days ago would open directly.
                                     if (vacnow - lastvacuum > maxage)
                                     {
                                         Log.WriteTrace("[broker] vacuum required because {0} > {1}", (vacnow - lastvacuum), maxage);
                                         if (ShouldVacuumDatabase(userid, sqliteswitch))
                                             LoadStatus.NotifyIsLibraryCleaningDatabase(true);

                                         _miscthread.Post(
                                             delegate ()
                                             {
                                                 InitializeUserDatabase(true, userid, vacnow, loginedge, sqliteswitch);
                                             });
                                     }
                                     else
                                     {
                                         Log.WriteTrace("[broker] vacuum not required because {0} <= {1}", (vacnow - lastvacuum), maxage);

                                         InitializeUserDatabase(false, userid, vacnow, loginedge, sqliteswitch);
                                     }
                                 }
                                 else
                                 {
                                     InitializeUserDatabase(false, userid, vacnow, loginedge, sqliteswitch);
                                 }
                             });
        }

        /// <summary>
        /// Strips hyphens from the user id to form the directory name: a user id "ab-cd" maps to
        /// the database location joined with "abcd".
        /// </summary>
        private string UsersDatabaseLocation(string userid)
        {
            return Path.Combine(_config.DatabaseLocation, userid.Replace("-", ""));
        }

        /// <summary>
        /// Every caller passes the current purge flag, so a pending purge is part of each decision
        /// until the Purge arm clears it.
        /// </summary>
        private StorageDecision DecideStorage(string dbdir, SqliteSwitch sqliteswitch)
        {
            return SqliteMigration.Decide(dbdir, sqliteswitch, _purgeallpending, null, null, null);
        }

        /// <summary>
        /// Used only to decide whether to show the cleaning notice. VacuumAndOpen checks the engine
        /// again itself before it vacuums.
        /// </summary>
        private bool ShouldVacuumDatabase(string userid, SqliteSwitch sqliteswitch)
        {
            return userid != null &&
                   DecideStorage(UsersDatabaseLocation(userid), sqliteswitch) == StorageDecision.LevelDb &&
                   Zalsabex.Broker.Database.VacuumDoesWork(Zalsabex.Broker.Database.StorageEngine.LevelDb);
        }

        /// <summary>
        /// A null message skips the log line; VacuumAndOpen passes null for the refused-migration
        /// case, which was already logged by the constructor. The database is then dropped and the
        /// discovery record refreshed, so the published user id stays current.
        /// </summary>
        private void FailUserDatabase(string logmessage, params object[] args)
        {
            if (logmessage != null)
                Log.WriteError("[broker] " + logmessage, args);

            LoadStatus.NotifyIsLibraryLoadFailed(true);
            InitializeDatabase(null);
            UpdateInternetDiscovery();
        }

        /// <summary>
        /// The new Database takes the lock out of the lease, so from here the database owns it, and
        /// the caller's lease disposal releases nothing. Corruption and storage-unavailable events
        /// raised later by the database halt the broker threads.
        /// </summary>
        private void OpenUserDatabaseEngine(string dbdir, Database.StorageEngine engine, StoreLease lease)
        {
            bool opened = OpenPublishingFailure(
                delegate
                {
                    Database db = new Database(dbdir, engine, lease.Take());
                    db.CorruptionDetected += _ => NotifyIsDatabaseCorrupt();
                    db.StorageUnavailableDetected += _ => NotifyIsDatabaseStorageUnavailable();
                    InitializeDatabase(db);
                },
                dbdir,
                engine);

            // On failure the current database is cleared as well, so modules do not keep using one
            // from an earlier edge.
            if (!opened)
                InitializeDatabase(null);

            UpdateInternetDiscovery();
        }

        /// <summary>
        /// Vacuum runs only for LevelDB, and its timestamp is written only if the vacuum was not
        /// refused at open. Any other vacuum exception is logged, and the timestamp is still
        /// written. The database opens afterwards in every case, unless the constructor's migration
        /// was refused.
        /// </summary>
        private void VacuumAndOpen(string dbdir, Database.StorageEngine engine, bool vacuum, StoreLease lease, DateTime vacnow)
        {
            bool isleveldb = engine == Zalsabex.Broker.Database.StorageEngine.LevelDb;

            if (vacuum && isleveldb)
            {
                bool vacuumed = true;

                try
                {
                    Zalsabex.Broker.Database.Vacuum(dbdir, engine);
                }
                catch (StorageOpenRefusedException e)
                {
                    vacuumed = false;
                    Log.WriteWarning("[broker] vacuum refused to open the database: " + e);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[broker] vacuum failed: " + e);
                }

                if (vacuumed)
                {
                    try
                    {
                        // Any failure to write the timestamp is ignored; with no readable
                        // timestamp, a later login treats the store as never vacuumed.
                        File.WriteAllText(Path.Combine(dbdir, "lastvacuum"), vacnow.ToString("o"));
                    }
                    catch
                    {
                    }
                }
            }

            // Runs for every LevelDB open, whether or not a vacuum was attempted.
            if (isleveldb)
                Zalsabex.Broker.Database.CleanupVacuumLeftovers(dbdir, engine);

            if (_migration_refused)
            {
                FailUserDatabase(null);
                return;
            }

            OpenUserDatabaseEngine(dbdir, engine, lease);
        }

        /// <summary>
        /// Runs on the misc thread, either directly from a login edge or from a later posted turn.
        /// </summary>
        private void InitializeUserDatabase(bool vacuum, string userid, DateTime vacnow, int loginedge, SqliteSwitch sqliteswitch)
        {
            // An open that was posted and then overtaken by a newer login edge does nothing; the
            // newer edge opens its own database.
            if (loginedge != _loginedge)
            {
                Log.WriteInfo("[broker] login edge {0} was superseded by {1} before it opened a database", loginedge, _loginedge);
                return;
            }

            // A logged-out edge clears the current store, drops the database and republishes
            // discovery without a user id.
            if (userid == null)
            {
                Debug.WriteInfo("[broker] is not licensed");
                SqliteMigration.SetCurrentStore(null);
                InitializeDatabase(null);
                UpdateInternetDiscovery();
                return;
            }

            string dbdir = UsersDatabaseLocation(userid);
            SqliteMigration.SetCurrentStore(dbdir);
            Debug.WriteInfo("[broker] is licensed for userid {0}", userid);

            // While a migration holds the latch, this edge is only recorded; RunSqliteMigration
            // decides after the migration whether to replay it.
            if (LoadStatus.IsStorageUpgradeLatched)
            {
                Log.WriteWarning("[broker] a storage migration is already running; this login edge for {0} waits, and runs again when it ends", dbdir);
                _refusedloginedge = loginedge;
                return;
            }

            // If the current database already holds the lock on this same directory, it is
            // released first so StoreLock.Acquire below can take the lock again.
            if (_database != null && _database.HoldsLockOn(dbdir))
                InitializeDatabase(null);

            StoreLease lease;
            try
            {
                // A lock refused because the storage is full or unwritable is reported as storage
                // unavailable, not as a load failure.
                lease = new StoreLease(StoreLock.Acquire(dbdir));
            }
            catch (StoreLockException e) when (e.IsStorageUnavailable)
            {
                PublishStorageUnavailable(e);
                InitializeDatabase(null);
                UpdateInternetDiscovery();
                return;
            }
            catch (Exception e)
            {
                FailUserDatabase("could not lock {0}: {1}", dbdir, e);
                return;
            }

            // Disposing the lease releases the lock only on the arms that did not hand it on. The
            // open and migration arms take it out of the lease first.
            using (lease)
            {
                OpenUserDatabase(vacuum, dbdir, lease, vacnow, loginedge, sqliteswitch);
            }
        }

        /// <summary>
        /// Called with the store lock held in lease. Each arm either opens a database, hands the
        /// lock to a migration, or drops the database and reports why.
        /// </summary>
        private void OpenUserDatabase(bool vacuum, string dbdir, StoreLease lease, DateTime vacnow, int loginedge, SqliteSwitch sqliteswitch)
        {
            StorageDecision decision = DecideStorage(dbdir, sqliteswitch);
            Debug.WriteInfo("[broker] storage decision for {0}: {1}", dbdir, decision);

            switch (decision)
            {
            // Purge clears the directory, then clears the pending flag and the stored migration
            // consent. The recursive call makes a fresh decision with the flag now false.
            case StorageDecision.Purge:
                try
                {
                    Zalsabex.Broker.Database.Purge(dbdir, true, true);
                }
                catch (Exception e)
                {
                    FailUserDatabase("-purgeall could not clear {0}: {1}", dbdir, e);
                    return;
                }

                _purgeallpending = false;
                SqliteMigration.ClearConsent(dbdir);
                OpenUserDatabase(vacuum, dbdir, lease, vacnow, loginedge, sqliteswitch);
                return;

            // Storage and engine problems both set the storage-unavailable flag and leave the
            // files untouched.
            case StorageDecision.StorageUnavailable:
                Log.WriteError("[broker] database storage is full or not writable, did not open {0}", StoreMigration.SqlitePath(dbdir).MainFile);
                LoadStatus.NotifyIsDatabaseStorageUnavailable(true);
                InitializeDatabase(null);
                UpdateInternetDiscovery();
                return;

            case StorageDecision.EngineUnavailable:
                Log.WriteError("[broker] the SQLite engine did not load, so {0} was not opened and was not changed. Reinstall Zalsabex. An error above gives the reason", StoreMigration.SqlitePath(dbdir).MainFile);
                LoadStatus.NotifyIsDatabaseStorageUnavailable(true);
                InitializeDatabase(null);
                UpdateInternetDiscovery();
                return;

            // A frozen LevelDB directory means this install has already migrated, so the message
            // points at the missing or unopenable SQLite file rather than at the old store.
            case StorageDecision.Broken:
                if (Directory.Exists(StoreMigration.FrozenLevelDbPath(dbdir)))
                {
                    FailUserDatabase("this install has migrated, but {0} is missing or will not open (a warning above gives the reason). Refusing to open {1}, which stopped at the migration. If a newer build ran here, run it again; otherwise restore from a backup",
                                     StoreMigration.SqlitePath(dbdir).MainFile,
                                     StoreMigration.FrozenLevelDbPath(dbdir));
                    return;
                }

                FailUserDatabase("{0} is present but will not open (a warning above gives the reason). Refusing to convert or open anything over it. If a newer build ran here, run it again; otherwise move it aside, or restore from a backup",
                                 StoreMigration.SqlitePath(dbdir).MainFile);
                return;

            // Latches the storage upgrade before queueing, so any login edge arriving during the
            // migration is turned away and recorded. The lock rides with the background work,
            // which keeps other edges from opening the store mid-migration.
            case StorageDecision.MigrateThenSqlite:
                LoadStatus.BeginStorageUpgrade();
                QueueHoldingLock(lease, "sqlitemigration", mine => RunSqliteMigration(mine, dbdir, vacuum, vacnow, loginedge));
                return;

            case StorageDecision.LevelDb:
            case StorageDecision.Sqlite:
                // On a SQLite decision, a LevelDB directory still present is frozen so it cannot
                // be opened again alongside the new store.
                if (decision == StorageDecision.Sqlite)
                    StoreMigration.FreezeStaleLevelDb(dbdir);

                // On a LevelDB decision, an offer to migrate is published to clients; the lambda
                // lets the slot build the offer from this directory's state.
                if (decision == StorageDecision.LevelDb)
                    _sqlitemigrationoffer.PublishFrom(dbdir, () => SqliteMigration.Offer(dbdir, sqliteswitch, _purgeallpending, null, null));

                VacuumAndOpen(dbdir,
                              decision == StorageDecision.Sqlite
                                  ? Zalsabex.Broker.Database.StorageEngine.Sqlite
                                  : Zalsabex.Broker.Database.StorageEngine.LevelDb,
                              vacuum,
                              lease,
                              vacnow);
                return;

            // Any decision value without an arm fails the open rather than picking an engine.
            default:
                FailUserDatabase("no boot arm for storage decision {0}; refusing to open {1}", decision, dbdir);
                return;
            }
        }

        /// <summary>
        /// Runs on the background thread started by QueueHoldingLock and owns the lock through
        /// mine. The outcome is handed to the misc thread, where the login-edge fields live.
        /// </summary>
        private void RunSqliteMigration(StoreLease mine, string dbdir, bool vacuum, DateTime vacnow, int loginedge)
        {
            MigrationOutcome outcome = SqliteMigration.Run(dbdir);

            PostHoldingLock(mine, cont =>
            {
                // The latch is lifted before Continue decides, so a replayed login is not turned
                // away by the migration that just ended.
                LoadStatus.EndStorageUpgrade();

                switch (SqliteMigration.Continue(loginedge, _loginedge, _refusedloginedge))
                {
                // A later login arrived during the migration. The lock is released before the
                // replay, because the replayed edge will try to acquire it again on the misc
                // thread.
                case AfterMigration.ReplayLogin:
                    Log.WriteInfo("[broker] storage migration for {0} ended after a later login; running that login again", dbdir);
                    cont.Dispose();
                    NotifyIsLoggedIn(_loginuserid);
                    return;

                // The login that started the migration is gone, so nothing is opened; the lock is
                // released when the closure's lease is disposed.
                case AfterMigration.Drop:
                    Log.WriteInfo("[broker] storage migration for {0} ended after its login did; not opening it", dbdir);
                    return;

                default:
                    // A successful migration is opened as SQLite only if the SQLite file really
                    // exists. A missing file fails the open rather than letting the engine create
                    // an empty store.
                    if (outcome.Migrated)
                    {
                        if (StoreMigration.SqlitePath(dbdir).Exists)
                        {
                            VacuumAndOpen(dbdir, Zalsabex.Broker.Database.StorageEngine.Sqlite, vacuum, cont, vacnow);
                            return;
                        }

                        FailUserDatabase("migration reported success ({0}), but {1} is missing; not creating it",
                                         outcome.Message,
                                         StoreMigration.SqlitePath(dbdir).MainFile);
                        return;
                    }

                    // A failed migration falls back to LevelDB when its directory is still there,
                    // and a new offer is published from the post-run state. With no LevelDB left,
                    // the open fails instead of creating one.
                    if (Directory.Exists(StoreMigration.LevelDbPath(dbdir)))
                    {
                        Log.WriteWarning("[broker] migration did not complete ({0}); continuing on LevelDB", outcome.Message);
                        _sqlitemigrationoffer.PublishFrom(dbdir, () => SqliteMigration.OfferAfterRun(dbdir, Zalsabex.Broker.Database.SqliteStorageEnabled, _purgeallpending, null, null));
                        VacuumAndOpen(dbdir, Zalsabex.Broker.Database.StorageEngine.LevelDb, vacuum, cont, vacnow);
                        return;
                    }

                    FailUserDatabase("migration failed ({0}) and there is no LevelDB to fall back to; not creating one", outcome.Message);
                    return;
                }
            });
        }

        /// <summary>
        /// Runs the ShutdownClose built in the constructor, which closes the analytics core context
        /// and flushes pending events.
        /// </summary>
        public void CloseForExit()
        {
            ShutdownClose.Run();
        }

        /// <summary>
        /// Closes analytics and events first, then exits with the given code through ProcessExit.
        /// </summary>
        internal void ExitProcess(int code)
        {
            CloseForExit();
            ProcessExit(code);
        }

        internal void RelaunchProcess()
        {
            CloseForExit();
            Modules.Core.Relaunch();
        }

        /// <summary>
        /// Stops playback zones and the distributed server, then removes this broker's discovery
        /// record on a pool thread. The wait is at most 500 ms, so shutdown is not held up by a
        /// slow registration service.
        /// </summary>
        public void NotifyShutdown()
        {
            AnalyticsContextManager.Instance?.CloseCoreContext();
            EventManager.Instance?.Flush();

            if (_transport != null)
                _transport.ShutdownZones();

            if (_server != null)
                _server.Dispose();

            using (ManualResetEvent mre = new ManualResetEvent(false))
            {
                ThreadPool.QueueUserWorkItem(
                    delegate
                    {
                        ServiceManager.Registration.RemoveDevice("broker/" + Config.UniqueId.ToString());
                        ServiceManager.Registration.ForceUpdate(true);
                        // If the 500 ms wait timed out, the using block may already have disposed
                        // the event, and Set would then throw; the empty catch absorbs that.
                        try
                        {
                            mre.Set();
                        }
                        catch { }
                    });

                mre.WaitOne(500);
            }
        }

        /// <summary>
        /// Swaps the broker onto db, where null means no database. Passing the current value does
        /// nothing. Unloading uses Send, so the modules let go of the previous database before
        /// prev.Release; loading uses Post, so the new database reaches modules asynchronously.
        /// </summary>
        internal void InitializeDatabase(Database db)
        {
            if (_database == db)
                return;

            Database prev = _database;

            _database = db;

            if (prev != null)
            {
                bool musicunloaded = true;

                // The media-thread unload runs synchronously and only after the async media init,
                // since before that no module has been given a database.
                _mediathread.Send(
                    delegate
                    {
                        if (_did_init_media)
                        {
                            // Each unload is isolated by TryUnload, so one module throwing does
                            // not stop the others. Only the music result is kept, because a failed
                            // music unload marks the library load as failed.
                            TryUnload("images", () => _images.Init(null));
                            musicunloaded = TryUnload("music", () => _music.Init(null));
                            TryUnload("radio", () => _radio.Init(null));
                            TryUnload("metadata", () => _metadata.Init(null));

                            if (_config.TidalSupported)
                                TryUnload("tidal", () => _tidal.Init(null));

                            if (_qobuz != null)
                                TryUnload("qobuz", () => _qobuz.Init(null));

                            if (_config.KKBoxSupported)
                                TryUnload("kkbox", () => _kkbox.Init(null));
                        }
                    });

                _transportthread.Send(
                    delegate
                    {
                        if (_did_init_transport)
                            TryUnload("transport", () => _transport.Init(null));
                    });

                // The global TinySooid store wraps the old database, so it is disposed and cleared
                // before that database is released.
                if (TinySooid.GlobalDb != null)
                {
                    TryUnload("tinysooid", delegate
                    {
                        TinySooid.GlobalDb.Dispose();
                    });

                    TinySooid.GlobalDb = null;
                }

                TryUnload("clientdata", delegate
                {
                    _clientdata.Init(null);
                });

                // Released only after every module unload above has returned.
                prev.Release();

                if (!musicunloaded)
                    _loadstatus.NotifyIsLibraryLoadFailed(true);
            }

            if (db != null)
            {
                // Load status is reset for the new database before any module starts loading it.
                _loadstatus.SetInitialState();

                TinySooid.GlobalDb = new TinySooidDb(db);

                // Media modules load first. The transport and misc posts are queued from inside
                // the media turn, so transport starts loading only after the media modules have
                // their database.
                _mediathread.Post(
                    delegate ()
                    {
                        if (_did_init_media)
                        {
                            _images.Init(db);
                            _music.Init(db);
                            _radio.Init(db);
                            _metadata.Init(db);

                            if (_config.TidalSupported)
                                _tidal.Init(db);

                            if (_config.QobuzSupported)
                                _qobuz.Init(db);

                            if (_config.KKBoxSupported)
                                _kkbox.Init(db);
                            
                            if (_config.ZenvenexSupported)
                                _zenvenex.Init(db);
                        }

                        _transportthread.Post(
                            delegate ()
                            {
                                if (_did_init_transport)
                                    _transport.Init(db);
                            });

                        _miscthread.Post(
                            delegate ()
                            {
                                _accounts.ReloadProfileImages();
                            });
                    });

                // Client data is switched on the calling thread, not on a worker thread.
                _clientdata.Init(db);
            }
        }

        /// <summary>
        /// Double-checked lazy creation: the unlocked check avoids the lock once the cache exists,
        /// and the locked check stops two threads from building two caches.
        /// </summary>
        public HttpCache HttpCache
        {
            get
            {
                if (_httpcache != null)
                    return _httpcache;

                lock (_lazylock)
                {
                    if (_httpcache != null)
                        return _httpcache;

                    HttpCache newval = new HttpCache(Path.Combine(Config.CacheLocation, "httpcache_2.db"), 128);

                    // The barrier keeps the cache's construction writes ordered before the
                    // reference is published, so a reader on the unlocked path never sees a partly
                    // built cache.
                    Thread.MemoryBarrier();

                    _httpcache = newval;
                }

                return _httpcache;
            }
        }

        /// <summary>
        /// Order matters throughout: auth and the HTTP cache are installed on static defaults
        /// before any module exists, every thread gets its Sync0 pass before any thread gets its
        /// Sync pass, and Init must be called after the constructor returns to start the async
        /// passes.
        /// </summary>
        public State(BrokerConfig config, StorageManager storage)
        {
            _lazylock = new Object();

            _playbackmanager = new RootPlaybackManager();
            _arctelemetryreporter = new RootARCTelemetryReporter();

            _mediathread = new SynchronizationContextThread("Broker:Media");
            _miscthread = new SynchronizationContextThread("Broker:Misc");
            _transportthread = new SynchronizationContextThread("Broker:Transport");
            _remotingthread = new RemotingClientContext<RemotingThread>("Broker:Remoting");
            _roonapithread = new SynchronizationContextThread("Broker:ZalsabexApi");
            _mobilethread = new SynchronizationContextThread("Broker:Mobile");

            // Real login edges start at 1, so -1 matches none of them until a login is actually
            // refused.
            _refusedloginedge = -1;

            _purgeallpending = CommandLine.Get("purgeall") != null;

            _mediaavailablelocations = new HashSet<LocationIdAndBrokerId>();

            // Callers inside the assembly can replace this, for example to observe the exit code
            // instead of ending the process.
            ProcessExit = AppEnvironment.Exit;

            // The two delegates tolerate missing singletons: a null analytics manager is skipped,
            // and a null event manager yields a completed task.
            ShutdownClose = new ShutdownClose(
                () => AnalyticsContextManager.Instance?.CloseCoreContext(),
                () => EventManager.Instance?.FlushAsync() ?? Task.CompletedTask);

            // Need to do this as early as possible.
            Bits.AddRequestPrefix("zalsabex.broker.");

            _config = config;
            _storage = storage;

            EventManager.Instance.AddUserId("broker:" + _config.UniqueId);

            var version = Debug.Version;
            var platform = AnalyticsPlatform.Map(AppEnvironment.Platform, _config.ZalsabexOSDisplayVersion != null);
            AnalyticsContextManager.Initialize(_config.UniqueId.ToString(), _ToAnalyticsPlatform(AppEnvironment.Platform), version?.DisplayValue, platform, platform, version?.MachineValue, version?.Branch);
            AnalyticsContextManager.Instance.RecoverLeftoverContexts();
            AnalyticsContextManager.Instance.OpenCoreContext();

            AuthProvider auth = new AuthProvider(this);

            // The same provider is installed on every proxy family, so each outgoing service call
            // authenticates through this State.
            BaseProxy.DefaultAuthProvider = auth;
            Zalsabex.Metadata.Proxy.DefaultAuthProvider = auth;
            Zalsabex.Metadata.ServiceClient.DefaultAuthProvider = auth;

            Zalsabex.Broker.Mobile.Module.DefaultAuthProvider = auth;

            // Reading HttpCache here creates the cache under the lazy lock, and the instance
            // becomes the default for all proxies.
            BaseProxy.DefaultHttpCache = HttpCache;

            cb_time_del = cb_time;
            // Installs the time callback with no user data; cb_time ignores the pointer it
            // receives.
            ZalsabexPlatform.zalsabex_platform_install_time_callback(cb_time_del, IntPtr.Zero);

            try
            {
                // A refused migration only sets a flag, and every later user-database open fails
                // through VacuumAndOpen. Any other exception leaves the constructor.
                Zalsabex.Broker.Database.MigrateToSingleDatabase(this);
            }
            catch (StorageOpenRefusedException e)
            {
                Log.WriteException("[broker] storage layer refused to migrate the database", e);
                _migration_refused = true;
            }

            PT.Start("images");
            _images = new ImageCollection(this);
            PT.End();

            // Threads start before any init pass is sent to them; the API and mobile threads start
            // only when the config supports them, and their passes are skipped likewise.
            PT.Start("start threads");
            _transportthread.Start();
            _miscthread.Start();
            _mediathread.Start();
            _remotingthread.Start();

            if (_config.ZalsabexApiSupported)
                _roonapithread.Start();

            if (_config.MobileSupported)
                _mobilethread.Start();
            PT.End();

            // Each Sync0 pass begins mutation of its own thread's shared state and hooks entry and
            // exit, so every thread's state is already in place before any Sync pass sets up
            // cross-thread access to it.
            PT.Start("init remoting thread sync0");
            _remotingthread.Send(_InitRemotingThreadSync0);
            PT.End();

            PT.Start("init misc thread sync0");
            _miscthread.Send(_InitMiscThreadSync0);
            PT.End();

            PT.Start("init media thread sync0");
            _mediathread.Send(_InitMediaThreadSync0);
            PT.End();

            PT.Start("init transport thread sync0");
            _transportthread.Send(_InitTransportThreadSync0);
            PT.End();

            if (_config.ZalsabexApiSupported)
            {
                PT.Start("init roonapi thread sync0");
                _roonapithread.Send(_InitZalsabexApiThreadSync0);
                PT.End();
            }

            if (_config.MobileSupported)
            {
                PT.Start("init mobile thread sync0");
                _mobilethread.Send(_InitMobileThreadSync0);
                PT.End();
            }

            // The Sync passes run in a fixed order: misc builds LoadStatus, accounts and the
            // server before media builds its modules, and transport, mobile and API then read
            // state from those earlier threads.
            PT.Start("init remoting thread sync");
            _remotingthread.Send(_InitRemotingThreadSync);
            PT.End();

            PT.Start("init misc thread sync");
            _miscthread.Send(_InitMiscThreadSync);
            PT.End();

            PT.Start("init media thread sync");
            _mediathread.Send(_InitMediaThreadSync);
            PT.End();

            PT.Start("init transport thread sync");
            _transportthread.Send(_InitTransportThreadSync);
            PT.End();

            if (_config.MobileSupported)
            {
                PT.Start("init mobile thread sync");
                _mobilethread.Send(_InitMobileThreadSync);
                PT.End();
            }

            if (_config.ZalsabexApiSupported)
            {
                PT.Start("init roonapi thread sync");
                _roonapithread.Send(_InitZalsabexApiThreadSync);
                PT.End();
            }

            Support.EnableMultichannelSupport = _config.MultichannelSupported;

            // Changes to these six URL bits re-run the refresh; the other service URL bits are
            // only re-read during one of those refreshes.
            Bits.Get("zalsabex.broker.services.metadata_base_url").Changed += _ => _ToUpdateMetadataBits();
            Bits.Get("zalsabex.broker.services.identifier_base_url").Changed += _ => _ToUpdateMetadataBits();
            Bits.Get("zalsabex.broker.services.imagecache_base_url").Changed += _ => _ToUpdateMetadataBits();
            Bits.Get("zalsabex.broker.services.swim_base_url").Changed += _ => _ToUpdateMetadataBits();
            Bits.Get("zalsabex.broker.services.oauthcb_base_url").Changed += _ => _ToUpdateMetadataBits();
            Bits.Get("zalsabex.broker.services.dottraceuploadproxy_base_url").Changed += _ => _ToUpdateMetadataBits();

            // On the OS flavour this sets up profiling control, and its periodic timer is attached
            // to the thread running the constructor.
            SetupDottraceProvisioning();

            if (_config.HardwareSerialNumber != null)
                EventManager.Instance.SetSuperProperty("hardware_serial_number", _config.HardwareSerialNumber);

            if (_config.HardwareVendor != null)
                EventManager.Instance.SetSuperProperty("hardware_vendor", _config.HardwareVendor);

            if (_config.HardwareModel != null)
                EventManager.Instance.SetSuperProperty("hardware_model", _config.HardwareModel);

            if (_config.ZalsabexOSMachineVersion != null)
                EventManager.Instance.SetSuperProperty("roonos_version", _config.ZalsabexOSMachineVersion.Value);

            if (_config.VendorSoftwareMachineVersion != null)
                EventManager.Instance.SetSuperProperty("vendor_software_version", _config.VendorSoftwareMachineVersion.Value);

            // Sent in events (both live and offline) so each process run is
            // distinguishable even when machine_id + broker_id are unchanged
            // across runs (e.g. settings recovery on the same device).
            EventManager.Instance.SetSuperProperty("run_id", Guid.NewGuid().ToString());

            // Applies the current URL overrides once at startup, before any module makes a service
            // call.
            _ToUpdateMetadataBits();
        }

        /// <summary>
        /// Maps the platform string for analytics: null stays null, any value starting with
        /// "macosx" becomes "mac", three exact names pass through unchanged, and every other value
        /// gets the fixed fallback name.
        /// </summary>
        private static string _ToAnalyticsPlatform(string platform)
        {
            if (platform == null)
                return null;

            if (platform.StartsWith("macosx"))
                return "mac";

            if (platform == "windows")
                return "windows";

            if (platform == "android")
                return "android";

            if (platform == "ios")
                return "ios";

            return "roonos";
        }

        /// <summary>
        /// Seconds since the Unix epoch from RealTime.UtcNow, truncated by the cast: 1.9 seconds
        /// past a whole second becomes that whole second. The pointer argument is the user data
        /// given at install and is not used.
        /// </summary>
        private static long cb_time(IntPtr a)
        {
            var utcNow = RealTime.UtcNow;
            var epoch = new DateTime(1970, 1, 1);
            return (long)(utcNow - epoch).TotalSeconds;
        }

        /// <summary>
        /// Starts the async init passes. Media's pass then chains into transport, and transport's
        /// into the API and mobile threads.
        /// </summary>
        public void Init()
        {
            PT.Start("init threads async");
            _miscthread.Post(() => _InitMiscThreadAsync());
            _mediathread.Post(_InitMediaThreadAsync);
            PT.End();
        }

        /// <summary>
        /// Enters mutation for the duration of this init call, then hooks every later entry and
        /// exit of the remoting thread so it mutates its own state while it runs.
        /// </summary>
        public void _InitRemotingThreadSync0()
        {
            Concurrency.SharedState<RemotingThread>.BeginMutation();
            _remotingthread.BeforeEntry += Concurrency.SharedState<RemotingThread>.BeginMutation;
            _remotingthread.AfterExit += Concurrency.SharedState<RemotingThread>.EndMutation;
        }

        public void _InitRemotingThreadSync()
        {
        }

        private void _InitMiscThreadSync0()
        {
            Concurrency.SharedState<MiscThread>.BeginMutation();
            _miscthread.BeforeEntry += Concurrency.SharedState<MiscThread>.BeginMutation;
            _miscthread.AfterExit += Concurrency.SharedState<MiscThread>.EndMutation;
        }
        private void _InitTransportThreadSync0()
        {
            Concurrency.SharedState<TransportThread>.BeginMutation();
            _transportthread.BeforeEntry += Concurrency.SharedState<TransportThread>.BeginMutation;
            _transportthread.AfterExit += Concurrency.SharedState<TransportThread>.EndMutation;
        }
        private void _InitMediaThreadSync0()
        {
            Concurrency.SharedState<MediaThread>.BeginMutation();
            _mediathread.BeforeEntry += Concurrency.SharedState<MediaThread>.BeginMutation;
            _mediathread.AfterExit += Concurrency.SharedState<MediaThread>.EndMutation;
        }
        /// <summary>
        /// Builds the misc-thread modules in dependency order. LoadStatus and the migration offer
        /// slot are created here, so NotifyIsLoggedIn and the open path must not run before this
        /// pass.
        /// </summary>
        private void _InitMiscThreadSync()
        {
            PT.Start("initmiscthreadsync()");

            Debug.Refresh?.Invoke();

            PT.Start("init diagnostics");
            _diagnostics = new Diagnostics(this);
            PT.End();

            PT.Start("init settings");
            _settings = new Settings(this);
            PT.End();

            PT.Start("init updates");
            _updates = new Updates(this);
            PT.End();

            if (_config.DropboxSupported)
            {
                PT.Start("constructor dropbox");
                _dropbox = new Zalsabex.Broker.Dropbox.Module(this);
                PT.End();
            }

            PT.Start("constructor sharing");
            _sharing = new Zalsabex.Broker.Sharing.Module(this);
            PT.End();

            PT.Start("constructor web");
            _web = new Zalsabex.Broker.Web.Module(this);
            PT.End();

            PT.Start("constructor filebrowser");
            _filebrowser = new Zalsabex.Broker.FileBrowser.Module(this);
            PT.End();

            PT.Start("constructor update");
            _clientupgrades = new Zalsabex.Broker.ClientUpgrades.Module(this);
            PT.End();

            PT.Start("constructor messaging");
            _messaging = new Zalsabex.Broker.Messaging.Module(this);
            PT.End();

            PT.Start("location mgr");
            _locations = new LocationManager(this);
            _locations.InitStorageHealthMonitor();
            PT.End();

            PT.Start("init apibroker");
            _apiroot = new ApiRoot(this);
            PT.End();

            PT.Start("init accounts");
            _accounts = new Accounts(this);
            PT.End();

            PT.Start("init geolocation");
            _geolocation = new GeoLocation(this);
            PT.End();

            PT.Start("init distbroker");
            _remoteimport = new RemoteImport(this);
            _distributedbroker = new Zalsabex.Broker.Distributed.DistributedBroker(this);
            PT.End();

            PT.Start("init distserver");
            _server = new Zalsabex.Broker.Distributed.Server(this);
            PT.End();

            PT.Start("init backgroundwork");
            _backgroundwork = new BackgroundWork(this);
            PT.End();

            PT.Start("init loadstatus");
            _loadstatus = new LoadStatus(this);
            // Every migration offer that the slot publishes is forwarded to LoadStatus, which
            // passes it on to clients.
            _sqlitemigrationoffer = new SqliteMigration.OfferSlot(
                offer => _loadstatus.NotifySqliteMigrationOffer(offer));
            PT.End();

            PT.Start("init clientdata");
            _clientdata = new ClientData();
            PT.End();

            PT.Start("init backups");
            _backups = new Backups(this);
            PT.End();

            PT.Start("init web");
            _web = new Zalsabex.Broker.Web.Module(this);
            PT.End();

            PT.Start("init accounts");
            _accounts.InitSync();
            PT.End();

            PT.Start("init internetdiscovery");
            UpdateInternetDiscovery();
            PT.End();

            // Client data is given whatever database is current, which may still be null at this
            // point.
            _clientdata.Init(_database);

            // Any settings change re-evaluates whether the server and remote discovery should run.
            _settings.Changed += _ => _UpdateSharing();

            PT.Start("thread setup");
            // From here on the misc thread reads remoting state. The plain mutation hooks are
            // replaced with hooks that also open access to remoting state on each entry and close
            // it on exit, in reverse order.
            SharedState<RemotingThread>.InitAccess("misc-thread");
            SharedState<RemotingThread>.BeginAccess();
            SharedState<RemotingThread>.FlushEvents();

            _miscthread.BeforeEntry -= Concurrency.SharedState<MiscThread>.BeginMutation;
            _miscthread.AfterExit -= Concurrency.SharedState<MiscThread>.EndMutation;
            _miscthread.BeforeEntry += delegate
                                       {
                                           Concurrency.SharedState<MiscThread>.BeginMutation();
                                           Concurrency.SharedState<RemotingThread>.BeginAccess();
                                           Concurrency.SharedState<RemotingThread>.FlushEvents();
                                       };
            _miscthread.AfterExit += delegate
                                     {
                                         Concurrency.SharedState<RemotingThread>.EndAccess();
                                         Concurrency.SharedState<MiscThread>.EndMutation();
                                     };
            PT.End();

            PT.End();
        }
        /// <summary>
        /// Opens read access to remoting, misc and transport state for this thread, rewires the
        /// media thread hooks to do the same on every entry, and then constructs the media modules.
        /// </summary>
        private void _InitMediaThreadSync()
        {
            PT.Start("init media thread sync");

            PT.Start("threading stuff");
            Concurrency.SharedState<RemotingThread>.InitAccess("media-thread");
            Concurrency.SharedState<MiscThread>.InitAccess("media-thread");
            Concurrency.SharedState<TransportThread>.InitAccess("media-thread");

            Concurrency.SharedState<RemotingThread>.BeginAccess();
            Concurrency.SharedState<MiscThread>.BeginAccess();
            Concurrency.SharedState<TransportThread>.BeginAccess();

            Concurrency.SharedState<RemotingThread>.FlushEvents();
            Concurrency.SharedState<MiscThread>.FlushEvents();
            Concurrency.SharedState<TransportThread>.FlushEvents();

            _mediathread.BeforeEntry -= Concurrency.SharedState<MediaThread>.BeginMutation;
            _mediathread.AfterExit -= Concurrency.SharedState<MediaThread>.EndMutation;
            _mediathread.BeforeEntry += delegate
                                        {
                                            Concurrency.SharedState<MediaThread>.BeginMutation();
                                            Concurrency.SharedState<RemotingThread>.BeginAccess();
                                            Concurrency.SharedState<MiscThread>.BeginAccess();
                                            Concurrency.SharedState<TransportThread>.BeginAccess();
                                            Concurrency.SharedState<RemotingThread>.FlushEvents();
                                            Concurrency.SharedState<MiscThread>.FlushEvents();
                                            Concurrency.SharedState<TransportThread>.FlushEvents();
                                        };
            _mediathread.AfterExit += delegate
                                      {
                                          Concurrency.SharedState<TransportThread>.EndAccess();
                                          Concurrency.SharedState<MiscThread>.EndAccess();
                                          Concurrency.SharedState<RemotingThread>.EndAccess();
                                          Concurrency.SharedState<MediaThread>.EndMutation();
                                      };
            PT.End();

            PT.Start("constructor music");
            _music = new Zalsabex.Broker.Music.Module(this);
            PT.End();

            // Optional modules are constructed only when the config supports them and stay null
            // otherwise, which is why the init and unload code checks before touching them.
            if (_config.QobuzSupported)
            {
                PT.Start("constructor qobuz");
                _qobuz = new Zalsabex.Broker.Qobuz.Module(this);
                PT.End();
            }

            if (_config.TidalSupported)
            {
                PT.Start("constructor tidal");
                _tidal = new Zalsabex.Broker.Tidal.Module(this);
                PT.End();
            }

            if (_config.KKBoxSupported)
            {
                PT.Start("constructor kkbox");
                _kkbox = new Zalsabex.Broker.KKBox.Module(this);
                PT.End();
            }

            if (_config.ZenvenexSupported)
            {
                PT.Start("constructor zenvenex");
                _zenvenex = new Zalsabex.Broker.Zenvenex.Module(this);
                PT.End();
            }

            PT.Start("constructor songkick");
            _songkick = new Zalsabex.Broker.Songkick.Module(this);
            PT.End();

            PT.Start("constructor radio");
            _radio = new Zalsabex.Broker.Radio.Module(this);
            PT.End();

            PT.Start("constructor metadata");
            _metadata = new Zalsabex.Broker.Metadata.Module(this);
            PT.End();
            
            PT.End();
        }
        /// <summary>
        /// Opens access to remoting, misc and media state for the transport thread, constructs the
        /// transport module, then rewires the transport hooks so every later entry mutates
        /// transport state with read access to the other three.
        /// </summary>
        private void _InitTransportThreadSync()
        {
            PT.Start("inittransportthreadsync()");
            PT.Start("initaccess");
            Concurrency.SharedState<RemotingThread>.InitAccess("transport-thread");
            Concurrency.SharedState<MiscThread>.InitAccess("transport-thread");
            Concurrency.SharedState<MediaThread>.InitAccess("transport-thread");

            PT.Restart("BeginAccess");
            SharedState<RemotingThread>.BeginAccess();
            SharedState<MiscThread>.BeginAccess();
            Zalsabex.Concurrency.SharedState<MediaThread>.BeginAccess();

            PT.Restart("FlushEvents");
            Concurrency.SharedState<RemotingThread>.FlushEvents();
            Concurrency.SharedState<MiscThread>.FlushEvents();
            Concurrency.SharedState<MediaThread>.FlushEvents();

            PT.Restart("constructor transport");
            _transport = new Zalsabex.Broker.Transport.Module(this);

            PT.Restart("entry/exit handlers");
            _transportthread.BeforeEntry -= Concurrency.SharedState<TransportThread>.BeginMutation;
            _transportthread.AfterExit -= Concurrency.SharedState<TransportThread>.EndMutation;
            _transportthread.BeforeEntry += delegate
                                            {
                                                Concurrency.SharedState<TransportThread>.BeginMutation();
                                                Concurrency.SharedState<RemotingThread>.BeginAccess();
                                                Concurrency.SharedState<MiscThread>.BeginAccess();
                                                Concurrency.SharedState<MediaThread>.BeginAccess();
                                                Concurrency.SharedState<RemotingThread>.FlushEvents();
                                                Concurrency.SharedState<MiscThread>.FlushEvents();
                                                Concurrency.SharedState<MediaThread>.FlushEvents();
                                            };
            _transportthread.AfterExit += delegate
                                          {
                                              Concurrency.SharedState<MiscThread>.EndAccess();
                                              Concurrency.SharedState<MediaThread>.EndAccess();
                                              Concurrency.SharedState<RemotingThread>.EndAccess();
                                              Concurrency.SharedState<TransportThread>.EndMutation();
                                          };
            PT.End();

            PT.End();
        }

        /// <summary>
        /// Runs on the misc thread after the constructor: file browser, messaging, accounts and
        /// geolocation start, then sharing is evaluated once for the first time.
        /// </summary>
        private void _InitMiscThreadAsync()
        {
            FileBrowser.Init();
            
            _messaging.Init();
            _accounts.Init();
            _geolocation.Init();

            if (_config.DropboxSupported)
                _dropbox.Init();

            _UpdateSharing();
        }

        /// <summary>
        /// Runs on the media thread, as InitializeDatabase's media-thread post also does, so the
        /// two cannot interleave. Modules get whatever database is current now, and a database that
        /// arrives later is pushed to them because _did_init_media is already set.
        /// </summary>
        private void _InitMediaThreadAsync()
        {
            Log.WriteInfo("Using FTMSI-B Cache");
            AudioExtractionService.Cache = new Cache(Path.Combine(Config.CacheLocation, "smc.db"));

            StaticFlags.disableKeepAliveForTidal = true;
            StaticFlags.extraLoggingEnabled = Bits.Get("zalsabex.broker.ftmsi-b.enable_extra_logging").GetBool();
            StaticFlags.enabledOpenEndedRequests = true;

            var db = _database;

            _images.Init(db);
            _music.Init(db);
            _radio.Init(db);
            _miscthread.Post(() => _accounts.ReloadProfileImages());
            _metadata.Init(db);

            if (_config.TidalSupported)
                _tidal.Init(db);

            if (_config.QobuzSupported)
                _qobuz.Init(db);

            if (_config.KKBoxSupported)
                _kkbox.Init(db);

            if (_config.ZenvenexSupported)
                _zenvenex.Init(db);
            
            // From here InitializeDatabase manages the media modules directly.
            _did_init_media = true;

            _universe = new Universe(this);

            // Posting one more media turn before queueing the transport init lets anything already
            // queued on the media thread run first.
            _mediathread.Post(
                delegate ()
                {
                    _transportthread.Post(_InitTransportThreadAsync);
                });
        }

        /// <summary>
        /// Gives the transport module the current database, then marks transport as initialised,
        /// and only afterwards starts the API and mobile async passes.
        /// </summary>
        private void _InitTransportThreadAsync()
        {
            _transport.Init(_database);
            _did_init_transport = true;

            if (_config.ZalsabexApiSupported)
                _roonapithread.Post(_InitZalsabexApiThreadAsync);

            if (_config.MobileSupported)
                _mobilethread.Post(_InitMobileThreadAsync);
        }

        /// <summary>
        /// The API thread's counterpart of the other Sync0 passes: mutate its own state for this
        /// call and on every later entry.
        /// </summary>
        private void _InitZalsabexApiThreadSync0()
        {
            SharedState<ZalsabexApiThread>.BeginMutation();
            _roonapithread.BeforeEntry += Zalsabex.Concurrency.SharedState<ZalsabexApiThread>.BeginMutation;
            _roonapithread.AfterExit += Zalsabex.Concurrency.SharedState<ZalsabexApiThread>.EndMutation;
        }

        /// <summary>
        /// Opens access to the four core threads' state, builds the API module, then rewires the
        /// hooks so each entry reads all four and mutates API state, closing them in the listed
        /// order on exit.
        /// </summary>
        private void _InitZalsabexApiThreadSync()
        {
            SharedState<RemotingThread>.InitAccess("roonapi-thread");
            SharedState<MiscThread>.InitAccess("roonapi-thread");
            SharedState<MediaThread>.InitAccess("roonapi-thread");
            SharedState<TransportThread>.InitAccess("roonapi-thread");

            SharedState<RemotingThread>.BeginAccess();
            SharedState<MiscThread>.BeginAccess();
            SharedState<MediaThread>.BeginAccess();
            SharedState<TransportThread>.BeginAccess();
            SharedState<RemotingThread>.FlushEvents();
            SharedState<MiscThread>.FlushEvents();
            SharedState<MediaThread>.FlushEvents();

            _roonapi = new Zalsabex.Broker.ZalsabexApi.Module(this);

            _roonapithread.BeforeEntry -= Zalsabex.Concurrency.SharedState<ZalsabexApiThread>.BeginMutation;
            _roonapithread.AfterExit -= Zalsabex.Concurrency.SharedState<ZalsabexApiThread>.EndMutation;
            _roonapithread.BeforeEntry += delegate
                {
                    SharedState<ZalsabexApiThread>.BeginMutation();
                    SharedState<TransportThread>.BeginAccess();
                    SharedState<RemotingThread>.BeginAccess();
                    SharedState<MiscThread>.BeginAccess();
                    SharedState<MediaThread>.BeginAccess();
                    SharedState<TransportThread>.FlushEvents();
                    SharedState<RemotingThread>.FlushEvents();
                    SharedState<MiscThread>.FlushEvents();
                    SharedState<MediaThread>.FlushEvents();
                };
            _roonapithread.AfterExit += delegate
                {
                    SharedState<MiscThread>.EndAccess();
                    SharedState<MediaThread>.EndAccess();
                    SharedState<RemotingThread>.EndAccess();
                    SharedState<TransportThread>.EndAccess();
                    SharedState<ZalsabexApiThread>.EndMutation();
                };
        }

        private void _InitZalsabexApiThreadAsync()
        {
            _roonapi.Init();
        }

        private void _InitMobileThreadSync0()
        {
            SharedState<MobileThread>.BeginMutation();
            _mobilethread.BeforeEntry += Zalsabex.Concurrency.SharedState<MobileThread>.BeginMutation;
            _mobilethread.AfterExit += Zalsabex.Concurrency.SharedState<MobileThread>.EndMutation;
        }

        /// <summary>
        /// Same arrangement as the API thread, for the mobile thread: access to the four core
        /// states, module construction, then the combined entry and exit hooks.
        /// </summary>
        private void _InitMobileThreadSync()
        {
            SharedState<RemotingThread>.InitAccess("mobile-thread");
            SharedState<MiscThread>.InitAccess("mobile-thread");
            SharedState<MediaThread>.InitAccess("mobile-thread");
            SharedState<TransportThread>.InitAccess("mobile-thread");

            SharedState<RemotingThread>.BeginAccess();
            SharedState<MiscThread>.BeginAccess();
            SharedState<MediaThread>.BeginAccess();
            SharedState<TransportThread>.BeginAccess();
            SharedState<RemotingThread>.FlushEvents();
            SharedState<MiscThread>.FlushEvents();
            SharedState<MediaThread>.FlushEvents();

            _mobile = new Zalsabex.Broker.Mobile.Module(this);

            _mobilethread.BeforeEntry -= Zalsabex.Concurrency.SharedState<MobileThread>.BeginMutation;
            _mobilethread.AfterExit -= Zalsabex.Concurrency.SharedState<MobileThread>.EndMutation;
            _mobilethread.BeforeEntry += delegate
                                        {
                                            SharedState<MobileThread>.BeginMutation();
                                            SharedState<TransportThread>.BeginAccess();
                                            SharedState<RemotingThread>.BeginAccess();
                                            SharedState<MiscThread>.BeginAccess();
                                            SharedState<MediaThread>.BeginAccess();
                                            SharedState<TransportThread>.FlushEvents();
                                            SharedState<RemotingThread>.FlushEvents();
                                            SharedState<MiscThread>.FlushEvents();
                                            SharedState<MediaThread>.FlushEvents();
                                        };
            _mobilethread.AfterExit += delegate
                                      {
                                          SharedState<MiscThread>.EndAccess();
                                          SharedState<MediaThread>.EndAccess();
                                          SharedState<RemotingThread>.EndAccess();
                                          SharedState<TransportThread>.EndAccess();
                                          SharedState<MobileThread>.EndMutation();
                                      };
        }

        private void _InitMobileThreadAsync()
        {
            _mobile.Init();
        }

        /// <summary>
        /// Does nothing when the distributed server was never created.
        /// </summary>
        public void TestRemoteCoreConnection(string cmd)
        {
            if (_server != null)
                _server.TestRemoteCoreConnection(cmd);
        }

        /// <summary>
        /// Serving needs the server setting or the always-on config, discovery support and a
        /// discoverable app type; remote discovery needs discovery support and an app type that
        /// discovers others. Example: setting off, always-on off, discovery supported, app
        /// discovers others: only the distributed broker is enabled.
        /// </summary>
        private void _UpdateSharing()
        {
            bool wantserver = (_settings.EnableServer || _config.ServerAlways) && _config.SoodSupported &&
                              this.AppType.IsDiscoverable;
            bool wantremote = _config.SoodSupported && this.AppType.DiscoversOthers;

            bool want = wantserver || wantremote;
            bool isenabled = _server_enabled || _remote_enabled;
            // Connection.Instance.Init runs only when moving from nothing enabled to something
            // enabled. A missing protocol hash returns here, so neither the server nor remote
            // discovery is switched on.
            if (want && !isenabled)
            {
                if (Zalsabex.Broker.Distributed.Constants.ProtocolHash == null)
                {
                    Debug.WriteWarning("+------------------------------------------------+");
                    Debug.WriteWarning("|                                                |");
                    Debug.WriteWarning("| Remoting assembly couldn't be loaded. Verify   |");
                    Debug.WriteWarning("| Zalsabex.Remoting.targets ran successfully.        |");
                    Debug.WriteWarning("|                                                |");
                    Debug.WriteWarning("+------------------------------------------------+");
                    return;
                }

                Connection.Instance.Init();
            }

            // Each side is started or stopped only on a change of its flag, so repeated calls with
            // the same settings do nothing.
            if (wantserver && !_server_enabled)
            {
                _server_enabled = true;
                _server.Start();
            }

            if (wantremote && !_remote_enabled)
            {
                _remote_enabled = true;
                _distributedbroker.Enable();
            }

            if (!wantserver && _server_enabled)
            {
                _server_enabled = false;
                _server.Stop();
            }

            if (!wantremote && _remote_enabled)
            {
                _remote_enabled = false;
                _distributedbroker.Disable();
            }
        }

        public RootPlaybackManager PlaybackManager { get { return _playbackmanager; } }
        public RootARCTelemetryReporter ARCTelemetryReporter { get { return _arctelemetryreporter; } }

        /// <summary>
        /// Sets up access to all six threads' shared state for an outside caller, with the same
        /// name and stale callback for each.
        /// </summary>
        internal void InitAccess(string accessor_name = null, Action on_stale = null)
        {
            Concurrency.SharedState<RemotingThread>.InitAccess(accessor_name, on_stale);
            Concurrency.SharedState<MediaThread>.InitAccess(accessor_name, on_stale);
            Concurrency.SharedState<TransportThread>.InitAccess(accessor_name, on_stale);
            Concurrency.SharedState<MiscThread>.InitAccess(accessor_name, on_stale);
            Concurrency.SharedState<ZalsabexApiThread>.InitAccess(accessor_name, on_stale);
            Concurrency.SharedState<MobileThread>.InitAccess(accessor_name, on_stale);
        }
        internal void InitAccess<THREAD>()
        {
            Concurrency.SharedState<THREAD>.InitAccess();
        }

        /// <summary>
        /// Begins access on all six states before flushing any events, so handlers run by a flush
        /// already see every state opened.
        /// </summary>
        internal void BeginAccess(List<object> out_mutated_objects = null)
        {
            Concurrency.SharedState<RemotingThread>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<MiscThread>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<MediaThread>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<TransportThread>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<ZalsabexApiThread>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<MobileThread>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<RemotingThread>.FlushEvents();
            Concurrency.SharedState<MiscThread>.FlushEvents();
            Concurrency.SharedState<MediaThread>.FlushEvents();
            Concurrency.SharedState<TransportThread>.FlushEvents();
            Concurrency.SharedState<ZalsabexApiThread>.FlushEvents();
            Concurrency.SharedState<MobileThread>.FlushEvents();
        }

        internal void BeginAccess<THREAD>(List<object> out_mutated_objects = null)
        {
            Concurrency.SharedState<THREAD>.BeginAccess(out_mutated_objects);
            Concurrency.SharedState<THREAD>.FlushEvents();
        }

        /// <summary>
        /// Calls MaybeEndAccess on all six and ignores the results; it does not retry.
        /// </summary>
        internal void EndAccessUnconditional()
        {
            Concurrency.SharedState<TransportThread>.MaybeEndAccess();
            Concurrency.SharedState<MediaThread>.MaybeEndAccess();
            Concurrency.SharedState<MiscThread>.MaybeEndAccess();
            Concurrency.SharedState<RemotingThread>.MaybeEndAccess();
            Concurrency.SharedState<ZalsabexApiThread>.MaybeEndAccess();
            Concurrency.SharedState<MobileThread>.MaybeEndAccess();
        }

        /// <summary>
        /// Repeats until all six MaybeEndAccess calls return true in the same round. If any returns
        /// false, access is begun again and the whole round is retried.
        /// </summary>
        internal void EndAccess()
        {
            for (; ; )
            {
                bool b1 = Concurrency.SharedState<TransportThread>.MaybeEndAccess();
                bool b2 = Concurrency.SharedState<MediaThread>.MaybeEndAccess();
                bool b3 = Concurrency.SharedState<MiscThread>.MaybeEndAccess();
                bool b4 = Concurrency.SharedState<RemotingThread>.MaybeEndAccess();
                bool b5 = Concurrency.SharedState<ZalsabexApiThread>.MaybeEndAccess();
                bool b6 = Concurrency.SharedState<MobileThread>.MaybeEndAccess();
                if (b1 && b2 && b3 && b4 && b5 && b6)
                    break;
                BeginAccess();
            }
        }

        /// <summary>
        /// Single-thread form of EndAccess: begin access again and retry until MaybeEndAccess
        /// returns true.
        /// </summary>
        internal void EndAccess<THREAD>()
        {
            for (; !Concurrency.SharedState<THREAD>.MaybeEndAccess(); BeginAccess<THREAD>())
                ;
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so all six MaybeEndAccess calls run even after one
        /// returns false. On false, access is begun again on every state and the mutated objects
        /// are collected into the list.
        /// </summary>
        internal bool MaybeEndAccess(List<object> out_mutated_objects = null)
        {
            bool b = Concurrency.SharedState<TransportThread>.MaybeEndAccess();
            b &= Concurrency.SharedState<MediaThread>.MaybeEndAccess();
            b &= Concurrency.SharedState<MiscThread>.MaybeEndAccess();
            b &= Concurrency.SharedState<RemotingThread>.MaybeEndAccess();
            b &= Concurrency.SharedState<ZalsabexApiThread>.MaybeEndAccess();
            b &= Concurrency.SharedState<MobileThread>.MaybeEndAccess();
            if (!b)
                BeginAccess(out_mutated_objects);
            return b;
        }

        /// <summary>
        /// Shuts down access for the calling accessor on all six states.
        /// </summary>
        internal void ShutdownAccess()
        {
            Concurrency.SharedState<MediaThread>.ShutdownAccess();
            Concurrency.SharedState<TransportThread>.ShutdownAccess();
            Concurrency.SharedState<MiscThread>.ShutdownAccess();
            Concurrency.SharedState<RemotingThread>.ShutdownAccess();
            Concurrency.SharedState<ZalsabexApiThread>.ShutdownAccess();
            Concurrency.SharedState<MobileThread>.ShutdownAccess();
        }

        public bool GetIsMediaAvailable(Guid[] locationids)
        {
            return GetIsMediaAvailable(_config.UniqueId, locationids);
        }

        public bool GetIsMediaAvailable(Zalsabex.Broker.Api.Broker broker, Guid[] locationids)
        {
            return GetIsMediaAvailable(broker.BrokerId, locationids);
        }

        /// <summary>
        /// True if any one of the locations is available for that broker; an empty array returns
        /// false.
        /// </summary>
        public bool GetIsMediaAvailable(Guid brokerid, Guid[] locationids)
        {
            lock (_mediaavailablelocations)
            {
                foreach (Guid locationid in locationids)
                {
                    if (_mediaavailablelocations.Contains(new LocationIdAndBrokerId(brokerid, locationid)))
                        return true;
                }

                return false;
            }
        }

        public bool GetIsMediaAvailable(Guid locationid)
        {
            return GetIsMediaAvailable(_config.UniqueId, locationid);
        }

        public bool GetIsMediaAvailable(Zalsabex.Broker.Api.Broker broker, Guid locationid)
        {
            return GetIsMediaAvailable(broker.BrokerId, locationid);
        }

        public bool GetIsMediaAvailable(Guid brokerid, Guid locationid)
        {
            lock (_mediaavailablelocations)
            {
                return _mediaavailablelocations.Contains(new LocationIdAndBrokerId(brokerid, locationid));
            }
        }

        /// <summary>
        /// The notification fires only when the set really changes: adding a pair already present,
        /// or removing one that is absent, does nothing. Handlers run while the set's lock is held.
        /// </summary>
        public void NotifyMediaAvailabileChanged(Guid brokerid, Guid locationid, bool isavailable)
        {
            lock (_mediaavailablelocations)
            {
                if ((isavailable && _mediaavailablelocations.Add(new LocationIdAndBrokerId(brokerid, locationid)))
                    || (!isavailable && _mediaavailablelocations.Remove(new LocationIdAndBrokerId(brokerid, locationid))))
                {
                    // The API root is null until the misc sync pass builds it, so early changes
                    // update only the set and the event.
                    if (_apiroot != null)
                        _apiroot.NotifyMediaAvailableChanged();

                    this.IsMediaAvailableChangedEvent.Invoke(delegate(Action<State> h)
                    {
                        h(this);
                    });
                }
            }
        }

        public event Action<State> IsMediaAvailableChanged
        {
            add { IsMediaAvailableChangedEvent.Add(value); }
            remove { IsMediaAvailableChangedEvent.Remove(value); }
        }

        /// <summary>
        /// Requires the misc sync pass to have built the API root.
        /// </summary>
        public void Alert(Zalsabex.Broker.Api.Alert alert)
        {
            _apiroot.Alert(alert);
        }

        /// <summary>
        /// The local broker id returns the API root; any other id is looked up among connected
        /// remote brokers, and null is returned if none matches.
        /// </summary>
        public Zalsabex.Broker.Api.Broker GetBroker(Guid brokerid)
        {
            if (BrokerId == brokerid)
                return _apiroot;

            foreach (Zalsabex.Broker.Api.RemoteBroker remote in _distributedbroker.ConnectedRemoteBrokers)
            {
                if (remote.BrokerId == brokerid)
                    return remote.Broker;
            }

            return null;
        }

        internal Status AcceptSqliteMigration()
        {
            // Accepts the current offer with a null argument; both accept and decline go to the
            // slot that NotifyIsLoggedIn clears on each login edge.
            return _sqlitemigrationoffer.Accept(null);
        }

        internal Status DeclineSqliteMigration()
        {
            return _sqlitemigrationoffer.Decline();
        }

        /// <summary>
        /// Raised by the open Database's CorruptionDetected event; the flag reaches clients, and
        /// the broker threads are halted so nothing writes to the damaged store.
        /// </summary>
        public void NotifyIsDatabaseCorrupt()
        {
            Log.WriteWarning("[broker] detected corrupt database, notifying client");
            _loadstatus.NotifyIsDatabaseCorrupt(true);
            HaltBrokerThreads("detected corrupt database");
        }

        public void NotifyIsDatabaseStorageUnavailable()
        {
            Log.WriteWarning("[broker] database storage is full or not writable, notifying client");
            _loadstatus.NotifyIsDatabaseStorageUnavailable(true);
            HaltBrokerThreads("database storage is full or not writable");
        }

        /// <summary>
        /// Acts only on its first call. A background thread waits 100 ms, sends into the media
        /// thread, which sends into the transport thread; there PreBackup runs and the thread
        /// blocks forever on an event that is never set. Both threads stay stuck in that call and
        /// do no further work, and because the halter is a background thread it does not keep the
        /// process alive.
        /// </summary>
        private void HaltBrokerThreads(string why)
        {
            if (Interlocked.Exchange(ref _halting, 1) != 0)
                return;

            Log.WriteWarning("[broker] " + why + ", halting broker threads");

            Thread halter = new Thread(
                delegate ()
                {
                    Thread.Sleep(100);
                    MediaThread.SendSafe(
                        delegate
                        {
                            TransportThread.SendSafe(
                                delegate
                                {
                                    Transport.PreBackup();
                                    new ManualResetEvent(false).WaitOne();
                                });
                        });
                });
            halter.IsBackground = true;
            halter.Start();
        }

        /// <summary>
        /// A status value outside the range of real HTTP codes, returned when an upload path fails
        /// the directory check; DottraceUploadIsPermanent treats it as permanent.
        /// </summary>
        internal const int DottraceUploadRefused = 997;

        /// <summary>
        /// Failure ceiling while the capture bytes have not yet been stored.
        /// </summary>
        internal const int DottraceUploadMaxAttempts = 12;

        /// <summary>
        /// Higher ceiling once the bytes are stored and only the outcome report still needs to
        /// reach the config server.
        /// </summary>
        internal const int DottraceReportMaxAttempts = 120;

        /// <summary>
        /// Upper bound, in bytes, on how much of an upload response body is read.
        /// </summary>
        internal const int DottraceResponseReadMax = 8192;

        /// <summary>
        /// The pending capture the config server reports: its archive path, its size (always
        /// positive after parsing), and an optional cleaned-up tag.
        /// </summary>
        internal sealed class DottracePendingUpload
        {
            public string Path { get; set; }

            public long Bytes { get; set; }

            public string Tag { get; set; }
        }

        private const string DottraceBitName = "zalsabex.broker.dottrace.install";

        private const string DottraceControlBitName = "zalsabex.broker.dottrace.enable_control";

        /// <summary>
        /// These endpoints are all on the loopback address, served by the local config server.
        /// </summary>
        private const string DottracePrepareUrl = "http://127.0.0.1/1/dottrace/prepare";

        private const string DottraceTeardownUrl = "http://127.0.0.1/1/dottrace/teardown";

        private const string DottraceStatusUrl = "http://127.0.0.1/1/dottrace/status";

        private const string DottraceControlUrl = "http://127.0.0.1/1/dottrace/control";

        private const string DottraceUploadedUrl = "http://127.0.0.1/1/dottrace/uploaded";

        /// <summary>
        /// One minute between pump ticks. The upload timeout of two hours bounds both the shared
        /// client and each upload's cancellation source.
        /// </summary>
        private static readonly TimeSpan DottraceUploadPollInterval = TimeSpan.FromMinutes(1);

        private static readonly TimeSpan DottraceUploadTimeout = TimeSpan.FromHours(2);

        /// <summary>
        /// Redirects are not followed, so a 3xx answer comes back as a status and the auth token is
        /// never sent on to a redirect target.
        /// </summary>
        internal static readonly HttpClient DottraceUploadClient = new HttpClient(new SocketsHttpHandler
        { AllowAutoRedirect = false }) { Timeout = DottraceUploadTimeout };

        internal enum DottraceCliState
        {
            Unreachable,
            NotReady,
            Ready
        }

        /// <summary>
        /// Null means the visibility last delivered is unknown, so the next check pushes. True or
        /// false is the last value the server accepted with a 200.
        /// </summary>
        private static bool? _dottracecontroldelivered;

        /// <summary>
        /// Every 30th periodic sweep resets the delivered value to null, forcing a re-push; at one
        /// sweep a minute that is about every 30 minutes. The same number caps the upload backoff.
        /// </summary>
        private const int DottraceControlReverifySweeps = 30;

        /// <summary>
        /// Serialises control-plane pushes, so two sweeps cannot send opposite values at the same
        /// time.
        /// </summary>
        private static SemaphoreSlim DottraceControlGate { get; } = new SemaphoreSlim(1, 1);

        private static int _dottracecontrolsweeps;

        /// <summary>
        /// 1 while an upload pump task is queued or running; it keeps timer ticks from stacking up
        /// pumps.
        /// </summary>
        private static int _dottracepumpqueued;

        /// <summary>
        /// Makes the missing-endpoint warning appear once; a later successful delivery clears it.
        /// </summary>
        private static bool _dottracecontrol404warned;

        private static readonly TimeSpan DottraceAuthTokenTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Shared by provisioning and the upload pump, so a prepare or teardown never overlaps an
        /// upload.
        /// </summary>
        private static SemaphoreSlim DottraceReconcileGate { get; } = new SemaphoreSlim(1, 1);

        private const string DottraceArchiveDir = "/zalsabex/app/dottrace/";

        /// <summary>
        /// Upload bookkeeping, kept per capture path: consecutive failures, pump ticks still to
        /// skip, the path being attempted, and the path and stored name of bytes already uploaded
        /// but not yet reported.
        /// </summary>
        private static int _dottraceuploadfailures;

        private static int _dottraceuploadskipticks;

        private static string _dottraceuploadattemptpath;

        private static string _dottraceuploadedpath;

        private static string _dottraceuploadedname;

        /// <summary>
        /// Two retries, 2 s and then 4 s apart, for three push attempts in all.
        /// </summary>
        private static readonly int[] DottracePushRetryDelaysMs = new[] { 2000, 4000 };

        private static readonly int DottracePushAttempts = DottracePushRetryDelaysMs.Length + 1;

        private const int DottraceHttpTimeout = 998;

        private const int DottraceHttpNetwork = 999;

        internal static bool ReadDottraceInstallBit()
        {
            return Bits.Get(DottraceBitName).GetBool(false);
        }
        internal static bool ReadDottraceControlBit()
        {
            return Bits.Get(DottraceControlBitName).GetBool(false);
        }

        /// <summary>
        /// Off the OS flavour nothing is done; on it the install bit picks provision or teardown.
        /// </summary>
        internal static DottraceAction DecideDottrace(bool installBit, bool isZalsabexOS)
        {
            if (!isZalsabexOS)
                return DottraceAction.None;
            return installBit ? DottraceAction.Provision : DottraceAction.Teardown;
        }

        internal static DottraceControl DecideDottraceControl(bool controlBit, bool isZalsabexOS)
        {
            if (!isZalsabexOS)
                return DottraceControl.None;
            return controlBit ? DottraceControl.Show : DottraceControl.Hide;
        }

        /// <summary>
        /// A push is needed whenever the last delivered value differs from the wanted one. Example:
        /// wanting Show with an unknown delivered value gives null != true, so it pushes; with true
        /// delivered it does not.
        /// </summary>
        internal static bool DottraceControlNeedsPush(DottraceControl want, bool? delivered)
        {
            if (want == DottraceControl.None)
                return false;
            return delivered != (want == DottraceControl.Show);
        }

        /// <summary>
        /// Only a 200 counts as delivered; any other status leaves the value unknown.
        /// </summary>
        internal static bool? DottraceControlDelivered(int status, bool show)
        {
            if (status != 200)
                return null;
            return show;
        }

        /// <summary>
        /// Runs on the thread pool, serialised by the control gate. Nothing is sent when the last
        /// delivered value already matches the bit; otherwise the visibility is posted with retries
        /// and the result decides what is logged and whether it is remembered.
        /// </summary>
        private void ApplyDottraceControl(bool atstartup, bool periodic = false)
        {
            if (!Config.IsZalsabexOS)
                return;
            _ = Task.Run(() => SerialiseDottraceAsync(DottraceControlGate, async () =>
            {
                try
                {
                    // Only periodic calls advance the sweep counter, so bit changes and login
                    // edges do not shorten the re-verify cycle.
                    if (periodic && ++_dottracecontrolsweeps >= DottraceControlReverifySweeps)
                    {
                        _dottracecontrolsweeps = 0;
                        _dottracecontroldelivered = null;
                    }
                    DottraceControl want = DecideDottraceControl(ReadDottraceControlBit(), isZalsabexOS: true);
                    if (!DottraceControlNeedsPush(want, _dottracecontroldelivered))
                        return;
                    bool show = want == DottraceControl.Show;
                    JDictionary body = new JDictionary { { "enabled", show } };
                    byte[] bytes = Encoding.UTF8.GetBytes(body.ToOneLine());
                    string label = show ? "ControlShow" : "ControlHide";
                    int status = await RetryDottracePushAsync(
                        () => PostDottraceAsync(DottraceControlUrl, label, atstartup,
                            EasyHttp.ContentFromBytes(bytes, 0, -1, "application/json")),
                        n => Task.Delay(DottracePushRetryDelaysMs[n]),
                        DottracePushAttempts);
                    bool? delivered = DottraceControlDelivered(status, show);
                    if (delivered != null)
                    {
                        _dottracecontroldelivered = delivered;
                        _dottracecontrol404warned = false;
                        Log.WriteTrace("[broker/dottrace] control plane {0}", show ? "shown" : "hidden");
                        return;
                    }
                    // A 404 means this web UI has no control endpoint. It is warned about once,
                    // and the delivered value stays unknown, so the next sweep tries again.
                    if (status == 404)
                    {
                        if (!_dottracecontrol404warned)
                        {
                            _dottracecontrol404warned = true;
                            Log.WriteWarning("[broker/dottrace] this web-UI has no /control endpoint; " +
                                              "control-plane visibility is not managed on this box");
                        }
                        else
                            Log.WriteTrace("[broker/dottrace] this web-UI still has no /control endpoint");
                        return;
                    }
                    // At this point only a startup transport failure counts as expected, since 200
                    // and 404 were handled above; it is traced instead of warned.
                    if (DottracePostIsExpected(status, atstartup))
                    {
                        Log.WriteTrace("[broker/dottrace] config server not up yet ({0}); " +
                                        "control-plane visibility will be retried",
                                       status);
                        return;
                    }
                    Log.WriteWarning("[broker/dottrace] could not set control-plane visibility ({0}); " +
                                      "will retry on the next sweep",
                                     status);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[broker/dottrace] control-plane push failed: {0}", e);
                }
            }));
        }

        /// <summary>
        /// Subscribes both profiling bits, then adds a one-minute timer that pumps uploads and
        /// re-checks visibility. The two jobs sit in separate try blocks so one failing does not
        /// skip the other. Provisioning and visibility are then applied once at startup.
        /// </summary>
        private void SetupDottraceProvisioning()
        {
            if (!Config.IsZalsabexOS)
                return;
            Bits.Get(DottraceBitName).Changed += _ => {
                ApplyDottrace(false);
            };
            Bits.Get(DottraceControlBitName).Changed += _ => {
                ApplyDottraceControl(false);
            };
            CallingThread.Current.AddPeriodicTimer(DottraceUploadPollInterval, delegate
            {
                try
                {
                    PumpDottraceUploadIfEnabled();
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[broker/dottrace] upload pump tick failed: {0}", e);
                }
                try
                {
                    ApplyDottraceControl(false, periodic: true);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[broker/dottrace] control-plane re-evaluation failed: {0}", e);
                }
                return false;
            }, "dottrace-upload-pump");
            ApplyDottrace(atstartup: true);
            ApplyDottraceControl(atstartup: true);
        }

        /// <summary>
        /// Visibility is re-pushed with the startup flag, so a config server that is not up yet is
        /// only traced. Provisioning is re-run only when the install bit is set; a teardown is not
        /// repeated on login.
        /// </summary>
        private void RefreshDottraceOnLoginEdge()
        {
            if (!Config.IsZalsabexOS)
                return;
            ApplyDottraceControl(atstartup: true);
            if (!ReadDottraceInstallBit())
                return;
            ApplyDottrace(false);
        }

        /// <summary>
        /// Reads the account token on the misc thread, where Accounts lives. Continuations run
        /// asynchronously so the awaiting code does not run inline on the misc thread. The fault
        /// continuation observes any exception, and after 30 seconds the returned task fails with a
        /// timeout that the pump's catch logs.
        /// </summary>
        private static Task<string> DottraceAuthTokenAsync(Accounts accounts)
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Concurrency.SharedState<MiscThread>.Post(delegate ()
            {
                try
                {
                    tcs.TrySetResult(accounts?.AuthToken);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            });
            tcs.Task.ContinueWith(delegate (Task<string> t)
            {
                _ = t.Exception;
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled |
               TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task.WaitAsync(DottraceAuthTokenTimeout);
        }
        /// <summary>
        /// The compare-exchange lets only one pump be queued at a time. Inside the gate, backoff is
        /// honoured by skipping ticks, and without an account token there is nothing to upload
        /// with.
        /// </summary>
        private void PumpDottraceUploadIfEnabled()
        {
            if (!Config.IsZalsabexOS)
                return;
            if (!ReadDottraceInstallBit())
                return;
            if (Interlocked.CompareExchange(ref _dottracepumpqueued, 1, 0) != 0)
                return;
            Task pump;
            try
            {
                pump = SerialiseDottraceAsync(DottraceReconcileGate, async () =>
                {
                    try
                    {
                        if (_dottraceuploadskipticks > 0)
                        {
                            _dottraceuploadskipticks--;
                            return;
                        }
                        string token = await DottraceAuthTokenAsync(Accounts);
                        if (token == null)
                        {
                            Log.WriteTrace("[broker/dottrace] no account token yet; not looking for an upload");
                            return;
                        }

                        await PumpDottraceUploadAsync(token);
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("[broker/dottrace] upload pump failed: {0}", e);
                    }
                });
            }
            catch
            {
                // The task was never created, so its continuation will never
                // run, so nothing else clears the latch. Anything thrown after
                // what SerialiseDottraceAsync can actually do would otherwise
                // mean no upload pump, ever, with no warning.
                Volatile.Write(ref _dottracepumpqueued, 0);
                throw;
            }
            // Clears the latch however the pump ended, so the next timer tick can queue a new one.
            _ = pump.ContinueWith(delegate (Task t)
            {
                Volatile.Write(ref _dottracepumpqueued, 0);
                if (t.IsFaulted)
                    Log.WriteWarning("[broker/dottrace] upload pump faulted: {0}", t.Exception);
            });
        }

        /// <summary>
        /// The semaphore holds one slot, so bodies on the same gate run one at a time; release is
        /// in finally so a throwing body does not block the gate for good.
        /// </summary>
        internal static async Task SerialiseDottraceAsync(SemaphoreSlim gate, Func<Task> body)
        {
            await gate.WaitAsync();
            try
            {
                await body();
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Off the OS flavour nothing happens. Otherwise the reconcile runs under the gate it
        /// shares with the upload pump.
        /// </summary>
        private void ApplyDottrace(bool atstartup)
        {
            DottraceAction action = DecideDottrace(ReadDottraceInstallBit(), Config.IsZalsabexOS);
            if (action == DottraceAction.None)
                return;
            _ = SerialiseDottraceAsync(DottraceReconcileGate,
                delegate { return ReconcileDottraceAsync(action, atstartup); });
        }

        /// <summary>
        /// Provisioning sends prepare only when the CLI is not ready yet; teardown always sends
        /// teardown; any other action has no steps.
        /// </summary>
        internal static DottraceStep[] DottraceSteps(DottraceAction action, bool cliready)
        {
            switch (action)
            {
            case DottraceAction.Provision:
                return cliready ? Array.Empty<DottraceStep>() : new[] { DottraceStep.Prepare };

            case DottraceAction.Teardown:
                return new[] { DottraceStep.Teardown };
            }

            return Array.Empty<DottraceStep>();
        }

        /// <summary>
        /// Runs the steps one after another, in the given order.
        /// </summary>
        internal static async Task RunDottraceStepsAsync(
            DottraceAction action,
            DottraceStep[] steps,
            Func<DottraceStep, Task> run)
        {
            foreach (DottraceStep step in steps)
            {
                try
                {
                    await run(step);
                }
                catch (Exception ex)
                {
                    // A failed step is logged and the remaining steps still run.
                    Log.WriteWarning(
                        "[broker/dottrace] {0} step {1} failed: {2}",
                        action, step, ex);
                }
            }
        }

        /// <summary>
        /// Only provisioning probes the CLI state; teardown goes straight to its step. An
        /// unreachable config server skips the whole action, and a later bit change or login edge
        /// tries again.
        /// </summary>
        private static async Task ReconcileDottraceAsync(DottraceAction action, bool atstartup)
        {
            try
            {
                DottraceCliState state = action == DottraceAction.Provision
                    ? await DottraceCliStateAsync()
                    : DottraceCliState.NotReady;
                if (state == DottraceCliState.Unreachable)
                {
                    Log.WriteTrace("[broker/dottrace] config server unreachable; skipping {0}", action);
                    return;
                }
                bool cliready = state == DottraceCliState.Ready;
                if (cliready)
                    Log.WriteTrace("[broker/dottrace] already provisioned; skipping prepare");
                await RunDottraceStepsAsync(
                    action,
                    DottraceSteps(action, cliready),
                    step => step switch
                    {
                        DottraceStep.Prepare => PostDottraceAsync(DottracePrepareUrl, action, atstartup),
                        DottraceStep.Teardown => PostDottraceAsync(DottraceTeardownUrl, action, atstartup),
                        _ => Task.CompletedTask
                    });
            }
            catch (Exception e)
            {
                Log.WriteWarning("[broker/dottrace] {0} failed: {1}", action, e);
            }
        }

        /// <summary>
        /// Queries the status endpoint with a 15 s limit. Transport codes mean unreachable, any
        /// other non-200 means not ready, and the CLI is ready only when cli_ready is the JSON
        /// literal true. Any exception, including a parse failure, is treated as unreachable.
        /// </summary>
        private static async Task<DottraceCliState> DottraceCliStateAsync()
        {
            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                using (IHttpResult hres = await EasyHttp.QueryAsync(HttpMethod.Get, new EasyHttp.Params { Url = DottraceStatusUrl }, cts.Token))
                {
                    if (hres.StatusCode == DottraceHttpTimeout || hres.StatusCode == DottraceHttpNetwork)
                        return DottraceCliState.Unreachable;
                    if (hres.StatusCode != 200)
                        return DottraceCliState.NotReady;
                    using (JsonDocument doc = JsonDocument.Parse(await hres.GetStringAsync()))
                        return doc.RootElement.TryGetProperty("cli_ready", out JsonElement ready) && ready.ValueKind == JsonValueKind.True
                            ? DottraceCliState.Ready
                            : DottraceCliState.NotReady;
                }
            }
            catch (Exception ex)
            {
                Log.WriteTrace(
                    "[broker/dottrace] status check failed ({0}); treating the config server as unreachable",
                    ex.Message);
                return DottraceCliState.Unreachable;
            }
        }

        /// <summary>
        /// A purely textual check: non-empty, under the archive directory, ending in .tar.gz, with
        /// no ".." anywhere. The last rule also rejects a file name such as a..b.tar.gz.
        /// </summary>
        internal static bool IsDottraceArchivePath(string path)
        {
            return !string.IsNullOrEmpty(path) &&
                   path.StartsWith(DottraceArchiveDir, StringComparison.Ordinal) &&
                   path.IndexOf("..", StringComparison.Ordinal) < 0 &&
                   path.EndsWith(".tar.gz", StringComparison.Ordinal);
        }

        // Resolves every link on the path and compares it against the resolved
        // directory with a trailing separator, so "/zalsabex/app/dottraced/x" does
        // not pass as inside "/zalsabex/app/dottrace".
        internal static bool DottraceArchiveResolvesInsideDir(string path)
        {
            return DottraceArchiveResolvesInsideDir(path, DottraceArchiveDir);
        }

        /// <summary>
        /// The path must first begin with root as text after normalisation, and then its
        /// link-resolved form must begin with the link-resolved root plus a separator. Any
        /// exception during resolution returns false, so the upload is refused.
        /// </summary>
        internal static bool DottraceArchiveResolvesInsideDir(string path, string root)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
                    return false;
                string resolved = ResolveEveryLink(root);
                if (!resolved.EndsWith(Path.DirectorySeparatorChar))
                    resolved += Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal))
                    return false;
                return ResolveEveryLink(path).StartsWith(resolved, StringComparison.Ordinal);
            }
            catch (Exception ex)
            {
                Log.WriteTrace("[broker/dottrace] could not resolve an upload path: {0}", ex.Message);
                return false;
            }
        }

        // Links are resolved one hop at a time; a cycle of links is cut off
        // after this many hops.
        private const int MaxLinkHops = 40;

        /// <summary>
        /// Rebuilds the path one component at a time from its root. Each component that is a link
        /// has its target's components spliced in front of the rest, and the walk resumes from the
        /// target's root. Example: for /a/l/f where l points at ../b, the walk reaches /a/l,
        /// resolves it to /b, and goes on to /b/f.
        /// </summary>
        internal static string ResolveEveryLink(string path)
        {
            string full = Path.GetFullPath(path);
            string root = Path.GetPathRoot(full) ?? string.Empty;
            var remaining = new List<string>(SplitPathComponents(full[root.Length..]));

            int hops = 0;
            while (remaining.Count > 0)
            {
                string next = remaining[0];
                remaining.RemoveAt(0);
                string built = Path.Combine(root, next);
                root = built;

                FileSystemInfo entry = Directory.Exists(built)
                    ? new DirectoryInfo(built)
                    : new FileInfo(built);
                FileSystemInfo target = entry.ResolveLinkTarget(returnFinalTarget: false); // one hop

                if (target == null)
                    continue; // not a link
                // Only link hops are counted; a cycle, or a chain longer than the limit, throws
                // IOException, and the caller treats that as refused.
                if (++hops > MaxLinkHops)
                    throw new IOException("too many symlink hops resolving " + path);

                // An absolute target starts over from its own root; a relative one
                // is relative to the link, which is what the kernel means by it.
                string resolved = Path.GetFullPath(target.FullName, Path.GetDirectoryName(built));
                string resolvedroot = Path.GetPathRoot(resolved) ?? string.Empty;
                remaining.InsertRange(0, SplitPathComponents(resolved[resolvedroot.Length..]));
                root = resolvedroot;
            }

            return root;
        }

        /// <summary>
        /// Empty entries are dropped, so repeated separators collapse.
        /// </summary>
        private static string[] SplitPathComponents(string path)
        {
            return path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                              StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Keeps ASCII letters, digits, '.', '_' and '-', turns every other character into '_',
        /// drops separators at the start, and stops at 64 characters. Example: "  my tag!" becomes
        /// "my_tag_". Null, empty, or a tag that leaves nothing gives null.
        /// </summary>
        internal static string SanitiseDottraceTag(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return null;
            var sb = new StringBuilder(64);
            foreach (char c in tag)
            {
                bool keep = (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z') ||
                            (c is >= '0' and <= '9') || c == '.' || c == '_' || c == '-';
                char o = keep ? c : '_';
                if (sb.Length == 0 && (o == '.' || o == '_' || o == '-'))
                    continue;
                sb.Append(o);
                if (sb.Length >= 64)
                    break;
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        /// <summary>
        /// Returns an upload only when upload_pending is an object with a string path that passes
        /// the archive check and a positive integer byte count. A missing or non-integer count
        /// leaves 0 and is rejected. The tag is optional and cleaned up; any parse error gives
        /// null.
        /// </summary>
        internal static DottracePendingUpload ParseDottracePendingUpload(string json)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    if (!doc.RootElement.TryGetProperty("upload_pending", out JsonElement pending) ||
                        pending.ValueKind != JsonValueKind.Object)
                        return null;
                    if (!pending.TryGetProperty("path", out JsonElement pathEl) ||
                        pathEl.ValueKind != JsonValueKind.String)
                        return null;
                    string path = pathEl.GetString();
                    if (!IsDottraceArchivePath(path))
                    {
                        Log.WriteWarning("[broker/dottrace] refusing an upload path outside {0}",
                                         DottraceArchiveDir);
                        return null;
                    }
                    long bytes = 0;
                    if (pending.TryGetProperty("bytes", out JsonElement bytesEl) &&
                        bytesEl.ValueKind == JsonValueKind.Number)
                        bytesEl.TryGetInt64(out bytes);
                    if (bytes <= 0)
                        return null;
                    string tag = null;
                    if (pending.TryGetProperty("tag", out JsonElement tagEl) &&
                        tagEl.ValueKind == JsonValueKind.String)
                        tag = SanitiseDottraceTag(tagEl.GetString());
                    return new DottracePendingUpload { Path = path, Bytes = bytes, Tag = tag };
                }
            }
            catch (Exception ex)
            {
                Log.WriteTrace("[broker/dottrace] could not read the upload status: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Codes 400, 411 and 413, the refusal value, and every 3xx are permanent. Example: 302 is
        /// permanent, while 500 can be retried.
        /// </summary>
        internal static bool DottraceUploadIsPermanent(int status)
        {
            switch (status)
            {
            case 400:
            case 411:
            case 413:
            case DottraceUploadRefused:
                return true;
            }
            return status >= 300 && status < 400;
        }

        /// <summary>
        /// Builds the one-line JSON report for the config server. The stored name is included only
        /// on success, falling back to the file name of the path when the proxy gave none.
        /// </summary>
        internal static string BuildDottraceUploadReport(
            bool ok,
            int status,
            bool permanent,
            string path,
            string storedname)
        {
            JDictionary body = new JDictionary
            {
                { "ok", ok },
                { "status", status },
                { "permanent", permanent },
                { "path", path }
            };
            if (ok)
                body["name"] = storedname ?? Path.GetFileName(path);
            return body.ToOneLine();
        }

        internal static int DottraceUploadCeiling(bool bytesalreadystored)
        {
            return bytesalreadystored ? DottraceReportMaxAttempts : DottraceUploadMaxAttempts;
        }

        /// <summary>
        /// Doubles the skipped ticks with each consecutive failure and caps the result at 30.
        /// Example: 1 failure skips 1 tick, 3 skip 4, 6 would give 32 and are cut to 30, and 10
        /// stay at 30 because the shift stops at 5.
        /// </summary>
        internal static int DottraceUploadBackoffTicks(int consecutivefailures)
        {
            if (consecutivefailures <= 0)
                return 0;
            int shift = Math.Min(consecutivefailures - 1, 5);
            return Math.Min(1 << shift, DottraceControlReverifySweeps);
        }

        /// <summary>
        /// One pump step: find the pending capture, decide from the stored bookkeeping whether this
        /// is a new capture or one to skip, upload or reuse an earlier upload, then report the
        /// outcome and update failures and backoff from it.
        /// </summary>
        private async Task PumpDottraceUploadAsync(string token)
        {
            DottracePendingUpload pending;
            try
            {
                pending = await DottracePendingUploadAsync();
            }
            catch (Exception e)
            {
                Log.WriteTrace("[broker/dottrace] upload probe failed: {0}", e.Message);
                return;
            }
            if (pending == null)
                return;
            (bool fresh, bool skip, bool unreported) plan =
                DottraceUploadPlan(
                    _dottraceuploadattemptpath,
                    pending.Path,
                    _dottraceuploadfailures,
                    _dottraceuploadedpath);
            // A new path resets all per-capture bookkeeping before any decision is made for it.
            if (plan.fresh)
            {
                _dottraceuploadattemptpath = pending.Path;
                _dottraceuploadfailures = 0;
                _dottraceuploadskipticks = 0;
                _dottraceuploadedpath = null;
                _dottraceuploadedname = null;
            }
            if (plan.skip)
                return;

            string storedname = null;
            int status;
            // The bytes were already stored on an earlier tick, so only the report is sent again,
            // as a success carrying the remembered name.
            if (plan.unreported)
            {
                status = 200;
                storedname = _dottraceuploadedname;
            }
            else
            {
                Log.WriteTrace("[broker/dottrace] uploading a {0}-byte capture", pending.Bytes);
                try
                {
                    (int status, string storedname) result =
                        await UploadDottraceArchiveAsync(pending, token);
                    status = result.status;
                    storedname = result.storedname;
                    // The bytes are out from here onwards, whatever the report below says.
                    if (status == 200)
                    {
                        _dottraceuploadedpath = pending.Path;
                        _dottraceuploadedname = storedname;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[broker/dottrace] upload threw: {0}", e.Message);
                    status = DottraceHttpNetwork;
                }
            }
            bool ok = status == 200;
            // Stored is true when the bytes reached the proxy on this tick or an earlier one,
            // which lifts the ceiling to the report limit.
            bool stored = plan.unreported || _dottraceuploadedpath == pending.Path;
            // A failure also becomes permanent when it reaches the ceiling. Example: 11 earlier
            // failures with bytes not stored gives 11 + 1 >= 12, so the report tells the box to
            // discard the capture.
            bool permanent = DottraceUploadIsPermanent(status) ||
                             (!ok && _dottraceuploadfailures + 1 >= DottraceUploadCeiling(stored));

            if (ok)
                Log.WriteTrace("[broker/dottrace] upload accepted by the proxy");
            else if (permanent)
                Log.WriteWarning(
                    "[broker/dottrace] this capture cannot be sent ({0}); discarding it",
                    status);
            else
                Log.WriteWarning(
                    "[broker/dottrace] upload failed ({0}); the capture stays on the box",
                    status);

            var reportbytes = Encoding.UTF8.GetBytes(
                BuildDottraceUploadReport(ok, status, permanent, pending.Path, storedname));
            // The report is pushed with the same bounded retry as the visibility push; its status
            // decides whether this capture is finished.
            int pushstatus = await RetryDottracePushAsync(
                () => PostDottraceAsync(DottraceUploadedUrl, "UploadReport", false,
                    EasyHttp.ContentFromBytes(reportbytes, 0, -1, "application/json")),
                n => Task.Delay(DottracePushRetryDelaysMs[n]),
                DottracePushAttempts);
            (int failures, int skipticks, bool gaveup) outcome =
                DottraceUploadOutcome(ok, status, pushstatus, _dottraceuploadfailures, stored);
            _dottraceuploadfailures = outcome.failures;
            _dottraceuploadskipticks = outcome.skipticks;
            if (ok && pushstatus != 200)
                Log.WriteWarning(
                    "[broker/dottrace] uploaded a capture but could not report it ({0}); " +
                    "only the outcome report will be retried", pushstatus);
            // Finished means either success or a permanent failure was reported; the per-capture
            // state is then cleared, so the next pending capture starts fresh.
            if (DottraceUploadIsFinished(ok, status, pushstatus))
            {
                _dottraceuploadattemptpath = null;
                _dottraceuploadedpath = null;
                _dottraceuploadedname = null;
            }
            if (outcome.gaveup)
            {
                if (storedname != null)
                    Log.WriteWarning(
                        "[broker/dottrace] giving up on this capture after {0} attempts; the bytes " +
                        "ARE stored as {1}",
                        outcome.failures, storedname);
                else
                    Log.WriteWarning(
                        "[broker/dottrace] giving up on this capture after {0} attempts", outcome.failures);
            }
        }

        /// <summary>
        /// A finished capture resets to zero. Otherwise the failure count grows and sets the
        /// backoff, and reaching the ceiling gives up. Example: 3 failures, bytes not stored,
        /// becomes 4 with 8 ticks skipped; 11 becomes 12, equal to the ceiling, giving (12, 0,
        /// true).
        /// </summary>
        internal static (int failures, int skipticks, bool gaveup) DottraceUploadOutcome(
            bool ok,
            int status,
            int pushstatus,
            int failures,
            bool bytesalreadystored = false)
        {
            if (DottraceUploadIsFinished(ok, status, pushstatus))
                return (0, 0, false);
            int f = failures + 1;
            int ceiling = DottraceUploadCeiling(bytesalreadystored);
            return f >= ceiling
                ? (ceiling, 0, true)
                : (f, DottraceUploadBackoffTicks(f), false);
        }

        /// <summary>
        /// Neither success nor a permanent failure counts as finished until the report itself was
        /// delivered with a 200; until then the outcome is retried.
        /// </summary>
        internal static bool DottraceUploadIsFinished(bool ok, int status, int pushstatus)
        {
            bool success = ok && pushstatus == 200;
            bool permanentfailure = !ok && DottraceUploadIsPermanent(status) && pushstatus == 200;
            return success || permanentfailure;
        }

        /// <summary>
        /// A pending path different from the one being attempted is fresh and is never skipped. For
        /// the same path, the capture is skipped once its failures reach the ceiling, which is 120
        /// when its bytes are already stored unreported and 12 otherwise.
        /// </summary>
        internal static (bool fresh, bool skip, bool unreported) DottraceUploadPlan(
            string attemptpath,
            string pendingpath,
            int failures,
            string uploadedpath)
        {
            if (attemptpath != pendingpath)
                return (true, false, false);
            bool unreported = pendingpath != null && uploadedpath == pendingpath;
            bool skip = failures >= DottraceUploadCeiling(unreported);
            return (false, skip, unreported);
        }

        /// <summary>
        /// A non-200 status means there is nothing to upload; transport errors and timeouts
        /// propagate to the caller's catch, which only traces them.
        /// </summary>
        private async Task<DottracePendingUpload> DottracePendingUploadAsync()
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
            using (IHttpResult hres = await EasyHttp.QueryAsync(HttpMethod.Get, new EasyHttp.Params { Url = DottraceStatusUrl }, cts.Token))
            {
                if (hres.StatusCode != 200)
                    return null;
                return ParseDottracePendingUpload(await hres.GetStringAsync());
            }
        }

        /// <summary>
        /// Reads at most 8192 bytes and ignores the rest. If a multi-byte character is cut at that
        /// limit, decoding turns its bytes into a replacement character.
        /// </summary>
        internal static async Task<string> ReadBoundedAsync(HttpContent content, CancellationToken ct)
        {
            using (Stream s = await content.ReadAsStreamAsync(ct))
            {
                byte[] buf = new byte[DottraceResponseReadMax];
                int n = 0;
                while (n < DottraceResponseReadMax)
                {
                    int r = await s.ReadAsync(buf.AsMemory(n, DottraceResponseReadMax - n), ct);
                    if (r == 0)
                        break;
                    n += r;
                }
                return Encoding.UTF8.GetString(buf, 0, n);
            }
        }

        // The target is reduced to scheme and authority, never the whole URL.
        internal static string DescribeDottraceRedirect(Uri location)
        {
            // A relative Location is described without giving its path.
            if (location == null)
                return "no Location header";
            return location.IsAbsoluteUri
                ? "Location " + location.Scheme + "://" + location.Authority
                : "a Location on the same origin";
        }

        /// <summary>
        /// The path is resolved inside the archive directory again right before opening, so a link
        /// changed after the status check is still refused. The file is streamed with its exact
        /// length, and the response is read only up to the bound. A cancellation is reported as 998
        /// and a request error as 999; other exceptions reach PumpDottraceUploadAsync, which counts
        /// them as 999.
        /// </summary>
        private async Task<(int status, string storedname)> UploadDottraceArchiveAsync(
            DottracePendingUpload pending,
            string token)
        {
            string url = new DottraceUploadServiceProxy(null).UploadUrl;
            if (!DottraceArchiveResolvesInsideDir(pending.Path))
            {
                Log.WriteWarning(
                    "[broker/dottrace] refusing to upload a path that does not resolve inside {0}",
                    DottraceArchiveDir);
                return (DottraceUploadRefused, null);
            }
            using (FileStream fs = File.OpenRead(pending.Path))
            using (var body = new StreamContent(fs, 65536))
            using (var req = new HttpRequestMessage(HttpMethod.Post, url))
            using (var cts = new CancellationTokenSource(DottraceUploadTimeout))
            {
                body.Headers.ContentType = new MediaTypeHeaderValue("application/gzip");
                body.Headers.ContentLength = fs.Length;
                req.Content = body;
                req.Headers.TryAddWithoutValidation("X-Zalsabex-Auth-Token", token);
                // A capture without a tag is sent with the fixed tag "capture".
                req.Headers.TryAddWithoutValidation("X-Zalsabex-Upload-Tag", pending.Tag ?? "capture");
                try
                {
                    using (HttpResponseMessage res = await DottraceUploadClient.SendAsync(
                        req, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                    {
                        int code = (int)res.StatusCode;
                        string resbody = await ReadBoundedAsync(res.Content, cts.Token);
                        // A 3xx means something in front of the upload endpoint is
                        // redirecting; it is not followed while the request carries
                        // an account token.
                        if (code == 200)
                            return (200, ParseDottraceUploadedName(resbody));
                        if (code >= 300 && code < 400)
                            Log.WriteWarning(
                                "[broker/dottrace] the upload endpoint answered {0} ({1}); something " +
                                "in front of it is redirecting uploads, which this client will not " +
                                "follow while it carries an account token. Not a fault of this " +
                                "capture, and every box uploading through that endpoint is affected",
                                code, DescribeDottraceRedirect(res.Headers.Location));
                        else
                            Log.WriteWarning("[broker/dottrace] upload proxy returned {0}: {1}",
                                             code, resbody);
                        return (code, null);
                    }
                }
                catch (OperationCanceledException)
                {
                    return (DottraceHttpTimeout, null);
                }
                catch (HttpRequestException e)
                {
                    Log.WriteTrace("[broker/dottrace] upload transport error: {0}", e.Message);
                    return (DottraceHttpNetwork, null);
                }
            }
        }

        /// <summary>
        /// Returns the name only when it is a non-empty JSON string; otherwise, or on a parse
        /// error, null, and the report falls back to the archive's file name.
        /// </summary>
        internal static string ParseDottraceUploadedName(string json)
        {
            // The stored name is what the upload report carries.
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    if (doc.RootElement.TryGetProperty("name", out JsonElement nameEl) &&
                        nameEl.ValueKind == JsonValueKind.String)
                    {
                        string n = nameEl.GetString();
                        return string.IsNullOrEmpty(n) ? null : n;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteTrace("[broker/dottrace] could not read the stored name: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Only 200 and 404 end a push; any other code, including the transport codes, is retried.
        /// </summary>
        internal static bool DottracePushIsRetryable(int status)
        {
            return status != 200 && status != 404;
        }

        // Bounded retry of a loopback push; 200 and 404 are final.
        internal static async Task<int> RetryDottracePushAsync(
            Func<Task<int>> push,
            Func<int, Task> delay,
            int attempts)
        {
            // Example: two 500 answers and then a 200 make three pushes, with 2 s and then 4 s
            // waits between them. The delay index never exceeds attempts minus 2, which stays
            // inside the two-entry delay table.
            for (int attempt = 0; ; attempt++)
            {
                int status;
                try
                {
                    status = await push();
                }
                catch (OperationCanceledException)
                {
                    status = DottraceHttpTimeout;
                }
                catch (Exception e)
                {
                    Log.WriteTrace("[broker/dottrace] loopback push threw: {0}", e.Message);
                    status = DottraceHttpNetwork;
                }
                if (!DottracePushIsRetryable(status) || attempt + 1 >= attempts)
                    return status;
                await delay(attempt);
            }
        }

        // A transport failure counts as expected only at startup.
        internal static bool DottracePostIsExpected(int status, bool atstartup)
        {
            // 200 and 404 are always expected; transport failures are expected only at startup,
            // when the config server may still be starting.
            switch (status)
            {
            case 200:
            case 404:
                return true;
            default:
                return atstartup &&
                       (status == DottraceHttpTimeout || status == DottraceHttpNetwork);
            }
        }

        // Returns the HTTP status; 998 is a transport timeout, 999 any other
        // transport failure.
        private static Task<int> PostDottraceAsync(
            string url,
            DottraceAction action,
            bool atstartup,
            EasyHttp.Content content = null)
        {
            return PostDottraceAsync(url, action.ToString(), atstartup, content);
        }

        /// <summary>
        /// A 15 s limit applies. Expected statuses are traced, transport failures are warned
        /// without a body, and any other status is warned with the response body read out.
        /// </summary>
        private static async Task<int> PostDottraceAsync(
            string url,
            string what,
            bool atstartup,
            EasyHttp.Content content = null)
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
            using (IHttpResult hres = await EasyHttp.QueryAsync(
                HttpMethod.Post,
                new EasyHttp.Params { Url = url, Content = content },
                cts.Token))
            {
                if (DottracePostIsExpected(hres.StatusCode, atstartup))
                    Log.WriteTrace(
                        "[broker/dottrace] {0} -> POST {1} returned {2}",
                        what, url, hres.StatusCode);
                else if (hres.StatusCode == DottraceHttpTimeout || hres.StatusCode == DottraceHttpNetwork)
                    Log.WriteWarning(
                        "[broker/dottrace] {0} -> POST {1} could not reach the config server ({2})",
                        what, url, hres.StatusCode);
                else
                    Log.WriteWarning(
                        "[broker/dottrace] {0} -> POST {1} returned {2}: {3}",
                        what, url, hres.StatusCode, await hres.GetStringAsync());
                return hres.StatusCode;
            }
        }

        /// <summary>
        /// Runs one module's unload and logs instead of throwing; the result tells the caller
        /// whether it succeeded.
        /// </summary>
        internal static bool TryUnload(string module, Action unload)
        {
            try
            {
                unload();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteError("[broker] {0} unload failed: {1}", module, ex);
            }

            return false;
        }

        /// <summary>
        /// Re-reads the URL bits on each call and writes them into static proxy settings: an
        /// override base URL for every proxy, the shared environment for most, and the fixed
        /// default URL parameter when the use-max bit, which defaults to true, is set.
        /// </summary>
        internal static void _ToUpdateMetadataBits()
        {
            Log.WriteTrace("[broker/services] refreshing metadata URL bits");
            string environment = Bits.Get("zalsabex.broker.services.metadata_env").GetString();
            if (!string.IsNullOrWhiteSpace(environment))
                Log.WriteInfo("[broker/info] Using environment for metadata: " + environment);

            bool useMax = Bits.Get("zalsabex.broker.core.tidal.use_max").GetBool(true);

            Zalsabex.Metadata.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.metadata_base_url").GetString();
            if (Zalsabex.Metadata.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for metadata: " + Zalsabex.Metadata.Proxy.OverrideBaseUrl);
            Zalsabex.Metadata.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.Metadata.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.Metadata.Identifier.Identifier.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.identifier_base_url").GetString();
            if (Zalsabex.Metadata.Identifier.Identifier.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for identifier: " + Zalsabex.Metadata.Identifier.Identifier.OverrideBaseUrl);
            Zalsabex.Metadata.Identifier.Identifier.Environment = environment;
            if (useMax)
                Zalsabex.Metadata.Identifier.Identifier.DefaultUrlParam = "tidal=max";

            ImageCache.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.imagecache_base_url").GetString();
            if (ImageCache.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for imagecache: " + ImageCache.OverrideBaseUrl);
            ImageCache.Environment = environment;

            Zalsabex.Broker.Music.Radio.SwimProxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.swim_base_url").GetString();
            if (Zalsabex.Broker.Music.Radio.SwimProxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for swim: " + Zalsabex.Broker.Music.Radio.SwimProxy.OverrideBaseUrl);
            Zalsabex.Broker.Music.Radio.SwimProxy.Environment = environment;
            if (useMax)
                Zalsabex.Broker.Music.Radio.SwimProxy.DefaultUrlParam = "tidal=max";

            // This proxy and the internet radio, oauth callback and discovery proxies get only a
            // base URL override here, without the environment or the default parameter.
            Zalsabex.ServiceProxies.DropsDiscovery.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.dropsinroon_base_url").GetString();
            if (Zalsabex.ServiceProxies.DropsDiscovery.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for dropsinroon: " + Zalsabex.ServiceProxies.DropsDiscovery.Proxy.OverrideBaseUrl);

            Zalsabex.ServiceProxies.MetadataService2.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.metadataservice2_base_url").GetString();
            if (Zalsabex.ServiceProxies.MetadataService2.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for metadataservice2: " + Zalsabex.ServiceProxies.MetadataService2.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.MetadataService2.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.MetadataService2.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.MetadataTextService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.metadatatextservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.MetadataTextService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for metadatatextservice: " + Zalsabex.ServiceProxies.MetadataTextService.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.MetadataTextService.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.MetadataTextService.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.QobuzService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.qobuzservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.QobuzService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for qobuzservice: " + Zalsabex.ServiceProxies.QobuzService.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.QobuzService.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.QobuzService.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.TidalService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.tidalservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.TidalService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for tidalservice: " + Zalsabex.ServiceProxies.TidalService.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.TidalService.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.TidalService.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.KKBoxService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.kkboxservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.KKBoxService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for kkboxservice: " + Zalsabex.ServiceProxies.KKBoxService.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.KKBoxService.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.KKBoxService.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.SearchService.SearchServiceProxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.searchservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.SearchService.SearchServiceProxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for searchservice: " + Zalsabex.ServiceProxies.SearchService.SearchServiceProxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.SearchService.SearchServiceProxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.SearchService.SearchServiceProxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.DiscoverService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.discoverservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.DiscoverService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for discoverservice: " + Zalsabex.ServiceProxies.DiscoverService.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.DiscoverService.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.DiscoverService.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.BrowseService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.browseservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.BrowseService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using url override for browseservice: " + Zalsabex.ServiceProxies.BrowseService.Proxy.OverrideBaseUrl);
            Zalsabex.ServiceProxies.BrowseService.Proxy.Environment = environment;
            if (useMax)
                Zalsabex.ServiceProxies.BrowseService.Proxy.DefaultUrlParam = "tidal=max";

            Zalsabex.ServiceProxies.InternetRadioService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.internetradioservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.InternetRadioService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using URL override for internetradioservice: " + Zalsabex.ServiceProxies.InternetRadioService.Proxy.OverrideBaseUrl);

            Zalsabex.ServiceProxies.OauthcbService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.oauthcb_base_url").GetString();
            if (Zalsabex.ServiceProxies.OauthcbService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using URL override for oauthcbservice: " + Zalsabex.ServiceProxies.OauthcbService.Proxy.OverrideBaseUrl);

            Zalsabex.ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.discoveryservice_base_url").GetString();
            if (Zalsabex.ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using URL override for discoveryservice: " + Zalsabex.ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl);

            // The upload proxy gets an override and the environment, but not the default
            // parameter.
            DottraceUploadServiceProxy.OverrideBaseUrl = Bits.Get("zalsabex.broker.services.dottraceuploadproxy_base_url").GetString();
            if (DottraceUploadServiceProxy.OverrideBaseUrl != null)
                Log.WriteInfo("[broker/services] using URL override for dottraceuploadproxy: " + DottraceUploadServiceProxy.OverrideBaseUrl);
            DottraceUploadServiceProxy.Environment = environment;
        }
    }
}
