/*
 * Keeps the broker's table of storage locations. These are built-in basic locations, the default
 * music folder, iTunes libraries, directory and network-share folders, temporary migration
 * placeholders and, separately, backends loaded from collection dumps. The constructor first
 * rewrites legacy registry keys into loc_ entries, then reads the registry back and adds each
 * location through _AddStorageLocation, the only place that adds to the list and id index and
 * subscribes to availability. Change requests from outside are posted onto the manager's
 * MiscThread, and results go back through callbacks posted to the caller's context; edits and
 * replacements are built from _Remove followed by Create and _AddStorageLocation. On ZalsabexOS a
 * periodic storage-health poll reads drive status files off-thread and publishes its issue list
 * through the same Changed event as location changes.
 */
using Eldelin;
using Eldelin.Msg.Music;
using Eldelin.Msg.Music.Dump;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Text;
using System.Xml.XPath;
using System.Xml;

using Base;
using Messaging;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

using Zalsabex.Concurrency;
using Zalsabex.Storage;

using PribeNia;
using Zalsabex.JSONExtensions;
using Zalsabex.FileSystem;
using Eldelin.Broker;

namespace Zalsabex.Broker
{
    /// <summary>
    /// State is fetched through Read, changed inside Post callbacks after WriteBarrier(false), and
    /// events are raised with FireEvent against the static event keys declared further down.
    /// </summary>
    public class LocationManager : SharedObject< LocationManager, MiscThread >, Api.Locations
    {
        /// <summary>
        /// Client view of all locations; it is refilled from _locations by _UpdateClientLists
        /// rather than being the same list.
        /// </summary>
        Api.DataList< Api.Location > Api.Locations.Locations
        {
            get
            {
                return _sharedlocations;
            }
        }

        /// <summary>
        /// Subset of locations whose ImportInfo is non-null, refilled by _UpdateClientLists.
        /// </summary>
        Api.DataList< Api.Location > Api.Locations.ImportLocations
        {
            get
            {
                return _importlocations;
            }
        }

        /// <summary>
        /// Returns the internal list directly rather than through Read, unlike LocationsById and
        /// ImportLocation.
        /// </summary>
        public IList<Location> Locations
        {
            get
            {
                return _locations;
            }
        }

        /// <summary>
        /// Read from the broker configuration on every access.
        /// </summary>
        public bool IsITunesSupported { get { return _state.Config.ITunesSupported; } }

        public string ITunesDefaultLibraryPath
        {
            get
            {
                // Any exception while locating the standard iTunes library is swallowed and
                // reported as null, so callers must treat null as having no default path.
                try {
                    return Zalsabex.ITunes.GetStandardITunesLibraryPath();
                } catch ( Exception ) {
                    return null;
                }
            }
        }

        public IList<string> DefaultIgnorePatterns
        {
            get
            {
                // Builds a new list on each call, so a caller's changes never reach
                // StorageConstants.
                return StorageConstants.DefaultIgnorePatterns.ToList();
            }
        }

        /// <summary>
        /// Broker state supplying storage, settings, configuration, the file browser and
        /// media-availability notifications.
        /// </summary>
        readonly State _state;
        /// <summary>
        /// Main list of locations; only _AddStorageLocation adds to it and only _Remove removes
        /// from it.
        /// </summary>
        List<Location> _locations = new List< Location >();
        SharedList<Api.Location, MiscThread> _sharedlocations = new SharedList<Api.Location, MiscThread>();
        SharedList<Api.Location, MiscThread> _importlocations = new SharedList<Api.Location, MiscThread>();
        /// <summary>
        /// Id index kept in step with _locations by the same two methods.
        /// </summary>
        Dictionary<Guid, Location> _locations_by_id = new Dictionary<Guid, Location>();

        /// <summary>
        /// Edited under a lock during the constructor's registry scan, where each loaded loc_ id is
        /// removed from it.
        /// </summary>
        HashSet<Guid> _pre13locationids = new HashSet<Guid>();

        /// <summary>
        /// Current import target: the online location whose id equals the storage import backend
        /// id, or null. Only _UpdateImportLocation assigns it.
        /// </summary>
        Location _importlocation;

        /// <summary>
        /// Created only when the default music folder is unsupported and the watch-path environment
        /// variable is set; its availability then decides whether the default music folder location
        /// exists.
        /// </summary>
        Zalsabex.Storage.DirectoryWatcher _dmfwatcher;

        /// <summary>
        /// Collection dumps are loaded only when their Version equals this value; any other version
        /// is logged as an error and skipped.
        /// </summary>
        const int CurrentAppFolderDefaultsVersion = 4;

        public LocationManager( State state )
        {
            _state = state;
            // The handler posts the refresh onto the manager thread; the id it receives is passed
            // on, but the refresh re-reads ImportBackendId itself.
            _state.Storage.ImportBackendIdChanged += (backendid) => Post(() => ev_updateimportbackends(backendid));

            // built-in locations
            _AddOrUpdateBasicLocation( new BasicLocationData {
                Type = Api.LocationType.Internet,
                LocationId = Zalsabex.Broker.Locations.Internet,
                Name = "Internet Media",
                IsOnline = true,
            } );

            _AddOrUpdateBasicLocation( new BasicLocationData {
                Type = Api.LocationType.MetadataService,
                LocationId = Zalsabex.Broker.Locations.MetadataService,
                Name = "Metadata Service",
                IsOnline = true,
            } );

            // Offline is the one built-in created with IsOnline false.
            _AddOrUpdateBasicLocation( new BasicLocationData {
                Type = Api.LocationType.Offline,
                LocationId = Zalsabex.Broker.Locations.Offline,
                Name = "Offline",
                IsOnline = false,
            } );

            // Runs before the registry scan below so the loc_ entries and default-music-folder
            // entry it writes are read back during this same start-up.
            _MigrateOldStyleSettings();
            _LoadCollectionDump();

            // When supported, the default music folder is always added even with no saved config;
            // a config that cannot be unpacked becomes a disabled entry with no path.
            if ( DefaultMusicFolderLocation.IsSupported )
            {
                var conf = StorageLocationConfig.Unpack( state, DefaultMusicFolderLocation.GetRegistry().MultiLineString );
                if ( conf == null )
                {
                    conf=new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, (Zalsabex.Broker.FileBrowser.Entry)null);
                    conf.Disabled=true;
                }

                _AddStorageLocation( new DefaultMusicFolderLocation(conf) );
            }
            else
            {
                // Without native support nothing is added here; the folder is only tracked by a
                // directory watcher when this variable is set, and
                // ev_dmf_watch_availability_changed adds or removes it later.
                var watchfolder = Environment.GetEnvironmentVariable("ZALSABEX_DEFAULT_MUSIC_FOLDER_WATCH_PATH");
                if(watchfolder!=null)
                {
                    _dmfwatcher = new Zalsabex.Storage.DirectoryWatcher(watchfolder,false);
                    _dmfwatcher.AvailabilityChanged += ev_dmf_watch_availability_changed;
                }
            }

