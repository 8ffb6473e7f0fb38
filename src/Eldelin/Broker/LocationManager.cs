/*
 * Keeps the broker's list of storage locations and publishes it to clients. At construction it
 * adds three built-in basic locations, rewrites legacy "Storage" registry keys into packed "loc_"
 * configs, registers collection dumps as storage backends, loads the default music folder, and
 * then builds a location from each iTunes and "loc_" registry entry. Every change to the location
 * set goes through _AddStorageLocation or _Remove, and each caller then runs _UpdateImportLocation
 * and _UpdateClientLists so the import choice and the shared client lists stay in step. Public
 * operations are Posted to the owning thread and answer through clientcx.Post. Automount ids in
 * _pre13locationids are guarded by a lock, persisted as a pipe-joined string, and resolved against
 * mounted partitions and newly attached drives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Base;
using Zalsabex;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Eldelin.Concurrency;
using Zalsabex.JSONExtensions;
using Eldelin.Msg.Music.Dump;
using Eldelin.Storage;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Debug = Eldelin.Broker.Debug;
using Zalsabex.Analytics;
using Messaging;
using PELRAVIA;
using Eldelin.Broker.FileBrowser;
using BinaryReader = PELRAVIA.BinaryReader;
using Zalsabex.Metadata;

namespace Eldelin.Broker
{
  /// <summary>
  /// Shared object owned by MiscThread. Readers reach its state through Read, and mutations run
  /// inside Post callbacks on the owning thread.
  /// </summary>
  public class LocationManager: SharedObject<LocationManager, MiscThread>, Api.Locations
  {
    /// <summary>
    /// Broker state that supplies storage, settings, config, the file browser and
    /// media-availability notifications.
    /// </summary>
    private readonly State _state;

    private const int CurrentAppFolderDefaultsVersion = 4;

    // for when we push just this part of the state out (avoid a reparse)
    private static JDictionary _state_for_push = new JDictionary();

    /// <summary>
    /// Returns the live backing list rather than a copy, so enumerating it off the owning thread
    /// depends on the snapshot that Copy provides.
    /// </summary>
    public IList<Location> Locations { get { return _locations; } }

    /// <summary>
    /// Master list in insertion order. Lookups by id scan it with FirstOrDefault, and
    /// _AddStorageLocation keeps ids unique.
    /// </summary>
    private List<Location> _locations = new List<Location>();
    /// <summary>
    /// Client-facing copy of every location, rebuilt by _UpdateClientLists after each change.
    /// </summary>
    private SharedList<Broker.Api.Location, MiscThread> _sharedlocations = new SharedList<Broker.Api.Location, MiscThread>();
    /// <summary>
    /// Client-facing subset holding only the locations whose ImportInfo is non-null.
    /// </summary>
    private SharedList<Broker.Api.Location, MiscThread> _importlocations = new SharedList<Broker.Api.Location, MiscThread>();
    /// <summary>
    /// Id index that mirrors _locations. It is written in the same steps as the list in
    /// _AddStorageLocation and _Remove.
    /// </summary>
    private Dictionary<Guid, Location> _locations_by_id = new Dictionary<Guid, Location>();

    DataList<Broker.Api.Location> Broker.Api.Locations.Locations {get{return _sharedlocations;}}
    DataList<Broker.Api.Location> Broker.Api.Locations.ImportLocations { get { return _importlocations; } }

    /// <summary>
    /// Current import target. It is null unless the storage's import backend id names an online
    /// location.
    /// </summary>
    private Location _importlocation;

    /// <summary>
    /// Created only when the default music folder is unsupported and the environment variable names
    /// a path. Its availability adds or removes the default music folder location.
    /// </summary>
    private DirectoryWatcher _dmfwatcher;

    /// <summary>
    /// Reports whatever the broker config says about iTunes support.
    /// </summary>
    public bool IsITunesSupported
    {
      get
      {
        return _state.Config.ITunesSupported;
      }
    }

    public string ITunesDefaultLibraryPath
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// ToList builds a new list on each call, so callers can change it without touching
    /// StorageConstants.
    /// </summary>
    public IList<string> DefaultIgnorePatterns
    {
      get
      {
        return StorageConstants.DefaultIgnorePatterns.ToList();
      }
    }

    /// <summary>
    /// The order of steps matters. Basic locations come first. Migration writes "loc_" keys before
    /// the registry loop reads them. Automount ids are loaded before the loop so that loc_ entries
    /// can remove them. The client lists are refreshed last.
    /// </summary>
    public LocationManager(State state)
    {
      _state = state;

      // The storage event can fire on another thread, so the recompute is Posted back to this
      // object's thread.
      _state.Storage.ImportBackendIdChanged += id => Post(() => ev_updateimportbackends(id));

      // No locations exist yet, so each of these three calls adds a new BasicLocation rather than
      // updating one.
      _AddOrUpdateBasicLocation(new BasicLocationData
      {
        Type = LocationType.Internet,
        LocationId = Broker.Locations.Internet,
        Name = "Internet Media",
        IsOnline = true
      });

      _AddOrUpdateBasicLocation(new BasicLocationData
      {
        Type = LocationType.MetadataService,
        LocationId = Broker.Locations.MetadataService,
        Name = "Metadata Service",
        IsOnline = true
      });

      _AddOrUpdateBasicLocation(new BasicLocationData
      {
        Type = LocationType.Offline,
        LocationId = Broker.Locations.Offline,
        Name = "Offline",
        IsOnline = false
      });

      // Has to run before the loop below, because it converts legacy keys into "loc_" entries that
      // the loop then loads.
      _MigrateOldStyleSettings();

      _LoadCollectionDump();
      // This calls the async void _ScanPre13Automounts, so any work after its first await may
      // finish after the constructor has moved on.
      _LoadPre13Automounts();

      // When there is no stored config, the default music folder is still added, but with a config
      // marked Disabled.
      if (DefaultMusicFolderLocation.IsSupported)
      {
        var config = StorageLocationConfig.Unpack(state,
          DefaultMusicFolderLocation.GetRegistry().MultiLineString);

        if (config == null)
        {
          config = new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, null);
          config.Disabled = true;
        }
        _AddStorageLocation(new DefaultMusicFolderLocation(config));
      }
      else
      {
        // Fallback for platforms without default music folder support: the folder only appears
        // while this watched path is available.
        var path = Environment.GetEnvironmentVariable("ZALSABEX_DEFAULT_MUSIC_FOLDER_WATCH_PATH");
        if (path != null)
        {
          _dmfwatcher = new DirectoryWatcher(path, false);
          _dmfwatcher.AvailabilityChanged += ev_dmf_watch_availability_changed;
        }
      }

      // The lock is held across the whole scan so that removals from _pre13locationids and the
      // write-back see a consistent set.
      lock (_pre13locationids)
      {
        foreach (var propertyname in EldelinRegistry.GetProperties("Storage"))
        {
          try
          {
            // Matches keys of the form location_itunes_<guid>. It excludes the companion
            // "_disabled" keys, which only signal state. Entries whose path is blank are skipped.
            if (propertyname.StartsWith("location_itunes_", StringComparison.Ordinal) &&
              !propertyname.EndsWith("_disabled", StringComparison.Ordinal))
            {
              var locationid = new Guid(propertyname.Substring("location_itunes_".Length));
              var path = EldelinRegistry.Get("Storage", propertyname).String;
              if (string.IsNullOrWhiteSpace(path))
                continue;

              _AddStorageLocation(ITunesStorageLocation.Create(locationid, path));
            }
            else if (propertyname.StartsWith("loc_", StringComparison.Ordinal))
            {
              // Unpack returns null for entries that cannot be read, and those are skipped.
              var config = StorageLocationConfig.Unpack(_state,
                EldelinRegistry.Get("Storage", propertyname).MultiLineString);
              if (config == null)
                continue;

              // A migrated config is packed and written back before the version check, so the
              // stored form is updated even when the entry is not loaded.
              if (config.MigrateIfNeeded())
                EldelinRegistry.Get("Storage", propertyname).String = config.Pack();

              // Only configs at LATEST_VERSION are loaded. Older ones, such as Attached entries
              // handed to VolumeIdMigrationStorageLocation during migration, are left alone here.
              if (config.ConfigVersion != StorageLocationConfig.LATEST_VERSION)
                continue;

              // Skip dmf locations since we dont want to persist the unique id, thats just generated at runtime.
              if (config.LocationId == DefaultMusicFolderLocation.UniqueId)
                continue;

              _AddStorageLocation(Create(config));
              // if this was an effective pre-1.3 mount, delete the registry entry for it
              _pre13locationids.Remove(config.LocationId);
            }
          }
          catch (Exception x)
          {
            Log.WriteException(String.Format("[broker/locations] error processing regkey {0}", propertyname), x);
          }
        }
        // write back the ones we didnt scan in
        _WritePre13Automounts();
      }

      // Import location and client lists are recomputed after every location has been added.
      _UpdateImportLocation(); // cause menu etc to show if set
      _UpdateClientLists();
    }

    /// <summary>
    /// Picks the concrete location type from the config. Checks later in the method overwrite
    /// earlier ones, so a default-music-folder id whose drive type is Folder ends up as a
    /// DirectoryStorageLocation. Any other combination leaves storagelocation null and the method
    /// throws, so callers must catch.
    /// </summary>
    internal Location Create(StorageLocationConfig config)
    {
      var location = config.Location;
      Location storagelocation = null;

      if (config.LocationId == DefaultMusicFolderLocation.UniqueId)
        storagelocation = new DefaultMusicFolderLocation(config);

      if (location != null && location.Drive.Type == Api.DriveType.CifsAutomount)
        storagelocation = DirectoryStorageLocation.CreateCIFS(config, _state);

      if (location != null && location.Drive.Type == Api.DriveType.Folder)
        storagelocation = DirectoryStorageLocation.CreateFolder(config, _state);

      if (storagelocation == null)
        throw new Exception($"Invalid storage config location type: {location.Drive.Type}");

      // Subscribes to Changed so that config changes are pushed through _state_for_push.
      storagelocation.Changed += ev_location_changed;

      return storagelocation;
    }

    /// <summary>
    /// Compares exact types with GetType, so subclasses of these two types are ignored. For the
    /// default music folder, the "path" field is replaced with the runtime
    /// DefaultMusicFolderLocation.Path. The dictionary is cloned before it is handed to DeviceMap,
    /// so later edits to the static map do not change what was sent.
    /// </summary>
    private static void ev_location_changed(Api.Location loc)
    {
      if (loc.GetType() == typeof(DirectoryStorageLocation) || loc.GetType() == typeof(DefaultMusicFolderLocation))
      {
        var dict = (loc.Config as StorageLocationConfig).ToJSON();
        if (loc.GetType() == typeof(DefaultMusicFolderLocation))
        {
          dict["path"] = DefaultMusicFolderLocation.Path;
        }
        _state_for_push[loc.LocationId] = dict;
        DeviceMap.Instance.ChangeMyInfo("locations_state", _state_for_push.Clone());
      }
    }

    /// <summary>
    /// Goes through Read, so the caller gets the dictionary of the current snapshot. Copy gives
    /// each snapshot its own instance.
    /// </summary>
    public IDictionary<Guid, Location> LocationsById {
      get { return Read(self => self._locations_by_id); }
    }

    // Notify broker that the UI is providing us "automount", or other "local" storage locations
    // The UI must know all of them because the UUID for filesystem location is OS-specific, and
    // definitely not something the UI has any way to compute independently.
    public void NotifyStorageLocationsPre1_3(IEnumerable<Guid> locationids)
    {
      Post(() => {
        Debug.WriteDebug("[broker/locations] got pre-1.3 locations list: " + String.Join(", ", locationids.Select(x => x.ToString()) ));
        lock (_pre13locationids)
        {
          _pre13locationids.AddAll(locationids);
        }
        _WritePre13Automounts();
        _ScanPre13Automounts();
      });
    }

    /// <summary>
    /// Automount location ids not yet matched to a mounted drive. Every access except the Contains
    /// check in ev_volumechanged takes a lock on this set.
    /// </summary>
    private readonly HashSet<Guid> _pre13locationids = new HashSet<Guid>();
    /// <summary>
    /// Ensures the DriveAdded handler is attached only once.
    /// </summary>
    private bool _pre13automountiswatching;

    /// <summary>
    /// The stored value is pipe-separated. Empty or malformed pieces become Guid.Empty and are then
    /// filtered out, so "a|" adds one id when "a" parses and none when it does not.
    /// </summary>
    private void _LoadPre13Automounts()
    {
      var mountlist = EldelinRegistry.Get("Storage", "location_automounts").String.Split('|');
      Log.WriteDebug("[broker/locations] load pre 1.3 automounts, strlist: {0}", mountlist.Join("|"));

      lock (_pre13locationids)
      {
        _pre13locationids.AddAll(
          mountlist.Select(x => { Guid outg; return (Guid.TryParse(x, out outg) ? outg : Guid.Empty); })
          .Where(x => x != Guid.Empty));
      }

      _ScanPre13Automounts();
    }

    /// <summary>
    /// Each mount's id is derived as StringToGuid("automount:" + partition id), the same formula
    /// ev_volumechanged uses with a volume id. A pending id is skipped when it is the default music
    /// folder, already present, or not currently mounted.
    /// </summary>
    private async void _ScanPre13Automounts()
    {
      // 1) grab the list of mounts.
      // 2) for each, create a location id from its partition id
      // 3) add any pending location id that matches a mount.
      // 4) if we have _pre13locationids remaining, watch for newly attached drives.

      var linuxmountlist = LinuxMounts.GetAllMounts();

      var mountidtopath = new Dictionary<Guid, String>();

      foreach (var linuxmount in linuxmountlist)
      {
        var pi = await linuxmount.GetPartitionInfo();
        if (pi != null)
        {
          var mountguid = Utils.StringToGuid("automount:" + pi.Id);

          mountidtopath[mountguid] = linuxmount.MountDir;
        }
      }
      lock (_pre13locationids)
      {
        foreach (var locationid in _pre13locationids)
        {
          string path;
          if (locationid == DefaultMusicFolderLocation.UniqueId)
          {
            continue;
          }
          if (_locations_by_id.ContainsKey(locationid))
          {
            continue;
          }
          if (!mountidtopath.TryGetValue(locationid, out path))
          {
            continue;
          }
          var storageconfig = new StorageLocationConfig(locationid,
            _state.FileBrowser.EntryFromAttachedPath(path));

          // _AddOrUpdateAttachedStorage Posts its work, so this callback and its Remove run later.
          // They do not run during the foreach over _pre13locationids, where removing an item
          // would break the enumeration.
          _AddOrUpdateAttachedStorage(storageconfig, (Result<Api.Location> res) => {
            if (res.IsSuccess)
            {
              lock (_pre13locationids)
              {
                _pre13locationids.Remove(locationid);
              }
              _WritePre13Automounts();
            }
          });
        }
        // Once ids remain unresolved, the method listens for drives added later. The flag prevents
        // a second subscription when the scan runs again.
        if (!_pre13automountiswatching && _pre13locationids.Count > 0)
        {
          _pre13automountiswatching = true;
          _state.FileBrowser.AttachedDrives.DriveAdded += ev_volumechanged;
        }
      }
    }

    /// <summary>
    /// Ids are written in "N" format, 32 hex digits with no dashes, joined by '|'. An empty set
    /// writes an empty string.
    /// </summary>
    private void _WritePre13Automounts()
    {
      lock (_pre13locationids)
      {
        var mountlist = _pre13locationids.Select(x => x.ToString("N"));
        Log.WriteDebug("[broker/locations] write pre 1.3 automounts, strlist: {0}", mountlist.Join("|"));
        EldelinRegistry.Get("Storage", "location_automounts").String = mountlist.Join("|");
      }
    }

    /// <summary>
    /// Computes the candidate id the same way _ScanPre13Automounts does, but from the drive's
    /// volume id, and uses the drive root as the entry. On success the id is removed from the
    /// pending set and the set is persisted again.
    /// </summary>
    private void ev_volumechanged(Drive drive)
    {
      var candid = Utils.StringToGuid("automount:" + drive.Volume.VolumeId);

      if (_pre13locationids.Contains(candid))
      {
        var storageconfig = new StorageLocationConfig(candid, (Entry)drive.Root);

        _AddOrUpdateAttachedStorage(storageconfig, (Result<Api.Location> res) => {
          if (res.IsSuccess)
          {
            lock (_pre13locationids)
            {
              _pre13locationids.Remove(candid);
            }
            _WritePre13Automounts();
          }}
        );
      }
    }

    /// <summary>
    /// Only active when the "collectiondump" command-line value is present. It takes a
    /// comma-separated list of files, and empty items are dropped. Each dump's backends are
    /// registered with the StorageManager and are not added to _locations.
    /// </summary>
    private void _LoadCollectionDump()
    {
      if (CommandLine.Get("collectiondump") != null)
      {
        var files = CommandLine.Get("collectiondump").Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

        foreach (var file in files)
        {
          Debug.WriteDebug("DUMPFILE: " + file);

          var ext = Path.GetExtension(file);

          Collection dumpcollection = null;

          // A .pelravia file is decoded directly as a single Collection message.
          if (ext == ".pelravia")
          {
            using (var dumpfile = new FileStream(file, FileMode.Open))
            {
              var decoder = new PELRAVIAMessageDecoder(new BinaryReader(dumpfile));

              dumpcollection = (Collection)decoder.DecodeMessage();
            }
          }
          else if (ext == ".tgz")
          {
            using (var dumpfile = new FileStream(file, FileMode.Open))
            using (var decompressed = new GZipInputStream(dumpfile))
            using (var archive = new TarInputStream(decompressed))
            {
              TarEntry entry;
              while ((entry = archive.GetNextEntry()) != null)
              {
                // Every entry named collection.pelravia is decoded, and the last one in the archive
                // wins.
                if (Path.GetFileName(entry.Name) == "collection.pelravia")
                {
                  // The buffer is sized from the tar header's entry size and filled from the
                  // archive's current position.
                  var size = (int)entry.Size;
                  var buffer = new byte[size];
                  archive.Read(buffer, 0, size);

                  using (var decompressedcollection = new MemoryStream(buffer))
                  {
                    var decoder = new PELRAVIAMessageDecoder(new BinaryReader(decompressedcollection));

                    dumpcollection = (Collection) decoder.DecodeMessage();
                  }
                }
              }
            }
          }
          else
          {
            // Any extension other than .pelravia or .tgz is logged and skipped.
            Debug.WriteWarning("Invalid collection dump file: " + file);
            continue;
          }

          // Only version 4 dumps are used. Any other version is logged and that file is skipped.
          if (dumpcollection.Version != 4)
          {
            Debug.WriteError("collection dump version " + dumpcollection.Version + " is unrecognized");
            continue;
          }

          // The counter only advances when a backend has no DisplayName, because the right side of
          // ?? is evaluated only then. For display names [null, "X", null] the names come out as
          // "Backend #1", "X", "Backend #2".
          var backendnumber = 1;
          foreach (var backend in dumpcollection.StorageBackends)
          {
            var config = new DumpStorageConfig {
              UniqueId = backend.StorageBackendId,
              DisplayName = "Collection Dump: " + (backend.DisplayName ?? "Backend #" + backendnumber++),
              Type = backend.Type,
              CollectionDump = dumpcollection,
            };

            var backendstore = new DumpStorage(config);

            Modules.Core.StorageManager.ManageStorageBackend(backendstore);
          }
        }
      }
    }

    /// <summary>
    /// Looks at each "Storage" registry property and rewrites recognised legacy key shapes as a
    /// packed config under loc_&lt;id in "n" format&gt;, then deletes the old keys. When a path
    /// cannot be resolved to an attached entry yet, a MigrationStorageLocation is added instead; it
    /// carries the keys to delete later. An exception on one key is logged and does not stop the
    /// others.
    /// </summary>
    private void _MigrateOldStyleSettings()
    {
      foreach (var propertyname in EldelinRegistry.GetProperties("Storage"))
      {
        try
        {
          var ppath = EldelinRegistry.Get("Storage", propertyname);
          // The companion "_disabled" key means disabled when it exists. Its value is not read.
          var pdisabled = EldelinRegistry.Get("Storage", propertyname + "_disabled");

          Debug.WriteDebug("[broker/locations/migration] start, propname: {0}", propertyname);

          if (propertyname.StartsWith("disklocation_dir_", StringComparison.Ordinal))
          {
            // 17 is the length of "disklocation_dir_", so the rest of the name is the encoded id.
            // The matching "disklocation_name_" key is also queued for deletion.
            var locationid = UID.DecodeGUID(propertyname.Substring(17));
            var path2 = ppath.String;

            Debug.WriteInfo("[broker/locations] migrating old-style watchfolder config with path '" + path2 + "'");

            // Use nicer path if we can, similar to _MigratePath in DirectoryStorageLocation
            path2 = _MigrateNasPath(path2);

            var config = new StorageLocationConfig(locationid, _state.FileBrowser.EntryFromAttachedPath(path2));
            config.Disabled = pdisabled.Exists;

            var regkeystoremove = new [] { ppath.Key, pdisabled.Key, "disklocation_name_" + propertyname.Substring(17) };

            // A null Location means the path has no attached entry yet, so the migration is
            // deferred to a MigrationStorageLocation.
            if (config.Location == null)
            {
              _AddStorageLocation(new MigrationStorageLocation(_state, this, locationid, path2, pdisabled.Exists, regkeystoremove));
            }
            else
            {
              EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n")).String = config.Pack();
              foreach (var reg in regkeystoremove.Select(x => EldelinRegistry.Get("Storage", x)))
                 reg.Delete();
            }
          }
          else if (propertyname == "ituneslocation_id" || propertyname == "location_itunes_enabled")
          {
            Debug.WriteInfo("[broker/locations] migrating old style default itunes location");

            // Create an iTunes entry if we support iTunes
            if (DefaultITunesStorageLocation.IsSupported)
            {
              var fullpath = ITunesStorage.GetStandardITunesLibraryPath(); // not on linux.
              EldelinRegistry.Get("Storage", "location_itunes_" + DefaultITunesStorageLocation.ITunesStorageUniqueId.ToString("n")).String = LocationUtils.PackLegacyITunesConfig(fullpath);
            }

            // delete the old reg keys now. Enabled gets automatically controlled by the presence or not of the "_disabled" key,
            // and the path needs to be lazily re-computed/generated if missing.
            ppath.Delete();
          }
          else if (propertyname == "dmflocation_id")
          {
            Debug.WriteInfo("[broker/locations] migrating old style dmf dmflocation_id config");
            ppath.Delete();
            var config = new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, null);
            DefaultMusicFolderLocation.AddDefaultIgnoreStuff(config);
            DefaultMusicFolderLocation.GetRegistry().String = config.Pack();
          }
          else if (propertyname == "location_defaultmusicfolder_enabled")
          {
            Debug.WriteInfo("[broker/locations] migrating old style dmf enabled config");

            var config = new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, null);
            DefaultMusicFolderLocation.AddDefaultIgnoreStuff(config);
            config.Disabled = !ppath.Bool;

            ppath.Delete();
            DefaultMusicFolderLocation.GetRegistry().String = config.Pack();
          }
          else if (propertyname == "location_appfolder_enabled")
          {
            // old code added locations with user-friendly paths and icons- now it depends on watch location instead.
            // delete old location
            Debug.WriteInfo("[broker/locations] migrating old style appfolder enabled config");
            string appfolderpath;
            try
            {
              appfolderpath = null;
            }
            catch (Exception x)
            {
              Log.WriteException("[broker/locations] Error determining app folder path", x);
              continue;
            }
            if (appfolderpath == null)
            {
              Log.WriteWarning("[broker/locations] Couldn't determine app folder path");
              continue;
            }

            var config = new StorageLocationConfig(Guid.NewGuid(), _state.FileBrowser.EntryFromAttachedPath(appfolderpath));

            var regkeystoremove = new [] { ppath.Key };

            if (config.Location == null)
            {
              _AddStorageLocation(new MigrationStorageLocation(_state, this, config.LocationId, appfolderpath, false, regkeystoremove));
            }
            else
            {
              EldelinRegistry.Get("Storage", "loc_" + config.LocationId.ToString("n")).String = config.Pack();
              foreach (var reg in regkeystoremove.Select(x => EldelinRegistry.Get("Storage", x)))
                 reg.Delete();
            }
          }
          else if (propertyname.StartsWith("location_directory_", StringComparison.Ordinal))
          {
            // The "_disabled" key is handled together with its main key, so it is skipped on its
            // own here.
            if (propertyname.EndsWith("_disabled", StringComparison.Ordinal))
              continue;
            // The id comes from the part of the key after the prefix. A name that is not a valid
            // GUID throws, and the outer catch logs it.
            var locationid = new Guid(propertyname.Substring("location_directory_".Length));
            string path;
            if (!LocationUtils.UnpackLegacyDirectoryConfig(_state, EldelinRegistry.Get("Storage", propertyname).String, out path))
            {
              Debug.WriteWarning("[broker/locations] failed to migrate old-style watch directory config {0}", locationid);
              continue;
            }

            var regkeystoremove = new [] { ppath.Key, pdisabled.Key };

            Debug.WriteInfo("[broker/locations] migrating old-style watch directory config {0}", locationid);

            // Use nicer path if we can, similar to _MigratePath in DirectoryStorageLocation
            path = _MigrateNasPath(path);

            var config = new StorageLocationConfig(locationid, _state.FileBrowser.EntryFromAttachedPath(path));
            config.Disabled = pdisabled.Exists;

            if (config.Location == null)
            {
              _AddStorageLocation(new MigrationStorageLocation(_state, this, locationid, path, pdisabled.Exists, regkeystoremove));
            }
            else
            {
              EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n")).String = config.Pack();
              foreach (var reg in regkeystoremove.Select(x => EldelinRegistry.Get("Storage", x)))
                 reg.Delete();
            }
          }
          else if (propertyname.StartsWith("location_organized_directory_", StringComparison.Ordinal))
          {
            // Same steps as the watch-directory branch, but for keys with the organized-directory
            // prefix.
            if (propertyname.EndsWith("_disabled", StringComparison.Ordinal))
              continue;
            var locationid = new Guid(propertyname.Substring("location_organized_directory_".Length));
            string path;
            if (!LocationUtils.UnpackLegacyDirectoryConfig(_state, EldelinRegistry.Get("Storage", propertyname).String, out path))
            {
              Debug.WriteWarning("[broker/locations] failed to migrate old-style organized directory config {0}", locationid);
              continue;
            }

            var regkeystoremove = new [] { ppath.Key, pdisabled.Key };

            Debug.WriteInfo("[broker/locations] migrating old-style organized directory config {0}", locationid);

            // Use nicer path if we can, similar to _MigratePath in DirectoryStorageLocation
            path = _MigrateNasPath(path);

            var config = new StorageLocationConfig(locationid, _state.FileBrowser.EntryFromAttachedPath(path));
            config.Disabled = pdisabled.Exists;

            if (config.Location == null)
            {
              _AddStorageLocation(new MigrationStorageLocation(_state, this, locationid, path, pdisabled.Exists, regkeystoremove));
            }
            else
            {
              EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n")).String = config.Pack();
              foreach (var reg in regkeystoremove.Select(x => EldelinRegistry.Get("Storage", x)))
                 reg.Delete();
            }
          }
          else if (propertyname.StartsWith("location_cifs_", StringComparison.Ordinal))
          {
            // CIFS configs are unpacked straight into a StorageLocationConfig, so no placeholder
            // location is needed. Old keys are deleted only when unpacking succeeds.
            if (propertyname.EndsWith("_disabled", StringComparison.Ordinal))
              continue;
            var locationid = new Guid(propertyname.Substring("location_cifs_".Length));

            Debug.WriteInfo("[broker/locations] migrating old-style watch cifs config {0}", locationid);

            StorageLocationConfig config;

            if (!LocationUtils.UnpackLegacyCIFSConfig(_state, locationid, EldelinRegistry.Get("Storage", propertyname).String, pdisabled.Exists, out config))
              continue;

            EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n")).String = config.Pack();
            ppath.Delete();
            pdisabled.Delete();
          }
          else if (propertyname.StartsWith("location_organized_cifs_", StringComparison.Ordinal))
          {
            // Same steps as the CIFS branch above, but for keys with the organized-CIFS prefix.
            if (propertyname.EndsWith("_disabled", StringComparison.Ordinal))
              continue;
            var locationid = new Guid(propertyname.Substring("location_organized_cifs_".Length));

            Debug.WriteInfo("[broker/locations] migrating old-style organized cifs config {0}", locationid);

            StorageLocationConfig config;

            if (!LocationUtils.UnpackLegacyCIFSConfig(_state, locationid, EldelinRegistry.Get("Storage", propertyname).String, pdisabled.Exists, out config))
              continue;

            EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n")).String = config.Pack();
            ppath.Delete();
            pdisabled.Delete();
          }
          // migration for internal paths on NAS systems
          // DMF uses a full AttachedPath as its "path", and we havent recognized some usages of paths vs attachedpaths
          // same for directory/cifs, and technically itunes
          else if (NasUtils.IsNas && propertyname.StartsWith("loc_", StringComparison.Ordinal))
          {
            var json = (JDictionary)JSON.JsonDecode(EldelinRegistry.Get("Storage", propertyname).MultiLineString);
            var jloc = ((JDictionary)json).GetOptObject("location") as JDictionary;
            if (jloc == null)
              continue;
            var jdrive = jloc.GetObject("drive").ToJDictionary();
            if (jdrive.GetOptString("type") != "Attached")
              continue;
            var volumeid = jdrive.GetObject("volume").ToJDictionary().GetString("id");
            // An attached volume whose id equals the device serial gets the fixed root id for that
            // NAS in the location's "id". The version is then set to 2.
            if (NasUtils.IsQnap && volumeid == QnapInfo.Serial)
              jloc["id"] = "QNAPROOT";
            else if (NasUtils.IsSynology && volumeid == SynologyInfo.Serial)
              jloc["id"] = "SYNOLOGYROOT";
            json["version"] = 2; // migrated to version two :-/
            json["location"] = jloc;
            EldelinRegistry.Get("Storage", propertyname).String = json.ToString();
          }
          // Its not manageable for us to fix the attached paths for a /media/SERIAL for anything other than QNAP and synology, so
          // this requires us to lazily re-create configs for all other platforms.
          else if (propertyname.StartsWith("loc_", StringComparison.Ordinal))
          {
            var json = (JDictionary)JSON.JsonDecode(EldelinRegistry.Get("Storage", propertyname).MultiLineString);
            var jloc = ((JDictionary)json).GetOptObject("location") as JDictionary;
            var jversion = ((JDictionary)json).GetOptInt("version");
            Log.WriteDebug("[broker/locations] Migrating UUID based storage location, id: {0}, version: {1}", propertyname, jversion);
            // Only configs with no version or version 1 or lower are touched. A non-Attached drive
            // just gets its version raised to 2. An Attached drive is handed to a
            // VolumeIdMigrationStorageLocation keyed by the GUID after "loc_".
            if ((jversion == null || jversion <= 1))
            {
              var jdrive = (((JDictionary)jloc).GetOptObject("drive")).ToJDictionary();
              if (jdrive == null)
                continue;
              if (jdrive.GetString("type") != "Attached")
              {
                json["version"] = 2; // migrated to version two :-/
                EldelinRegistry.Get("Storage", propertyname).String = json.ToString();
                continue;
              }
              var newpropertyname = propertyname.Substring(("loc_".Length));
              var locationid = new Guid(newpropertyname);

              _AddStorageLocation(new VolumeIdMigrationStorageLocation(_state, this, locationid, json, jloc));
            }
          }
        }
        catch (Exception x)
        {
          Log.WriteException(String.Format("[broker/locations] error processing regkey {0}", propertyname), x);
        }
      }
    }

    /// <summary>
    /// Paths that are already under MountDir, or that do not start with Prefix, are returned
    /// unchanged. Otherwise the part from the first '/' after index 0 is moved under MountDir. With
    /// a MountDir of "/m/" and a path of "/share/Music/a", split is 6, and the result is
    /// "/m/Music/a".
    /// </summary>
    string _MigrateNasPath(string path)
    {
      if (!FileBrowser.NasUtils.IsNas)
        return path;
      if (!path.StartsWith(FileBrowser.NasUtils.MountDir, StringComparison.Ordinal) &&
          path.StartsWith(FileBrowser.NasUtils.Prefix, StringComparison.Ordinal))
      {
        var split = path.IndexOf('/', 1);
        var newpath = FileBrowser.NasUtils.MountDir.TrimEnd('/', '\\') + "/" + path.Substring(split).TrimStart('/', '\\');
        Log.WriteDebug("[broker/locations] migrate nas path, old path: {0}, new path: {1}, mountdir: {2}, without prefix: {3}",
          path, newpath, FileBrowser.NasUtils.MountDir, path.Substring(split));
        return newpath;
      }
      return path;
    }

    /// <summary>
    /// Runs on the owning thread. Locations with no entry in counts keep their previous count, and
    /// ids in counts that match no location are ignored.
    /// </summary>
    public void UpdateMusicFileCounts(IDictionary<Guid, int> counts)
    {
      Post(clientcx => {
        foreach (var location in _locations)
        {
          int count;
          if (counts.TryGetValue(location.LocationId, out count))
            location.SetMusicFileCount(count);
        }
      });
    }

    /// <summary>
    /// Points this object at fresh copies of the list and the index before cloning. Snapshots
    /// handed out earlier keep the old collections, and later mutations only change the new ones.
    /// Other fields, including the shared lists, stay shared by reference.
    /// </summary>
    protected override LocationManager Copy()
    {
      _locations = new List<Location>(_locations);
      _locations_by_id = new Dictionary<Guid, Location>(_locations_by_id);

      return (LocationManager) MemberwiseClone();
    }

    // for Masters
    internal bool IsOnline(Guid locationid)
    {
      return Locations.Any(l => l.LocationId == locationid && l.IsOnline);
    }

    /// <summary>
    /// The id argument is ignored. _UpdateImportLocation reads the current id from storage.
    /// </summary>
    private void ev_updateimportbackends(Guid? importlocationid)
    {
      _UpdateImportLocation();
      _UpdateClientLists();
    }

    /// <summary>
    /// Chooses the first online location whose id equals the storage import backend id. When the
    /// backend is offline or unknown, the import location becomes null. Changed fires only when the
    /// chosen object actually changes.
    /// </summary>
    private void _UpdateImportLocation()
    {
      Location importlocation = null;
      var importbackendid = _state.Storage.ImportBackendId;

      if (importbackendid != null)
      {
        // Don't check for dupes because the implementation doesnt
        foreach (var location in _locations)
        {
          if (location.IsOnline && location.LocationId == importbackendid.Value)
          {
            importlocation = location;
            break;
          }
        }
      }

      if (!ReferenceEquals(_importlocation, importlocation))
      {
        // Precedes the field write, the same pattern _AddStorageLocation,
        // _AddOrUpdateBasicLocation and _Remove follow before changing state.
        WriteBarrier();
        _importlocation = importlocation;
        if (importlocation != null)
          Log.WriteInfo("[broker/locations] updated import location to {0} ({1})",
                       importlocation.Name, importlocation.LocationId);
        else
          Log.WriteInfo("[broker/locations] updated import location to <null>");

        OnChanged();
      }
    }

    /// <summary>
    /// Raises Changed with this manager cast to Api.Locations.
    /// </summary>
    internal void OnChanged()
    {
      var args = new object[]{this};
      FireEvent(ChangedEvent, h => h((Api.Locations)args[0]));
    }

    /// <summary>
    /// The event objects are static fields, and handlers are attached and detached through the base
    /// class's AddHandler and RemoveHandler.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<Api.Locations>> ChangedEvent = new Eldelin.Concurrency.Event<Action<Broker.Api.Locations>>();
    public event Action<Api.Locations> Changed
    {
      add
      {
        AddHandler(ChangedEvent, value);
      }
      remove
      {
        RemoveHandler(ChangedEvent, value);
      }
    }

    static Eldelin.Concurrency.Event<Action<Api.Locations, Api.Location>> LocationAddedEvent = new Eldelin.Concurrency.Event<Action<Broker.Api.Locations, Api.Location>>();
    public event Action<Api.Locations, Api.Location> LocationAdded
    {
      add
      {
        AddHandler(LocationAddedEvent, value);
      }
      remove
      {
        RemoveHandler(LocationAddedEvent, value);
      }
    }

    static Eldelin.Concurrency.Event<Action<Api.Locations, Api.Location>> LocationRemovedEvent = new Eldelin.Concurrency.Event<Action<Broker.Api.Locations, Api.Location>>();
    public event Action<Api.Locations, Api.Location> LocationRemoved
    {
      add
      {
        AddHandler(LocationRemovedEvent, value);
      }
      remove
      {
        RemoveHandler(LocationRemovedEvent, value);
      }
    }

    /// <summary>
    /// An import location has to be online, so an availability change recomputes it, rebuilds the
    /// lists, and reports the new state to the broker.
    /// </summary>
    private void ev_location_availability_changed(Api.Location loc)
    {
      _UpdateImportLocation();
      _UpdateClientLists();

      _NotifyBrokerMediaAvailableChange((Location)loc, loc.IsOnline);
    }

    /// <summary>
    /// Posted because the watcher raises the event outside the owning thread. Without a stored
    /// config the default music folder is added enabled here, while the constructor path adds it
    /// disabled.
    /// </summary>
    private void ev_dmf_watch_availability_changed()
    {
      Post(clientcx => {
        if (Locations.Any(x => x.LocationId == DefaultMusicFolderLocation.UniqueId))
        {
          if (!_dmfwatcher.IsAvailable)
          {
            Log.WriteDebug("[broker/locations] DMF exists but watch location does not, remove DMF");
            _Remove(DefaultMusicFolderLocation.UniqueId);
          }
        }
        else
        {
          if (_dmfwatcher.IsAvailable)
          {
            Log.WriteDebug("[broker/locations] DMF does not exist, but watch location does, add DMF");
            var config = StorageLocationConfig.Unpack(_state,
              DefaultMusicFolderLocation.GetRegistry().MultiLineString);

            if (config == null)
            {
              config = new StorageLocationConfig(DefaultMusicFolderLocation.UniqueId, null);
              config.Disabled = false;
            }
            _AddStorageLocation(new DefaultMusicFolderLocation(config));
          }
        }
      });
    }

    private void _NotifyBrokerMediaAvailableChange(Location location, bool isonline)
    {
      Log.WriteInfo("[broker/locations] media availability: {0} is {1}", location, isonline ? "online" : "offline");
      // The device's own unique id goes with the location id, so the broker knows which device's
      // media changed.
      _state.NotifyMediaAvailabileChanged(_state.Config.UniqueId, location.LocationId, isonline);
    }

    /// <summary>
    /// Adding an id that is already present throws InvalidOperationException. After the add, the
    /// location is subscribed for availability, LocationAdded fires, the import location and client
    /// lists are refreshed, and the broker is told about the location only if it starts online.
    /// </summary>
    private Location _AddStorageLocation(Location loc)
    {
      if (Locations.FirstOrDefault(it => it.LocationId == loc.LocationId) != null)
        throw new InvalidOperationException ("duplicate location with id "+loc.LocationId);

      WriteBarrier();

      Debug.WriteInfo("[broker/locations] adding storage location: {0}", loc);
      _locations.Add(loc);
      _locations_by_id[loc.LocationId] = loc;

      loc.AvailabilityChanged += ev_location_availability_changed;
      FireEvent(LocationAddedEvent, h => h(this, loc));

      _UpdateImportLocation();
      _UpdateClientLists();

      if(loc.IsOnline)
        _NotifyBrokerMediaAvailableChange(loc, loc.IsOnline);

      return loc;
    }

    /// <summary>
    /// The lookup needs both the same id and a BasicLocation. If another type already holds the id,
    /// the add path throws as a duplicate. The broker is notified only when Update returns true.
    /// </summary>
    private void _AddOrUpdateBasicLocation(BasicLocationData m)
    {
      var exists = Locations.FirstOrDefault(it => it.LocationId == m.LocationId && it is BasicLocation);
      if (exists == null)
      {
        Debug.WriteInfo("[broker/locations] add storage location {0}", exists);
        _AddStorageLocation(new BasicLocation(m));
        return;
      }

      Debug.WriteInfo("[broker/locations] updating location {0}", exists);
      WriteBarrier();

      if (((BasicLocation)exists).Update(m))
        _NotifyBrokerMediaAvailableChange(exists, exists.IsOnline);

      _UpdateImportLocation();
      _UpdateClientLists();
    }

    /// <summary>
    /// The location is shut down and unsubscribed before it is dropped from both collections. An
    /// offline notice is sent only if it was online, and LocationRemoved fires after the
    /// collections are updated. An unknown id only logs a warning.
    /// </summary>
    private void _Remove(Guid locationid)
    {
      var loc = Locations.FirstOrDefault(it => it.LocationId == locationid);
      if (loc == null)
      {
        Log.WriteWarning("[broker/locations] trying to remove unknown location id: {0}", locationid);
        return;
      }

      Debug.WriteInfo("[broker/locations] removing location {0}", loc);

      loc.Shutdown();
      loc.AvailabilityChanged -= ev_location_availability_changed;

      WriteBarrier();
      _locations.RemoveAll (x => x.LocationId == locationid);
      _locations_by_id.Remove (locationid);

      if (loc.IsOnline)
        _NotifyBrokerMediaAvailableChange(loc, false);

      FireEvent(LocationRemovedEvent, h => h(this, loc));

      _UpdateImportLocation();
      _UpdateClientLists();
    }

    // Core interface

    Api.Location Api.Locations.ImportLocation
    {
      get
      {
        // Read returns the import location of the current snapshot.
        return Read(self => self._importlocation);
      }
    }

    void Api.Locations.SetImportLocation (Api.Location location)
    {
      // Stores the chosen id in settings, or null to clear it. The import location only takes
      // effect if that location is online when _UpdateImportLocation runs.
      Post(clientcx => {
        Debug.WriteInfo("[broker/locations] setting import location to {0}",
          location);

        _state.Settings.SetImportLocationId(location == null ? (Guid?) null : location.LocationId);

        _UpdateImportLocation();
        _UpdateClientLists();
      });
    }

    /// <summary>
    /// Both lists are rebuilt whole from _locations. The import list holds only locations whose
    /// ImportInfo is non-null.
    /// </summary>
    private void _UpdateClientLists()
    {
      _sharedlocations.Replace(_locations.Select(x => (Api.Location)x));
      _importlocations.Replace(_locations.Where(x => x.ImportInfo != null).Select(x => (Api.Location)x));
    }

    /// <summary>
    /// Remove a storage entry.
    /// </summary>
    /// <param name="locationid"></param>
    internal void Remove(Guid locationid)
    {
      // Posts the removal, so the call returns before the location is gone.
      Post(() => {
        _Remove(locationid);
      });
    }

    internal void AddOrUpdateBasicLocation(BasicLocationData m)
    {
      Post(() => {
        _AddOrUpdateBasicLocation(m);
      });
    }

    /// <summary>
    /// Compares locations by the one-line JSON of their config entries and returns the first match,
    /// or null when nothing matches or no location has an entry.
    /// </summary>
    Api.Location _GetStorage(Api.FileSystemEntry location)
    {
      var loc = (Entry)location;

      // N.B. assumes this was freshly read off the UI constructed from one of our remote entry points
      var locjson = loc.ToJSON().ToOneLine();

      return Locations.FirstOrDefault(x => x.Config != null && x.Config.Location != null && ((Entry)x.Config.Location).ToJSON().ToOneLine() == locjson);
    }

    /// <summary>
    /// Looks up the location on the owning thread and answers NotFound when no stored entry
    /// matches.
    /// </summary>
    void Api.Locations.GetStorage(Api.FileSystemEntry location, ResultCallback<Api.Location> cb_result)
    {
      Post(clientcx => {
        var existing = _GetStorage(location);
        if (existing != null)
        {
          clientcx.Post(() => cb_result(existing));
        }
        else
        {
          clientcx.Post(() => cb_result(Status.NotFound));
        }
      });
    }

    /// <summary>
    /// Replaces any location that has the same id. The new config is written only after the add
    /// succeeds. An InvalidPathException is answered as "InvalidPath", and any other exception is
    /// logged and answered as UnexpectedError.
    /// </summary>
    internal void _AddOrUpdateAttachedStorage(StorageLocationConfig config, ResultCallback<Api.Location> cb_result)
    {
      Post(clientcx => {
        try
        {
          if (Locations.FirstOrDefault(x => x.LocationId == config.LocationId) != null)
            _Remove(config.LocationId);
          var loc = Create(config);
          _AddStorageLocation(loc);
          loc.WriteConfig();
          clientcx.Post(() => cb_result(Status.Success));
        }
        catch (InvalidPathException)
        {
          clientcx.Post(() => cb_result(new Result<Api.Location>("InvalidPath")));
        }
        catch (Exception x)
        {
          Log.WriteException ("[broker/locations] while adding directory storage", x);
          clientcx.Post(() => cb_result(Status.UnexpectedError.ToResult<Api.Location>()));
        }

      });
    }

    /// <summary>
    /// Clones the current config and removes the location first, then applies the spec fields that
    /// are non-null and builds a new location from the result. If building it fails, the old
    /// location stays removed and the error is reported.
    /// </summary>
    public void EditStorage(Api.StorageEdit spec, ResultCallback cb_result)
    {
      Post(clientcx => {
        try
        {
          var location = Locations.FirstOrDefault(x => x.LocationId == spec.LocationId);

          if (location == null)
          {
            cb_result(Status.NotFound);
            return;
          }

          var config = ((StorageLocationConfig)location.Config).Clone();

          var oldinterval = config.RescanDelay;
          var oldschedule = config.RespectBgWorkSchedule;

          // Remove the location first, since changing things like ignore patterns requires a full rescan.
          _Remove(location.LocationId);

          if (spec.Location != null)
            config.Location = (Entry)spec.Location;

          Location newloc;
          if (spec.IgnoreItunes != null)
            config.IgnoreItunes = (bool) spec.IgnoreItunes;
          if (spec.IgnorePlaylists != null)
            config.IgnorePlaylists = (bool) spec.IgnorePlaylists;
          if (spec.IgnorePatterns != null)
            config.IgnorePatterns = spec.IgnorePatterns;
          if (spec.RescanDelay != null)
            config.RescanDelay = (int) spec.RescanDelay;
          if (spec.RespectBgWorkSchedule != null)
            config.RespectBgWorkSchedule = (bool) spec.RespectBgWorkSchedule;

          // Analytics are reported only when the rescan delay or the schedule flag changed. Each
          // delay is multiplied by 60, so 3 becomes 180 and 0 stays 0. A reporting failure is
          // logged and does not stop the edit.
          if (oldinterval != config.RescanDelay || oldschedule != config.RespectBgWorkSchedule)
          {
            try
            {
              int oldintervalminutes = oldinterval == 0 ? 0 : oldinterval * 60;
              int newintervalminutes = config.RescanDelay == 0 ? 0 : config.RescanDelay * 60;
              EventManager.Instance.Report(new Zalsabex.Analytics.Event()
              {
                Type = "core.network_storage.rescan_settings.changed",
                Properties =
                {
                  { "storage_id", spec.LocationId.ToString() },
                  { "old_interval_minutes", oldintervalminutes },
                  { "new_interval_minutes", newintervalminutes },
                  { "old_only_during_scheduled", oldschedule },
                  { "new_only_during_scheduled", config.RespectBgWorkSchedule }
                }
              });
            }
            catch (Exception e)
            {
              Log.WriteWarning($"[broker/locations] failed to report rescan settings analytics: {e}");
            }
          }

          newloc = Create(config);
          _AddStorageLocation(newloc);

          newloc.WriteConfig();

          clientcx.Post(() => cb_result(Status.Success));
        }
        catch (InvalidPathException)
        {
          clientcx.Post(() => cb_result(new Result<Api.Location>("InvalidPath")));
        }
        catch (Exception x)
        {
          Log.WriteException ("[broker/locations] while adding directory storage", x);
          clientcx.Post(() => cb_result(Status.UnexpectedError.ToResult<Api.Location>()));
        }
      });
    }

    /// <summary>
    /// The request is cloned before use. A location with the same entry is replaced, and each call
    /// creates a new GUID, so re-adding the same path gives a new id.
    /// </summary>
    public void AddOrUpdateStorage(Api.StorageCreate config, ResultCallback<Api.Location> cb_result)
    {
      Post(clientcx => {
        try
        {
          config = config.Clone();
          var existing = _GetStorage(config.Location);
          if (existing != null)
            _Remove(existing.LocationId);
          var loc = Create(new StorageLocationConfig(Guid.NewGuid(), config));
          _AddStorageLocation(loc);

          loc.WriteConfig();

          clientcx.Post(() => cb_result(Status.Success));
        }
        catch (InvalidPathException)
        {
          clientcx.Post(() => cb_result(new Result<Api.Location>("InvalidPath")));
        }
        catch (Exception x)
        {
          Log.WriteException ("[broker/locations] while adding directory storage", x);
          clientcx.Post(() => cb_result(Status.UnexpectedError.ToResult<Api.Location>()));
        }
      });
    }

    /// <summary>
    /// Objects that are not this broker's Location type get NotFound. Locations that do not support
    /// removal get NotSupported.
    /// </summary>
    public void RemoveStorage(Api.Location apilocation, ResultCallback cb_result)
    {
      Post(clientcx => {
        Location location = apilocation as Location;

        if (location == null)
        {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }

        if (!location.SupportsRemove)
        {
          clientcx.Post(() => cb_result(Status.NotSupported));
          return;
        }

        _Remove(location.LocationId);

        clientcx.Post(() => cb_result(Status.Success));
      });
    }

    /// <summary>
    /// Casts before posting. After Disable, the import location, the lists and the broker
    /// notification are updated whether or not the state changed.
    /// </summary>
    void Api.Locations.DisableStorage(Api.Location apilocation, ResultCallback cb_result)
    {
      var location = apilocation as Location;

      Post(clientcx => {
        if (location == null)
        {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }

        if (!location.SupportsEnableDisable)
        {
          clientcx.Post(() => cb_result(Status.NotSupported));
          return;
        }

        location.Disable();

        _UpdateImportLocation();
        _UpdateClientLists();
        _NotifyBrokerMediaAvailableChange(location, location.IsOnline);

        clientcx.Post(() => cb_result(Status.Success));
      });
    }

    /// <summary>
    /// Mirror of DisableStorage: Enable, then the same refresh and notification.
    /// </summary>
    void Api.Locations.EnableStorage(Api.Location apilocation, ResultCallback cb_result)
    {
      var location = apilocation as Location;

      Post(clientcx => {
        if (location == null)
        {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }

        if (!location.SupportsEnableDisable)
        {
          clientcx.Post(() => cb_result(Status.NotSupported));
          return;
        }

        location.Enable();

        _UpdateImportLocation();
        _UpdateClientLists();
        _NotifyBrokerMediaAvailableChange(location, location.IsOnline);

        clientcx.Post(() => cb_result(Status.Success));
      });
    }

    /// <summary>
    /// Only checks type and support and then starts the scan. The location set and the lists are
    /// not changed.
    /// </summary>
    void Api.Locations.ForceScan(Api.Location apilocation, ResultCallback cb_result)
    {
      var location = apilocation as Location;
      Post(clientcx => {
        if (location == null)
        {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }

        if (!location.SupportsForceScan)
        {
          clientcx.Post(() => cb_result(Status.NotSupported));
          return;
        }

        location.ForceScan();

        clientcx.Post(() => cb_result(Status.Success));
      });
    }
  }
}
