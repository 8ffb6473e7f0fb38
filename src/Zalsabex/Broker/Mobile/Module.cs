/*
 * Keeps this core reachable from the mobile service and lets that service's requests in. It
 * announces the core's names, local and public endpoints and service credentials through a
 * MelveTro proxy, and it caches the keypairs fetched from that service, which Authorize uses to
 * decrypt JSON request bodies. It follows broker load, account and machine status through State
 * events and starts a port-forward verification whenever one of them changes. Verification runs
 * one attempt at a time under a two-minute limit, and concurrent callers share its result. Public
 * getters go through Read and mutators through Post. Init must run after construction, because
 * verification does nothing until it has.
 */
using Base;
using Meltelio;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.Logging;
using Zalsabex.MultiNAT;
using Zalsabex.ServiceProxies.MelveTro;
using Eldelin;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Zalsabex.BitsManagement;
using Zalsabex.JSONExtensions;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public partial class Module : SharedObject<Module, MobileThread>, Api.Mobile
    {
        /// <summary>
        /// Used only by GetIPInfo to describe callers from outside the local network.
        /// </summary>
        private readonly GeoIp.Proxy _geoip = new GeoIp.Proxy();
        private readonly State _state;
        /// <summary>
        /// One proxy serves both the announce calls and the keypair lookups.
        /// </summary>
        private readonly ServiceProxies.MelveTro.Proxy _melvetro = new ServiceProxies.MelveTro.Proxy(null);
        /// <summary>
        /// Credential records keyed by name, changed only by UpdateCredentials and copied into
        /// every announcement.
        /// </summary>
        private JDictionary _credentials = new JDictionary();
        private readonly Zalsabex.Audio.UPnP.DeviceTracker _upnp_devicetracker;
        private readonly Broker.NAT_PMP.DeviceTracker _natpmp_devicetracker;
        /// <summary>
        /// Set at the end of Init; until then VerifyPortForwardInternal returns Success without
        /// testing anything.
        /// </summary>
        private bool _did_init;
        /// <summary>
        /// Null means automatic port selection, which is what PortSelectMode reports.
        /// </summary>
        private int? _manual_port;
        private bool _is_remote_access_enabled;
        private readonly EldelinSettings _setting_manual_port = new EldelinSettings("zalsabex_mobile_manual_port");
        private readonly EldelinSettings _setting_is_remote_access_enabled = new EldelinSettings("zalsabex_mobile_is_remote_access_enabled");
        /// <summary>
        /// Holds the remote access status in numeric form, written by _TransitionRemoteAccessStatus
        /// and read back by the constructor.
        /// </summary>
        private readonly EldelinSettings _last_remote_access_status = new EldelinSettings("zalsabex_mobile_last_remote_access_status");
        private RemoteAccessStatus _remoteaccessstatus = RemoteAccessStatus.NotReady;
        private IPAddress _localipaddress;
        private PhysicalAddress _physicaladdress;
        /// <summary>
        /// These addresses, with _localipaddress, feed Announce; each one that is null is left out
        /// of the endpoint lists.
        /// </summary>
        private string _externalipaddress;
        private string _externalipv6address;
        private string _routerexternalipaddress;
        public string[] DiscoveryDomains { get; private set; } = Array.Empty<string>();
        private string _reasonfornotready;
        /// <summary>
        /// Keyed by keypairId; an entry counts only while the current time is inside its receive
        /// key's validity window.
        /// </summary>
        private Dictionary<string, Zalsabex.ServiceProxies.MelveTro.KeypairResponse> _keypairs = new();
        private List<(int, string)> _obfuscationmap = new();
        /// <summary>
        /// All three must hold; for example, LoggedIn and Licensed while the library is still
        /// loading (NotReady) is not connectible, and verification is skipped.
        /// </summary>
        private bool _isConnectible => _accountStatus == AccountStatus.LoggedIn && _machineStatus == MachineStatus.Licensed && _brokerLoadStatus == BrokerLoadStatus.Ready;
        /// <summary>
        /// RouterSupportsUPnP is true as soon as this map holds one or more root devices.
        /// </summary>
        private Dictionary<IPAddress, RootDevice> _upnp_rootdevice_by_ip = new();
        private Dictionary<IPAddress, (EventSubscription, EventPropertyValueDelegate)> _upnp_eventsubscription_by_ip = new();
        /// <summary>
        /// 24 * 60 * 60 = 86400, the number of seconds in a day.
        /// </summary>
        private int _upnp_pinhole_leasetime = 24 * 60 * 60;
        private Dictionary<IPAddress, Broker.NAT_PMP.Device> _natpmp_device_by_ip = new();
        private Dictionary<string, string> _verification_lookup = new();
        private Dictionary<IPAddress, string> _unsupported_upnp_by_ip = new();
        private Dictionary<string, DateTime> _deduped_upnp_messages = new();
        private Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile", "roonmobiledebug", BitsManagement.Bits.Gate(new[] { "zalsabex.broker.core.roonmobile_debug" }), null, null, false);

        private TailscaleStatus _tailscalestatus;
        private const string TailscaleBinaryPath = "/zalsabex/app/tailscale/tailscale";
        private const string TailscaleStatePath = "/zalsabex/data/tailscaled.state";
        /// <summary>
        /// Init's periodic timer starts a Tailscale poll at this interval without awaiting it.
        /// </summary>
        private const int TailscalePollSeconds = 60;
        private const int TailscaleExecTimeoutMs = 10000;
        private bool _tailscale_poll_inflight;
        private bool _tailscale_poll_requeue;
        private bool _tailscale_requeue_immediate;
        private int _tailscale_unhealthy_streak;

        /// <summary>
        /// These three cached values are replaced only by the change handlers, and only when they
        /// differ, so repeated events with the same status do not start new verifications.
        /// </summary>
        private BrokerLoadStatus _brokerLoadStatus;
        private AccountStatus _accountStatus;
        private MachineStatus _machineStatus;

        private int _upnp_pinhole_seq;
        private int _natpmp_mapping_seq;
        private bool _natpmp_lock;
        private bool _natpmp_restart_lock;

        // MultiNAT Verification
        private bool _multinat_enabled;
        /// <summary>
        /// Keypair types passed to GetKeypair; Authorize always asks for the API type.
        /// </summary>
        private const string KeypairTypeApi = "api";
        private const string KeypairTypePlayback = "playback";
        private bool _multinat_success;
        /// <summary>
        /// After this long the shared result is Canceled, though the attempt itself is not stopped.
        /// </summary>
        private TimeSpan VerificationTimeout = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Shared by every caller that arrives while _verification_in_progress is set, so they all
        /// await the same outcome.
        /// </summary>
        private Task<Result> _verification_task;
        private bool _verification_in_progress;

        private ConnectivityLogger ConnectivityLog;
        /// <summary>
        /// When true, Authorize passes bodies through without decryption and MultipartRelatedSink
        /// returns the unencrypted sink.
        /// </summary>
        private readonly bool NoMobileAuth;
        private MultiNatLogger MultiNatLog;

        /// <summary>
        /// One-line JSON of the last announcement sent, used to skip unforced announces that would
        /// repeat it.
        /// </summary>
        private string _last_announce_json;

        private TranscodeManager _transcodeManager;
        private const int RadioSessionIdleLimitMinutes = 120;

        private readonly Dictionary<string, MobileRadioSession> _radioSessions = new();

        /// <summary>
        /// Subscribes to State events, caches the current statuses, and sets up the UPnP and
        /// NAT-PMP trackers and the saved remote access status. Tracker failures are logged and do
        /// not stop construction.
        /// </summary>
        public Module(State state)
        {
            _state = state;

            // The handlers are attached before the status fields are read, so a change between the
            // two steps is still seen by a handler.
            _state.LoadStatus.Changed += ev_loadstatus_changed;
            _state.Accounts.Changed += ev_accounts_changed;
            _state.Updates.Changed += ev_updates_changed;

            // Seeds the cached statuses so the first change event compares against real values
            // rather than enum defaults.
            _brokerLoadStatus = GetBrokerLoadStatus(_state.LoadStatus);
            _accountStatus = _state.Accounts.AccountStatus;
            _machineStatus = _state.Accounts.MachineStatus;

            if (!_state.Config.MobileSupported)
                throw new InvalidOperationException("mobile not supported");

            // The same bit value decides the settings of both this logger and the MultiNAT logger
            // below.
            ConnectivityLog = new ConnectivityLogger(Log.WithPrefix("remoteconnectivity"), Bits.Get("zalsabex.broker.core.roonmobile_disable_connecivity_trace"));

            // ZalsabexMobile MultiNAT
            _multinat_enabled = Bits.Get("zalsabex.broker.core.roonmobile_multinat.prod").GetBool(true);

            MultiNatLog = new MultiNatLogger(Log.WithPrefix("multinat"), Bits.Get("zalsabex.broker.core.roonmobile_disable_connecivity_trace"));
            // A logger set here on MultiNATManager through a static call rather than on an
            // instance.
            MultiNATManager.SetLogger(MultiNatLog);

            try
            {
                (_upnp_devicetracker, bool first) = Zalsabex.Audio.UPnP.DeviceTracker.Retain();
                _upnp_devicetracker.DeviceFound += ev_upnp_devicefound;
                _upnp_devicetracker.DeviceLost += ev_upnp_devicelost;
                _upnp_devicetracker.InvalidDevice += ev_upnp_invaliddevice;
                // Handlers are attached before Start so devices found right away are not missed.
                _upnp_devicetracker.Start();

                if (first && !_upnp_devicetracker.ListeningToMulticast)
                {
                    _state.Alert(new Alert(AlertType.Error, "Mobile", "upnp_multicast_listen_failed", null, null, false));
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Mobile.Module::Constructor", ex);
            }

            try
            {
                // Set up in its own try so a NAT-PMP failure does not undo the UPnP setup above,
                // or the reverse.
                _natpmp_devicetracker = new();
                _natpmp_devicetracker.DeviceFound += ev_natpmp_devicefound;
            }
            catch (Exception ex)
            {
                Log.WriteException("Mobile.Module::Constructor", ex);
            }

            // A missing or unparseable saved status falls back to NotReady rather than failing
            // construction.
            if (_last_remote_access_status.Exists && Enum.TryParse(_last_remote_access_status.String, out RemoteAccessStatus value))
            {
                _remoteaccessstatus = value;
            }
            else
            {
                _remoteaccessstatus = RemoteAccessStatus.NotReady;
            }
        }

        /// <summary>
        /// Announces are repeated every 30 minutes, OnWithdrawTimer runs every 5, and expired
        /// keypairs are cleared hourly.
        /// </summary>
        private static readonly TimeSpan AnnouncePeriod = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan AnnounceCheckPeriod = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan KeypairCleanUpPeriod = TimeSpan.FromHours(1);

        /// <summary>
        /// Runs once on the mobile thread after the module is made: reads the saved port settings,
        /// starts playback transcoding, the radio session sweep, the network watch, the Tailscale
        /// poll, the keypair clean-up and the announce timers, registers the push commands that ask
        /// for an announce, and then announces and tests the port forward.
        /// </summary>
        public void Init()
        {
            // A saved port turns on manual mode; without the setting the mode is automatic.
            _manual_port = _setting_manual_port.Exists ? _setting_manual_port.Int : null;
            // Remote access is on unless it was turned off.
            _is_remote_access_enabled = !_setting_is_remote_access_enabled.Exists || _setting_is_remote_access_enabled.Bool;

            InitPlayback();
            InitZalsabexRadio();
            // Network reachability changes are handled by ev_networkchanged from here on.
            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;

            // Each tick starts PollTailscaleOnce without awaiting it, so a slow poll does not hold
            // the timer.
            CallingThread.Current.AddPeriodicTimer(TimeSpan.FromSeconds(TailscalePollSeconds), () =>
            {
                _ = PollTailscaleOnce();
                return false;
            }, null);
            CallingThread.Current.AddPeriodicTimer(KeypairCleanUpPeriod, () =>
            {
                CleanUpKeypairs();
                return false;
            }, null);
            CallingThread.Current.AddPeriodicTimer(AnnouncePeriod, OnAnnounceTimer, null);
            CallingThread.Current.AddPeriodicTimer(AnnounceCheckPeriod, OnWithdrawTimer, null);

            // Lets the mobile service push a request for a fresh announcement or a change of
            // interest to this core.
            PushCommands.Instance.Register("zalsabex", "mobile_announce", "Announce this core to the mobile service again.\n                In: { }", OnAnnounceRequested);
            PushCommands.Instance.Register("zalsabex", "mobile_interest_changed", "The mobile service's interest in this core changed.\n                In: { }", OnInterestChanged);

            // Set before the calls below so that the verification started here actually runs
            // instead of returning early.
            _did_init = true;
            RequestTailscaleStatusRefresh();
            // Forced, so the first announcement is always sent even if it matches one sent
            // earlier.
            Announce(true);
            _ = VerifyPortForwardInternal("init");
        }

        public bool IsSupported { get => _state.Config.MobileSupported; }

        private async Task<string> GetIPInfo(HttpRequest req)
        {
            var remote_ip = (req.RemoteEndPoint as IPEndPoint).Address;
            if (remote_ip.IsInternal())
                return "LocalNetwork";

            var result = await _geoip.Lookup(remote_ip.ToString());
            if (result.IsSuccess)
                return result.Value.State != null ? $"{result.Value.State} ({result.Value.Country}) - {remote_ip}" : $"{result.Value.Country} - {remote_ip}";

            return $"{remote_ip}";
        }

        private void CleanUpKeypairs()
        {
            // Iterates over a copy of the values so entries can be removed from the dictionary
            // inside the loop.
            foreach (var keypair in _keypairs.Values.ToList())
            {
                DateTime validFrom = DateTime.Parse(keypair.receiveKey.validFrom).ToUniversalTime();
                DateTime validTo = DateTime.Parse(keypair.receiveKey.validTo).ToUniversalTime();
                var now = DateTime.UtcNow;

                // The window includes validFrom and excludes validTo, the same test GetKeypair
                // uses; a key valid until 12:00 UTC is dropped from 12:00 on.
                if (now < validFrom || now >= validTo)
                {
                    _keypairs.Remove(keypair.keypairId);
                }
            }
        }


        /// <summary>
        /// Returns a cached keypair while its receive key is in its validity window; otherwise
        /// fetches it from MelveTro for this core's unique id, decrypts its three key fields with
        /// DecryptKey, caches it and returns it. A failed fetch throws with the service result in
        /// the message.
        /// </summary>
        private async Task<ServiceProxies.MelveTro.KeypairResponse> GetKeypair(string keypairid, string type)
        {
            if (_keypairs.TryGetValue(keypairid, out var result))
            {
                DateTime validFrom = DateTime.Parse(result.receiveKey.validFrom).ToUniversalTime();
                DateTime validTo = DateTime.Parse(result.receiveKey.validTo).ToUniversalTime();
                var now = DateTime.UtcNow;

                if (now >= validFrom && now < validTo)
                    return result;
            }

            // Query MelveTro for the keypair using type (we expect a keypair type but this may be a new keypair that we haven't loaded/cached yet)
            var MSresult = await _melvetro.GetZalsabexCoreKeypair(_state.Config.UniqueId.ToString(), type, keypairid, default);
            if (MSresult.IsSuccess)
            {
                result = MSresult.Value;
                result.transmitKey.publicKey = DecryptKey(result.transmitKey.publicKey);
                result.receiveKey.publicKey = DecryptKey(result.receiveKey.publicKey);
                result.receiveKey.privateKey = DecryptKey(result.receiveKey.privateKey);
                // Stored under the keypairId returned by the service, so later lookups hit the
                // cache.
                _keypairs[result.keypairId] = result;
                return result;
            }
            throw new Exception($"couldn't get keypair {keypairid}: {MSresult}");
        }

        /// <summary>
        /// Picks the multipart sink for a response: plain when NoMobileAuth is set, otherwise one
        /// that encrypts with the given keypair.
        /// </summary>
        private IMultipartRelatedSink MultipartRelatedSink(Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp, HttpTransaction tx)
        {
            if (NoMobileAuth)
            {
                return new MultipartRelatedSink(tx);
            }
            else
            {
                return new EncryptedMultipartRelatedSink(kp, tx);
            }
        }

        /// <summary>
        /// Reads the whole request body and calls ifok with the decoded JSON object and the
        /// keypair. Bodies that are not JSON reach ifok as null, with the keypair if the header
        /// named one. A missing keypair for a JSON body, a failed decrypt or a body that is not a
        /// JSON object throws instead of calling ifok.
        /// </summary>
        private async Task Authorize(HttpTransaction tx, Func<Base.JDictionary, Zalsabex.ServiceProxies.MelveTro.KeypairResponse, Task> ifok)
        {
            // A request with no Content-Type header is treated as not JSON.
            string contenttype = tx.Request.Headers.TryGetValue("Content-Type", out var cth) ? cth : "";
            var body = await tx.GetBytesBody();
            Base.JDictionary jsonbody = null;

            if (NoMobileAuth)
            {
                if (contenttype.Contains("application/json"))
                {
                    // Without auth the body is plain UTF-8 JSON and must decode to an object.
                    jsonbody = JSON.JsonDecode(Encoding.UTF8.GetString(body)) as JDictionary ?? throw new JSONException("JSON: the body is not a JSON object");
                }

                await ifok(jsonbody, null);
                return;
            }

            Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp = null;

            // The keypair is looked up only when the header is present; GetKeypair throws if the
            // service cannot supply it.
            if (tx.Request.Headers.TryGetValue("X-ZalsabexMobile-Keypair-Id", out var kpid))
                kp = await GetKeypair(kpid, KeypairTypeApi);

            if (contenttype.Contains("application/json"))
            {
                // An encrypted JSON body needs the keypair named in the X-ZalsabexMobile-Keypair-Id
                // header. Without that header the request is rejected here, not passed on with a
                // null keypair.
                if (kp is null)
                    throw new Exception("no keypair");

                int maxoverhead = ZalsabexPlatform.Invoke(993, 0);
                // The output buffer is the body length less the overhead value the platform call
                // returns.
                byte[] output = new byte[body.Length - maxoverhead];

                // Both keys are hex strings taken from the keypair's receive key and turned into
                // bytes here.
                var transmit_public_key = Eldelin.Utils.ConvertFromBase16(kp.receiveKey.publicKey);
                var receive_private_key = Eldelin.Utils.ConvertFromBase16(kp.receiveKey.privateKey);

                var result = ZalsabexPlatform.Invoke(128321, 0, body, output, body.Length, transmit_public_key, receive_private_key);

                // Any non-zero return is a failure, and its code is carried in the exception
                // message.
                if (result != 0)
                    throw new Exception($"decrypt failed: {result}");

                // Decodes the decrypted bytes as UTF-8 JSON.
                jsonbody = JSON.JsonDecode(Encoding.UTF8.GetString(output)) as JDictionary ?? throw new JSONException("JSON: the body is not a JSON object");
            }

            await ifok(jsonbody, kp);
        }

        // Credentials

        internal void UpdateCredentials(string key, JDictionary val)
        {
            // Runs inside Post; a null value removes the key. The unforced announce afterwards
            // sends nothing if the credentials ended up as they were.
            Post(clientcx =>
            {
                if (val is not null)
                    _credentials[key] = val;
                else
                    _credentials.Remove(key);

                Announce(false);
            });
        }

        /// <summary>
        /// Tells the mobile service how to reach this core: its names, the mobile API's local and
        /// public endpoints and the streaming services' credentials. An unforced announce is sent
        /// only when the announcement differs from the last one sent.
        /// </summary>
        private async void Announce(bool force)
        {
            var endpoints = new List<string>();
            var publicendpoints = new List<string>();
            // Without an HTTPS port both endpoint lists stay empty, though the announcement is
            // still built.
            if (_state.Server.HttpsPort.HasValue)
            {
                if (_localipaddress != null)
                    endpoints.Add(GetMobileApiUrl(_localipaddress.ToString()));
                if (_externalipaddress != null)
                    publicendpoints.Add(GetMobileApiUrl(_externalipaddress));
                if (_externalipv6address != null)
                    publicendpoints.Add(GetMobileApiUrl("[" + _externalipv6address.Trim(_bracket_trim_chars) + "]"));
            }

            var announcement = new Zalsabex.ServiceProxies.MelveTro.AnnounceRequest
            {
                core = new AnnounceZalsabexCore
                {
                    coreId = _state.Config.UniqueId.ToString(),
                    name = _state.Settings.MachineName,
                    platform = AppEnvironment.Platform,
                    osVersion = AppEnvironment.OSVersion,
                    displayVersion = Eldelin.Debug.Version.DisplayValue,
                    product = AppEnvironment.AppName,
                    deviceType = _state.Settings.DeviceType.ToString(),
                    deviceClass = _state.Settings.DeviceClass.ToString(),
                    isDev = AppEnvironment.IsDevEnvironment,
                    localEndpoints = endpoints,
                    publicEndpoints = publicendpoints,
                    credentials = new JDictionary(_credentials),
                }
            };

            var json = announcement.ToJson().ToOneLine();
            // Equal JSON text means nothing changed since the last send, so an unforced call stops
            // here.
            if (!force && json == _last_announce_json)
                return;
            // Recorded before the await, so an unforced announce made while this one is in flight
            // with the same content is skipped.
            _last_announce_json = json;

            Log.WriteDebug("announcing: " + AnnounceForLog(announcement));
            var result = await _melvetro.Announce(announcement);
            if (result.IsFailure)
            {
                Log.WriteWarning("announce failed: " + result);
                // The next unforced announce sends it again.
                if (_last_announce_json == json)
                    _last_announce_json = null;
            }
        }

        /// <summary>
        /// The mobile service's interest in this core changed: it gets a fresh announcement and the
        /// port forward is tested again.
        /// </summary>
        private void isInterestedChanged()
        {
            // Forced because the service asked, even if the content is unchanged.
            Announce(true);
            _ = VerifyPortForwardInternal("interest changed");
        }

        internal enum BrokerLoadStatus { NotReady, BackupInProgress, Ready, DatabaseCorrupt };

        /// <summary>
        /// Maps broker API LoadStatus into Mobile's internal BrokerLoadStatus.
        /// A corrupt or unavailable database wins over a backup in progress, which wins over
        /// any of the still-loading states; everything else is Ready.
        /// </summary>
        internal BrokerLoadStatus GetBrokerLoadStatus(Api.LoadStatus status)
        {
            if (status.IsDatabaseCorrupt || status.IsDatabaseStorageUnavailable)
                return BrokerLoadStatus.DatabaseCorrupt;
            else if (status.IsBackupInProgress)
                return BrokerLoadStatus.BackupInProgress;
            else if (status.IsStartup || status.IsTransportLoading || status.IsLibraryLoading || status.IsLibraryCleaningDatabase || status.IsLibraryUpgradingDatabase || status.IsLibraryLoadFailed)
                return BrokerLoadStatus.NotReady;
            else
                return BrokerLoadStatus.Ready;
        }

        /// <summary>
        /// Only a change in the mapped status counts; for example, moving between two loading
        /// states that both map to NotReady does not start a verification.
        /// </summary>
        private void ev_loadstatus_changed(Api.LoadStatus load_status)
        {
            var broker_status = GetBrokerLoadStatus(load_status);
            if (broker_status != _brokerLoadStatus)
            {
                _brokerLoadStatus = broker_status;
                // The returned task is not awaited; its outcome comes through the status fields.
                VerifyPortForwardInternal("load status changed");
            }
        }

        private void ev_accounts_changed(Api.Accounts accounts)
        {
            if (accounts.AccountStatus != _accountStatus || accounts.MachineStatus != _machineStatus)
            {
                _accountStatus = accounts.AccountStatus;
                _machineStatus = accounts.MachineStatus;
                VerifyPortForwardInternal("account status changed");
            }
        }

        /// <summary>
        /// An unforced announce, so it is sent only if the announcement text changed.
        /// </summary>
        private void ev_updates_changed(Api.Updates updates) => Announce(false);

        /// <summary>
        /// Flat-string form of the announce request for logging, with
        /// core.credentials replaced by its key list and the radianceToken
        /// removed from each service record's properties.
        /// </summary>
        internal static string AnnounceForLog(Zalsabex.ServiceProxies.MelveTro.AnnounceRequest announcement)
        {
            var json = announcement.ToJson();
            var core = (JDictionary)json["core"];

            // Replace the full credentials body with a key-only list.
            core["credentials"] = new JList(announcement.core.credentials.Keys);

            // Strip tokens from each service record.
            core["services"] = new JList(announcement.core.services.Select(ServiceForLog));

            // Only the copy made by ToJson is edited here, not the announcement object.
            return json.ToOneLine();
        }

        private static object ServiceForLog(object service)
        {
            // Copy the record without the radianceToken property; anything else is returned unchanged.
            if (service is not JDictionary sd) return service;
            if (!sd.TryGetValue("properties", out var propsv) || propsv is not JDictionary props) return service;
            if (!props.ContainsKey("radianceToken")) return service;

            // The token is removed from a new dictionary built from props rather than from props
            // itself.
            var filtered_props = new JDictionary(props);
            filtered_props.Remove("radianceToken");

            var filtered_service = new JDictionary(sd);
            filtered_service["properties"] = filtered_props;
            return filtered_service;
        }

        public RemoteAccessStatus RemoteAccessStatus => Read(self => self._remoteaccessstatus);

        /// <summary>
        /// Manual whenever a port was saved, otherwise Automatic.
        /// </summary>
        public PortSelectMode PortSelectMode => Read(self => self._manual_port.HasValue ? PortSelectMode.Manual : PortSelectMode.Automatic);

        public string LocalIPAddress => Read(self => self._localipaddress?.ToString());

        public string PhysicalAddress => Read(self => self._physicaladdress?.ToString());

        public string ExternalIPAddress => Read(self => self._externalipaddress);

        public string ExternalIPv6Address => Read(self => self._externalipv6address);

        public string RouterExternalIPAddress => Read(self => self._routerexternalipaddress);

        public string ReasonForNotReady => Read(self => self._reasonfornotready);

        // Snapshot of host Tailscale state for the Mobile page diagnostics row.
        public TailscaleStatus TailscaleStatus => Read(self => self._tailscalestatus);

        // UPnP
        public bool RouterSupportsUPnP => Read(self => self._upnp_rootdevice_by_ip.Count > 0);
        /// <summary>
        /// PCP and NAT-PMP support are always reported as false, whatever devices are tracked.
        /// </summary>
        public bool RouterSupportsPCP => false;
        public bool RouterSupportsNatPmp => false;

        /// <summary>
        /// The current port is the server's HTTPS port, which is null when HTTPS is not configured.
        /// </summary>
        public int? CurrentPort => Read(self => self._state.Server.HttpsPort);

        /// <summary>
        /// Always answers NotSupported through the callback, inside Post, and changes nothing.
        /// </summary>
        public void SetCurrentPort(int? value, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                cb_result(new Result(Status.NotSupported, "Manual port configuration not yet supported"));
            });
        }

        // === Port Verification & Router Setup ===
        private async Task<(Status, System.Net.IPAddress, JList)> GetLocalAddressForExternalConnection(AddressFamily af)
        {
            var log_json = new JList();
            log_json.Add($"{DateTime.UtcNow} getting local {af} address for external connections from OS");
            try
            {
                if (af == AddressFamily.InterNetwork && !Socket.OSSupportsIPv4)
                {
                    log_json.Add($"Looking for {af} address and runtime reports that OS doesn't support {af}");
                    return (Status.NotSupported, null, log_json);
                }

                if (af == AddressFamily.InterNetworkV6 && !Socket.OSSupportsIPv6)
                {
                    log_json.Add($"Looking for {af} address and runtime reports that OS doesn't support {af}");
                    return (Status.NotSupported, null, log_json);
                }

                // Resolved only to get a remote address of the wanted family for the route lookup.
                var host = await Dns.GetHostEntryAsync("www.google.com");
                var address = host.AddressList.FirstOrDefault(x => x.AddressFamily == af);
                if (address is null)
                {
                    log_json.Add($"didn't find an {af} host entry for www.google.com");
                    return (Status.NotSupported, null, log_json);
                }

                log_json.Add($"got {af} address for google.com: {address}");

                // Connecting a UDP socket sends no datagram; it only fixes the route, which fills
                // in the local endpoint.
                using var client = new UdpClient(af);
                var r = new Random();
                // Connect is synchronous, so it is run on the thread pool; Random.Next(1025,
                // 65535) picks a port from 1025 to 65534.
                await Task.Run(() =>
                {
                    client.Connect(address, r.Next(1025, 65535));
                });
                var local_ip = ((IPEndPoint)client.Client.LocalEndPoint).Address;
                log_json.Add($"local {af} address: {local_ip.ToString()}");

                return (Status.Success, local_ip, log_json);
            }
            catch (Exception ex)
            {
                log_json.Add($"got exception trying to get local {af} address: {ex.ToString()}");
            }

            return (Status.UnexpectedError, null, log_json);
        }

        /// <summary>
        /// Returns the first IPv4-capable adapter that has localip among its unicast addresses, or
        /// null if none has it. Adapters without IPv4 support are skipped even when the address is
        /// IPv6.
        /// </summary>
        private NetworkInterface GetNetworkInterfaceForLocalAddress(IPAddress localip)
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in interfaces)
            {
                Log.WriteDebug("getnetworkinterfaceforlocaladdress, adapter.Id: {0}, supports ipv4: {1}",
                    adapter.Id, adapter.Supports(NetworkInterfaceComponent.IPv4));

                if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    var unicast_addresses = adapter.GetIPProperties().UnicastAddresses;
                    foreach (var addr in unicast_addresses)
                    {
                        if (localip.Equals(addr.Address))
                        {
                            Log.WriteDebug("getnetworkinterfaceforlocaladdress returning, adapter.Id: {0}, supports ipv4: {1}",
                                adapter.Id, adapter.Supports(NetworkInterfaceComponent.IPv4));

                            return adapter;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Runs a verification for the UI and posts the result back to the caller's context through
        /// clientcx.
        /// </summary>
        public void VerifyPortForward(ResultCallback cb_result)
        {
            // Also refresh the host-side Tailscale status at the same time.
            Post(async clientcx =>
            {
                RequestTailscaleStatusRefresh();
                var result = await VerifyPortForwardInternal("called by UI");
                clientcx.Post(() => cb_result(result));
            });
        }

        private void _TransitionRemoteAccessStatus(RemoteAccessStatus newstatus)
        {
            // Logged on every call, even when the status does not change.
            ConnectivityLog.WriteDebug($"Transitioning remote access status from {_remoteaccessstatus} to {newstatus}");
            // The saved setting is written and OnChanged raised only on a real change; the numeric
            // string stored here is what the constructor's Enum.TryParse reads back.
            if (newstatus != _remoteaccessstatus)
            {
                base.WriteBarrier(false);
                _last_remote_access_status.String = newstatus.ToString("d");
                _remoteaccessstatus = newstatus;
                OnChanged();
            }
        }

        /// <summary>
        /// Includes the core's unique id so each core's mapping has its own description.
        /// </summary>
        private string _upnp_mapping_desc_string => "ZalsabexMobile_broker/" + _state.Config.UniqueId.ToString();

        /// <summary>
        /// Runs port verification for the given reason, at most one attempt at a time. Before Init
        /// or while not connectible it returns Success without testing. Otherwise it starts an
        /// attempt raced against VerificationTimeout if none is running, and every caller awaits
        /// the same task.
        /// </summary>
        private async Task<Result> VerifyPortForwardInternal(string _reason)
        {
            if (!_did_init)
            {
                ConnectivityLog.WriteTrace("Port Verification started due to: " + _reason + ", not testing port opening because mobile module init has not finished");
                return Status.Success;
            }

            // Only verify when the account, machine and broker load status allow connections.
            if (!_isConnectible)
            {
                ConnectivityLog.WriteTrace($"Port Verification started due to: {_reason}, not testing port opening because the broker is not loaded and ready.  account status: {_accountStatus}, machine status: {_machineStatus}, load status: {_brokerLoadStatus}");
                return Status.Success;
            }

            ConnectivityLog.WriteDebug("_verification_task == null? {0}", _verification_task == null);

            // Start the new verification task
            if (!_verification_in_progress)
            {
                ConnectivityLog.WriteTrace("Port Verification started due to: " + _reason + ", port verification not in progress, starting a new attempt");
                _verification_in_progress = true;

                // This is the status that we are transitioning from.
                var oldstatus = _remoteaccessstatus;

                JList log_json = new JList();

                // The delay and the attempt race; whichever finishes first ends the wait, and the
                // attempt keeps running after a timeout.
                var timeoutTask = Task.Delay(VerificationTimeout);
                var verificationtask = RunVerificationAttempt(_reason, log_json);

                _verification_task = Task.WhenAny(timeoutTask, verificationtask).ContinueWith<Result>((t) =>
                {
                    try
                    {
                        Status result = Status.Success;

                        JDictionary diagnostics_json = new();

                        // Anything other than a completed attempt, whether a timeout, a fault or a
                        // cancellation, gives Canceled with the timeout reason.
                        if (verificationtask.Status != TaskStatus.RanToCompletion)
                        {
                            log_json.Add($"{DateTime.UtcNow} Failsafe timeout triggered for port verification attempt");
                            _reasonfornotready = $"Port configuration and verification timed out after {VerificationTimeout}";
                            result = Status.Canceled;
                        }
                        else
                        {
                            ConnectivityLog.WriteTrace("Verification Task Completed!");
                            diagnostics_json = verificationtask.Result;
                            ConnectivityLog.WriteTrace("Got Verification Task Result: " + diagnostics_json.ToOneLine());
                            // Builds _reasonfornotready from the diagnostics, one key per line, as
                            // in {"key": {...}}; values that cannot be turned into a dictionary
                            // fall back to their ToString form.
                            var sb_reason = new StringBuilder("{");

                            bool first = true;
                            foreach (var kvp in diagnostics_json)
                            {
                                if (!first) sb_reason.Append(',');
                                else first = false;

                                sb_reason.Append('\n');
                                try
                                {
                                    sb_reason.Append($"\"{kvp.Key.ToString()}\": {kvp.Value.ToJDictionary().ToOneLine()}");
                                }
                                catch
                                {
                                    sb_reason.AppendLine($"\"{kvp.Key.ToString()}\": {kvp.Value.ToString()}");
                                }
                            }
                            sb_reason.Append("\n}");

                            _reasonfornotready = sb_reason.ToString();
                        }

                        JDictionary verification_log = new JDictionary
                        {
                            { "logs", log_json },
                            { "diagnostics", diagnostics_json }
                        };

                        // Analytics are reported only when the attempt changed the remote access
                        // status; otherwise the log is written at debug level.
                        if (_remoteaccessstatus != oldstatus)
                        {
                            ConnectivityLog.WriteTrace(verification_log.ToOneLine());
                            // Report to server analytics
                            Analytics.EventManager.Instance.Report(new Analytics.Event[]
                            {
                                new Analytics.Event
                                {
                                    Type = "core.roonmobile.connectivity_test",
                                    Properties =
                                    {
                                        { "diagnostics_json", diagnostics_json.ToOneLine() },
                                        { "os_supports_ipv4", Socket.OSSupportsIPv4 },
                                        { "os_supports_ipv6", Socket.OSSupportsIPv6 },
                                    }
                                }
                            });
                        }
                        else
                        {
                            ConnectivityLog.WriteDebug(verification_log.ToOneLine());
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        ConnectivityLog.WriteException("Exception after verification task finished: ", ex);
                        return Status.UnexpectedError;
                    }
                    finally
                    {
                        // Cleared on every path, so the next call starts a fresh attempt.
                        _verification_in_progress = false;
                    }
                });
            }
            else
            {
                ConnectivityLog.WriteTrace("Port Verification started due to: " + _reason + ", port verification in progress, waiting for a result and returning that");
            }

            // Callers that arrive during a running attempt get its result and do not start
            // another.
            return await _verification_task;
        }
    }
}