            // The scan holds the lock on _pre13locationids because it edits that set.
            lock ( _pre13locationids )
            {
                foreach ( var propname in EldelinRegistry.GetProperties( "Storage" ) )
                {
                    // Each key has its own try block, so one bad key is logged and the rest still
                    // load.
                    try
                    {
                        // Keys ending in _disabled are flags for another key, not locations. The
                        // text after the prefix is parsed as a GUID; anything that is not a GUID
                        // throws and is logged by the catch below.
                        if ( propname.StartsWith( "location_itunes_", StringComparison.Ordinal ) && !propname.EndsWith("_disabled",StringComparison.Ordinal) )
                        {
                            var locationid = new Guid( propname.Substring( "location_itunes_".Length ) );
                            string path = EldelinRegistry.Get( "Storage", propname ).String;
                            // A blank stored path skips the key without error.
                            if ( string.IsNullOrWhiteSpace( path ) )
                                continue;

                            _AddStorageLocation( ITunesStorageLocation.Create( locationid, path ) );
                        }
                        else if ( propname.StartsWith( "loc_", StringComparison.Ordinal ) )
                        {
                            var config = StorageLocationConfig.Unpack( _state, EldelinRegistry.Get( "Storage", propname ).MultiLineString );
                            if ( config == null )
                                continue;

                            // A config upgraded by MigrateIfNeeded is written back packed before
                            // the version check, so later start-ups read the upgraded form.
                            if ( config.MigrateIfNeeded() )
                                EldelinRegistry.Get( "Storage", propname ).String = config.Pack();

                            // Configs not at LATEST_VERSION stay in the registry but are not
                            // loaded.
                            if ( config.ConfigVersion != StorageLocationConfig.LATEST_VERSION )
                                continue;

                            // The default music folder is managed separately, through its own
                            // registry entry or the watcher; when it was added above, adding it
                            // again here would hit the duplicate-id check in _AddStorageLocation.
                            if ( config.LocationId == DefaultMusicFolderLocation.UniqueId )
                                continue;

                            _AddStorageLocation( Create( config ) );
                            // Marks the id as loaded by taking it out of the pre-1.3 set.
                            _pre13locationids.Remove( config.LocationId );
                        }
                    }
                    catch ( Exception e )
                    {
                        Log.WriteException( $"[broker/locations] error processing regkey {propname}", e );
                    }
                }
            }

            _UpdateImportLocation();
            _UpdateClientLists();
        }

        /// <summary>
        /// Picks the location class from the config. The default-music-folder id gives a
        /// DefaultMusicFolderLocation, a Share drive gives a CIFS directory location and an
        /// Attached drive gives a folder location. The drive checks run after the id check, so a
        /// default-music-folder config whose entry is on a share or attached drive becomes a
        /// directory location instead. No match throws. attachTrigger reaches only the directory
        /// locations, and each created location has ev_location_changed subscribed.
        /// </summary>
        internal Location Create( StorageLocationConfig config,
                                  StorageScanTrigger attachTrigger = StorageScanTrigger.Full )
        {
            var path = config.Location;

            Location ret = null;
            if ( config.LocationId == DefaultMusicFolderLocation.UniqueId )
                ret = new DefaultMusicFolderLocation( config );

            if ( path != null && path.Drive.Type == Api.DriveType.Share )
                ret = DirectoryStorageLocation.CreateCIFS( config, _state, attachTrigger );

            if ( path != null && path.Drive.Type == Api.DriveType.Attached )
                ret = DirectoryStorageLocation.CreateFolder( config, _state, attachTrigger );

            if ( ret == null )
                throw new Exception( string.Format( "Invalid storage config location type: {0}", path.Drive.Type ) );

            ret.Changed += ev_location_changed;

            return ret;
        }

        /// <summary>
        /// Static handler shared by all locations. GetType() comparison excludes subclasses, so
        /// only exact DirectoryStorageLocation and DefaultMusicFolderLocation instances publish.
        /// The config JSON is stored in _state_for_push under the location id, with the default
        /// music folder's "path" replaced by DefaultMusicFolderLocation.Path. A clone of the whole
        /// map then goes to DeviceMap as "locations_state", so each push carries every published
        /// location, not just the changed one.
        /// </summary>
        static void ev_location_changed( Api.Location loc )
        {
            if ( loc.GetType() == typeof( DirectoryStorageLocation ) || loc.GetType() == typeof( DefaultMusicFolderLocation ) )
            {
                var json = ((((Location)loc).Config) as StorageLocationConfig).ToJSON();

                if ( loc.GetType() == typeof( DefaultMusicFolderLocation ) )
                    json["path"] = DefaultMusicFolderLocation.Path;

                _state_for_push[loc.LocationId] = json;
                // A clone is sent so later additions to the static map do not alter the object
                // already handed to DeviceMap.
                DeviceMap.Instance.ChangeMyInfo( "locations_state", _state_for_push.Clone() );
            }
        }

        /// <summary>
        /// Fetched through Read, unlike the Locations property.
        /// </summary>
        public IDictionary<Guid,Location> LocationsById
        {
            get
            {
                return Read( self => self._locations_by_id );
            }
        }

        /// <summary>
        /// Only logs the ids, on the manager thread; the sequence is enumerated inside the posted
        /// callback, so a lazy sequence is evaluated there rather than by the caller.
        /// </summary>
        public void NotifyStorageLocationsPre1_3(IEnumerable<Guid> locationids)
        {
            Post(() =>
            {
                Debug.WriteDebug("[broker/locations] got pre-1.3 locations list: " + string.Join(", ", locationids.Select(x => x.ToString())));
            });
        }

