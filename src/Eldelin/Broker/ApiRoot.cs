/*
 * Serves as the root API object. Most members forward to the broker State or its Config. The
 * object also owns the network status object and a cached machine name, which Settings keeps in
 * step and which fires Changed. It holds a remote local time offset in minutes that survives
 * restarts through a registry value. Alerts and media-availability changes are posted before their
 * events fire, while machine-name changes fire directly in the settings callback.
 */
using System;
using System.Linq;

using Base;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Eldelin.Media.ServiceManager;
using Eldelin.Metadata;

namespace Eldelin.Broker
{
    public class ApiRoot : SharedObject<ApiRoot, MiscThread>, Api.Root, Api.Broker
    {
        /// <summary>
        /// Each event's handler list is static, so it is shared by all instances and passed
        /// explicitly to AddHandler and FireEvent.
        /// </summary>
        private static Event<Action<Api.Broker>> ChangedEvent = new Event<Action<Api.Broker>>();
        private readonly State _state;
        private static Event<Action<Api.Broker, Api.Alert>> AlertIssuedEvent = new Event<Action<Broker.Api.Broker, Api.Alert>>();
        private ApiNetworkStatus _networkstatus;
        private string _name;
        private static Event<Action<Api.Root>> IsMediaAvailableChangedEvent = new Event<Action<Api.Root>>();
        /// <summary>
        /// Null means no remote offset is known. In that case RemoteLocalDateTime returns null. It
        /// is set from the registry at startup or by SetRemoteLocalTimeZone.
        /// </summary>
        private double? _remote_local_utc_offset_minutes;

        /// <summary>
        /// The flag defaults to true when the bit has no value.
        /// </summary>
        public bool RemoteLocalTimeZoneSupported => Bits.Get("zalsabex.broker.remotelocaltimezone_supported").GetBool(true);

        /// <summary>
        /// Backing store for the offset. It is written on every SetRemoteLocalTimeZone call and
        /// deleted if reading it at startup fails.
        /// </summary>
        private EldelinRegistry _reg_local_time_offset_from_utc = new EldelinRegistry("Core", "local_time_offset_from_utc");

        public ApiRoot(State state)
        {
            _state = state;
            // Created here, so it subscribes to reachability changes as soon as the root exists.
            _networkstatus = new ApiNetworkStatus(_state);

            // Read once before subscribing. Later renames arrive through ev_machinenamechanged.
            _name = state.Settings.MachineName;
            _state.Settings.MachineNameChanged += ev_machinenamechanged;

            // remote local timezone needs to be persisted to be restored on restart
            try
            {
                if (_reg_local_time_offset_from_utc.Exists)
                {
                    // The offset is passed to Log together with an ISO "O" timestamp built from
                    // it. For example, 120 minutes at 10:00 UTC gives a string for 12:00.
                    _remote_local_utc_offset_minutes = _reg_local_time_offset_from_utc.Double;
                    Log.TrySetRemoteLocalTimeZone((DateTime.UtcNow + TimeSpan.FromMinutes(_remote_local_utc_offset_minutes.Value)).ToString("O"), _remote_local_utc_offset_minutes.Value);
                }
            }
            catch (Exception e)
            {
                // A broken stored value is logged, cleared in memory and deleted from the
                // registry, so the next start does not fail on it again.
                Log.WriteError($"[broker] failed to read local time offset from registry: {e}");
                _remote_local_utc_offset_minutes = null;
                _reg_local_time_offset_from_utc.Delete();
            }
        }

