/*
 * Makes this box's own display act as a zone display. The constructor loads or creates a
 * persistent display key. Init registers a pairing callback with the host. Activate, Deactivate
 * and UpdateSettings are forwarded to the paired service object when there is one, and only
 * recorded locally when there is not. The pairing callback reconciles the recorded state with the
 * zone the page reports. All shared fields are guarded by _stateLock. A generation counter and an
 * in-flight count decide which replies may commit. Static helpers parse HDMI ELD files, judge DRM
 * connector status and pick local endpoint ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Transport
{
    internal class RockDisplayDevice : IZoneDisplay, IDisposable
    {
        /// <summary>
        /// One audio output as seen by the RAAT servers: the machine that owns it and its endpoint
        /// id, if it has one. This is the input that PickLocalEndpointIds filters.
        /// </summary>
        internal readonly record struct RaatOutput(Guid MachineId, Sooid? EndpointId);

        /// <summary>
        /// Fixes both machine ids at construction but calls the device source again on every Find,
        /// so each lookup sees the current set of outputs.
        /// </summary>
        internal sealed class LocalEndpointLookup
        {
            readonly Guid _localMachineId;
            readonly Guid? _lastMachineId;
            readonly Func<IEnumerable<RaatOutput>> _devices;

            public LocalEndpointLookup(Guid localMachineId, Guid? lastMachineId, Func<IEnumerable<RaatOutput>> devices)
            {
                _localMachineId = localMachineId;
                _lastMachineId = lastMachineId;
                _devices = devices;
            }

            /// <summary>
            /// Re-enumerates devices on each call; the result is a new list that the caller may
            /// keep.
            /// </summary>
            public IReadOnlyList<Sooid> Find() => PickLocalEndpointIds(_localMachineId, _lastMachineId, _devices());
        }

        /// <summary>
        /// The host used by the public constructor. It draws on State settings, the Module's
        /// registration and RAAT servers, and the ELD files under /proc. The internal constructor
        /// can take any other IRockDisplayHost instead.
        /// </summary>
        private sealed class ProductionHost : IRockDisplayHost
        {
            readonly State _state;
            readonly Module _module;
            readonly LocalEndpointLookup _localLookup;
            /// <summary>
            /// Cache lifetime in milliseconds for the ELD scan that HdmiMonitorName and
            /// HdmiConnected share.
            /// </summary>
            const long HdmiMonitorNameTtlMs = 3000L;
            string _cachedHdmiMonitorName;
            bool _cachedHdmiConnected;
            /// <summary>
            /// Starts one TTL in the past so the first query scans at once. For example, built at
            /// tick 10000 this holds 7000, and a query at 10000 sees 3000, which is not below the
            /// TTL.
            /// </summary>
            long _hdmiMonitorNameReadAtMs = Environment.TickCount64 - HdmiMonitorNameTtlMs;

            public ProductionHost(State state, Module module)
            {
                _state = state;
                _module = module;
                // The machine ids are read once here; the lambda reads module.RaatServers afresh
                // each time Find runs.
                _localLookup = new LocalEndpointLookup(
                    Eldelin.MachineId.GetMachineId(),
                    Eldelin.MachineId.GetLastMachineId(),
                    () => module.RaatServers.SelectMany(srv =>
                        srv.Devices.Select(dev => new RaatOutput(srv.MachineId, dev.Endpoint?.EndpointId))));
            }

            public string DisplayName
            {
                get
                {
                    // A null or empty machine name falls back to "ROCK", which then feeds
                    // LegacyAutoNameForHost.
                    var machineName = _state.Settings.MachineName;
                    if (string.IsNullOrEmpty(machineName)) return "ROCK";
                    return machineName;
                }
            }

            // The ELD scan is cached briefly so repeated name/connection queries do not
            // hit /proc each time.
            void RefreshHdmiEld()
            {
                // Within 3000 ms of the last scan both cached values are returned unchanged. The
                // timestamp is set before the scan, so a failed scan is also cached for the full
                // TTL.
                long now = Environment.TickCount64;
                if (now - _hdmiMonitorNameReadAtMs < HdmiMonitorNameTtlMs) return;
                _hdmiMonitorNameReadAtMs = now;
                // One scan sets both the connection flag and the name, so the two values always
                // come from the same read.
                _cachedHdmiConnected = ReadHdmiEld(out _cachedHdmiMonitorName);
            }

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

            /// <summary>
            /// Parses every eld#* file under each /proc/asound/card* directory and combines them
            /// through SelectHdmiSink. A single unreadable file is skipped, while any other
            /// exception during the scan yields not connected with a null name.
            /// </summary>
            static bool ReadHdmiEld(out string monitorOut)
            {
                monitorOut = null;
                try
                {
                    // With no ALSA proc tree there are no sinks to read, so the result is
                    // disconnected with no name.
                    if (!Directory.Exists("/proc/asound")) return false;
                    var sinks = new List<(bool, bool, string)>();
                    foreach (var cardDir in Directory.EnumerateDirectories("/proc/asound", "card*"))
                    {
                        foreach (var eldFile in Directory.EnumerateFiles(cardDir, "eld#*"))
                        {
                            string[] lines;
                            try
                            {
                                lines = File.ReadAllLines(eldFile);
                            }
                            catch (Exception)
                            {
                                // An ELD file that vanishes or cannot be read between listing and
                                // reading is left out, not treated as a failure of the whole scan.
                                continue;
                            }
                            sinks.Add(ParseEld(lines));
                        }
                    }
                    var (connected, monitorName) = SelectHdmiSink(sinks);
                    monitorOut = monitorName;
                    return connected;
                }
                catch (Exception)
                {
                    monitorOut = null;
                    return false;
                }
            }

            /// <summary>
            /// Binds the static key loader to the fixed settings paths; tests call the static
            /// overload with their own paths.
            /// </summary>
            public DisplayKeyResult LoadOrCreateDisplayKey()
                => RockDisplayDevice.LoadOrCreateDisplayKey(SettingsDir, DisplayKeyFile);

            public void RegisterZoneDisplay(IZoneDisplay display, Action<IZoneDisplay> cb)
                => _module.RegisterZoneDisplay(display, cb);

            public void UnregisterZoneDisplay(IZoneDisplay display)
                => _module.UnregisterZoneDisplay(display);

            /// <summary>
            /// Filters outputs to this machine or the last known machine id; see
            /// PickLocalEndpointIds.
            /// </summary>
            public IReadOnlyList<Sooid> FindLocalEndpointIds() => _localLookup.Find();
        }

        private static Logger Log = new Logger(null, null, null, new string[] { "transport/rockdisplay" }, null, false);

        readonly IRockDisplayHost _host;
        readonly string _uniqueId;
        /// <summary>
        /// False when the key only lives for this process; Init logs that display identity will
        /// reset on restart.
        /// </summary>
        readonly bool _keyPersisted;

        /// <summary>
        /// Stored as an int so Interlocked.Exchange can make Init run only once.
        /// </summary>
        int _initialized = 0;
        /// <summary>
        /// Stored as an int so Interlocked.CompareExchange can make Dispose run only once.
        /// </summary>
        int _disposed = 0;
        /// <summary>
        /// The paired service object, or null while unpaired. It is written under _stateLock, and
        /// is volatile because UpdateSettings reads it outside the lock.
        /// </summary>
        volatile IZoneDisplay _apiZoneDisplay = null;
        /// <summary>
        /// The zone this display believes it is showing, null when inactive. It is committed only
        /// by successful current replies, by unpaired commands, or at link-up.
        /// </summary>
        Sooid? _activeZone = null;
        /// <summary>
        /// Bumped by every Activate, every Deactivate, each non-null pairing and Dispose. A reply
        /// commits only if its generation is still the latest. A send that throws rolls the counter
        /// back only if no newer number was taken.
        /// </summary>
        int _commandGeneration = 0;
        /// <summary>
        /// Set when a Deactivate was accepted while unpaired, so the next link-up must assert a
        /// Stop on the page. A later Activate or a successful deactivate clears it.
        /// </summary>
        bool _deactivateUndelivered = false;
        bool _userOff = false;
        /// <summary>
        /// Number of Activate or Deactivate sends whose reply has not yet been seen. Each send
        /// decrements it exactly once through its settled flag.
        /// </summary>
        int _commandsInFlight = 0;
        /// <summary>
        /// Zone of the latest Activate sent on the current pairing that has not replied yet. A
        /// Deactivate and every pairing clear it.
        /// </summary>
        Sooid? _unsettledActivateZone = null;
        /// <summary>
        /// Last non-null settings given to Activate or UpdateSettings; link-up re-delivers them
        /// with the held zone.
        /// </summary>
        volatile JDictionary _lastSettings = null;
        Action<IZoneDisplay> _changed = null;

        readonly object _stateLock = new object();
        internal const string SettingsDir = "/zalsabex/data/MachineSettings";
        internal const string DisplayKeyFile = "/zalsabex/data/MachineSettings/display_key";
        internal const string DrmClassDir = "/sys/class/drm";

        /// <summary>
        /// Snapshot for building a replacement device; the four values match the constructor's four
        /// optional parameters in order. While any command is in flight the active zone is reported
        /// as null rather than a value that a pending reply may change.
        /// </summary>
        internal RebuildState CaptureForRebuild()
        {
            lock (_stateLock)
            {
                Sooid? activeZone = _commandsInFlight > 0 ? null : _activeZone;
                return new RebuildState(activeZone, _lastSettings,
                    _deactivateUndelivered, _unsettledActivateZone);
            }
        }

        /// <summary>
        /// Production entry point: wraps State and Module in a ProductionHost and passes on any
        /// captured rebuild state.
        /// </summary>
        public RockDisplayDevice(State state, Module module,
            Sooid? initialActiveZoneId = null, JDictionary initialSettings = null,
            bool initialDeactivateUndelivered = false,
            Sooid? initialUnsettledActivateZone = null)
            : this(new ProductionHost(state, module), initialActiveZoneId,
                initialSettings, initialDeactivateUndelivered,
                initialUnsettledActivateZone)
        {
        }

        /// <summary>
        /// Loads the display key at once, so UniqueId stays fixed for the object's lifetime. The
        /// initial values restore state captured by CaptureForRebuild.
        /// </summary>
        internal RockDisplayDevice(IRockDisplayHost host, Sooid? initialActiveZoneId = null,
            JDictionary initialSettings = null,
            bool initialDeactivateUndelivered = false,
            Sooid? initialUnsettledActivateZone = null)
        {
            _host = host;
            _activeZone = initialActiveZoneId;
            _lastSettings = initialSettings;
            _deactivateUndelivered = initialDeactivateUndelivered;
            _unsettledActivateZone = initialUnsettledActivateZone;

            var keyResult = host.LoadOrCreateDisplayKey();
            _uniqueId = keyResult.Key;
            _keyPersisted = keyResult.Persisted;
        }

        // Exposed for tests: loads the persistent per-box unique device key from
        // <see cref="DisplayKeyFile"/>, generating and persisting a new one (UUID string) on
        // first boot.
        internal static DisplayKeyResult LoadOrCreateDisplayKey(string settingsDir, string keyFile)
        {
            if (File.Exists(keyFile))
            {
                try
                {
                    // Trimming drops a trailing newline or spaces. A file holding only whitespace
                    // counts as empty and falls through to be rewritten with a fresh key.
                    var existing = File.ReadAllText(keyFile).Trim();
                    if (!String.IsNullOrEmpty(existing))
                    {
                        Log.WriteInfo("ROCK display_key loaded: " + existing);
                        return new DisplayKeyResult(existing, true);
                    }
                }
                catch (Exception e)
                {
                    // Exists but unreadable: use an ephemeral identity rather than
                    // overwrite a key the next boot may read fine.
                    Log.WriteError("ROCK display_key exists but could not be read; using "
                        + "an EPHEMERAL key for this boot and NOT overwriting the file so "
                        + "a later boot can retry: " + e.Message);
                    return new DisplayKeyResult(Guid.NewGuid().ToString(), false);
                }
                // Exists but empty: rewrite a fresh key below.
            }
            // The key is written to a side file and then moved over the real path with overwrite,
            // so the key file is replaced in one move rather than written in place.
            var generated = Guid.NewGuid().ToString();
            var tempFile = keyFile + ".tmp";
            try
            {
                Directory.CreateDirectory(settingsDir);
                File.WriteAllText(tempFile, generated);
                File.Move(tempFile, keyFile, true);
                Log.WriteInfo("ROCK display_key created: " + generated);
                return new DisplayKeyResult(generated, true);
            }
            catch (Exception e)
            {
                // Not writable: run with an ephemeral key this boot.
                Log.WriteError("ROCK display_key could not be persisted; identity is "
                    + "EPHEMERAL and will not survive restart: " + e.Message);
                try
                {
                    // Removes any leftover side file; a failure here is ignored because the
                    // ephemeral key is returned either way.
                    File.Delete(tempFile);
                }
                catch (Exception) { }
                // The generated key is still used for this boot, marked as not persisted.
                return new DisplayKeyResult(generated, false);
            }
        }

        /// <summary>
        /// Must run once, after construction. It logs the key state and registers the pairing
        /// callback; a second call only logs a warning.
        /// </summary>
        public void Init()
        {
            if (Interlocked.Exchange(ref _initialized, 1) != 0)
            {
                Log.WriteWarning("ROCK display device Init called more than once; ignoring.");
                return;
            }

            // The warning spells out what an ephemeral key costs, so a box with a read-only data
            // path can be diagnosed.
            if (!_keyPersisted)
            {
                Log.WriteError("ROCK display_key is EPHEMERAL (not persisted to "
                    + "/zalsabex/data/MachineSettings/display_key): the display zone's saved "
                    + "name/enable state and the browser cross-link will reset on every "
                    + "restart until /zalsabex is writable. display_key=" + _uniqueId);
            }

            // Register the callback that accepts the paired service ZoneDisplay object.
            _host.RegisterZoneDisplay(this, serviceDisplay =>
            {
                // The zone the page says it shows; a null serviceDisplay means the link went down.
                Sooid? reportedZone = serviceDisplay?.ActiveZoneId;
                int generation = 0;
                Sooid? deliveryZone = null;
                JDictionary deliverySettings = null;
                bool doDeactivate = false;
                bool doAdopt = false;
                bool doBelieve = false;
                bool doClaim = false;
                bool userOffStop = false;
                // Decides under the lock what to send, then sends outside it. With a held zone it
                // re-delivers that zone. With none it claims, deactivates, asserts user-off or
                // adopts, in that order of priority. If a command is in flight and the page
                // reports another zone, the page is believed.
                lock (_stateLock)
                {
                    _apiZoneDisplay = serviceDisplay;
                    if (serviceDisplay != null)
                    {
                        // A new pairing voids replies still due from the old object, because
                        // StillCurrent then fails. It also lets the deactivate-on-connect reply
                        // tell whether anything followed it.
                        generation = ++_commandGeneration;

                        deliveryZone = _activeZone;
                        deliverySettings = _lastSettings;
                        if (deliveryZone == null)
                        {
                            // A Stop is pending, but a newer Activate has not replied yet and the
                            // page already shows its zone. That Activate supersedes the Stop, so
                            // the zone is taken as held and the Stop record dropped.
                            if (_deactivateUndelivered
                                && _unsettledActivateZone != null
                                && reportedZone == _unsettledActivateZone)
                            {
                                _activeZone = reportedZone;
                                deliveryZone = reportedZone;
                                _deactivateUndelivered = false;
                                doClaim = true;
                                doBelieve = true;
                            }
                            else if (_deactivateUndelivered)
                            {
                                doDeactivate = true;
                            }
                            else if (_userOff && reportedZone != null)
                            {
                                // The user disabled this display but the Stop was
                                // never delivered; just assert inactive.
                                doDeactivate = true;
                                userOffStop = true;
                            }
                            else if (reportedZone != null)
                            {
                                // The page shows a zone this object has no record of; it is taken
                                // over as held without sending anything.
                                _activeZone = reportedZone;
                                doAdopt = true;
                            }
                        }
                        else if (_commandsInFlight > 0 && reportedZone != null
                            && reportedZone != deliveryZone)
                        {
                            // The held zone may be overtaken by the unacked command, and the
                            // page's zone is treated as the newer truth.
                            _activeZone = reportedZone;
                            deliveryZone = reportedZone;
                            doBelieve = true;
                        }

                        // Cleared on every non-null pairing, so the record only ever refers to
                        // Activates sent on the current pairing.
                        _unsettledActivateZone = null;
                    }
                }

                if (doBelieve)
                {
                    Log.WriteInfo("ROCK display linked up reporting zone "
                        + reportedZone.Value.ToString() + " while a client command was "
                        + "still unacked; believing the page over "
                        + (doClaim ? "a Stop we had not delivered, which the newer "
                            + "Activate supersedes" : "the zone we held"));
                }

                if (serviceDisplay != null)
                {
                    // Activating with null settings would reset the page's stored display
                    // settings, as the warning below says. When the page already shows the held
                    // zone and no settings are known, nothing is sent.
                    if (deliveryZone != null && deliverySettings == null
                        && reportedZone == deliveryZone)
                    {
                        Log.WriteInfo("ROCK display reconnected already showing zone "
                            + deliveryZone.Value.ToString() + " and we hold no settings "
                            + "for it; leaving the page as it is");
                    }
                    else if (deliveryZone != null)
                    {
                        if (deliverySettings == null)
                        {
                            Log.WriteWarning("ROCK display re-activating zone "
                                + deliveryZone.Value.ToString() + " with no known "
                                + "settings; the page's stored display settings will "
                                + "be reset");
                        }
                        // The outcome of this re-activation is only logged; it changes neither
                        // _activeZone nor _commandsInFlight.
                        serviceDisplay.Activate(deliveryZone.Value, deliverySettings, result =>
                        {
                            if (result.IsFailure)
                            {
                                Log.WriteWarning("ROCK display re-activation of zone "
                                    + deliveryZone.Value.ToString() + " failed: "
                                    + (string)result.Status);
                            }
                        });
                        Log.WriteInfo("ROCK display reconnected, re-activating zone "
                            + deliveryZone.Value.ToString());
                    }
                    else if (doDeactivate)
                    {
                        if (userOffStop)
                        {
                            Log.WriteInfo("ROCK display linked up still showing a zone "
                                + "the user had turned off; asserting deactivate on "
                                + "the page");
                        }
                        // The Stop record is cleared on success only if no command or pairing came
                        // after this link-up. On failure it is kept, so the next link-up retries
                        // the Stop.
                        var checkGeneration = generation;
                        serviceDisplay.Deactivate(result =>
                        {
                            if (result.IsFailure)
                            {
                                Log.WriteWarning("ROCK display deactivate-on-connect "
                                    + "failed: " + (string)result.Status
                                    + (userOffStop
                                        ? "; the user-off assertion will be retried "
                                        + "on the next link-up" : "; keeping the "
                                        + "undelivered-Stop record so the next link-up "
                                        + "retries it"));
                            }
                            else
                            {
                                lock (_stateLock)
                                {
                                    if (checkGeneration == _commandGeneration)
                                        _deactivateUndelivered = false;
                                }
                            }
                        });
                        if (!userOffStop)
                        {
                            Log.WriteInfo("ROCK display linked up after a Stop/Disable "
                                + "we could not deliver, asserting deactivate on the page");
                        }
                    }
                    else if (doAdopt)
                    {
                        Log.WriteInfo("ROCK display linked up showing zone "
                            + reportedZone.Value.ToString() + " that this process had "
                            + "no record of; adopting it");
                    }
                }
                // Raised on every callback, including unpairing, so listeners re-read state even
                // when no command was sent.
                _changed?.Invoke(this);
            });

            Log.WriteInfo("ROCK display device registered, display_key=" + _uniqueId);
        }

        public void Dispose()
        {
            // Runs once. Bumping the generation makes any reply still on its way fail
            // StillCurrent, so nothing commits after disposal.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0) return;
            lock (_stateLock)
            {
                // Any delivery still completing is void from here.
                _commandGeneration++;
            }
            // Unregisters outside the lock, after the generation bump.
            _host.UnregisterZoneDisplay(this);
        }

        // IZoneDisplay

        string IZoneDisplay.Type => "rock";

        string IZoneDisplay.UniqueId => _uniqueId;

        // Tracked directly by this object (not derived from _apiZoneDisplay.ActiveZoneId)
        // so that state is known even before the service ZoneDisplay callback fires.
        Sooid? IZoneDisplay.ActiveZoneId => _activeZone;

        /// <summary>
        /// Enable/disable is supported; SetUserOff records the choice that link-up acts on.
        /// </summary>
        bool IZoneDisplay.SupportsEnableDisable => true;

        /// <summary>
        /// Only records the flag; it has an effect solely in the pairing callback when the page
        /// reports a zone while none is held.
        /// </summary>
        void IZoneDisplay.SetUserOff(bool userOff)
        {
            lock (_stateLock)
            {
                _userOff = userOff;
            }
        }

        /// <summary>
        /// For example, a monitor named "Kitchen" gives "Kitchen on HDMI". With no monitor name and
        /// an empty machine name the result is "ROCK Display". The production host caches the name
        /// for up to 3 s.
        /// </summary>
        string IZoneDisplay.AutoName
        {
            get
            {
                // Prefer the HDMI monitor name when present; otherwise fall back to the
                // machine-name auto-name. Read at query time, not cached here.
                var monitorName = _host.HdmiMonitorName;
                if (String.IsNullOrEmpty(monitorName)) return LegacyAutoNameForHost(_host);
                return monitorName + " on HDMI";
            }
        }

        // The machine-name auto-name.
        string IZoneDisplay.LegacyAutoName => LegacyAutoNameForHost(_host);

        /// <summary>
        /// Shared by AutoName and LegacyAutoName so both fall back to the same text.
        /// </summary>
        static string LegacyAutoNameForHost(IRockDisplayHost host)
            => host.DisplayName + " Display";

        /// <summary>
        /// This display is not tied to a single endpoint; LocalEndpointIds lists the candidates
        /// instead.
        /// </summary>
        Sooid? IZoneDisplay.AssociatedEndpointId => null;

        // Every local audio endpoint id there is.
        IReadOnlyList<Sooid> IZoneDisplay.LocalEndpointIds => _host.FindLocalEndpointIds();

        Api.Product IZoneDisplay.Product => null;

        /// <summary>
        /// Asks to be enabled automatically only while an HDMI sink reports both a valid ELD and a
        /// present monitor.
        /// </summary>
        bool IZoneDisplay.WantsAutoEnable => _host.HdmiConnected;

        /// <summary>
        /// Paired: counts the send, records the zone as unsettled and sends with an intercepting
        /// callback that commits only on success of the current generation. Unpaired: commits
        /// locally and reports success, and link-up delivers the zone later. Either way the
        /// caller's callback is posted to the calling thread.
        /// </summary>
        void IZoneDisplay.Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            // Saved so the settings can be rolled back if the send throws; null settings never
            // overwrite known ones.
            var lastSettings = _lastSettings;
            if (settings != null) _lastSettings = settings;
            IZoneDisplay api;
            int generation;
            Sooid? priorUnsettled;
            lock (_stateLock)
            {
                api = _apiZoneDisplay;
                generation = ++_commandGeneration;
                priorUnsettled = _unsettledActivateZone;
                if (api != null)
                {
                    _commandsInFlight++;
                    _unsettledActivateZone = zone_id;
                }
            }
            if (api != null)
            {
                // Shared between the reply and the throw path so the in-flight count drops exactly
                // once, whichever runs first.
                bool settled = false;
                void intercepting(Result result)
                {
                    bool committed = false;
                    lock (_stateLock)
                    {
                        if (!settled)
                        {
                            // Exactly once per command.
                            settled = true;
                            _commandsInFlight--;
                            // Only the latest command clears the unsettled record; an older reply
                            // must not erase the zone of a newer Activate.
                            if (generation == _commandGeneration)
                                _unsettledActivateZone = null;
                            // A failed or superseded reply leaves _activeZone as it was, but the
                            // caller still receives the result.
                            if (result.IsSuccess && StillCurrent(api, generation))
                            {
                                _activeZone = zone_id;
                                _deactivateUndelivered = false;
                                committed = true;
                            }
                        }
                    }
                    // Changed is raised outside the lock, so listeners that call back into this
                    // object do not run while the lock is held.
                    if (committed) _changed?.Invoke(this);
                    cx.Post(() => cb_result(result), null, null);
                }
                bool delivered = false;
                try
                {
                    api.Activate(zone_id, settings, intercepting);
                    delivered = true;
                }
                finally
                {
                    // If api.Activate throws, this undoes the optimistic bookkeeping and the
                    // exception still propagates to the caller. The generation is restored only
                    // when no newer command has taken a number since.
                    if (!delivered)
                    {
                        lock (_stateLock)
                        {
                            // The send threw: settle the census once and undo the
                            // optimistic accounting.
                            if (!settled)
                            {
                                settled = true;
                                _commandsInFlight--;
                            }
                            _unsettledActivateZone = priorUnsettled;
                            _lastSettings = lastSettings;
                            if (_commandGeneration == generation)
                                _commandGeneration--;
                        }
                    }
                }
            }
            else
            {
                // No paired API ZoneDisplay yet: record the zone locally; the callback
                // wired in Init() delivers it when the service pairs.
                lock (_stateLock)
                {
                    // An Activate while unpaired supersedes any pending Stop, so the Stop record
                    // is dropped along with any unsettled zone.
                    _activeZone = zone_id;
                    _deactivateUndelivered = false;
                    _unsettledActivateZone = null;
                }
                _changed?.Invoke(this);
                cx.Post(() => cb_result(Status.Success), null, null);
            }
        }

        // Only replies for the latest command, sent on the current (or no) paired object,
        // may commit.
        private bool StillCurrent(IZoneDisplay target, int generation)
        {
            if (generation != _commandGeneration) return false;
            var current = _apiZoneDisplay;
            // A null current object means the link dropped after sending. Unpairing does not bump
            // the generation, so such a reply still commits if nothing newer was issued.
            return object.ReferenceEquals(current, target) || current == null;
        }

        /// <summary>
        /// Mirrors Activate, with a successful current reply committing no zone. While unpaired it
        /// records an undelivered Stop, which the next link-up asserts on the page.
        /// </summary>
        void IZoneDisplay.Deactivate(ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            IZoneDisplay target;
            int generation;
            Sooid? priorUnsettled;
            lock (_stateLock)
            {
                // A Stop supersedes any unsettled activate; the record is restored if
                // this Deactivate's delivery throws at the send boundary.
                target = _apiZoneDisplay;
                generation = ++_commandGeneration;
                priorUnsettled = _unsettledActivateZone;
                _unsettledActivateZone = null;
                // Only real sends are counted, so CaptureForRebuild and link-up see commands
                // awaiting a reply.
                if (target != null) _commandsInFlight++;
            }
            if (target != null)
            {
                bool settled = false;
                void intercepting(Result result)
                {
                    bool committed = false;
                    lock (_stateLock)
                    {
                        if (!settled)
                        {
                            // Exactly once per command.
                            settled = true;
                            _commandsInFlight--;
                            // Unlike Activate, the reply does not touch the unsettled record,
                            // because it was already cleared when this Stop was issued.
                            if (result.IsSuccess && StillCurrent(target, generation))
                            {
                                _activeZone = null;
                                _deactivateUndelivered = false;
                                committed = true;
                            }
                        }
                    }
                    if (committed) _changed?.Invoke(this);
                    cx.Post(() => cb_result(result), null, null);
                }
                bool delivered = false;
                try
                {
                    target.Deactivate(intercepting);
                    delivered = true;
                }
                finally
                {
                    if (!delivered)
                    {
                        lock (_stateLock)
                        {
                            if (!settled)
                            {
                                settled = true;
                                _commandsInFlight--;
                            }
                            // Restores the Activate record this Stop had cleared, since the Stop
                            // never reached the page.
                            _unsettledActivateZone = priorUnsettled;
                            if (_commandGeneration == generation)
                                _commandGeneration--;
                        }
                    }
                }
            }
            else
            {
                lock (_stateLock)
                {
                    _activeZone = null;
                    _deactivateUndelivered = true;
                }
                _changed?.Invoke(this);
                cx.Post(() => cb_result(Status.Success), null, null);
            }
        }

        /// <summary>
        /// Settings are forwarded without generation or in-flight accounting. Non-null settings are
        /// remembered so the next link-up re-activation carries them. Unpaired calls report success
        /// at once.
        /// </summary>
        void IZoneDisplay.UpdateSettings(JDictionary settings, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            if (settings != null) _lastSettings = settings;
            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.UpdateSettings(settings, result =>
                {
                    cx.Post(() => cb_result(result), null, null);
                });
            }
            else
            {
                // No paired API object yet: remember the settings only.
                cx.Post(() => cb_result(Status.Success), null, null);
            }
        }

        /// <summary>
        /// Lock-free add and remove: the combined delegate is rebuilt and swapped in with
        /// CompareExchange, retrying if another thread changed it in between.
        /// </summary>
        event Action<IZoneDisplay> IZoneDisplay.Changed
        {
            add
            {
                Action<IZoneDisplay> current;
                Action<IZoneDisplay> updated;
                do
                {
                    current = _changed;
                    updated = current + value;
                } while (Interlocked.CompareExchange(ref _changed, updated, current) != current);
            }
            remove
            {
                Action<IZoneDisplay> current;
                Action<IZoneDisplay> updated;
                do
                {
                    current = _changed;
                    updated = current - value;
                } while (Interlocked.CompareExchange(ref _changed, updated, current) != current);
            }
        }

        // Parses one kernel ELD blob (/proc/asound/card*/eld#*):
        // (eldValid, monitorPresent, monitorName).
        internal static (bool, bool, string) ParseEld(IEnumerable<string> lines)
        {
            bool eldValid = false;
            // For each key the last line seen wins, except that an empty monitor_name never
            // replaces an earlier name.
            bool monitorPresent = true;
            string monitorName = null;
            foreach (var line in lines)
            {
                // Only trailing whitespace is stripped, so an indented line does not match a key.
                var trimmed = line.TrimEnd();
                string value;
                if (TryEldValue(trimmed, "eld_valid", out value))
                {
                    // Any value other than exactly "1", such as "0" or "yes", counts as false.
                    eldValid = value == "1";
                }
                else if (TryEldValue(trimmed, "monitor_present", out value))
                {
                    // monitor_present is optional; absent means not known to be unplugged.
                    monitorPresent = value == "1";
                }
                else if (TryEldValue(trimmed, "monitor_name", out value)
                    && !String.IsNullOrEmpty(value))
                {
                    monitorName = value;
                }
            }
            return (eldValid, monitorPresent, monitorName);
        }

        // Connected if any sink is live; prefers the first live sink that carries a
        // monitor name.
        internal static (bool, string) SelectHdmiSink(
            IEnumerable<(bool eldValid, bool monitorPresent, string name)> sinks)
        {
            bool hdmiConnected = false;
            string monitorName = null;
            foreach (var sink in sinks)
            {
                // For example, sinks (valid, present, null), (valid, present, "A") and (valid,
                // present, "B") give (true, "A"). A lone (valid, not present, "X") gives (false,
                // null), because an unplugged sink's name is ignored.
                if (!(sink.eldValid && sink.monitorPresent)) continue;
                hdmiConnected = true;
                if (String.IsNullOrEmpty(monitorName) && !String.IsNullOrEmpty(sink.name))
                {
                    monitorName = sink.name;
                }
            }
            return (hdmiConnected, monitorName);
        }

        // Endpoint ids of devices belonging to this machine or to the last known
        // machine id.
        internal static IReadOnlyList<Sooid> PickLocalEndpointIds(Guid localMachineId,
            Guid? lastMachineId,
            IEnumerable<RaatOutput> devices)
        {
            var ids = new List<Sooid>();
            foreach (var device in devices)
            {
                // With lastMachineId null only the local id matches, since a Guid never equals a
                // null Guid?.
                if (device.MachineId != localMachineId
                    && device.MachineId != lastMachineId)
                {
                    continue;
                }
                var endpointId = device.EndpointId;
                // Outputs without an endpoint are skipped. Duplicates are kept, and order follows
                // the device enumeration.
                if (endpointId != null) ids.Add(endpointId.Value);
            }
            return ids;
        }

        private static bool TryEldValue(string line, string key, out string value)
        {
            value = null;
            // Line and key must share their leading characters; the key is then followed by a
            // space, a tab or the end of the line.
            if (!line.StartsWith(key)) return false;
            // "eld_valid_foo" must not answer to "eld_valid".
            if (line.Length > key.Length && line[key.Length] != ' '
                && line[key.Length] != '\t') return false;
            // For example, "monitor_name\tLiving Room" gives "Living Room", and a bare
            // "monitor_name" gives an empty value.
            value = line.Substring(key.Length).Trim();
            return true;
        }

        // Disconnected only when every connector reports "disconnected".
        // Unknown state (sysfs unreadable, no nodes) favors connected.
        internal static bool EvaluateDisplayConnected(
            IReadOnlyList<string> statuses, bool sysReadable)
        {
            // Unreadable sysfs or no connector nodes count as connected, so a display is never
            // judged absent merely for lack of data.
            if (!sysReadable || statuses.Count == 0) return true;
            foreach (var status in statuses)
            {
                // For example, "disconnected\n" and "connected\n" give true, while
                // "disconnected\n" alone gives false; any other text, such as "unreadable", counts
                // as connected.
                if (status.Trim() != "disconnected") return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the status file of each card*-* connector under /sys/class/drm and judges the
        /// result with EvaluateDisplayConnected.
        /// </summary>
        internal static bool IsDisplayConnected()
        {
            var statuses = new List<string>();
            bool readable = false;
            try
            {
                foreach (var dir in Directory.EnumerateDirectories(DrmClassDir, "card*-*"))
                {
                    var statusFile = Path.Combine(dir, "status");
                    // A connector directory without a status file adds nothing to the list.
                    if (!File.Exists(statusFile)) continue;
                    try
                    {
                        statuses.Add(File.ReadAllText(statusFile));
                    }
                    catch (Exception)
                    {
                        // A status file that exists but cannot be read is recorded as
                        // "unreadable", which counts as connected.
                        statuses.Add("unreadable");
                    }
                }
                readable = true;
            }
            catch (Exception)
            {
                // If the DRM directory cannot be enumerated, the state is unknown and
                // EvaluateDisplayConnected returns connected.
                readable = false;
            }
            return EvaluateDisplayConnected(statuses, readable);
        }
    }
}