        /// <summary>
        /// Reads the collectiondump command-line value as a comma-separated list with empty entries
        /// dropped; "a.tgz,,b.pelravia" yields two files. Each .pelravia file is decoded directly
        /// and each .tgz archive is searched for collection.pelravia. Every storage backend of an
        /// accepted dump is handed to the core StorageManager as a DumpStorage and is not added to
        /// _locations.
        /// </summary>
        void _LoadCollectionDump()
        {
            // arguments format is -collectiondump a.tgz,b.pelravia

            if ( CommandLine.Get( "collectiondump" ) != null )
            {
                var dumpfiles = CommandLine.Get( "collectiondump" ).Split( _collectiondumpseparators, StringSplitOptions.RemoveEmptyEntries );
                foreach( var dumpfile in dumpfiles)
                {
                    Debug.WriteDebug ( "DUMPFILE: " + dumpfile );
                    // The extension comparison uses string equality, so it is case-sensitive:
                    // "A.TGZ" falls to the invalid-file branch.
                    string extension = Path.GetExtension( dumpfile );
                    Collection dump = null;

                    if ( extension == ".pelravia" ) // or just maybe like uncompressed dumpfiles
                    {
                        using ( FileStream stream = new FileStream( dumpfile, FileMode.Open ) )
                        {
                            dump = (Collection) new PELRAVIAMessageDecoder( new PELRAVIA.BinaryReader( stream ) ).DecodeMessage();
                        }
                    }
                    else if ( extension == ".tgz" )
                    {
                        using ( FileStream fs = new FileStream( dumpfile, FileMode.Open ) )
                        using ( GZipInputStream gzs = new GZipInputStream( fs ) )
                        using ( TarInputStream tgzs = new TarInputStream( gzs ) )
                        {
                            TarEntry entry;

                            // Every entry is scanned; if the archive holds several collection.pelravia
                            // files, the last one wins.
                            while ( ( entry=tgzs.GetNextEntry()) != null )
                            {
                                // Matches on file name only, so collection.pelravia in any folder
                                // of the archive counts.
                                if ( Path.GetFileName( entry.Name )=="collection.pelravia" )
                                {
                                    // The entry is read whole into memory after casting its size
                                    // to int; ReadExactly throws if the stream ends before that
                                    // many bytes.
                                    int size=(int)entry.Size;
                                    byte[] buffer=new byte[size];
                                    tgzs.ReadExactly(buffer, 0 , size ) ;
                                    using ( var stream = new MemoryStream( buffer ) )
                                    { 
                                        dump = (Collection) new PELRAVIAMessageDecoder( new PELRAVIA.BinaryReader( stream ) ).DecodeMessage();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.WriteWarning ( "Invalid collection dump file: " + dumpfile );
                        continue;
                    }

                    // Reached when a .tgz held no collection.pelravia or the decoder produced
                    // null.
                    if ( dump == null )
                    {
                        Debug.WriteWarning ( "Invalid collection dump file: " + dumpfile );
                        continue;
                    }

                    if ( dump.Version != LocationManager.CurrentAppFolderDefaultsVersion )
                        Debug.WriteError ( "collection dump version " + dump.Version + " is unrecognized" );
                    else
                    {
                        // Unnamed backends are numbered per dump file. Because ?? short-circuits,
                        // the counter advances only for backends without a DisplayName: names
                        // null, "NAS", null give "Backend #1", "NAS" and "Backend #2", each after
                        // the "Collection Dump: " prefix.
                        var unnamedbackends = 0;
                        foreach ( var backend in dump.StorageBackends )
                        {
                            var config = new Zalsabex.Storage.DumpStorageConfig { UniqueId= backend.StorageBackendId, DisplayName ="Collection Dump: " + ( backend.DisplayName ?? "Backend #" + ++unnamedbackends ), 
                                                                              Type=backend.Type, CollectionDump=dump };
                            var storage = new Zalsabex.Storage.DumpStorage ( config );
                            Modules.Core.StorageManager.ManageStorageBackend( storage );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites legacy Storage registry keys into the loc_ form, an iTunes key or the
        /// default-music-folder entry, and deletes the old keys once the new one is written. When
        /// an old directory path cannot be resolved to a file-browser entry, a
        /// MigrationStorageLocation is added instead and the old key names are handed to it rather
        /// than deleted here. Each key sits in its own try block, so a failure is logged and the
        /// loop moves on.
        /// </summary>
        void _MigrateOldStyleSettings()
        {
            foreach ( var propname in EldelinRegistry.GetProperties( "Storage" ) )
            {
                try
                {
                    var propsetting = EldelinRegistry.Get( "Storage", propname );
                    // The companion "<key>_disabled" entry is looked up for every key; only its
                    // existence is used, as the migrated location's Disabled flag.
                    var disabled = EldelinRegistry.Get( "Storage", propname + "_disabled" );

                    Debug.WriteDebug( "[broker/locations/migration] start, propname: {0}", propname );

                    // In this branch the id after the prefix goes through UID.DecodeGUID, whereas
                    // the later branches construct a Guid from the text.
                    if ( propname.StartsWith( "disklocation_dir_", StringComparison.Ordinal ) )
                    {
                        /* created by zalsabex <= 1.?. doesn't even exist anymore */

                        var locationid = Zalsabex.UID.DecodeGUID( propname.Substring( "disklocation_dir_".Length ) );
                        var path = propsetting.String;

                        Debug.WriteInfo( "[broker/locations] migrating old-style watchfolder config with path '" + path + "'" );

                        path = _MigrateNasPath( path );

                        var loc = new StorageLocationConfig( locationid, _state.FileBrowser.EntryFromAttachedPath( path ) );
                        loc.Disabled = disabled.Exists;

                        // Three keys are retired together: the path, its _disabled flag and the
                        // disklocation_name_ key built from the same suffix.
                        string[] delprops = { propsetting.Key, disabled.Key, string.Concat( "disklocation_name_", propname.AsSpan( "disklocation_dir_".Length ) ) };

                        if ( loc.Location == null ) // if we can't live resolve the path, let's add a temp one to be migrated later, otherwise move on
                            _AddStorageLocation( new MigrationStorageLocation( _state, this, locationid, path, disabled.Exists, delprops ) );
                        else
                        {
                            // loc_ keys use the "n" GUID format, 32 hex digits without hyphens.
                            EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString( "n" ) ).String = loc.Pack( );
                            foreach ( var delprop in delprops.Select( x=> EldelinRegistry.Get( "Storage", x ) ) )
                                delprop.Delete();
                        }
                    }
                    else if ( propname == "ituneslocation_id" || propname == "location_itunes_enabled" )
                    {
                        /* created by zalsabex <= 1.? */

                        Debug.WriteInfo( "[broker/locations] migrating old style default itunes location" );
                        // A location_itunes_ key with the standard library path is written only
                        // when the default iTunes location is supported, and the constructor's
                        // scan then loads it; the old key is deleted either way.
                        if ( DefaultITunesStorageLocation.IsSupported )
                        {
                            var ituneslibrarypath = Zalsabex.Storage.ITunesStorage.GetStandardITunesLibraryPath( );
                            EldelinRegistry.Get( "Storage", "location_itunes_" + DefaultITunesStorageLocation.ITunesStorageUniqueId.ToString( "n" ) ).String = LocationUtils.PackLegacyITunesConfig( ituneslibrarypath );
                        }

                        propsetting.Delete();
                    }
                    else if ( propname == "dmflocation_id" )
                    {
                        /* created by zalsabex 1.3 */

                        Debug.WriteInfo( "[broker/locations] migrating old style dmf dmflocation_id config" );
                        // The old key is dropped and replaced by a fresh default-music-folder
                        // config with no path and the default ignore settings.
                        propsetting.Delete();

                        var config = new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, (Zalsabex.Broker.FileBrowser.Entry)null);
                        DefaultMusicFolderLocation.AddDefaultIgnoreStuff( config );
                        DefaultMusicFolderLocation.GetRegistry().String = config.Pack();
                    }
                    else if ( propname == "location_defaultmusicfolder_enabled" )
                    {
                        /* created by zalsabex 1.3 */

                        Debug.WriteInfo( "[broker/locations] migrating old style dmf enabled config" );

                        var config = new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, (Zalsabex.Broker.FileBrowser.Entry)null);
                        DefaultMusicFolderLocation.AddDefaultIgnoreStuff( config );
                        // The stored boolean is inverted into Disabled, so a stored false yields a
                        // disabled location.
                        config.Disabled = !propsetting.Bool;

                        propsetting.Delete();
                        DefaultMusicFolderLocation.GetRegistry().String = config.Pack();
                    }
                    else if( propname == "location_appfolder_enabled" )
                    {
                        // may be created by core <=2.35
                        Debug.WriteInfo( "[broker/locations] migrating old style appfolder enabled config" );

                        // Builds the app folder path inside the default music folder; a lookup
                        // that throws or yields null skips the key and leaves it for the next
                        // start-up.
                        string path=null;
                        try
                        {
                            if ( StorageConstants.DefaultMusicFolder != null )
                                path = Path.Combine( StorageConstants.DefaultMusicFolder, AppEnvironment.AppNameWithModifier );
                        }
                        catch ( Exception e )
                        {
                            Log.WriteException( "[broker/locations] Error determining app folder path", e );
                            continue;
                        }

                        if ( path == null )
                        {
                            /* should never happen, but let's not crash */
                            Log.WriteWarning( "[broker/locations] Couldn't determine app folder path" );
                            continue;
                        }

                        // A random GUID is used because this key carries no id; only the enabled
                        // key is retired.
                        var config = new StorageLocationConfig( Guid.NewGuid(), _state.FileBrowser.EntryFromAttachedPath( path ) );
                        string[] delprops = { propsetting.Key };

                        if ( config.Location == null )
                            _AddStorageLocation( new MigrationStorageLocation( _state, this, config.LocationId, path, false, delprops ) );
                        else
                        {
                            EldelinRegistry.Get( "Storage", "loc_" + config.LocationId.ToString("n") ).String = config.Pack();
                            foreach ( var delprop in delprops.Select( x=> EldelinRegistry.Get( "Storage", x ) ) )
                                delprop.Delete();
                        }
                    }
                    else if ( propname.StartsWith( "location_directory_", StringComparison.Ordinal ) )
                    {
                        /* created by zalsabex <=1.3 */

                        if ( propname.EndsWith( "_disabled", StringComparison.Ordinal ) )
                            continue;

                        // The _disabled flag keys were skipped just above; they are retired
                        // together with their main key through delprops.
                        var locationid = new Guid( propname.Substring( "location_directory_".Length ) );

                        string windowspath;
                        // A value that cannot be unpacked is logged and left in the registry.
                        if ( !LocationUtils.UnpackLegacyDirectoryConfig( _state, EldelinRegistry.Get( "Storage", propname ).String, out windowspath ) )
                        {
                            Debug.WriteWarning( "[broker/locations] failed to migrate old-style watch directory config {0}", locationid );
                            continue;
                        }

                        var delprops = new[] { propsetting.Key, disabled.Key };

                        // UNC paths try a share migration first. Constructing CIFSMountConfig
                        // serves as a parse check that throws for text it cannot read as a share.
                        // On success the location is written as a CIFS entry, with the other
                        // EntryFromCIFS arguments null, and the loop continues. On failure the
                        // code falls through to the attached-path migration below.
                        if ( windowspath != null && windowspath.StartsWith( @"\\", StringComparison.Ordinal ) )
                        {
                            try
                            {
                                /* we had a bug where it tried to parse a windows share into a share path. we can do this incorrectly globally, so
                                 * as a hack, verify that if we enter it in manually it comes out the way we'd expect */

                                new CIFSMountConfig( windowspath );
                                
                                Debug.WriteInfo( "[broker/locations] migrating old-style watch directory config (cifs entered in directly on windows) {0}", locationid );
                                
                                var config = new StorageLocationConfig( locationid, _state.FileBrowser.EntryFromCIFS( windowspath, null, null, null ) );
                                config.Disabled = disabled.Exists;

                                EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString("n") ).String = config.Pack();
                                foreach ( var delprop in delprops.Select( x=>EldelinRegistry.Get("Storage",x) ) )
                                    delprop.Delete();
                                
                                continue;
                            }
                            catch
                            {
                                Debug.WriteWarning( "[broker/locations] failed to parse path as share '{0}', so just migrating old-style watch directory config {1}", windowspath, locationid );
                            }
                        }
                        else
                            Debug.WriteInfo( "[broker/locations] migrating old-style watch directory config {0}", locationid );

                        // _MigrateNasPath hands the path back unchanged, so it is resolved exactly
                        // as stored.
                        windowspath = _MigrateNasPath( windowspath );

                        var connstr = new StorageLocationConfig( locationid, _state.FileBrowser.EntryFromAttachedPath( windowspath ) );
                        connstr.Disabled = disabled.Exists;

                        if ( connstr.Location == null ) // let the user re-add the files
                            _AddStorageLocation( new MigrationStorageLocation( _state, this, locationid, windowspath, disabled.Exists, delprops ) );
                        else
                        {
                            EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString("n") ).String = connstr.Pack();
                            foreach ( var delprop in delprops.Select( x=>EldelinRegistry.Get("Storage",x) ) )
                                delprop.Delete();
                        }
                    }
                    else if ( propname.StartsWith( "location_organized_directory_", StringComparison.Ordinal ) )
                    {
                        /* created by zalsabex <= 1.3 */

                        if ( propname.EndsWith( "_disabled", StringComparison.Ordinal ) )
                            continue;

                        // Same flow as the watch-directory branch, differing only in key prefix
                        // and log text.
                        var locationid = new Guid( propname.Substring( "location_organized_directory_".Length ) );

                        string windowspath;
                        if ( !LocationUtils.UnpackLegacyDirectoryConfig( _state, EldelinRegistry.Get("Storage",propname).String, out windowspath ) )
                        {
                            Debug.WriteWarning( "[broker/locations] failed to migrate old-style organized directory config {0}", locationid );
                            continue;
                        }

                        var delprops = new[] { propsetting.Key, disabled.Key };

                        if ( windowspath != null && windowspath.StartsWith( @"\\", StringComparison.Ordinal ) )
                        {
                            try
                            {
                                /* we had a bug where it tried to parse a windows share into a share path. we can do this incorrectly globally, so
                                 * as a hack, verify that if we enter it in manually it comes out the way we'd expect  */

                                new CIFSMountConfig( windowspath );

                                Debug.WriteInfo( "[broker/locations] migrating old-style organized directory config (cifs entered in directly on windows) {0}", locationid );
                                
                                var config = new StorageLocationConfig( locationid, _state.FileBrowser.EntryFromCIFS( windowspath, null, null, null ) );
                                config.Disabled = disabled.Exists;

                                EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString("n") ).String = config.Pack();
                                foreach ( var delprop in delprops.Select( x=>EldelinRegistry.Get("Storage",x) ) )
                                    delprop.Delete();
                                
                                continue;
                            }
                            catch
                            {
                                Debug.WriteWarning( "[broker/locations] failed to parse path as share '{0}', so just migrating old-style organized directory config {1}", windowspath, locationid );
                            }
                        }
                        else
                            Debug.WriteInfo( "[broker/locations] migrating old-style organized directory config {0}", locationid );

                        windowspath = _MigrateNasPath( windowspath );

                        var connstr = new StorageLocationConfig( locationid, _state.FileBrowser.EntryFromAttachedPath( windowspath ) );
                        connstr.Disabled = disabled.Exists;

                        if ( connstr.Location == null ) // let the user re-add the files
                            _AddStorageLocation( new MigrationStorageLocation( _state, this, locationid, windowspath, disabled.Exists, delprops ) );
                        else
                        {
                            EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString("n") ).String = connstr.Pack();
                            foreach ( var delprop in delprops.Select( x=>EldelinRegistry.Get("Storage",x) ) )
                                delprop.Delete();
                        }
                    }
                    else if ( propname.StartsWith( "location_cifs_", StringComparison.Ordinal ) )
                    {
                        /* created by zalsabex <=1.3 */

                        if ( propname.EndsWith( "_disabled", StringComparison.Ordinal ) )
                            continue;

                        // UnpackLegacyCIFSConfig builds the whole new config, including the
                        // disabled flag; when it returns false both old keys stay in the registry.
                        var locationid = new Guid( propname.Substring( "location_cifs_".Length ) );

                        Debug.WriteInfo( "[broker/locations] migrating old-style watch cifs config {0}", locationid );

                        StorageLocationConfig config;
                        if ( !LocationUtils.UnpackLegacyCIFSConfig( _state, locationid, EldelinRegistry.Get( "Storage", propname ).String, disabled.Exists, out config ) )
                            continue;

                        EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString("n") ).String = config.Pack();
                        propsetting.Delete();
                        disabled.Delete();
                    }
                    else if ( propname.StartsWith( "location_organized_cifs_", StringComparison.Ordinal ) )
                    {
                        /* created by zalsabex <=1.3 */

                        if ( propname.EndsWith( "_disabled", StringComparison.Ordinal ) )
                            continue;

                        // Identical to the plain CIFS branch apart from the prefix.
                        var locationid = new Guid( propname.Substring( "location_organized_cifs_".Length ) );

                        Debug.WriteInfo( "[broker/locations] migrating old-style organized cifs config {0}", locationid );

                        StorageLocationConfig config;
                        if ( !LocationUtils.UnpackLegacyCIFSConfig( _state, locationid, EldelinRegistry.Get( "Storage", propname ).String, disabled.Exists, out config ) )
                            continue;

                        EldelinRegistry.Get( "Storage", "loc_" + locationid.ToString("n") ).String = config.Pack();
                        propsetting.Delete();
                        disabled.Delete();
                    }
                    else if ( propname.StartsWith( "loc_", StringComparison.Ordinal ) )
                    {
                        /* created by core <= 1.6.6 */

                        var config = (JDictionary)Base.JSON.JsonDecode(EldelinRegistry.Get("Storage",propname).MultiLineString);
                        // The decoded JSON must be an object; a value that is not fails here or on
                        // the next calls and is logged by the outer catch.
                        var location = config.GetOptObject("location") as JDictionary;
                        int? version = config.GetOptInt("version");

                        Log.WriteDebug( "[broker/locations] Migrating UUID based storage location, id: {0}, version: {1}", propname, version );
                        // Only entries with no version or a version of at most 1 are handled;
                        // later ones are left to the constructor's scan. Non-Attached drives only
                        // have their version raised to 2 in place. Attached ones become a
                        // VolumeIdMigrationStorageLocation built from the parsed JSON.
                        if ( version == null || version <= 1)
                        {
                            var oldstoragetype= location.GetOptObject("drive").ToJDictionary();
                            // Without a drive object the key is left as it is.
                            if(oldstoragetype==null)
                                continue;

                            var oldstoragetypename=oldstoragetype.GetString( "type" );
                            if( oldstoragetypename!="Attached" )
                            {
                                config["version"]=2;
                                EldelinRegistry.Get("Storage",propname).String = config.ToString();
                                continue;
                            }

                            var locationid = new Guid( propname.Substring( "loc_".Length ) );

                            _AddStorageLocation( new VolumeIdMigrationStorageLocation ( _state, this, locationid, config, location ) );
                        }
                    }
                }
                catch ( Exception e )
                {
                    Log.WriteException( $"[broker/locations] error processing regkey {propname}", e );
                }
            }
        }

        /// <summary>
        /// Returns its input unchanged; the disklocation and directory branches pass their paths
        /// through here before resolving them.
        /// </summary>
        string _MigrateNasPath( string path )
        {
            return path;
        }

        /// <summary>
        /// Runs on the manager thread. Locations missing from counts keep their previous count, and
        /// ids in counts that match no location are ignored.
        /// </summary>
        public void UpdateMusicFileCounts( IDictionary<Guid, int> counts )
        {
            Post( clientcx =>
            {
                foreach ( var loc in _locations )
                {
                    int count;
                    if ( counts.TryGetValue( loc.LocationId, out count ) )
                        loc.SetMusicFileCount( count );
                }
            } );
        }

        /// <summary>
        /// Replaces this instance's list and index with fresh copies before the shallow clone, so
        /// any holder of the previous collections no longer sees changes made afterwards through
        /// this instance or the clone.
        /// </summary>
        protected override LocationManager Copy()
        {
            _locations = new List<Location>( _locations );
            _locations_by_id = new Dictionary<Guid, Location>( _locations_by_id );
            return (LocationManager) MemberwiseClone();
        }

        /// <summary>
        /// True only when some location with this id is online; an unknown id gives false.
        /// </summary>
        internal bool IsOnline( Guid locationid )
        {
            return Locations.Any( l=>l.LocationId==locationid && l.IsOnline );
        }

        /// <summary>
        /// The argument is not used; the import location is re-derived from
        /// _state.Storage.ImportBackendId.
        /// </summary>
        void ev_updateimportbackends( Guid? importlocationid )
        {
            _UpdateImportLocation();
            _UpdateClientLists();
        }

        /// <summary>
        /// Picks the first location in _locations that is online and carries the import backend id;
        /// an offline or absent one yields null. Only a real change takes the write barrier, logs
        /// and raises Changed, so a call that finds the same location does nothing. For example,
        /// when the import location goes offline the next call sets it to null and fires Changed;
        /// when it comes back online it is chosen again.
        /// </summary>
        void _UpdateImportLocation()
        {
            Location importlocation = null;

            var importlocationid = _state.Storage.ImportBackendId;
            if ( importlocationid != null )
            {
                foreach( var loc in _locations )
                {
                    if ( loc.IsOnline && loc.LocationId == importlocationid.Value )
                    {
                        importlocation = loc;
                        break;
                    }
                }
            }

            if ( _importlocation != importlocation )
            {
                WriteBarrier(false);

                _importlocation = importlocation;

                if ( importlocation != null )
                    Log.WriteInfo( "[broker/locations] updated import location to {0} ({1})", importlocation.Name, importlocation.LocationId );
                else
                    Log.WriteInfo( "[broker/locations] updated import location to <null>" );

                OnChanged();
            }
        }

        /// <summary>
        /// Static, so shared by every LocationManager: the id-keyed JSON map that
        /// ev_location_changed publishes.
        /// </summary>
        static Base.JDictionary _state_for_push = new Base.JDictionary();
        /// <summary>
        /// Separator for the collectiondump argument.
        /// </summary>
        static readonly char[] _collectiondumpseparators = { ',' };

        /// <summary>
        /// Raises Changed with this manager as the argument.
        /// </summary>
        internal void OnChanged()
        {
            FireEvent( ChangedEvent, ev => ev( this ) );
        }

        /// <summary>
        /// Handlers are stored through AddHandler against a static event key rather than an
        /// instance field.
        /// </summary>
        public event Action<Api.Locations> Changed
        {
            add { AddHandler( ChangedEvent, value ); }
            remove { RemoveHandler( ChangedEvent, value ); }
        }

        public event Action<Api.Locations, Api.Location> LocationAdded
        {
            add { AddHandler( LocationAddedEvent, value ); }
            remove { RemoveHandler( LocationAddedEvent, value ); }
        }

        public event Action<Api.Locations, Api.Location> LocationRemoved
        {
            add { AddHandler( LocationRemovedEvent, value ); }
            remove { RemoveHandler( LocationRemovedEvent, value ); }
        }

        /// <summary>
        /// Static event keys shared by all instances; subscriptions go through the instance
        /// accessors above.
        /// </summary>
        static Event< Action< Api.Locations > > ChangedEvent = new Event< Action< Api.Locations > >();
        static Event< Action< Api.Locations, Api.Location > > LocationAddedEvent = new Event< Action< Api.Locations,Api.Location > >();
        static Event< Action< Api.Locations, Api.Location > > LocationRemovedEvent = new Event< Action< Api.Locations,Api.Location > >();

        /// <summary>
        /// Subscribed on each location added through _AddStorageLocation. It recomputes the import
        /// location before the client lists, so both reflect the new availability, and then reports
        /// it to the broker.
        /// </summary>
        void ev_location_availability_changed( Api.Location loc )
        {
            _UpdateImportLocation();
            _UpdateClientLists();

            _NotifyBrokerMediaAvailableChange((Location)loc, loc.IsOnline);
        }

        /// <summary>
        /// Runs on the manager thread. The default music folder is removed when the watched path
        /// disappears and added when it appears. If its registry config cannot be unpacked, the new
        /// one is enabled, unlike the disabled default the constructor creates.
        /// </summary>
        void ev_dmf_watch_availability_changed()
        {
            Post( x=>
            {
                if( _locations.Any (x=>x.LocationId==DefaultMusicFolderLocation.UniqueId) )
                {
                    if( !_dmfwatcher.IsAvailable)
                    {
                        Log.WriteDebug("[broker/locations] DMF exists but watch location does not, remove DMF");
                        _Remove(DefaultMusicFolderLocation.UniqueId);
                    }
                }
                else
                {
                    if( _dmfwatcher.IsAvailable)
                    {
                        Log.WriteDebug("[broker/locations] DMF does not exist, but watch location does, add DMF");

                        var config = StorageLocationConfig.Unpack( _state, DefaultMusicFolderLocation.GetRegistry().MultiLineString );
                        if ( config == null )
                        {
                            config=new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, (Zalsabex.Broker.FileBrowser.Entry)null);
                            config.Disabled=false;
                        }

                        _AddStorageLocation( new DefaultMusicFolderLocation(config) );
                    }
                }
            });
        }

