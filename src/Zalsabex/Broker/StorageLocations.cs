/*
 * Defines three storage-location variants. MutableStorageLocation keeps an ImportLocationInfo of
 * total and free megabytes in step with its backend: it is created when the location goes online,
 * updated in place on free-space events and dropped when offline. The two migration locations
 * never create a backend themselves. At construction and on each attached-drive addition they
 * build a StorageLocationConfig from stored data and pass it to the LocationManager through
 * _AddOrUpdateAttachedStorage. MigrationStorageLocation deletes its listed registry keys once that
 * call succeeds, and VolumeIdMigrationStorageLocation first copies stored options into the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex.Concurrency;
using Zalsabex.Broker.FileBrowser;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Backends are cast to IMutableStorageBackend, so a subclass's CreateBackend must return that
    /// interface or the casts throw InvalidCastException.
    /// </summary>
    public abstract class MutableStorageLocation<T> : StorageLocation<T> where T : MutableStorageLocation<T>
    {
        MutableStorageLocation<T>.ImportLocationInfo _importinfo;

        protected MutableStorageLocation(Guid locationid, LocationType type, string name)
            : base(locationid, type, name)
        {
        }

        protected override void OnAvailabilityChanged()
        {
            // Refreshing before the base raises AvailabilityChanged means handlers already see the
            // current ImportInfo.
            _Update();
            base.OnAvailabilityChanged();
        }

        protected override void OnAttachBackend(IStorageBackend backend)
        {
            // The base hook reaches the overridden OnAvailabilityChanged, which runs _Update and
            // creates the info. The _Update below then only refreshes its values.
            base.OnAttachBackend(backend);
            ((IMutableStorageBackend)backend).FreeSpaceChanged += ev_freespacechanged;
            _Update();
        }

        protected override void OnDetachBackend(IStorageBackend backend)
        {
            // During detach the backend field is already null, so IsOnline is false and _Update
            // removes the info.
            _Update();
            ((IMutableStorageBackend)backend).FreeSpaceChanged -= ev_freespacechanged;
            base.OnDetachBackend(backend);
        }

        /// <summary>
        /// The event's sizes are ignored: the queued _Update reads fresh values from the backend.
        /// </summary>
        private void ev_freespacechanged(IStorageBackend sender, Int32 total_mb, Int32 free_mb)
        {
            Post(() =>
            {
                _Update();
            });
        }

        /// <summary>
        /// Three cases apply. Online with no info creates it and fires the location's Changed.
        /// Online with existing info updates it in place, which fires only the info's own Changed.
        /// Offline with info clears it and fires the location's Changed.
        /// </summary>
        private void _Update()
        {
            if (IsOnline)
            {
                var backend = (IMutableStorageBackend)_backend;
                if (_importinfo == null)
                {
                    WriteBarrier();
                    _importinfo = new ImportLocationInfo(backend.TotalSpaceMegabytes, backend.FreeSpaceMegabytes);
                    OnChanged();
                }
                else
                {
                    _importinfo._Update(backend.TotalSpaceMegabytes, backend.FreeSpaceMegabytes);
                }
            }
            else
            {
                if (_importinfo != null)
                {
                    WriteBarrier();
                    _importinfo = null;
                    OnChanged();
                }
            }
        }

        public override Broker.Api.ImportLocationInfo ImportInfo { get { return Read(self => self._importinfo); } }

        /// <summary>
        /// Free-space snapshot exposed as ImportInfo, with its own static Changed event separate
        /// from the location's.
        /// </summary>
        public class ImportLocationInfo : SharedObject<ImportLocationInfo, MiscThread>, Broker.Api.ImportLocationInfo
        {
            private static Event<Action<Broker.Api.ImportLocationInfo>> ChangedEvent = new Event<Action<Broker.Api.ImportLocationInfo>>();

            private Int32 _totalmb;
            private Int32 _freemb;

            public ImportLocationInfo(Int32 total_mb, Int32 free_mb)
            {
                _totalmb = total_mb;
                _freemb = free_mb;
            }

            protected override ImportLocationInfo Copy()
            {
                return (ImportLocationInfo)MemberwiseClone();
            }

            public Int32 TotalSpaceMb { get { return Read(self => self._totalmb); } }
            public Int32 FreeSpaceMb { get { return Read(self => self._freemb); } }

            internal void _Update(Int32 total_mb, Int32 free_mb)
            {
                // Fires only on a real change, for example (1000, 250) to (1000, 240), but not
                // (1000, 250) again.
                if (_totalmb != total_mb || _freemb != free_mb)
                {
                    WriteBarrier();
                    _totalmb = total_mb;
                    _freemb = free_mb;
                    OnChanged();
                }
            }

            internal void OnChanged()
            {
                FireEvent(ChangedEvent, (h) => h(this));
            }
            public event Action<Broker.Api.ImportLocationInfo> Changed
            {
                add { AddHandler(ChangedEvent, value); }
                remove { RemoveHandler(ChangedEvent, value); }
            }
        }
    }

    /// <summary>
    /// Location for a path kept from older stored settings. It stays offline and tries to register
    /// a normal attached-storage config whenever a drive appears.
    /// </summary>
    public class MigrationStorageLocation : StorageLocation<MigrationStorageLocation>
    {
        State _state;
        LocationManager _mgr;
        String _path;
        bool _disabled;
        IList<String> _keystodelete;

        public MigrationStorageLocation(State state, LocationManager mgr, Guid locationid, String path, bool disabled, IList<String> keystodelete)
            : base(locationid, LocationType.MigrationStorage, "Migrating from pre-v1.3: " + path)
        {
            Base.Log.WriteInfo(string.Format("[broker/locations] created migration location, {0}", path));
            _state = state;
            _mgr = mgr;
            _path = path;
            _disabled = disabled;
            _keystodelete = keystodelete;
            _state.FileBrowser.AttachedDrives.DriveAdded += ev_volumechanged;
            // Init marks it enabled, so OfflineReason shows the CreateBackend reason rather than
            // the disabled message.
            Init(true);
            // Runs the handler once directly, so a drive that is already attached is handled
            // without waiting for DriveAdded.
            ev_volumechanged(null);
        }

        private void ev_volumechanged(FileBrowser.Drive drive)
        {
            // If the path cannot be resolved to an attached entry, config.Location is null and
            // nothing happens until another drive is added.
            var config = new StorageLocationConfig(LocationId, _state.FileBrowser.EntryFromAttachedPath(_path));
            config.Disabled = _disabled;
            config.ConfigVersion = StorageLocationConfig.LATEST_VERSION;
            if (config.Location != null)
            {
                _mgr._AddOrUpdateAttachedStorage(config, (res) =>
                {
                    if (res.IsSuccess)
                    {
                        // The old keys are deleted only after the manager reports success.
                        foreach (var key in _keystodelete.Select(x => EldelinRegistry.Get("Storage", x)))
                        {
                            key.Delete();
                        }
                    }
                });
            }
        } 

        public override bool SupportsRemove { get { return true; } }
        public override bool SupportsLocationEdit { get { return false; } }
        public override bool SupportsOptionsEdit { get { return false; } }
        public override bool SupportsEnableDisable { get { return false; } }
        public override bool SupportsForceScan { get { return false; } }
        public override bool SupportsRealTimeWatching { get { return false; } }
        public override bool SupportsImport { get { return false; } }

        public override StorageConfig Config { get { return null; } }
        
        public override void Shutdown()
        {
            _state.FileBrowser.AttachedDrives.DriveAdded -= ev_volumechanged;
            base.Shutdown();
        }

        /// <summary>
        /// Deletes the same keys without waiting for a migration; Shutdown calls this on removal.
        /// </summary>
        public override void DeleteConfig()
        {
            foreach (var key in _keystodelete.Select(x => EldelinRegistry.Get("Storage", x)))
            {
                key.Delete();
            }
        }

        public override void WriteConfig()
        {
            //nop, as we temporarily store it
        }

        protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
        {
            // Always null, so the base attach stores this fixed string as the offline reason.
            reasonfornotavailable = "NotReady3";
            return null;
        }

        protected override MigrationStorageLocation Copy()
        {
            return (MigrationStorageLocation)MemberwiseClone();
        }
    }

    /// <summary>
    /// Location for a stored drive-based entry that waits until its volume is attached, then
    /// registers a current config built from the stored JSON.
    /// </summary>
    public class VolumeIdMigrationStorageLocation : StorageLocation<VolumeIdMigrationStorageLocation>
    {
        State _state;
        LocationManager _mgr;
        Base.JDictionary _json;
        Base.JDictionary _locjson;
        String _title;
        String _subtitle;

        private static EldelinRegistry GetRegistry(Guid locationid)
        {
            // The key is "loc_" plus the id in "n" format, which is 32 hex digits with no hyphens.
            return EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n"));
        }

        public VolumeIdMigrationStorageLocation(State state, LocationManager mgr, Guid locationid, Base.JDictionary json, Base.JDictionary locjson)
            : base(locationid, LocationType.MigrationStorage, "Folder Migration Paused")
        {
            // locjson must contain drive and then volume objects; title and subtitle are optional.
            var drivedict = locjson.GetObject("drive").ToJDictionary().GetObject("volume").ToJDictionary();
            Base.Log.WriteInfo("[broker/locations] created migration location, legacyid: {0}", drivedict.GetString("id"));
            _state = state;
            _mgr = mgr;
            _json = json;
            _locjson = locjson;

            _title = drivedict.GetOptString("title");
            _subtitle = drivedict.GetOptString("subtitle");
            _state.FileBrowser.AttachedDrives.DriveAdded += ev_volumechanged;
            Init(true);
            ev_volumechanged(null);
        }

        private void ev_volumechanged(FileBrowser.Drive drive)
        {
            var config = new StorageLocationConfig(LocationId, _state.FileBrowser.EntryFrom13JSON(_locjson));
            // When the volume id is unknown the attempt is skipped and retried on the next
            // DriveAdded. The result of the add call is ignored.
            if (config.Location.Drive.VolumeId != null) // otherwise get null url, and crash
            {
                config.ConfigVersion = StorageLocationConfig.LATEST_VERSION;
                _updateconfig(config);
                _mgr._AddOrUpdateAttachedStorage(config, (_) => { });
            }
        }

        public override String OfflineReason
        {
            get
            {
                // The title is preferred, so title null with subtitle "USB" gives "Please
                // reconnect drive: USB".
                return Read(self => "Please reconnect drive: " + (self._title ?? self._subtitle) );
            }
        }

        public override bool SupportsRemove { get { return true; } }
        public override bool SupportsLocationEdit { get { return false; } }
        public override bool SupportsOptionsEdit { get { return false; } }
        public override bool SupportsEnableDisable { get { return false; } }
        public override bool SupportsForceScan { get { return false; } }
        public override bool SupportsRealTimeWatching { get { return false; } }
        public override bool SupportsImport { get { return false; } }

        public override StorageConfig Config { get { return null; } }

        public override void Shutdown()
        {
            _state.FileBrowser.AttachedDrives.DriveAdded -= ev_volumechanged;
            base.Shutdown();
        }

        public override void DeleteConfig()
        {
            // Deletes this location's registry entry.
            GetRegistry(LocationId).Delete();
        }

        public override void WriteConfig()
        {
            //nop, as we temporarily store it
        }

        protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
        {
            // Always null, so the location never comes online itself.
            reasonfornotavailable = "NotReady3";
            return null;
        }

        protected override VolumeIdMigrationStorageLocation Copy()
        {
            return (VolumeIdMigrationStorageLocation)MemberwiseClone();
        }

        private void _updateconfig(StorageLocationConfig config)
        {
            // Missing flags default to false. The state is kept only when it is a JDictionary,
            // otherwise it is null. The pattern lists are copied as read.
            config.Disabled = _json.GetOptBool("disabled").GetValueOrDefault();
            config.StorageState = _json.GetOptObject("state") as Base.JDictionary;
            config.IgnoreItunes = _json.GetOptBool("ignoreitunes").GetValueOrDefault();
            config.IgnorePlaylists = _json.GetOptBool("ignoreplaylists").GetValueOrDefault();
            config.IgnorePatterns = _json.GetStringList("ignorepatterns");
            config.IgnoreContains = _json.GetStringList("ignorecontains");
        }
    }
}