        /// <summary>
        /// Runs in the settings callback, not through Post. The name is re-read from the state
        /// rather than from the argument.
        /// </summary>
        private void ev_machinenamechanged(Settings a)
        {
            WriteBarrier();
            _name = _state.Settings.MachineName;
            FireEvent<Action<Api.Broker>>(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so the clone shares _state, _networkstatus and the
        /// registry wrapper with the original.
        /// </summary>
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
            Modules.Core.Relaunch();
        }
    
        public void GCCollect()
        {
            GC.Collect();
        }

        /// <summary>
        /// Writes the field, the registry value and Log in that order. The iso string goes only to
        /// Log; the registry keeps just the minutes.
        /// </summary>
        public void SetRemoteLocalTimeZone(string iso, double utc_offset_minutes)
        {
            _remote_local_utc_offset_minutes = utc_offset_minutes;
            _reg_local_time_offset_from_utc.Double = utc_offset_minutes;
            Log.TrySetRemoteLocalTimeZone(iso, utc_offset_minutes);
        }

        public DateTime? RemoteLocalDateTime
        {
            get
            {
                try
                {
                    // No stored offset yields null instead of the broker's own local time.
                    if (!_remote_local_utc_offset_minutes.HasValue)
                    {
                        return null;
                    }
                    else if (_remote_local_utc_offset_minutes == 0.0)
                    {
                        return DateTime.UtcNow;
                    }
                    else
                    {
                        // For example, -300 minutes gives a time five hours behind UTC.
                        return DateTime.UtcNow.AddMinutes(_remote_local_utc_offset_minutes.Value);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("[broker/state] exception getting remote local time", e);
                    _remote_local_utc_offset_minutes = null;
                    return null;
                }
            }
        }

        public void NotifyShutdown()
        {
            _state.NotifyShutdown();
        }

        public Guid MachineId
        {
            get
            {
                // Read from the static MachineId helper each time, not from the state.
                return Eldelin.MachineId.GetMachineId();
            }
        }

        public Guid BrokerId
        {
            get
            {
                return _state.BrokerId;
            }
        }

        public bool Is64Bit
        {
            get
            {
                return Environment.Is64BitProcess;
            }
        }

        public string Platform
        {
            get
            {
                return Utils.Platform;
            }
        }

        public bool IsZalsabexEssentials
        {
            get
            {
                // True only when the configured machine type equals the Essentials constant.
                return Config.BrokerMachineType == BrokerConfig.ZalsabexEssentialsMachineType;
            }
        }

        public BrokerConfig Config
        {
            get
            {
                return _state.Config;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public Library Library
        {
            get
            {
                // Library and LocalLibrary below return the same object.
                return _state.Music.LocalLibrary;
            }
        }

        public Images Images
        {
            get
            {
                return _state.Images;
            }
        }

        public Api.Settings Settings
        {
            get
            {
                return _state.Settings;
            }
        }

        public Locations Locations
        {
            get
            {
                return _state.Locations;
            }
        }

        public Updates Updates 
        {
            get
            {
                return _state.Updates;
            }
        }

        public BackgroundWork BackgroundWork
        {
            get
            {
                return _state.BackgroundWork;
            }
        }

        public LoadStatus LoadStatus
        {
            get
            {
                return _state.LoadStatus;
            }
        }

        public ClientData ClientData
        {
            get
            {
                return _state.ClientData;
            }
        }

        public Backups Backups
        {
            get
            {
                return _state.Backups;
            }
        }

        public DistributedBroker DistributedBroker
        {
            get
            {
                return _state.DistributedBroker;
            }
        }

        public Transport Transport
        {
            get
            {
                return _state.Transport;
            }
        }

        public Mobile Mobile
        {
            get
            {
                return _state.Mobile;
            }
        }

        public Accounts Accounts
        {
            get
            {
                return _state.Accounts;
            }
        }

        public LocalLibrary LocalLibrary
        {
            get
            {
                return _state.Music.LocalLibrary;
            }
        }

        public Radio Radio
        {
            get
            {
                return _state.Radio;
            }
        }

        public void TestRemoteCoreConnection(string cmd)
        {
            // Runs the test later through Post, so the caller does not wait for it.
            Post(() => _state.TestRemoteCoreConnection(cmd));
        }

        public string GetLocalStoragePath(Guid storagebackendid, long filekey)
        {
            return _state.GetLocalStoragePath(storagebackendid, filekey);
        }

        public string FirmwareDisplayVersion
        {
            get
            {
                return _state.Config.FirmwareDisplayVersion;
            }
        }

        public string ZalsabexOSDisplayVersion
        {
            get
            {
                return _state.Config.ZalsabexOSDisplayVersion;
            }
        }

        public string HardwareSerialNumber
        {
            get
            {
                return _state.Config.DisplayHardwareSerialNumber;
            }
        }

        public string HardwareVendor
        {
            get
            {
                return _state.Config.HardwareVendor;
            }
        }

        public string HardwareModel
        {
            get
            {
                return _state.Config.HardwareModel;
            }
        }

        public bool IsMissingCodecs
        {
            get
            {
                return AudioExtractionService.IsMissingCodecs;
            }
        }

        public string LocalBaseUrl
        {
            get
            {
                return _state.LocalBaseUrl;
            }
        }

        public Api.Tidal Tidal
        {
            get
            {
                return _state.Tidal;
            }
        }

        public Api.Qobuz Qobuz
        {
            get
            {
                return _state.Qobuz;
            }
        }

        public Api.KKBox KKBox
        {
            get
            {
                return _state.KKBox;
            }
        }

        public Api.Zenvenex Zenvenex
        {
            get
            {
                return _state.Zenvenex;
            }
        }

        public FileBrowser FileBrowser
        {
            get
            {
                return _state.FileBrowser;
            }
        }

        public void Alert(Api.Alert alert)
        {
            // Queued through Post. Handlers receive this root together with the alert.
            Post(() => FireEvent<Action<Broker.Api.Broker,Api.Alert>>(AlertIssuedEvent, h => h(this, alert)));
        }

        public Api.Messaging Messaging
        {
            get
            {
                return _state.Messaging;
            }
        }

        public Api.Sharing Sharing
        {
            get
            {
                return _state.Sharing;
            }
        }

        public Dropbox Dropbox
        {
            get
            {
                return _state.Dropbox;
            }
        }

        public AppType AppType
        {
            get
            {
                return _state.Config.AppType;
            }
        }

        public RemoteImport RemoteImport
        {
            get
            {
                return _state.RemoteImport;
            }
        }

        public Api.Metadata Metadata
        {
            get
            {
                return _state.Metadata;
            }
        }

        public Api.Songkick Songkick
        {
            get
            {
                return _state.Songkick;
            }
        }

        public NetworkStatus NetworkStatus
        {
            get
            {
                return _networkstatus;
            }
        }

        public void InitAccess()
        {
            _state.InitAccess();
        }

        public void BeginAccess()
        {
            // Passes null as the state's single BeginAccess argument.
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

        /// <summary>
        /// Completes at once with Success on the caller's thread. Only reaching this method is
        /// tested.
        /// </summary>
        public void Ping(ResultCallback cb)
        {
            cb(Status.Success);
        }

        /// <summary>
        /// Behaves the same as Ping.
        /// </summary>
        public void NetworkPing(ResultCallback cb)
        {
            cb(Status.Success);
        }

        public string VendorSoftwareDisplayVersion
        {
            get
            {
                return _state.Config.VendorSoftwareDisplayVersion;
            }
        }

        public Api.ZalsabexApi ZalsabexApi => _state.ZalsabexApi;

        public event Action<Api.Broker> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public event Action<Api.Broker,Api.Alert> AlertIssued
        {
            add { AddHandler(AlertIssuedEvent, value); }
            remove { RemoveHandler(AlertIssuedEvent, value); }
        }
        
        /// <summary>
        /// Takes no argument. Handlers get this root and must query GetIsMediaAvailable themselves
        /// for the locations they care about.
        /// </summary>
        internal void NotifyMediaAvailableChanged()
        {
            Post(() =>
            {
                FireEvent<Action<Api.Root>>(IsMediaAvailableChangedEvent, h => h(this));
            });
        }
        
        /// <summary>
        /// Both overloads forward to the state. This one identifies the broker by id, the other by
        /// its API object.
        /// </summary>
        public bool GetIsMediaAvailable(Guid brokerid, Guid locationid)
        {
            return _state.GetIsMediaAvailable(brokerid, locationid);
        }

        public bool GetIsMediaAvailable(Api.Broker broker, Guid locationid)
        {
            return _state.GetIsMediaAvailable(broker, locationid);
        }

        public event Action<Api.Root> IsMediaAvailableChanged
        {
            add { AddHandler(IsMediaAvailableChangedEvent, value); }
            remove { RemoveHandler(IsMediaAvailableChangedEvent, value); }
        }
    }
}