        /// <summary>
        /// Reports to the broker state with the configured UniqueId together with the location id.
        /// </summary>
        void _NotifyBrokerMediaAvailableChange( Location location, bool isonline )
        {
            Log.WriteInfo( "[broker/locations] media availability: {0} is {1}", location, isonline ? "online" : "offline" );
            _state.NotifyMediaAvailabileChanged( _state.Config.UniqueId, location.LocationId, isonline );
        }

        /// <summary>
        /// Rejects a duplicate id with InvalidOperationException before changing anything.
        /// Otherwise it adds to the list and index, subscribes to availability, raises
        /// LocationAdded and refreshes the import location and client lists. Availability is
        /// announced only if the new location is already online.
        /// </summary>
        Location _AddStorageLocation( Location loc )
        {
            if( _locations.FirstOrDefault(it=>it.LocationId == loc.LocationId) !=null)
                throw new InvalidOperationException( "duplicate location with id " + loc.LocationId );

            WriteBarrier( false );

            Debug.WriteInfo( "[broker/locations] adding storage location: {0}", loc );

            _locations.Add( loc );
            _locations_by_id[ loc.LocationId ] = loc;

            loc.AvailabilityChanged += ev_location_availability_changed;

            FireEvent( LocationAddedEvent, ev=>ev(this,loc) );

            _UpdateImportLocation();
            _UpdateClientLists();

            if( loc.IsOnline )
                _NotifyBrokerMediaAvailableChange( loc, loc.IsOnline );

            return loc;
        }

