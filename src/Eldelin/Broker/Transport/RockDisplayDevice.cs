using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Base;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// Seam over the Module/Zone plumbing this device needs. The production
    /// implementation forwards to the real Module/Zone instances; tests inject a
    /// fake so the device can be exercised without a live Core.
    /// </summary>
    internal interface IRockDisplayHost
    {
        string DisplayName { get; }
        string HdmiMonitorName { get; }
        bool HdmiConnected { get; }
        DisplayKeyResult LoadOrCreateDisplayKey();
        void RegisterZoneDisplay(IZoneDisplay display, System.Action<IZoneDisplay> cb);
        void UnregisterZoneDisplay(IZoneDisplay display);
        Sooid? FindLocalSystemOutputEndpointId();
    }

    /// <summary>
    /// Result of the display-key load step. <see cref="Persisted"/> is false when
    /// the key is only held in memory (key-file read failure, or a write failure);
    /// in that case the saved enable state and the cross-link cannot survive a
    /// restart and the caller should warn.
    /// </summary>
    internal readonly struct DisplayKeyResult
    {
        public readonly string Key;
        public readonly bool Persisted;
        public DisplayKeyResult(string key, bool persisted)
        {
            Key = key;
            Persisted = persisted;
        }
    }

    /// <summary>
    /// A zone-display device for ROCK's local HDMI output. It does no rendering
    /// of its own; it only surfaces the display entry in the zone picker and
    /// cross-links it to the local system-output endpoint via
    /// AssociatedEndpointId.
    ///
    /// It holds a stable per-device unique id so the display zone can be
    /// associated across reconnects. The id is persisted at
    /// /zalsabex/data/MachineSettings/display_key.
    /// </summary>
    internal class RockDisplayDevice : IZoneDisplay, IDisposable
    {
        private readonly IRockDisplayHost _host;
        private readonly string _uniqueId;
        private readonly bool _keyPersisted;
        /// <summary>
        /// Set once through Interlocked.Exchange in Init; any value but zero means registration
        /// already happened.
        /// </summary>
        private int _initialized;
        private int _disposed;
        /// <summary>
        /// Replaced from the registration callback on another thread, hence volatile; null while no
        /// service proxy is connected.
        /// </summary>
        private volatile IZoneDisplay _apiZoneDisplay;
        private Sooid? _activeZoneId;
        /// <summary>
        /// Last non-null settings, replayed to a new proxy on reconnect so re-activation keeps the
        /// zone's settings.
        /// </summary>
        private volatile JDictionary _lastSettings;
        private Action<IZoneDisplay> _changed;

        internal const string SettingsDir = "/zalsabex/data/MachineSettings";
        internal const string DisplayKeyFile = "/zalsabex/data/MachineSettings/display_key";

        public RockDisplayDevice(State state, Module module)
            : this(new ProductionHost(state, module))
        {
        }

        internal RockDisplayDevice(IRockDisplayHost host)
        {
            _host = host;
            // The key is fixed for the object's life; a non-persisted key still works, it just
            // changes on the next restart.
            DisplayKeyResult keyResult = host.LoadOrCreateDisplayKey();
            _uniqueId = keyResult.Key;
            _keyPersisted = keyResult.Persisted;
        }

        /// <summary>
        /// Loads the persisted display key from <paramref name="keyFile"/>
        /// (trimmed), or generates and - on success - persists a fresh GUID.
        /// Persisted is false when the key is read back only from an unreadable
        /// key file (NOT overwritten, so a later boot can retry) or when it could
        /// not be written to disk; the caller warns and runs with the in-memory
        /// key.
        /// </summary>
        internal static DisplayKeyResult LoadOrCreateDisplayKey(string settingsDir, string keyFile)
        {
            // An existing file whose trimmed content is empty falls through and is replaced with a
            // fresh key.
            if (File.Exists(keyFile))
            {
                try
                {
                    string existing = File.ReadAllText(keyFile).Trim();
                    if (!string.IsNullOrEmpty(existing))
                    {
                        Log.WriteInfo("ROCK display_key loaded: " + existing);
                        return new DisplayKeyResult(existing, true);
                    }
                }
                catch (Exception ex)
                {
                    // Do NOT overwrite: the file may hold a valid key that will be
                    // readable on a later boot. Run with an ephemeral key for this
                    // boot only.
                    Log.WriteError("ROCK display_key exists but could not be read; using an EPHEMERAL key for this boot and NOT overwriting the file so a later boot can retry: " + ex.Message);
                    return new DisplayKeyResult(Guid.NewGuid().ToString(), false);
                }
            }

            string fresh = Guid.NewGuid().ToString();
            // Writing to a .tmp and then moving it over the key file means a crash mid-write never
            // leaves a truncated display_key.
            string tmpFile = keyFile + ".tmp";
            try
            {
                Directory.CreateDirectory(settingsDir);
                File.WriteAllText(tmpFile, fresh);
                File.Move(tmpFile, keyFile, overwrite: true);
                Log.WriteInfo("ROCK display_key created: " + fresh);
                return new DisplayKeyResult(fresh, true);
            }
            catch (Exception ex)
            {
                // Persist failed. Run with the in-memory key, but make sure no
                // partial .tmp is left next to the real file.
                Log.WriteError("ROCK display_key could not be persisted; identity is EPHEMERAL and will not survive restart: " + ex.Message);
                // Cleanup is best effort; a failed delete must not hide the in-memory key being
                // returned.
                try { File.Delete(tmpFile); } catch (Exception) { }
                return new DisplayKeyResult(fresh, false);
            }
        }

        /// <summary>
        /// Registers this display with the host. Only the first call has an
        /// effect; later calls are ignored.
        /// </summary>
        public void Init()
        {
            // Exchange both tests and sets the flag, so two racing callers cannot both register.
            if (Interlocked.Exchange(ref _initialized, 1) != 0)
            {
                Log.WriteWarning("ROCK display device Init called more than once; ignoring.");
                return;
            }

            if (!_keyPersisted)
            {
                Log.WriteError("ROCK display_key is EPHEMERAL (not persisted to /zalsabex/data/MachineSettings/display_key): the display zone's saved name/enable state and the browser cross-link will reset on every restart until /zalsabex is writable. display_key=" + _uniqueId);
            }

            _host.RegisterZoneDisplay(this, (serviceDisplay) =>
            {
                // Adopt the new proxy BEFORE notifying Changed, so a
                // re-activation driven by the signal reaches the new proxy.
                _apiZoneDisplay = serviceDisplay;
                // Re-activate only if a zone was active before the proxy changed; a null proxy
                // means disconnected and there is nothing to replay.
                if (_apiZoneDisplay != null && _activeZoneId.HasValue)
                {
                    Sooid zoneId = _activeZoneId.Value;
                    _apiZoneDisplay.Activate(zoneId, _lastSettings, (result) =>
                    {
                        if (result.IsFailure)
                        {
                            Log.WriteWarning("ROCK display re-activation of zone " + zoneId + " failed: " + (string)result.Status);
                        }
                    });
                    Log.WriteInfo("ROCK display reconnected, re-activating zone " + zoneId);
                }
                _changed?.Invoke(this);
            });
            Log.WriteInfo("ROCK display device registered, display_key=" + _uniqueId);
        }

        public void Dispose()
        {
            // Unregister runs at most once even if Dispose is called repeatedly or concurrently.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }
            _host.UnregisterZoneDisplay(this);
        }

        #region IZoneDisplay

        string IZoneDisplay.Type => "rock";
        string IZoneDisplay.UniqueId => _uniqueId;
        Sooid? IZoneDisplay.ActiveZoneId => _activeZoneId;

        // We implement UpdateSettings, so opt in to the Enable/Disable
        // affordance.
        bool IZoneDisplay.SupportsEnableDisable => true;

        // The attached HDMI monitor's name when known, otherwise the
        // host-based legacy name.
        string IZoneDisplay.AutoName
        {
            get
            {
                string monitor = _host.HdmiMonitorName;
                // E.g. monitor "LG TV" gives "LG TV via HDMI"; with no monitor name and machine
                // "Den" it gives "Den Display".
                return string.IsNullOrEmpty(monitor) ? LegacyAutoNameForHost(_host) : monitor + " via HDMI";
            }
        }

        // The "<hostname> Display" default.
        string IZoneDisplay.LegacyAutoName => LegacyAutoNameForHost(_host);

        private static string LegacyAutoNameForHost(IRockDisplayHost host)
        {
            return host.DisplayName + " Display";
        }

        // Attach to the local system-output endpoint.
        Sooid? IZoneDisplay.AssociatedEndpointId => _host.FindLocalSystemOutputEndpointId();

        // HDMI has no product/serial, so no product page.
        Eldelin.Broker.Api.Product IZoneDisplay.Product => null;

        // Auto-enable follows whether an HDMI monitor is connected.
        bool IZoneDisplay.WantsAutoEnable => _host.HdmiConnected;

        void IZoneDisplay.Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result)
        {
            // The result callback is always posted back to the calling thread.
            CallingThread cx = CallingThread.Current;
            if (settings != null)
            {
                _lastSettings = settings;
            }
            // With a proxy, the zone id is recorded only after the proxy reports success; without
            // one, activation succeeds locally at once.
            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.Activate(zone_id, settings, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        _activeZoneId = zone_id;
                        _changed?.Invoke(this);
                    }
                    cx.Post(() => cb_result(result));
                });
                return;
            }
            _activeZoneId = zone_id;
            _changed?.Invoke(this);
            cx.Post(() => cb_result(Status.Success));
        }

        void IZoneDisplay.Deactivate(ResultCallback cb_result)
        {
            // See Activate: the callback is posted back to the calling thread.
            CallingThread cx = CallingThread.Current;
            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.Deactivate((result) =>
                {
                    if (result.IsSuccess)
                    {
                        _activeZoneId = null;
                        _changed?.Invoke(this);
                    }
                    cx.Post(() => cb_result(result));
                });
                return;
            }
            _activeZoneId = null;
            _changed?.Invoke(this);
            cx.Post(() => cb_result(Status.Success));
        }

        // Forward enable/disable and rename settings to the backing zone
        // display when one is connected.
        void IZoneDisplay.UpdateSettings(JDictionary settings, ResultCallback cb_result)
        {
            // See Activate: the callback is posted back to the calling thread.
            CallingThread cx = CallingThread.Current;
            if (settings != null)
            {
                _lastSettings = settings;
            }
            if (_apiZoneDisplay != null)
            {
                // Without a proxy, settings are only stored in _lastSettings and success is
                // reported.
                _apiZoneDisplay.UpdateSettings(settings, (result) => cx.Post(() => cb_result(result)));
                return;
            }
            cx.Post(() => cb_result(Status.Success));
        }

        event Action<IZoneDisplay> IZoneDisplay.Changed
        {
            add
            {
                // Lock-free add: retry the CompareExchange until no other thread swapped the
                // delegate between read and write.
                Action<IZoneDisplay> comparand = _changed;
                while (true)
                {
                    Action<IZoneDisplay> newval = comparand + value;
                    Action<IZoneDisplay> snapshot = Interlocked.CompareExchange(ref _changed, newval, comparand);
                    if (object.ReferenceEquals(snapshot, comparand))
                    {
                        break;
                    }
                    comparand = snapshot;
                }
            }
            remove
            {
                // Same retry loop as add; removing a handler that is not subscribed leaves the
                // delegate unchanged.
                Action<IZoneDisplay> comparand = _changed;
                while (true)
                {
                    Action<IZoneDisplay> newval = comparand - value;
                    Action<IZoneDisplay> snapshot = Interlocked.CompareExchange(ref _changed, newval, comparand);
                    if (object.ReferenceEquals(snapshot, comparand))
                    {
                        break;
                    }
                    comparand = snapshot;
                }
            }
        }

        #endregion

        /// <summary>
        /// Parses /proc/asound/cardX/eldY content. Pure function, so it is
        /// testable without sysfs. An absent eld_valid is treated as invalid;
        /// an absent monitor_present is treated as present. An empty
        /// monitor_name is ignored.
        /// </summary>
        internal static (bool Valid, bool Present, string MonitorName) ParseEld(IEnumerable<string> lines)
        {
            bool valid = false;
            // Defaults mean a file with no lines yields (false, true, null): not valid, so not
            // connected.
            bool present = true;
            string monitorName = null;
            foreach (string raw in lines)
            {
                string line = raw.TrimEnd();
                if (TryEldValue(line, "eld_valid", out string v))
                {
                    // Only the exact value "1" counts; "0", "yes" or an empty value all read as
                    // false.
                    valid = v == "1";
                }
                else if (TryEldValue(line, "monitor_present", out v))
                {
                    present = v == "1";
                }
                else if (TryEldValue(line, "monitor_name", out v) && !string.IsNullOrEmpty(v))
                {
                    monitorName = v;
                }
            }
            return (valid, present, monitorName);
        }

        /// <summary>
        /// Aggregates the per-file ELD results: /proc/asound has one eldY per
        /// HDMI sink, so a dead sink must not shadow a live monitor. Connected
        /// when any sink is valid and present; the name is the first non-empty
        /// name among those sinks.
        /// </summary>
        internal static (bool Connected, string MonitorName) SelectHdmiSink(IEnumerable<(bool Valid, bool Present, string MonitorName)> sinks)
        {
            bool connected = false;
            string monitorName = null;
            // E.g. sinks (false,true,"A"), (true,true,null), (true,true,"B") give (true, "B").
            foreach ((bool valid, bool present, string sinkMonitorName) in sinks)
            {
                if (valid && present)
                {
                    connected = true;
                    if (string.IsNullOrEmpty(monitorName) && !string.IsNullOrEmpty(sinkMonitorName))
                    {
                        monitorName = sinkMonitorName;
                    }
                }
            }
            return (connected, monitorName);
        }

        // Exact-key matcher: "eld_valid 1" matches, "eld_valid_x 1" does not.
        // Covers eld_valid, monitor_present and monitor_name alike.
        private static bool TryEldValue(string line, string key, out string value)
        {
            value = null;
            if (!line.StartsWith(key))
            {
                return false;
            }
            // The key must be followed by whitespace or end the line; a bare "eld_valid" matches
            // with an empty value.
            if (line.Length > key.Length && line[key.Length] != ' ' && line[key.Length] != '\t')
            {
                return false;
            }
            value = line.Substring(key.Length).Trim();
            return true;
        }

        private static Logger Log = new Logger(categories: new[] { "transport/rockdisplay" });

        /// <summary>The real Module/Zone forwarding for the device seam.</summary>
        private sealed class ProductionHost : IRockDisplayHost
        {
            public ProductionHost(State state, Module module)
            {
                _state = state;
                _module = module;
                // Machine id, cached: it is immutable for the process lifetime.
                _localMachineId = MachineId.GetMachineId();
            }

            // The machine name, or "ROCK" when none is set.
            public string DisplayName
            {
                get
                {
                    string machineName = _state.Settings.MachineName;
                    return string.IsNullOrEmpty(machineName) ? "ROCK" : machineName;
                }
            }

            // The /proc/asound ELD parse is read lazily and cached for a short
            // TTL. Any IO failure yields Connected=false rather than throwing.
            private readonly State _state;
            private readonly Module _module;
            private readonly Guid _localMachineId;
            private Sooid? _cachedEndpointId;

            private const long HdmiMonitorNameTtlMs = 3000;
            private string _cachedHdmiMonitorName;
            private bool _cachedHdmiConnected;
            /// <summary>
            /// Starts one TTL in the past so the very first read refreshes instead of returning
            /// empty cache fields.
            /// </summary>
            private long _hdmiMonitorNameReadAtMs = Environment.TickCount64 - HdmiMonitorNameTtlMs;

            public string HdmiMonitorName
            {
                get
                {
                    RefreshHdmiEld();
                    return _cachedHdmiMonitorName;
                }
            }

            public bool HdmiConnected
            {
                get
                {
                    RefreshHdmiEld();
                    return _cachedHdmiConnected;
                }
            }

            private void RefreshHdmiEld()
            {
                long now = Environment.TickCount64;
                // With the 3000 ms TTL, a read at 1000 after a refresh at 0 returns cached values;
                // at 3000 it rereads.
                if (now - _hdmiMonitorNameReadAtMs < HdmiMonitorNameTtlMs)
                {
                    return;
                }
                // The timestamp is set before reading, so a failed read is also cached for the
                // full TTL.
                _hdmiMonitorNameReadAtMs = now;
                // Not locked; concurrent callers may both reread or see name and connected state
                // from different refreshes.
                _cachedHdmiConnected = ReadHdmiEld(out _cachedHdmiMonitorName);
            }

            private static bool ReadHdmiEld(out string monitorOut)
            {
                monitorOut = null;
                try
                {
                    // /proc/asound has one eldY per HDMI sink; SelectHdmiSink
                    // aggregates them. Only existing files are read.
                    if (!Directory.Exists("/proc/asound"))
                    {
                        return false;
                    }
                    List<(bool, bool, string)> sinks = new List<(bool, bool, string)>();
                    foreach (string card in Directory.EnumerateDirectories("/proc/asound", "card*"))
                    {
                        foreach (string eldFile in Directory.EnumerateFiles(card, "eld#*"))
                        {
                            string[] eld;
                            try
                            {
                                eld = File.ReadAllLines(eldFile);
                            }
                            catch (Exception)
                            {
                                // One unreadable eld file is skipped so it cannot hide other
                                // sinks.
                                continue;
                            }
                            sinks.Add(ParseEld(eld));
                        }
                    }
                    (bool connected, string monitorName) = SelectHdmiSink(sinks);
                    monitorOut = monitorName;
                    return connected;
                }
                catch (Exception)
                {
                    monitorOut = null;
                    return false;
                }
            }

            public DisplayKeyResult LoadOrCreateDisplayKey() => RockDisplayDevice.LoadOrCreateDisplayKey(SettingsDir, DisplayKeyFile);

            public void RegisterZoneDisplay(IZoneDisplay display, Action<IZoneDisplay> cb)
            {
                _module.RegisterZoneDisplay(display, cb);
            }

            public void UnregisterZoneDisplay(IZoneDisplay display)
            {
                _module.UnregisterZoneDisplay(display);
            }

            // Find this machine's system-output endpoint among the server audio
            // devices. Once resolved, the id is cached for the process lifetime
            // so the AssociatedEndpointId cross-link stays stable.
            public Sooid? FindLocalSystemOutputEndpointId()
            {
                // Only a found id is cached; a miss returns null and the device list is searched
                // again next time.
                if (_cachedEndpointId.HasValue)
                {
                    return _cachedEndpointId;
                }
                foreach (Eldelin.Broker.Api.RaatServerAudioDevice dev in _module.RaatServerAudioDevices)
                {
                    // The endpoint must be a system output and belong to this machine's id, so
                    // outputs of other machines are never linked.
                    if (dev is RaatServerAudioDevice raatDev && raatDev.IsSystemOutput && raatDev.MachineId == _localMachineId)
                    {
                        _cachedEndpointId = raatDev.EndpointId;
                        return _cachedEndpointId;
                    }
                }
                return null;
            }
        }
    }
}
