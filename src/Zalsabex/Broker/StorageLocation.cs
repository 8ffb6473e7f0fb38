/*
 * Builds locations backed by a storage backend that can be enabled, disabled and scanned. Enabling
 * creates the backend through the subclass's CreateBackend and subscribes to its scanning events.
 * Disabling or shutting down unsubscribes, passes the backend to OnDetachBackend, disposes it and
 * records a reason. IsOnline is true only while enabled with a backend attached, and OfflineReason
 * shows a configured disabled message when disabled, otherwise the last reason set by attach or
 * detach. Backend and count updates are queued with Post, and each state change calls WriteBarrier
 * before writing and OnChanged after.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using Zalsabex.Logging;
using System;

namespace Zalsabex.Broker
{
    public abstract class StorageLocation<T> : LocationBase<T>
        where T : StorageLocation<T>
    {
        protected IStorageBackend _backend;

        private String _name;
        private String _offlinereason;
        private bool _isenabled;
        private Int32? _musicfilecount;

        private bool _isscanning;
        private Int32? _scanned_file_count;
        private DateTime? _last_scan_time;

        /// <summary>
        /// Returns the backend or null. On null, the out reason becomes the stored offline reason.
        /// </summary>
        protected abstract IStorageBackend CreateBackend(out string reasonfornotavailable);

        protected StorageLocation(Guid locationid, LocationType type, string name)
            : base(locationid, type)
        {
            _name = name;
        }

        /// <summary>
        /// Sets the enabled flag only: it attaches no backend and fires no Changed. Subclass
        /// constructors call it before their first use.
        /// </summary>
        protected void Init(bool val)
        {
            _isenabled = val;
        }

        /// <summary>
        /// A comprehensive method that handles all events from the backend's IStorageBackend::IsScanningDiskChanged
        /// </summary>
        /// <param name="backend">backend</param>
        /// <param name="isscanning">true if the backend is scanning the disk</param>
        /// <param name="scanned_file_count">the number of files scanned since the scan started</param>
        private void ev_isscanningdiskchanged(IStorageBackend backend, bool isscanning, int? scanned_file_count)
        {
            // The event is queued with Post, and an update that matches both stored values is
            // dropped without firing Changed.
            Post(() =>
                     {
                         if (isscanning == _isscanning && scanned_file_count == _scanned_file_count) return;

                         WriteBarrier();

                         // LastScanTime is stamped only on a scanning-to-idle transition of a
                         // force-scan-capable backend. For example, (true, 120) followed by
                         // (false, null) records the time, while (false, null) arriving when
                         // already idle is dropped above.
                         if (SupportsForceScan && _isscanning && !isscanning)
                         {
                             _last_scan_time = RealTime.UtcNow;
                         }

                         _isscanning = isscanning;
                         _scanned_file_count = scanned_file_count;
                         OnChanged();
                     });
        }

        public override void ForceScan()
        {
            ForceScan(StorageScanTrigger.Manual);
        }

        protected virtual void ForceScan(StorageScanTrigger trigger)
        {
            // Returns silently when no backend is attached or it cannot force a scan.
            if(_backend == null || !_backend.SupportsForceScan) return;

            // Only DirectoryStorage receives the trigger; other backends get the parameterless
            // call.
            var storage = _backend as DirectoryStorage;
            if(storage != null)
            {
                storage.ForceScan(trigger);
            }
            else
            {
                _backend.ForceScan();
            }
        }

        public override void SetMusicFileCount(int? count)
        {
            Post(clientcx =>
            {
                // An unchanged count causes no write and no Changed.
                if (_musicfilecount == count) return;

                WriteBarrier();
                _musicfilecount = count;
                OnChanged();
            });
        }

        public override String Name { get { return _name; } }
        protected void SetName(String value)
        {
            // Changed fires only when the name actually differs.
            if (_name != value)
            {
                WriteBarrier();
                _name = value;
                OnChanged();
            }
        }
        public override Boolean IsOnline
        {
            get
            {
                return Read(self =>
                       {
                           return self._isenabled && self._backend != null;
                       });
            }
        }

        public override String OfflineReason
        {
            get
            {
                // Disabled takes priority over any reason stored by attach or detach.
                return Read(self => !self._isenabled ? Modules.Core.Config.DisabledStorageOfflineReason : self._offlinereason);
            }
        }

        public override bool IsEnabled { get { return Read(self => self._isenabled); } }
        public override bool IsScanning { get { return Read(self => self._isscanning); } }
        public override Int32? ScannedFileCount { get { return Read(self => self._scanned_file_count); } }
        public override DateTime? LastScanTime { get { return Read(self => self._last_scan_time); } }
        public override bool SupportsEnableDisable { get { return true; } }
        public override bool SupportsRealTimeWatching { get { return Read(self => self._backend != null && self._backend.SupportsRealTimeWatching); } }
        public override bool SupportsForceScan { get { return Read(self => self._backend != null && self._backend.SupportsForceScan); } }
        public override int? MusicFileCount { get { return Read(self => self._musicfilecount); } }

        protected void _AttachBackend(bool isliveobject)
        {
            // These two guards make the call a no-op when disabled or already attached, so a
            // second backend is never created.
            if (!_isenabled) return;
            if (_backend != null) return;
            // isliveobject decides whether this method calls WriteBarrier. Enable and _Enable pass
            // false because Enable has already called it.
            if (isliveobject)
            {
                WriteBarrier();
            }
            string failurereason;
            _backend = CreateBackend(out failurereason);
            if (_backend != null)
            {
                // On success the reason becomes "Available". On failure the reason from
                // CreateBackend is kept for OfflineReason. Changed fires in both cases.
                _offlinereason = "Available";
                Base.Log.WriteInfo("[broker/locations] storage location backend created and attached ({0})", this);
                _backend.IsScanningDiskChanged += ev_isscanningdiskchanged;
                OnAttachBackend(_backend);
            }
            else
            {
                Base.Log.WriteInfo("[broker/locations] storage location backend couldn't be created (and attached) ({0}) because: {1}", this, failurereason);
                _offlinereason = failurereason;
            }
            OnChanged();
        }

        protected void _DetachBackend(bool isliveobject, string reason)
        {
            // Same isliveobject rule as attach: Disable and Shutdown pass false after their own
            // WriteBarrier.
            if (isliveobject)
            {
                WriteBarrier();
            }
            if (_backend != null)
            {
                // The field is cleared first so IsOnline is already false inside OnDetachBackend.
                // Next the scanning handler is unsubscribed, and the object is disposed only after
                // the hook has seen it.
                var oldStorageInterface = _backend;
                _backend = null;
                oldStorageInterface.IsScanningDiskChanged -= ev_isscanningdiskchanged;
                OnDetachBackend(oldStorageInterface);
                oldStorageInterface.Dispose();
                Base.Log.WriteInfo("[broker/locations] storage location backend ({0}) detached because: {1}", this, reason);
            }
            else
            {
                Base.Log.WriteInfo("[broker/locations] storage location backend ({0}) offline reason changed to: {1}", this, reason);
            }
            // Scanning state and reason are reset even when no backend was attached.
            _isscanning = false;
            _scanned_file_count = null;
            _offlinereason = reason;
            OnChanged();
        }

        public override void Enable()
        {
      		// Repeated Enable calls return here without touching the config.
      		if (_isenabled) return;

            WriteBarrier();
            _isenabled = true;
            Eldelin.Debug.WriteInfo("[broker/locations] enabling location {0}", this);
            _Enable(false);
            WriteConfig();
        }

        protected virtual void _Enable(bool liveobject)
        {
            _AttachBackend(liveobject);
        }
        public override void Disable()
        {
        	if (!_isenabled) return;

            WriteBarrier();
            _isenabled = false;
            Eldelin.Debug.WriteInfo("[broker/locations] disabling location {0}", this);
            // "Disabled" becomes the offline reason, although OfflineReason reports the configured
            // disabled message while the flag is false.
            _DetachBackend(false, "Disabled");
            WriteConfig();
        }

        public override void Shutdown()
        {
            // Detaches with reason "Removing" only when enabled. The config is deleted and the
            // base shutdown runs in every case.
            if (_isenabled)
            {
                WriteBarrier();
                _isenabled = false;
                Eldelin.Debug.WriteInfo("[broker/locations] shuting down location {0}", this);
                _DetachBackend(false, "Removing");
            }
            DeleteConfig();
            base.Shutdown();
        }

        /// <summary>
        /// Registers the backend with the storage manager for file watching, then raises
        /// AvailabilityChanged.
        /// </summary>
        protected virtual void OnAttachBackend(IStorageBackend backend)
        {
            // support file watching
            Modules.Core.StorageManager.ManageStorageBackend(backend);
            OnAvailabilityChanged();
        }
        protected virtual void OnDetachBackend(IStorageBackend backend)
        {
            Modules.Core.StorageManager.UnmanageStorageBackend(backend);
            OnAvailabilityChanged();
        }
    }
}