        /// <summary>
        /// Queues the removal on the manager thread; _Remove only logs an unknown id.
        /// </summary>
        internal void Remove( Guid locationid )
        {
            Post( ()=>_Remove(locationid));
        }

        /// <summary>
        /// Looks for an existing entry that has this id and is a BasicLocation. A new one goes
        /// through _AddStorageLocation; an existing one is updated in place, and availability is
        /// announced only when Update returns true.
        /// </summary>
        void _AddOrUpdateBasicLocation( BasicLocationData m )
        {
            var loc = _locations.FirstOrDefault(it=>it.LocationId == m.LocationId && it is BasicLocation );
            if(loc== null)
            {
                Debug.WriteInfo( "[broker/locations] add storage location {0}", loc );
                _AddStorageLocation( new BasicLocation ( m ) );
            }
            else
            {
                Debug.WriteInfo( "[broker/locations] updating location {0}", loc );
                WriteBarrier(false);
                if(((BasicLocation)loc).Update(m))
                    _NotifyBrokerMediaAvailableChange( loc, loc.IsOnline );
                _UpdateImportLocation();
                _UpdateClientLists();
            }
        }

        /// <summary>
        /// Queues _AddOrUpdateBasicLocation on the manager thread.
        /// </summary>
        internal void AddOrUpdateBasicLocation(BasicLocationData m)
        {
            Post(() => _AddOrUpdateBasicLocation(m));
        }

