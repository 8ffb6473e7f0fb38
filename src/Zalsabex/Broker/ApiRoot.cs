/*
 * Presents the broker to connected apps as one Root and Broker object. Most service properties
 * hand back the matching member of the shared State, and many Root calls forward straight to State
 * or answer at once. It keeps its own copy of the machine name, refreshed when Settings reports a
 * rename. It also keeps the remote local UTC offset, which is saved in the registry so that it
 * survives a restart. Alerts and media-availability notices are handed to Post before their event
 * fires. State builds this object during its misc-thread setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker;

/// <summary>
/// Root of the API that connected apps see; the services pass through to State.
/// </summary>
public class ApiRoot : SharedObject<ApiRoot, MiscThread>, Root, Api.Broker
{
    readonly State _state;

    // owned-by: Misc thread
    ApiNetworkStatus _networkstatus;
    string _name;
    /// <summary>
    /// Offset in minutes, or null when unknown. It is loaded from the registry at construction, set
    /// by SetRemoteLocalTimeZone and cleared if reading it or computing RemoteLocalDateTime throws.
    /// </summary>
    double? _remote_local_utc_offset_minutes;

    /// <summary>
    /// Read from the feature-bit store on each access, with true passed to GetBool as the fallback.
    /// </summary>
    public bool RemoteLocalTimeZoneSupported => Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.remotelocaltimezone_supported").GetBool(true);

    /// <summary>
    /// Registry value that holds the offset between restarts. The constructor reads it and
    /// SetRemoteLocalTimeZone writes it.
    /// </summary>
    Eldelin.EldelinRegistry _reg_local_time_offset_from_utc = new Eldelin.EldelinRegistry("Core", "local_time_offset_from_utc");

    public ApiRoot(State state)
    {
        _state = state;
        _networkstatus = new ApiNetworkStatus(_state);
        _name = state.Settings.MachineName;
        _state.Settings.MachineNameChanged += ev_machinenamechanged;

        try
        {
            if (_reg_local_time_offset_from_utc.Exists)
            {
                _remote_local_utc_offset_minutes = _reg_local_time_offset_from_utc.Double;
                // Rebuilds the ISO string that SetRemoteLocalTimeZone received, since only the
                // minutes were stored. For example, an offset of -300 formats UtcNow minus five
                // hours with the round-trip "O" pattern.
                Base.Log.TrySetRemoteLocalTimeZone((DateTime.UtcNow + TimeSpan.FromMinutes(_remote_local_utc_offset_minutes.Value)).ToString("O"), _remote_local_utc_offset_minutes.Value);
            }
        }
        catch (Exception ex)
        {
            Base.Log.WriteError("[broker] failed to read local time offset from registry: " + ex);
            _remote_local_utc_offset_minutes = null;
            // Removing the value means the next start does not read the same failing entry again.
            _reg_local_time_offset_from_utc.Delete();
        }
    }

    /// <summary>
    /// Subscribed in the constructor to MachineNameChanged. It recopies the name after WriteBarrier
    /// so that Name returns the new value, then fires Changed.
    /// </summary>
    void ev_machinenamechanged(Settings settings)
    {
        WriteBarrier();
        _name = _state.Settings.MachineName;
        FireEvent(ChangedEvent, (action) => action(this));
    }

    protected override ApiRoot Copy()
    {
        return (ApiRoot) MemberwiseClone();
    }

    //
    // Root overrides
    //
    public void Exit()
    {
        // OK for shutdown to happen from any thread
        AppEnvironment.Exit(0);
    }

    // serialized
    public void Relaunch()
    {
        Modules.Core.Relaunch();
    }

    // serialized
    public void AcceptSqliteMigration(Base.ResultCallback cb_result)
    {
        // The Result from State goes to the callback synchronously, on the caller's thread;
        // DeclineSqliteMigration does the same.
        cb_result(_state.AcceptSqliteMigration());
    }

    // serialized
    public void DeclineSqliteMigration(Base.ResultCallback cb_result)
    {
        cb_result(_state.DeclineSqliteMigration());
    }

    // serialized
    public void GCCollect()
    {
        GC.Collect();
    }

    // OK to be called from Misc thread
    public void SetRemoteLocalTimeZone(string iso, double utc_offset_minutes)
    {
        // Updates the in-memory offset, persists the minutes and passes both values to the log.
        // The iso string itself is not stored.
        _remote_local_utc_offset_minutes = utc_offset_minutes;
        _reg_local_time_offset_from_utc.Double = utc_offset_minutes;
        Base.Log.TrySetRemoteLocalTimeZone(iso, utc_offset_minutes);
    }

    // serialized
    public void SetPlaybackReferrer(Sooid zoneId, string page, string element)
    {
    }

    // serialized
    public void SetPlaySource(Sooid zoneId, string playSource)
    {
    }

    public IList<string> GetActiveAnalyticsContextIds()
    {
        // Always an empty list; the async form below hands this same empty result to its callback
        // at once.
        return new List<string>();
    }

    public void GetAnalyticsContextIdsAsync(Base.ResultCallback<IList<string>> cb)
    {
        cb(new Base.Result<IList<string>>(GetActiveAnalyticsContextIds()));
    }

    public void OpenDesktopAppContext()
    {
    }

    public void SetLibraryActionSource(string page)
    {
    }

    public DateTime? RemoteLocalDateTime
    {
        get
        {
            try
            {
                // Null means no offset is known. Otherwise the offset is added to UtcNow; for
                // example, 330 gives UtcNow plus five and a half hours, and 0 returns UtcNow
                // unchanged.
                if (_remote_local_utc_offset_minutes == null) return null;
                else if (_remote_local_utc_offset_minutes == 0) return DateTime.UtcNow;
                else return DateTime.UtcNow.AddMinutes(_remote_local_utc_offset_minutes.Value);
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("[broker/state] exception getting remote local time", ex);
                // After a failure the offset is dropped, so later reads return null until
                // SetRemoteLocalTimeZone supplies a new one.
                _remote_local_utc_offset_minutes = null; // no longer known
                return null;
            }
        }
    }

    // OK for background threads to call these without serialization
    public BrokerConfig Config => _state.Config;
    public Guid MachineId => Eldelin.MachineId.GetMachineId();
    public Guid BrokerId => _state.BrokerId;
    public bool Is64Bit => Environment.Is64BitProcess;
    public string Platform => AppEnvironment.Platform;
    /// <summary>
    /// True only when the configured machine type equals the essentials constant defined on
    /// BrokerConfig.
    /// </summary>
    public bool IsZalsabexEssentials => Config.BrokerMachineType == BrokerConfig.ZalsabexEssentialsMachineType;
    /// <summary>
    /// Returns the cached name kept current by ev_machinenamechanged, not a fresh read of Settings.
    /// </summary>
    public string Name => _name;
    // Library and LocalLibrary are the same object, the library API, which implements both.
    public Library Library => (Library)_state.Music.LocalLibrary;
    public Images Images => _state.Images;
    public Api.Settings Settings => _state.Settings;
    public Api.Locations Locations => _state.Locations;
    public Api.Updates Updates => _state.Updates;
    public Api.BackgroundWork BackgroundWork => _state.BackgroundWork;
    public Api.LoadStatus LoadStatus => _state.LoadStatus;
    public Api.ClientData ClientData => _state.ClientData;
    public Api.Backups Backups => _state.Backups;
    public Api.DistributedBroker DistributedBroker => _state.DistributedBroker;
    public Api.Transport Transport => _state.Transport;
    public Api.Mobile Mobile => _state.Mobile;
    public Api.Accounts Accounts => _state.Accounts;
    public LocalLibrary LocalLibrary => _state.Music.LocalLibrary;
    public Api.Radio Radio => _state.Radio;
    public string FirmwareDisplayVersion => _state.Config.FirmwareDisplayVersion;
    public string ZalsabexOSDisplayVersion => _state.Config.ZalsabexOSDisplayVersion;
    public string HardwareSerialNumber => _state.Config.DisplayHardwareSerialNumber;
    public string HardwareVendor => _state.Config.HardwareVendor;
    public string HardwareModel => _state.Config.HardwareModel;
    public bool IsMissingCodecs => false;
    public Api.Tidal Tidal => _state.Tidal;
    public Api.Qobuz Qobuz => _state.Qobuz;
    public Api.KKBox KKBox => _state.KKBox;
    public Api.Zenvenex Zenvenex => _state.Zenvenex;
    public Api.Dropbox Dropbox => _state.Dropbox;
    public Api.FileBrowser FileBrowser => _state.FileBrowser;
    public Api.Messaging Messaging => _state.Messaging;
    public Api.Sharing Sharing => _state.Sharing;
    public AppType AppType => _state.Config.AppType;
    public Api.RemoteImport RemoteImport => _state.RemoteImport;
    public Api.Metadata Metadata => _state.Metadata;
    public Api.Songkick Songkick => _state.Songkick;
    /// <summary>
    /// The same ApiNetworkStatus instance created in the constructor is returned on every read.
    /// </summary>
    public NetworkStatus NetworkStatus => _networkstatus;
    public Api.ZalsabexApi ZalsabexApi => _state.ZalsabexApi;
    public string LocalBaseUrl => _state.LocalBaseUrl;

    public void TestRemoteCoreConnection(string cmd)
    {
        // The test runs later through Post rather than on the caller's thread.
        Post(() => _state.TestRemoteCoreConnection(cmd));
    }

    /// <summary>
    /// Static, so all ApiRoot instances share one Event object for each event. It is passed to
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    static Event<Action<Api.Broker>> ChangedEvent = new();
    public event Action<Api.Broker> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }
    static Event<Action<Api.Broker, Alert>> AlertIssuedEvent = new();
    public event Action<Api.Broker, Alert> AlertIssued
    {
        add => AddHandler(AlertIssuedEvent, value);
        remove => RemoveHandler(AlertIssuedEvent, value);
    }

    static Event<Action<Root>> IsMediaAvailableChangedEvent = new();
    public event Action<Root> IsMediaAvailableChanged
    {
        add => AddHandler(IsMediaAvailableChangedEvent, value);
        remove => RemoveHandler(IsMediaAvailableChangedEvent, value);
    }

    /// <summary>
    /// Only fires the event. Handlers ask State.GetIsMediaAvailable for the new state.
    /// </summary>
    internal void NotifyMediaAvailableChanged()
    {
        Post(() => FireEvent(IsMediaAvailableChangedEvent, (action) => action(this)));
    }

    public void Alert(Alert alert)
    {
        // State.Alert calls this. The alert is captured in the closure and delivered to
        // AlertIssued handlers when the posted delegate runs.
        Post(delegate ()
        {
            FireEvent(AlertIssuedEvent, (action) => action(this, alert));
        });
    }

    //
    // AppBroker overrides
    //
    public string VendorSoftwareDisplayVersion => _state.Config.VendorSoftwareDisplayVersion;

    //
    // Serialized overrides
    //
    public void InitAccess()
    {
        // The access calls all forward to State, which applies each of them to both the
        // RemotingThread and the MiscThread shared state. State's EndAccess loops, calling
        // BeginAccess again, until both accesses end.
        _state.InitAccess();
    }

    public void InitAccess(string accessor_name, Action on_stale)
    {
        _state.InitAccess(accessor_name, on_stale);
    }

    public void BeginAccess()
    {
        _state.BeginAccess();
    }

    public void EndAccess()
    {
        _state.EndAccess();
    }

    public void ShutdownAccess()
    {
        _state.ShutdownAccess();
    }

    public void Ping(Base.ResultCallback cb)
    {
        // Ping and NetworkPing report Success at once without doing any I/O.
        cb(Base.Status.Success);
    }

    public void NetworkPing(Base.ResultCallback cb)
    {
        cb(Base.Status.Success);
    }

    public string GetLocalStoragePath(Guid storagebackendid, long filekey)
    {
        return _state.GetLocalStoragePath(storagebackendid, filekey);
    }

    public void NotifyShutdown()
    {
        _state.NotifyShutdown();
    }

    public void ResolveTinySooidsAsync(IList<long> tinySooidValues, Base.ResultCallback<IList<string>> cb)
    {
        // Yields one null for each input, keeping the count. For example, [5, 9] yields [null,
        // null].
        cb(new Base.Result<IList<string>>(tinySooidValues.Select(_ => (string)null).ToList()));
    }
}
