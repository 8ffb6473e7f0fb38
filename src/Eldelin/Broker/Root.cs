/*
 * Supplies the broker's API root to clients. A `LoadStatus` reports nothing in progress and drops
 * `Changed` subscribers. `ApiNetworkStatus` mirrors network reachability on the misc thread.
 * `ApiRoot` forwards config and subsystem properties to `State`, returns null for many subsystems,
 * keeps a remote local UTC offset in the registry, and raises alerts. Both `SharedObject` types
 * apply their changes inside work posted with `Post`, and raise events through `FireEvent` with
 * their static `Event` fields.
 */
using System;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker
{
    /// <summary>
    /// Every flag returns false, so clients see a finished, healthy load. `State` creates this
    /// object as its `LoadStatus`.
    /// </summary>
    public class LoadStatus : Eldelin.Broker.Api.LoadStatus
    {
        public bool IsStartup { get { return false; } }
        public bool IsTransportLoading { get { return false; } }
        public bool IsLibraryLoading { get { return false; } }
        public bool IsLibraryUpgradingDatabase { get { return false; } }
        public bool IsLibraryCleaningDatabase { get { return false; } }
        public bool IsLibraryLoadFailed { get { return false; } }
        public bool IsLibraryLoadIncompatible { get { return false; } }
        public bool IsBackupInProgress { get { return false; } }

		public bool IsDatabaseCorrupt { get { return false; } }

        /// <summary>
        /// Subscribing and unsubscribing are accepted but no handler is stored, so `Changed` never
        /// reaches anyone.
        /// </summary>
        public event Action<Eldelin.Broker.Api.LoadStatus> Changed { add { } remove { } }
    }
    public sealed class ApiNetworkStatus : SharedObject<ApiNetworkStatus, MiscThread>, Eldelin.Broker.Api.NetworkStatus
    {
        /// <summary>
        /// Static, so one `Event` object is shared by every instance. It is what `AddHandler`,
        /// `RemoveHandler` and `FireEvent` are given.
        /// </summary>
        static Event<Action<Eldelin.Broker.Api.NetworkStatus>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.NetworkStatus>>();

        State _state;
        
        bool _isinternetconnected;
        /// <summary>
        /// Goes through the `SharedObject` `Read` helper with a lambda on the instance instead of
        /// returning the field directly.
        /// </summary>
        public bool IsInternetConnected { get { return Read(self => self._isinternetconnected); } }

        /// <summary>
        /// Seeds the flag from the current reachability, so readers get a real value before the
        /// first change notification arrives.
        /// </summary>
        public ApiNetworkStatus(State state)
        {
            _state = state;
            _isinternetconnected = _state.NetworkReachability.Status == _NetworkReachability.NetworkStatus.Reachable;
            _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
        }

        void ev_reachability_changed(NetworkReachability reachability)
        {
            // The reachability callback does not write the field itself. It posts the update and
            // the event to this object's thread.
            Post(() =>
                {
                    // `WriteBarrier` comes before the assignment and before `FireEvent`. New
                    // mutations of this object belong after it.
                    WriteBarrier(false);
                    // Recomputed from `State`'s reachability rather than from the callback
                    // argument. Only the `Reachable` status counts as connected.
                    _isinternetconnected = _state.NetworkReachability.Status == _NetworkReachability.NetworkStatus.Reachable;

                    FireEvent<Action<Eldelin.Broker.Api.NetworkStatus>>(ChangedEvent, h => h((Eldelin.Broker.Api.NetworkStatus)this));
                });
        }

        public event Action<Eldelin.Broker.Api.NetworkStatus> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        protected override ApiNetworkStatus Copy()
        {
            // The shallow clone shares the `State` reference and copies the bool.
            return (ApiNetworkStatus)MemberwiseClone();
        }
    }

    public class ApiRoot : SharedObject<ApiRoot, MiscThread>, Eldelin.Broker.Api.Root, Eldelin.Broker.Api.Broker
    {
        public bool RemoteLocalTimeZoneSupported
        {
            get
            {
                // Read on every access, with true passed to `GetBool` as the default.
                return Bits.Get("zalsabex.broker.remotelocaltimezone_supported").GetBool(true);
            }
        }

        readonly State _state;

        ApiNetworkStatus _networkstatus;
        string _name;
        /// <summary>
        /// Stores the remote offset in minutes under `"Core"`, so it survives a restart and is
        /// reloaded by the constructor.
        /// </summary>
        EldelinRegistry _reg_local_time_offset_from_utc = new EldelinRegistry("Core", "local_time_offset_from_utc");
        /// <summary>
        /// Null means no remote time zone is known, and `RemoteLocalDateTime` then returns null.
        /// </summary>
        double? _remote_local_utc_offset_minutes;

        static Event<Action<Eldelin.Broker.Api.Broker>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.Broker>>();
        static Event<Action<Eldelin.Broker.Api.Broker, Eldelin.Broker.Api.Alert>> AlertIssuedEvent = new Event<Action<Eldelin.Broker.Api.Broker, Eldelin.Broker.Api.Alert>>();

        public ApiRoot(State state)
        {
            _state = state;

            _networkstatus = new ApiNetworkStatus(_state);

            _name = Environment.MachineName;

            try
            {
                if (_reg_local_time_offset_from_utc.Exists)
                {
                    _remote_local_utc_offset_minutes = _reg_local_time_offset_from_utc.Double;
                    // Rebuilds the `"O"` string from `UtcNow` plus the offset. With an offset of
                    // 120 at 10:00 UTC it reads 12:00. The `DateTime` kind stays UTC, so the
                    // string still ends in `Z`.
                    Log.TrySetRemoteLocalTimeZone((DateTime.UtcNow + TimeSpan.FromMinutes(_remote_local_utc_offset_minutes.Value)).ToString("O"), _remote_local_utc_offset_minutes.Value);
                }
            }
            catch (Exception e)
            {
                // Any failure in the read or the `Log` call lands here.
                Log.WriteError("[broker] failed to read local time offset from registry: " + e?.ToString());
                _remote_local_utc_offset_minutes = null;
                // The offset is cleared and the stored value deleted, so the next start does not
                // read the same bad value again.
                _reg_local_time_offset_from_utc.Delete();
            }
        }
        protected override ApiRoot Copy()
        {
            return (ApiRoot)MemberwiseClone();
        }
        public void Exit()
        {
            Utils.Exit(0);
        }
        public void Relaunch()
        {
            // Delegates to the `Core` module's `Relaunch`. `Exit` above ends the process with code
            // 0.
            Eldelin.Broker.Modules.Core.Relaunch.Invoke();
        }
        public void GCCollect()
        {
            GC.Collect();
        }
        
        /// <summary>
        /// Updates memory, registry and `Log` in that order. The iso string is passed through as
        /// given and is not checked against the offset.
        /// </summary>
        public void SetRemoteLocalTimeZone(string iso, double utc_offset_minutes)
        {
            _remote_local_utc_offset_minutes = utc_offset_minutes;
            _reg_local_time_offset_from_utc.Double = utc_offset_minutes;
            Log.TrySetRemoteLocalTimeZone(iso, utc_offset_minutes);
        }

        /// <summary>
        /// Shifts `UtcNow` by the stored offset. An offset of -300 at 15:00 UTC gives 10:00, with
        /// the kind still UTC. Zero returns `UtcNow` directly.
        /// </summary>
        public DateTime? RemoteLocalDateTime
        {
            get
            {
                try
                {
                    if (!_remote_local_utc_offset_minutes.HasValue)
                        return null;

                    if (_remote_local_utc_offset_minutes == 0)
                        return DateTime.UtcNow;

                    return DateTime.UtcNow.AddMinutes(_remote_local_utc_offset_minutes.Value);
                }
                catch (Exception e)
                {
                    // `AddMinutes` throws when the result falls outside the `DateTime` range.
                    Log.WriteException("[broker/state] exception getting remote local time", e);
                    // Clearing the offset makes every later call return null instead of throwing
                    // again.
                    _remote_local_utc_offset_minutes = null;
                    return null;
                }
            }
        }

        public Eldelin.Broker.Api.BrokerConfig Config { get { return _state.Config; } }
        public Guid MachineId { get { return Eldelin.MachineId.GetMachineId(); } }
        public Guid BrokerId { get { return _state.BrokerId; } }
        public bool Is64Bit { get { return Environment.Is64BitProcess; } }
        public string Platform { get { return Utils.Platform; } }
        /// <summary>
        /// True only when the configured machine type equals the Essentials constant.
        /// </summary>
        public bool IsZalsabexEssentials { get { return Config.BrokerMachineType == BrokerConfig.ZalsabexEssentialsMachineType; } }

        public string Name { get { return _name; } }

        /// <summary>
        /// These subsystems return null here. Callers must handle null for each of them.
        /// </summary>
        public Eldelin.Broker.Api.Library Library { get { return null; } }
        public Eldelin.Broker.Api.Images Images { get { return null; } }
        public Eldelin.Broker.Api.Settings Settings { get { return _state.Settings; } }
        public Eldelin.Broker.Api.Locations Locations { get { return null; } }
        public Eldelin.Broker.Api.Updates Updates { get { return _state.Updates; } }
        public Eldelin.Broker.Api.BackgroundWork BackgroundWork { get { return null; } }
        /// <summary>
        /// This is the all-false `LoadStatus` that `State` creates, so it never changes.
        /// </summary>
        public Eldelin.Broker.Api.LoadStatus LoadStatus { get { return _state.LoadStatus; } }
        public Eldelin.Broker.Api.ClientData ClientData { get { return null; } }
        public Eldelin.Broker.Api.Backups Backups { get { return null; } }
        public Eldelin.Broker.Api.DistributedBroker DistributedBroker { get { return _state.DistributedBroker; } }
        public Eldelin.Broker.Api.Transport Transport { get { return null; } }
        public Eldelin.Broker.Api.Mobile Mobile { get { return null; } }
        public Eldelin.Broker.Api.Accounts Accounts { get { return null; } }
        public Eldelin.Broker.Api.LocalLibrary LocalLibrary { get { return null; } }
        public Eldelin.Broker.Api.Radio Radio { get { return null; } }

        public string FirmwareDisplayVersion { get { return _state.Config.FirmwareDisplayVersion; } }
        public string ZalsabexOSDisplayVersion { get { return _state.Config.ZalsabexOSDisplayVersion; } }
        public string HardwareSerialNumber { get { return _state.Config.DisplayHardwareSerialNumber; } }
        public string HardwareVendor { get { return _state.Config.HardwareVendor; } }
        public string HardwareModel { get { return _state.Config.HardwareModel; } }

        public bool IsMissingCodecs { get { return false; } }

        public Eldelin.Broker.Api.Tidal Tidal { get { return null; } }
        public Eldelin.Broker.Api.Qobuz Qobuz { get { return null; } }
        public Eldelin.Broker.Api.KKBox KKBox { get { return null; } }
        public Eldelin.Broker.Api.Zenvenex Zenvenex { get { return null; } }
        public Eldelin.Broker.Api.Dropbox Dropbox { get { return null; } }
        public Eldelin.Broker.Api.FileBrowser FileBrowser { get { return _state.FileBrowser; } }
        public Eldelin.Broker.Api.Messaging Messaging { get { return null; } }
        public Eldelin.Broker.Api.Sharing Sharing { get { return null; } }
        public Eldelin.Broker.Api.AppType AppType { get { return _state.Config.AppType; } }

        public Eldelin.Broker.Api.RemoteImport RemoteImport { get { return null; } }
        public Eldelin.Broker.Api.Metadata Metadata { get { return null; } }
        public Eldelin.Broker.Api.Songkick Songkick { get { return null; } }
        public Eldelin.Broker.Api.NetworkStatus NetworkStatus { get { return _networkstatus; } }
        public Eldelin.Broker.Api.ZalsabexApi ZalsabexApi { get { return null; } }

        public string LocalBaseUrl { get { return null; } }

        public void TestRemoteCoreConnection(string cmd)
        {
        }

        /// <summary>
        /// Returns before the handlers run. They are invoked later on this object's thread, with
        /// this root as the broker argument.
        /// </summary>
        public void Alert(Eldelin.Broker.Api.Alert alert)
        {
            Post(() =>
            {
                FireEvent<Action<Eldelin.Broker.Api.Broker, Eldelin.Broker.Api.Alert>>(AlertIssuedEvent, h => h(this, alert));
            });
        }

        public string VendorSoftwareDisplayVersion { get { return _state.Config.VendorSoftwareDisplayVersion; } }

        public void InitAccess()
        {
            // The four access methods forward to `State`, which brackets both thread-specific
            // shared states.
            _state.InitAccess();
        }

        public void BeginAccess()
        {
            // Passes null, so no list of mutated objects is collected for API callers.
            _state.BeginAccess(null);
        }

        public void EndAccess()
        {
            _state.EndAccess();
        }

        public void ShutdownAccess()
        {
            _state.ShutdownAccess();
        }

        public void Ping(ResultCallback cb)
        {
            // Calls back synchronously with `Success` and does no work. `NetworkPing` below
            // behaves the same way.
            cb(Status.Success);
        }

        public void NetworkPing(ResultCallback cb)
        {
            cb(Status.Success);
        }
        public event Action<Eldelin.Broker.Api.Broker> Changed { add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); } }

        public event Action<Eldelin.Broker.Api.Broker, Eldelin.Broker.Api.Alert> AlertIssued { add { AddHandler(AlertIssuedEvent, value); }
            remove { RemoveHandler(AlertIssuedEvent, value); } }

        public string GetLocalStoragePath(Guid storagebackendid, Int64 filekey)
        {
            // Returns null for every backend id and file key.
            return null;
        }
        public void NotifyShutdown()
        {
        }
    }
}