        /// <summary>
        /// Shuts the location down and unsubscribes its availability handler before taking it out
        /// of the list and index. A location still reported online afterwards is announced offline.
        /// LocationRemoved is then raised and the import location and client lists are recomputed,
        /// which sets the import location to null if the removed one held it.
        /// </summary>
        void _Remove( Guid locationid )
        {
            var loc = _locations.FirstOrDefault(it=>it.LocationId==locationid);
            
            if( loc==null )
            {
                Log.WriteWarning( "[broker/locations] trying to remove unknown location id: {0}", locationid );
                return;
            }

            Debug.WriteInfo( "[broker/locations] removing location {0}", loc );
            loc.Shutdown();

            loc.AvailabilityChanged -= ev_location_availability_changed;

            WriteBarrier( false );
            _locations.RemoveAll(x=>x.LocationId == locationid);
            _locations_by_id.Remove( locationid );

            if ( loc.IsOnline )
                _NotifyBrokerMediaAvailableChange( loc, false );

            FireEvent( LocationRemovedEvent, ev=>ev(this,loc) );

            _UpdateImportLocation();
            _UpdateClientLists();
        }

        /// <summary>
        /// Fetched through Read, like LocationsById.
        /// </summary>
        Api.Location Api.Locations.ImportLocation
        {
            get
            {
                return Read( self => self._importlocation );
            }
        }

        /// <summary>
        /// Stores the chosen id in settings, with null clearing it, then recomputes.
        /// _UpdateImportLocation still selects only a listed, online location carrying the storage
        /// import backend id.
        /// </summary>
        void Api.Locations.SetImportLocation( Api.Location location )
        {
            Post( clientcx =>
            {
                Debug.WriteInfo( "[broker/locations] setting import location to {0}", location );
                _state.Settings.SetImportLocationId( location != null ? location.LocationId : (Guid?) null );
                _UpdateImportLocation();
                _UpdateClientLists();
            } );
        }

        /// <summary>
        /// Replaces both client lists wholesale from _locations; the import list keeps only
        /// locations that have ImportInfo.
        /// </summary>
        void _UpdateClientLists()
        {
            _sharedlocations.Replace( _locations.Select( x => (Api.Location)x ) );
            _importlocations.Replace( _locations.Where( x => x.ImportInfo != null ).Select( x => (Api.Location)x ) );
        }

        /// <summary>
        /// Compares configured entries by their one-line JSON, so two distinct entry objects match
        /// when they serialize identically. Locations without a config or config location never
        /// match. The argument must be a FileBrowser.Entry, or the cast throws.
        /// </summary>
        Api.Location _GetStorage( Api.FileSystemEntry location )
        {
            var boat = ((Zalsabex.Broker.FileBrowser.Entry) location);
            var snum = boat.ToJSON().ToOneLine();
            return _locations.FirstOrDefault( x => x.Config != null && x.Config.Location != null && ((Zalsabex.Broker.FileBrowser.Entry)x.Config.Location).ToJSON().ToOneLine() == snum );
        }

        /// <summary>
        /// Looks up on the manager thread and posts either the location or NotFound back to the
        /// caller's context.
        /// </summary>
        void Api.Locations.GetStorage( Api.FileSystemEntry location, ResultCallback< Api.Location > cb_result )
        {
            Post( clientcx =>
            {
                var existing = _GetStorage(location);
                if ( existing != null )
                    clientcx.Post( () => cb_result( new Result<Api.Location>( existing ) ) );
                else
                    clientcx.Post( () => cb_result( Status.NotFound ) );
            } );
        }

        /// <summary>
        /// Replaces any location with the config's id. The new location gets Import added to the
        /// Full trigger only when it replaced one, and its config is written after it is added.
        /// InvalidPathException is reported as "InvalidPath"; any other error is logged and
        /// reported as UnexpectedError.
        /// </summary>
        internal void _AddOrUpdateAttachedStorage( StorageLocationConfig config, ResultCallback< Api.Location > cb_result )
        {
            Post( clientcx =>
            {
                try
                {
                    // if there's an existing one, nuke it
                    var existing = _locations.FirstOrDefault( x => x.LocationId == config.LocationId );
                    if ( existing != null )
                        _Remove( config.LocationId );

                    var loc = Create( config, existing != null ? StorageScanTrigger.Full|StorageScanTrigger.Import : StorageScanTrigger.Full );
                    _AddStorageLocation( loc );

                    loc.WriteConfig();

                    clientcx.Post( () => cb_result( Status.Success ) );
                }
                catch ( InvalidPathException )
                {
                    clientcx.Post( () => cb_result(new Result<Api.Location>("InvalidPath")) );
                }
                catch ( Exception e )
                {
                    Log.WriteException( "[broker/locations] while adding directory storage", e );
                    clientcx.Post( () => cb_result( Status.UnexpectedError ) );
                }
            } );
        }

        /// <summary>
        /// Edits by rebuilding. The existing config is cloned, the location is removed, only the
        /// non-null fields of spec are applied, and a new location is created from the clone with
        /// Full and Import triggers and then written back.
        /// </summary>
        public void EditStorage( Api.StorageEdit spec, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                try
                {
                    var existing = _locations.FirstOrDefault( x => x.LocationId == spec.LocationId );
                    if ( existing == null )
                    {
                        cb_result( Status.NotFound );
                        return;
                    }

                    // Cloned so the edits apply to a separate config object rather than the one
                    // held by the removed location.
                    var config = (StorageLocationConfig)((StorageLocationConfig)existing.Config).Clone();
                    int oldInterval = config.RescanDelay;
                    bool oldScheduled = config.RespectBgWorkSchedule;

                    _Remove( existing.LocationId );

                    if ( spec.Location != null )
                        config.Location = (Zalsabex.Broker.FileBrowser.Entry)spec.Location;

                    if ( spec.IgnoreItunes != null )
                        config.IgnoreItunes = spec.IgnoreItunes.Value;

                    if ( spec.IgnorePlaylists != null )
                        config.IgnorePlaylists = spec.IgnorePlaylists.Value;

                    if ( spec.IgnorePatterns != null )
                        config.IgnorePatterns = spec.IgnorePatterns;

                    if ( spec.RescanDelay != null )
                        config.RescanDelay = spec.RescanDelay.Value;

                    if ( spec.RespectBgWorkSchedule != null )
                        config.RespectBgWorkSchedule = spec.RespectBgWorkSchedule.Value;

                    // Analytics are sent only when the rescan delay or the schedule flag changed.
                    // Each value is the delay times StorageHealthPollSeconds, and 0 stays 0, so a
                    // delay changed from 5 to 10 reports 300 and 600. A failure to report is only
                    // logged and does not stop the edit.
                    if ( oldInterval != config.RescanDelay || oldScheduled != config.RespectBgWorkSchedule )
                    {
                        try
                        {
                            int oldMinutes = oldInterval == 0 ? 0 : oldInterval * StorageHealthPollSeconds;
                            int newMinutes = config.RescanDelay == 0 ? 0 : config.RescanDelay * StorageHealthPollSeconds;
                            Zalsabex.Analytics.EventManager.Instance.Report( new Zalsabex.Analytics.Event
                            {
                                Type = "core.network_storage.rescan_settings.changed",
                                Properties =
                                {
                                    { "storage_id", spec.LocationId.ToString() },
                                    { "old_interval_minutes", oldMinutes },
                                    { "new_interval_minutes", newMinutes },
                                    { "old_only_during_scheduled", oldScheduled },
                                    { "new_only_during_scheduled", config.RespectBgWorkSchedule },
                                },
                            } );
                        }
                        catch ( Exception e )
                        {
                            Log.WriteWarning( $"[broker/locations] failed to report rescan settings analytics: {e}" );
                        }
                    }

                    var loc = Create( config, StorageScanTrigger.Full|StorageScanTrigger.Import );
                    _AddStorageLocation( loc );

                    loc.WriteConfig();

                    clientcx.Post( () => cb_result( Status.Success ) );
                }
                catch ( InvalidPathException )
                {
                    clientcx.Post( () => cb_result( new Result<Api.Location>("InvalidPath") ) );
                }
                catch ( Exception e )
                {
                    Log.WriteException( "[broker/locations] while adding directory storage", e );
                    clientcx.Post( () => cb_result( Status.UnexpectedError ) );
                }
            } );
        }

        /// <summary>
        /// Replaces any location whose entry matches config.Location, but always under a new random
        /// GUID, so a replaced location's id changes. The request is cloned first, and Import joins
        /// the scan trigger only on replacement.
        /// </summary>
        public void AddOrUpdateStorage( Api.StorageCreate config, ResultCallback< Api.Location > cb_result )
        {
            Post( clientcx =>
            {
                try
                {
                    config = (Api.StorageCreate)config.Clone();

                    var existing = _GetStorage( config.Location );
                    if ( existing != null )
                        _Remove( existing.LocationId );

                    var loc = Create( new StorageLocationConfig( Guid.NewGuid(), config ), existing != null ? StorageScanTrigger.Full|StorageScanTrigger.Import : StorageScanTrigger.Full );
                    _AddStorageLocation( loc );

                    loc.WriteConfig();

                    clientcx.Post( () => cb_result( Status.Success ) );
                }
                catch ( InvalidPathException )
                {
                    clientcx.Post( () => cb_result(new Result<Api.Location>("InvalidPath")) );
                }
                catch ( Exception e )
                {
                    Log.WriteException( "[broker/locations] while adding directory storage", e );
                    clientcx.Post( () => cb_result( Status.UnexpectedError ) );
                }
            } );
        }

        /// <summary>
        /// A null location gives NotFound and one without SupportsRemove gives NotSupported; the
        /// cast throws for an object that is not a Location.
        /// </summary>
        public void RemoveStorage( Api.Location apilocation, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                var location = (Location)apilocation;
                if ( location == null )
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                if ( !location.SupportsRemove )
                {
                    clientcx.Post( () => cb_result( Status.NotSupported ) );
                    return;
                }

                _Remove( location.LocationId );
                clientcx.Post( () => cb_result( Status.Success ) );
            } );
        }

        /// <summary>
        /// An argument that is not a Location becomes null through as and is answered with
        /// NotFound. After disabling, the import location and client lists are refreshed and the
        /// location's current IsOnline value is announced.
        /// </summary>
        void Api.Locations.DisableStorage( Api.Location apilocation, ResultCallback cb_result )
        {
            var location = apilocation as Location;

            Post( clientcx =>
            {
                if ( location == null )
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                if ( !location.SupportsEnableDisable )
                {
                    clientcx.Post( () => cb_result( Status.NotSupported ) );
                    return;
                }

                location.Disable();

                _UpdateImportLocation();
                _UpdateClientLists();

                _NotifyBrokerMediaAvailableChange( location, location.IsOnline );

                clientcx.Post( () => cb_result( Status.Success ) );
            } );
        }

        /// <summary>
        /// Same flow as DisableStorage, calling Enable.
        /// </summary>
        void Api.Locations.EnableStorage( Api.Location apilocation, ResultCallback cb_result )
        {
            var location = apilocation as Location;

            Post( clientcx =>
            {
                if ( location == null )
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                if ( !location.SupportsEnableDisable )
                {
                    clientcx.Post( () => cb_result( Status.NotSupported ) );
                    return;
                }

                location.Enable();

                _UpdateImportLocation();
                _UpdateClientLists();

                _NotifyBrokerMediaAvailableChange( location, location.IsOnline );

                clientcx.Post( () => cb_result( Status.Success ) );
            } );
        }

        /// <summary>
        /// Same checks as enable and disable, using SupportsForceScan; Success is reported once the
        /// scan has been requested.
        /// </summary>
        void Api.Locations.ForceScan( Api.Location apilocation, ResultCallback cb_result )
        {
            var location = apilocation as Location;

            Post( clientcx =>
            {
                if ( location == null )
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                if ( !location.SupportsForceScan )
                {
                    clientcx.Post( () => cb_result( Status.NotSupported ) );
                    return;
                }

                location.ForceScan();
                clientcx.Post( () => cb_result( Status.Success ) );
            } );
        }

        /// <summary>
        /// Fetched through Read; ApplyStorageHealth replaces the list rather than editing it.
        /// </summary>
        public IList<Api.StorageIssue> StorageIssues => Read(self => self._storageissues);

        /// <summary>
        /// One poll result: the drive issues after SeparateDrives, and the free bytes at the
        /// database store, or null when they could not be measured.
        /// </summary>
        internal readonly struct StorageHealthReading
        {
            public readonly List<Api.StorageIssue> Drives;
            public readonly long? FreeBytes;

            public StorageHealthReading(List<Api.StorageIssue> drives, long? freeBytes)
            {
                Drives = drives;
                FreeBytes = freeBytes;
            }
        }

        /// <summary>
        /// Status directories, one for drives generally and one for the internal drive, plus the
        /// path whose free space is measured.
        /// </summary>
        const string StorageStatusDir       = "/run/zalsabex-storage";
        const string InternalDriveStatusDir = "/run/zalsabex-storage/internal";
        const string DatabaseStorePath      = "/zalsabex/data";
        /// <summary>
        /// Poll interval in seconds; EditStorage also uses it to scale rescan delays for analytics.
        /// </summary>
        const int    StorageHealthPollSeconds = 60;

        List<Api.StorageIssue> _storageissues = new List<Api.StorageIssue>();
        /// <summary>
        /// Low-space state carried between polls and advanced by StorageHealth.StepLowSpace.
        /// </summary>
        StorageHealth.LowSpaceState _lowspace;
        /// <summary>
        /// True while a read is running off-thread; cleared in the posted continuation.
        /// </summary>
        bool _storagehealth_inflight;

        /// <summary>
        /// Does nothing unless the configuration is ZalsabexOS. Otherwise it adds a timer on the
        /// calling thread that polls every 60 seconds and runs one poll at once with immediate set.
        /// </summary>
        internal void InitStorageHealthMonitor()
        {
            if ( !_state.Config.IsZalsabexOS )
                return;

            CallingThread.Current.AddPeriodicTimer
            (
                TimeSpan.FromSeconds(StorageHealthPollSeconds),
                () => { PollStorageHealthOnce(false); return false; }
            );

            PollStorageHealthOnce(true); // report current low-space state promptly after boot
        }

        /// <summary>
        /// Returns early while a poll is running, so reads never overlap. The read runs on the
        /// thread pool. The continuation runs whether the read succeeded or faulted, posts to the
        /// manager thread, clears the flag first and then applies the result. A faulted read makes
        /// t.Result throw, which is logged as a warning, and the flag is already clear for the next
        /// tick.
        /// </summary>
        void PollStorageHealthOnce( bool immediate )
        {
            if ( _storagehealth_inflight )
                return;

            _storagehealth_inflight = true;

            Task.Run( () => ReadStorageHealth(StorageStatusDir, InternalDriveStatusDir, DatabaseStorePath)
            ).ContinueWith( t => Post( () =>
            {
                _storagehealth_inflight = false;
                try
                {
                    ApplyStorageHealth(t.Result.Drives, t.Result.FreeBytes, immediate);
                }
                catch ( Exception e )
                {
                    Log.WriteWarning( "[broker/storagehealth] poll failed: {0}", e );
                }
            } ), TaskScheduler.Default );
        }

        // Read the reporter's status once and divide it into drive issues and free space
        // (or null when free space could not be measured).
        internal static StorageHealthReading ReadStorageHealth(string statusDir = StorageStatusDir,
                                                               string internalStatusDir = InternalDriveStatusDir,
                                                               string storePath = DatabaseStorePath)
        {
            // The general status directory is read before the internal one, and both feed one list
            // of issue and disk pairs handed to SeparateDrives.
            var drives = new List<(Api.StorageIssue, string)>();
            ReadDriveStatusDir(statusDir, false, drives);
            ReadDriveStatusDir(internalStatusDir, true, drives);

            var separated = StorageHealth.SeparateDrives(drives);
            long? free = null;
            try
            {
                // Any failure measuring free space leaves it null and is logged only at debug
                // level.
                free = new DriveInfo(storePath).AvailableFreeSpace;
            }
            catch ( Exception e )
            {
                Log.WriteDebug("[broker/storagehealth] free space unreadable: " + e.Message);
            }
            return new StorageHealthReading(separated, free);
        }

        /// <summary>
        /// Directories already warned about; static and locked because reads run on pool threads.
        /// </summary>
        static readonly HashSet<string> _storagehealth_unreadable_logged = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Appends one pair per classified file. A missing directory returns silently, and a
        /// listing failure is warned once per directory. Files that are not drive status files are
        /// skipped, files that vanish between listing and reading are skipped silently, and files
        /// ClassifyDrive rejects add nothing.
        /// </summary>
        static void ReadDriveStatusDir( string dir, bool isInternalDrive,
                                        List<(Api.StorageIssue, string)> into )
        {
            string[] files;
            try
            {
                if ( !Directory.Exists(dir) )
                    return;
                files = Directory.GetFiles(dir);
            }
            catch ( Exception e )
            {
                LogUnreadable(dir, dir, e);
                return;
            }

            foreach ( var path in files )
            {
                if ( !StorageHealth.IsDriveStatusFile(path) )
                    continue;

                string json;
                try
                {
                    json = File.ReadAllText(path);
                }
                catch ( FileNotFoundException )
                {
                    continue; // race: the reporter replaced or removed it
                }
                catch ( Exception e )
                {
                    LogUnreadable(dir, path, e);
                    continue;
                }

                string disk;
                var issue = StorageHealth.ClassifyDrive(json, isInternalDrive, out disk);
                // The disk key falls back from the value ClassifyDrive reports, to one derived
                // from the file name without extension, to the full path.
                if ( issue != null )
                {
                    // a malformed file still holds its icon for its disk, from the filename
                    into.Add((issue, disk ?? StorageHealth.DiskOf(Path.GetFileNameWithoutExtension(path)) ?? path));
                }
            }
        }

        /// <summary>
        /// Warns at most once per directory for the life of the process, keyed by dir even when
        /// path names a file, so after one file fails, later failures in that directory stay
        /// silent. The lock covers only the set update.
        /// </summary>
        static void LogUnreadable( string dir, string path, Exception e )
        {
            lock ( _storagehealth_unreadable_logged )
            {
                if ( !_storagehealth_unreadable_logged.Add(dir) )
                    return;
            }

            Log.WriteWarning( "[broker/storagehealth] cannot read {0}: {1}", path, e.Message );
        }

        /// <summary>
        /// Advances the low-space state, adds its issue while Shown has a value, and orders the
        /// combined list. An ordered list equal to the current one returns before the barrier, so
        /// Changed fires only on a real difference. Otherwise each change line is logged, the list
        /// is replaced and Changed is raised.
        /// </summary>
        void ApplyStorageHealth( List<Api.StorageIssue> drives, long? freeBytes, bool immediate )
        {
            _lowspace = StorageHealth.StepLowSpace(freeBytes, _lowspace, immediate);

            var issues = new List<Api.StorageIssue>(drives);
            if ( _lowspace.Shown != null )
                issues.Add(StorageHealth.LowSpaceIssue(_lowspace.Shown.Value));

            var ordered = StorageHealth.Order(issues);
            if ( StorageHealth.SameIssues(ordered, _storageissues) )
                return;

            foreach ( var line in StorageHealth.Changes(_storageissues, ordered) )
                Log.WriteInfo("[broker/storagehealth] " + line);

            WriteBarrier(false);
            _storageissues = ordered;
            OnChanged();
        }
    }
}
