/*
 * Tracks remote brokers seen through SOOD replies and through internet discovery, turns each
 * sighting into a RemoteBrokerV1 or RemoteBrokerV2 object, and raises found, lost, connected and
 * disconnected events. ev_data and ev_internetdevicefound check the discovery data, drop entries
 * from this broker itself or with a different dev flag, and post the rest to AddOrUpdateBroker,
 * which either updates the matching broker or creates a new one. Nothing is tracked until Enable
 * runs: it subscribes to SOOD messages, starts a scan and starts a five-second timer that drops
 * idle brokers. Disable bumps the enable sequence, which stops that timer, and then loses every
 * broker. LostBroker, ev_connect and ev_disconnect keep _brokers, _apibrokers and
 * _connectedbrokers in step.
 */
namespace Eldelin.Broker.Distributed
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Zalsabex.Analytics;
    using Eldelin.Broker.Api;
    using Eldelin.Broker.Base;
    using Zalsabex;
    using Zalsabex.Broker.Remoting;
    using Eldelin.Base;
    using Eldelin.Base.PlatformTools;
    using Zalsabex.Broker.FileSystem;
    using Zalsabex.JSONExtensions;
    using Logger = Eldelin.Base.Logger;

    /// <summary>
    /// Also serves as the IClientSessionStore, handing out per-session LevelDB stores kept under
    /// the cache folder.
    /// </summary>
    public class DistributedBroker : Eldelin.Concurrency.SharedObject<DistributedBroker, MiscThread>, Eldelin.Broker.Api.DistributedBroker, IClientSessionStore
    {
        public event Action<Eldelin.Broker.Api.DistributedBroker> Changed
        {
            add    { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// The three strings passed to this Logger are used exactly as written.
        /// </summary>
        private readonly Logger Log = new Logger("remoting/distributedbroker", "remotingdebug", "zalsabex.broker.remoting_debug");
        private readonly State _state;
        /// <summary>
        /// Folder holding one LevelDB store per client session; the constructor empties it, so
        /// sessions never outlive the process.
        /// </summary>
        private readonly string _sessiondir;
        /// <summary>
        /// Subset of _apibrokers whose connection status is Connected. ev_connect adds to it, and
        /// ev_disconnect and Disable remove from it.
        /// </summary>
        private readonly SharedList<Eldelin.Broker.Api.RemoteBroker, MiscThread> _connectedbrokers = new SharedList<Eldelin.Broker.Api.RemoteBroker, MiscThread>();
        /// <summary>
        /// Every tracked broker, as exposed to API consumers through AllRemoteBrokers; it holds the
        /// same objects as _brokers.
        /// </summary>
        private readonly SharedList<Eldelin.Broker.Api.RemoteBroker, MiscThread> _apibrokers = new SharedList<Eldelin.Broker.Api.RemoteBroker, MiscThread>();

        /// <summary>
        /// Internal typed view of the same brokers as _apibrokers. It is used for matching,
        /// timeouts and disposal.
        /// </summary>
        private readonly List<IRemoteBroker> _brokers = new List<IRemoteBroker>();
        /// <summary>
        /// Generation counter. Each Enable captures the new value and its timer stops once the
        /// value moves on, so a Disable or a later Enable retires older timers.
        /// </summary>
        private int _enableseq;
        private bool _isenabled;
        /// <summary>
        /// Count of SOOD scans still waiting for their completion callback; IsActivelyScanning
        /// reports whether it is above zero.
        /// </summary>
        private int _isactivelyscanning;
        /// <summary>
        /// A broker that is not connected and has not been seen for longer than this is dropped by
        /// the Enable timer.
        /// </summary>
        const int InactiveBrokerTTL = 30;   // seconds; a grace period
        /// <summary>
        /// Length of the window after a long pause in which no broker is dropped; it also feeds the
        /// pause threshold.
        /// </summary>
        const int CleanUpGracePeriod = 30;  // seconds

        // internet discovery
        private int _debounce_seq;
        private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Created lazily on the first Refresh that asks for internet discovery, then reused.
        /// </summary>
        private ServiceInternetDiscoveryQuery _internetquery;
        /// <summary>
        /// True when the "testinetdiscovery" command-line option is present at all; ev_data then
        /// ignores SOOD replies, so brokers come only from internet discovery.
        /// </summary>
        private bool TestInternetDiscovery = CommandLine.Get("testinetdiscovery") != null;

        #region Events
        /// <summary>
        /// Static, so one event key object is shared by every instance; handlers are attached per
        /// instance through AddHandler.
        /// </summary>
        private static Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker>> ChangedEvent = new Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker>>();
        #endregion Events

        public DistributedBroker(State state)
        {
            _state = state;
            _sessiondir = Path.Combine(state.Config.CacheLocation, "sessions");

            // Old session stores are wiped on every start. Delete failures are swallowed, and
            // CreateDirectory still runs because it does not fail when the folder already exists.
            if (Directory.Exists(_sessiondir))
            {
                try 
                { 
                    Directory.Delete(_sessiondir, true); 
                }
                catch 
                { 
                }
            }

            Directory.CreateDirectory(_sessiondir);

            ((_NetworkReachability)_state.NetworkReachability).ReachabilityChanged += ev_reachability_changed;
            _state.SystemNotification.DidWake += ev_didwake;

            Log.WriteInfo("V2 Protocol Support is enabled");
        }

        private void ev_reachability_changed(NetworkReachability reachability)
        {
            // Posted rather than run inline, so the rescan runs through this object's Post queue.
            // Refresh does nothing while tracking is disabled.
            this.Post(()=> 
            {
                Refresh(null, true);
            });
        }

        private void ev_didwake()
        {
            this.Post(() =>
            {
                Refresh(null, true);
            });
        }
        

        /// <summary>
        /// Each call builds a new session object over the file named by the id in "n" format, which
        /// is 32 hex digits with no hyphens. Sessions from the same id share one file.
        /// </summary>
        public IClientSession GetSession(Guid sessionid)
        {
            var dbfile = Path.Combine(_sessiondir, sessionid.ToString("n"));
            return new LevelDbClientSession(dbfile);
        }

        protected override DistributedBroker Copy()
        {
            // MemberwiseClone is a shallow copy, so the clone shares the broker lists, the state
            // and the session folder with this instance.
            return (DistributedBroker)this.MemberwiseClone();
        }

        /// <summary>
        /// Unsolicited SOOD messages carry the same key/value format as scan replies, so they go
        /// through the same parser.
        /// </summary>
        private void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }

        private void ev_internetdevicefound(ServiceInternetDiscoveryQuery query, ServiceInternetDiscoveryDevice device)
        {
            // First pass: every local endpoint of every service becomes an extra SOOD target IP. A
            // rescan is scheduled only when AddUserIP returns true for an IP. A bad endpoint is
            // logged and skipped without stopping the loop.
            foreach (var service in device.Services) 
            {
                foreach (var endpoint in service.LocalEndpoints) 
                {
                    try 
                    {
                        var host = new Uri (endpoint).Host;
                        var ip = IPAddress.Parse (host);
                        if (SOOD.Connection.Instance.AddUserIP (ip)) 
                        {
                            RefreshAfterInternetDiscovery ();
                        }
                    } 
                    catch (Exception ex) 
                    {
                        Base.Log.WriteWarning ("[internetdiscovery] error parsing endpoint '" + endpoint + "' to IP address => " + ex.Message);
                    }
                }
            }
            try 
            {
                // Only devices whose id has the "broker/" prefix describe brokers; the text after
                // the prefix must parse as the broker's Guid, or Guid.Parse throws into the catch
                // below.
                if (!device.DeviceId.StartsWith ("broker/", StringComparison.Ordinal)) {
                    return;
                }

                var http_svc = service_for_id (device.Services, "com.roonlabs.zalsabex.broker.http");
                var tcp_svc  = service_for_id (device.Services, "com.roonlabs.zalsabex.broker.tcp");

                // The HTTP and TCP services are required, and the tcpv2 service is optional; its
                // presence later selects RemoteBrokerV2 in AddOrUpdateBroker.
                if (http_svc == null || tcp_svc == null) {
                    return;
                }

                var tcp2_svc = service_for_id (device.Services, "com.roonlabs.zalsabex.broker.tcpv2");

                var unique_id      = Guid.Parse (device.DeviceId.Substring ("broker/".Length));
                // Each port comes from the first endpoint of its service. First throws on an empty
                // endpoint list, and the catch below turns that into a warning.
                var tcp_port       = new Uri (tcp_svc.LocalEndpoints.First()).Port;
                var tcp_port_v2    = tcp2_svc == null ? null : (int?)(new Uri(tcp2_svc.LocalEndpoints.First()).Port);
                var http_port      = new Uri (http_svc.LocalEndpoints.First()).Port;
                var protocol_version = JSONExtensions.Extensions.GetString(tcp_svc.Properties, "protocolVersion");
                var protocol_hash    = JSONExtensions.Extensions.GetString(tcp_svc.Properties, "protocolHash");
                var deviceTypeStr    = JSONExtensions.Extensions.GetString(device.Properties, "deviceType");
                var deviceClassStr   = JSONExtensions.Extensions.GetString(device.Properties, "deviceClass");
                var is_dev           = JSONExtensions.Extensions.GetOptBool(device.Properties, "isDev") ?? false;
                var name             = JSONExtensions.Extensions.GetString(device.Properties, "name");
                var userid           = JSONExtensions.Extensions.GetOptString(device.Properties, "userId");
                var display_version  = JSONExtensions.Extensions.GetString(device.Properties, "displayVersion");
                var os_version       = JSONExtensions.Extensions.GetString(device.Properties, "osVersion");
                // Unknown type strings fall back to DeviceType.Unknown and unknown class strings
                // to DeviceClass.Medium, the same defaults as ev_data.
                var device_type      = Enum.TryParse(deviceTypeStr, out DeviceType parsed_type) ? parsed_type : DeviceType.Unknown;
                var device_class     = Enum.TryParse(deviceClassStr, out DeviceClass parsed_class) ? parsed_class : DeviceClass.Medium;

                JSONExtensions.Extensions.GetOptBool(http_svc.Properties, "supportsRemoting");

                var machine_id_string = JSONExtensions.Extensions.GetOptString(device.Properties, "machineId");

                // ignore data from ourselves
                if (unique_id == _state.Config.UniqueId) {
                    return;
                }

                // A broker whose dev flag differs from this build's environment is skipped, so dev
                // and release builds never pair up.
                if (is_dev != Base.Utils.IsDevEnvironment) {
                    return;
                }

                this.Post(() => 
                {
                    // One AddOrUpdateBroker call is made for each TCP endpoint whose host is an IP
                    // literal; hostname endpoints fail TryParse and are skipped.
                    foreach (var endpoint in tcp_svc.LocalEndpoints)
                    {
                        var loc_ip_str = new Uri(endpoint).Host;
                        IPAddress loc_ip;
                        // this addr should be a IPv4 address or IPv6 address (in private use space)
                        if (IPAddress.TryParse(new Uri(endpoint).Host, out loc_ip))
                        {
                            Guid machine_id;
                            // The "machineId" property is optional. If it is missing or not a
                            // Guid, TryParse fails and the endpoint's own IP is kept. The loopback
                            // switch happens only when the id matches this machine's current or
                            // previous id.
                            if (Guid.TryParse(machine_id_string, out machine_id) && (machine_id == MachineId.GetMachineId() || (machine_id == MachineId.GetLastMachineId())))
                            {
                                // same machine: connect over loopback
                                loc_ip = IPAddress.Loopback;
                            }
                            AddOrUpdateBroker(new BrokerDiscoveryData { Name = name, 
                                                                        Address = loc_ip, 
                                                                        UniqueId = unique_id,
                                                                        ProtocolVersion = protocol_version, 
                                                                        ProtocolHash = protocol_hash, 
                                                                        TcpPort = tcp_port, 
                                                                        TcpPortV2 = tcp_port_v2, 
                                                                        HttpPort = http_port,
                                                                        DeviceType = device_type,
                                                                        DeviceClass = device_class,
                                                                        IsDev = is_dev,
                                                                        DisplayVersion = display_version,
                                                                        OSVersion = os_version,
                                                                        UserId = userid, 
                                                                        IsInternetDiscovery = true });
                        }
                    }
                });
            } 
            catch (Exception ex) 
            {
                // Any failure above, such as a bad Guid, a bad URI or an empty endpoint list,
                // drops this device with a warning instead of throwing into the discovery
                // callback.
                Base.Log.WriteWarning ($"error processing internet discovery device {device}: {ex}");
            }
        }

        private void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            // With the internet-discovery test flag set, every SOOD-derived reply is discarded
            // here.
            if (TestInternetDiscovery)
            {
                return;
            }

            try
            {
                string unique_id_s,name, service_id_s, tcp_port_s, http_port_s, protocol_version, protocol_hash;
                string device_type_s, device_class_s;
                int tcp_port, http_port;
                string tcp_port_v2_s;
                int? tcp_port_v2 = null;
                string device_id, userid;
                string display_version, os_version;
                Guid      unique_id;
                Guid      service_id;
                const string PROP_IS_DEV = "is_dev";
                var is_dev = false;
                // All nine keys are required, both ports must parse as ints, and both ids must
                // parse as Guids; if any check fails the reply is dropped with no log.
                if (!data.TryGetValue("unique_id", out unique_id_s) ||
                    !data.TryGetValue("name", out name) || 
                    !data.TryGetValue("service_id", out service_id_s) || 
                    !data.TryGetValue("tcp_port", out tcp_port_s) || 
                    !data.TryGetValue("http_port", out http_port_s) || 
                    !data.TryGetValue("protocol_version", out protocol_version) ||
                    !data.TryGetValue("protocol_hash", out protocol_hash) ||
                    !data.TryGetValue("device_type", out device_type_s) ||
                    !data.TryGetValue("device_class", out device_class_s) ||
                    !Utils.TryParseInt(tcp_port_s, out tcp_port) || 
                    !Utils.TryParseInt(http_port_s, out http_port) || 
                    !Guid.TryParse(unique_id_s, out unique_id) ||
                    !Guid.TryParse(service_id_s, out service_id))
                {
                    return;
                }

                // These three keys are optional; TryGetValue leaves the string null when a key is
                // missing.
                data.TryGetValue("user_id", out userid);
                data.TryGetValue("os_version", out os_version);
                data.TryGetValue("display_version", out display_version);

                // tcp_port_v2 stays null when the key is missing or unparsable, so
                // AddOrUpdateBroker builds a V1 broker. For example, "tcp_port_v2"="9200" gives a
                // V2 broker using port 9200.
                if (data.TryGetValue("tcp_port_v2", out tcp_port_v2_s))
                {
                    int value;
                    if (Utils.TryParseInt(tcp_port_v2_s, out value))
                    {
                        tcp_port_v2 = value;
                    }
                }

                // A reply is accepted only when its service id matches the id this install scans
                // for; the Essentials and regular service ids never mix.
                if (_state.Config.IsZalsabexEssentials)
                {
                    if (service_id != Eldelin.Broker.Api.BrokerConfig.ZalsabexEssentialsDiscoveryServiceId)
                    {
                        return;
                    }
                }
                else
                {
                    if (service_id != Eldelin.Broker.Api.BrokerConfig.ZalsabexDiscoveryServiceId)
                    {
                        return;
                    }
                }

                // Given the filter above, this is true exactly when this install runs in
                // Essentials mode.
                var is_essentials = service_id == Eldelin.Broker.Api.BrokerConfig.ZalsabexEssentialsDiscoveryServiceId;

                // Only the exact string "1" marks a dev broker; any other value or a missing key
                // counts as release.
                if (data.TryGetValue(PROP_IS_DEV, out device_id) && device_id == "1")
                {
                    is_dev = true;
                }

                DeviceType device_type;
                DeviceClass device_class;

                if (!Enum.TryParse(device_type_s, out device_type))
                {
                    device_type = Eldelin.Broker.Api.DeviceType.Unknown;
                }

                if (!Enum.TryParse(device_class_s, out device_class))
                {
                    device_class = Eldelin.Broker.Api.DeviceClass.Medium;
                }

                // ignore data from ourselves
                if (unique_id == _state.Config.UniqueId) {
                    return;
                }

                if (is_dev != Base.Utils.IsDevEnvironment) {
                    return;
                }

                // A reply sent from one of this machine's own addresses is rewritten to loopback,
                // so a broker on the same machine is reached over loopback.
                if (IPAddresses.GetAll().Contains(addr)) {
                    addr = IPAddress.Loopback;
                }

                this.Post(() =>
                    {
                        AddOrUpdateBroker(new BrokerDiscoveryData {   Name = name, 
                                                            Address = addr,
                                                            UniqueId = unique_id,
                                                            ProtocolVersion = protocol_version, 
                                                            ProtocolHash = protocol_hash, 
                                                            TcpPort = tcp_port, 
                                                            TcpPortV2 = tcp_port_v2,
                                                            HttpPort = http_port,
                                                            DeviceType = device_type,
                                                            DeviceClass = device_class,
                                                            IsDev = is_dev, 
                                                            DisplayVersion = display_version,
                                                            OSVersion = os_version,
                                                            IsEssentials = is_essentials,
                                                            UserId = userid,
                                                            IsInternetDiscovery = false });
                    });
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("error processing SOOD data", ex);
            }
        }

        /// <summary>
        /// The API entry point always posts the rescan with internet discovery on; donecb runs once
        /// the SOOD scan completes, or at once if tracking is disabled.
        /// </summary>
        void Eldelin.Broker.Api.DistributedBroker.Refresh(Action donecb)
        {
            this.Post(() => Refresh(donecb, true));
        }

        string Eldelin.Broker.Api.DistributedBroker.ProtocolVersion
        {
            get { return Constants.ProtocolVersion; }
        }

        string Eldelin.Broker.Api.DistributedBroker.ProtocolHash 
        {
            get { return Constants.ProtocolHash; }
        }

        bool Eldelin.Broker.Api.DistributedBroker.StrictVersionChecking
        {
            get { return Constants.StrictVersionChecking; }
        }

        /// <summary>
        /// True while at least one SOOD scan started by Refresh has not yet reported completion.
        /// </summary>
        bool Eldelin.Broker.Api.DistributedBroker.IsActivelyScanning
        {
            get { return _isactivelyscanning != 0; }
        }

        public DataList<Eldelin.Broker.Api.RemoteBroker> ConnectedRemoteBrokers
        {
            get
            {
                return (DataList<Eldelin.Broker.Api.RemoteBroker>)_connectedbrokers;
            }
        }

        public DataList<Eldelin.Broker.Api.RemoteBroker> AllRemoteBrokers
        {
            get
            {
                return (DataList<Eldelin.Broker.Api.RemoteBroker>)_apibrokers;
            }
        }

        public void Enable()
        {
            Log.WriteTrace("Enabling remote broker tracking");

            // Set before calling Refresh because Refresh returns early, only running donecb, while
            // _isenabled is false.
            _isenabled = true;

            SOOD.Connection.Instance.MessageReceived += ev_message;

            // This timer captures enableseq; once Disable or a later Enable increments _enableseq,
            // the next tick sees a mismatch and ends the timer.
            var enableseq = ++_enableseq;
            Refresh(null, true);

            DateTime last_check = DateTime.UtcNow;
            DateTime grace_period_end = DateTime.MinValue;
            // Starts at -1 so the first tick can never trigger the "all connections dropped"
            // rescan.
            int prev_connected_brokers = -1;
            CallingThread.Current.AddPeriodicTimer(
                (int)TimeSpan.FromSeconds(5).TotalMilliseconds,
                () =>
                {
                    if (enableseq != _enableseq)
                    {
                        return true; // remove timer
                    }

                    DateTime now = RealTime.UtcNow;

                    // While inside the grace window nothing is checked or dropped, and last_check
                    // is left as it was when the window began.
                    if (now < grace_period_end)
                    {
                        Log.WriteDebug($"In grace period for cleanup, last_check = {last_check}, now = {now}, grace_period_end = {grace_period_end}");
                        return false;
                    }
                    else if (now - last_check > TimeSpan.FromSeconds(Math.Max(3 * InactiveBrokerTTL, CleanUpGracePeriod * 2)))
                    {
                        // we've been asleep for a long time; we may have ourselves thinking brokers
                        // are gone when they're not; enter a grace period to prevent this.
                        last_check = now;
                        grace_period_end = now + TimeSpan.FromSeconds(CleanUpGracePeriod);

                        Log.WriteDebug($"Entering grace period for cleanup, last_check = {last_check}, now = {now}, grace_period_end = {grace_period_end}");

                        return false;
                    }

                    int connected_brokers = 0;
                    // A snapshot is iterated because LostBroker removes entries from _brokers, and
                    // changing a List during foreach throws.
                    foreach (var broker in _brokers.ToArray())
                    {
                        Log.WriteDebug("Checking lastseen for {0}, lastseen = {1} seconds",
                                       broker.BrokerId, (now - broker.LastSeen).TotalSeconds);
                        if (!broker.IsConnected)
                        {
                            // Connected brokers are never timed out; a broker is dropped only when
                            // it is disconnected and LastSeen is more than 30 seconds old.
                            if ((now - broker.LastSeen).TotalSeconds > InactiveBrokerTTL)
                            {
                                IRemoteBroker b = broker;
                                LostBroker (b, $"not seen in {(now - broker.LastSeen).TotalSeconds}");
                            }
                        }
                        OnChanged ();
                        connected_brokers += broker.IsConnected ? 1 : 0;
                    }
                    // A rescan runs when the connected count falls from a positive number to zero
                    // on consecutive ticks, for example 2 then 0; staying at 0 does not rescan
                    // again.
                    if (prev_connected_brokers > 0 && connected_brokers == 0) {
                        Log.WriteTrace ($"{prev_connected_brokers} connected brokers -> 0 connected brokers, refreshing");
                        Refresh (null, true);
                    }
                    prev_connected_brokers = connected_brokers;
                    last_check = now;

                    return false;
                },
                null);
        }

        public void Disable()
        {
            _isenabled = false;

            Log.WriteTrace("Disabling remote broker tracking");

            // Unsubscribes the handler added in Enable, so SOOD messages stop reaching ev_data.
            SOOD.Connection.Instance.MessageReceived -= ev_message;

            // Moving the sequence on makes the Enable timer remove itself on its next tick.
            ++_enableseq;
            WriteBarrier();
            // The snapshot lets LostBroker remove entries while the loop runs; each broker gets
            // its disconnected and lost events and is disposed before the lists are cleared.
            foreach (var broker in _brokers.ToArray())
            {
                LostBroker(broker, "disabling");
            }

            _apibrokers.Clear();
            _connectedbrokers.Clear();
            _brokers.Clear();
        }

        private static Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>> BrokerFoundEvent = new Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>>();
        private static Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>> BrokerLostEvent = new Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>>();
        private static Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>> BrokerConnectedEvent = new Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>>();
        private static Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>> BrokerDisconnectedEvent = new Eldelin.Concurrency.Event<Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker>>();

        event Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker> Eldelin.Broker.Api.DistributedBroker.BrokerFound
        {
            add    { this.AddHandler(BrokerFoundEvent, value); }
            remove { this.RemoveHandler(BrokerFoundEvent, value); }
        }

        event Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker> Eldelin.Broker.Api.DistributedBroker.BrokerLost
        {
            add    { this.AddHandler(BrokerLostEvent, value); }
            remove { this.RemoveHandler(BrokerLostEvent, value); }
        }

        event Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker> Eldelin.Broker.Api.DistributedBroker.BrokerConnected
        {
            add    { this.AddHandler(BrokerConnectedEvent, value); }
            remove { this.RemoveHandler(BrokerConnectedEvent, value); }
        }

        event Action<Eldelin.Broker.Api.DistributedBroker, Eldelin.Broker.Api.RemoteBroker> Eldelin.Broker.Api.DistributedBroker.BrokerDisconnected
        {
            add    { this.AddHandler(BrokerDisconnectedEvent, value); }
            remove { this.RemoveHandler(BrokerDisconnectedEvent, value); }
        }

        /// <summary>
        /// Raised by a broker object itself; the broker is dropped through the same path as a
        /// timeout.
        /// </summary>
        private void ev_stalediscoverydata(Eldelin.Broker.Api.RemoteBroker broker)
        {
            LostBroker((IRemoteBroker)broker, "stale discovery data");
        }

        private void ev_force_broker_lost(Eldelin.Broker.Api.RemoteBroker broker)
        {
            LostBroker((IRemoteBroker)broker, "force broker lost");
        }

        private void LostBroker(IRemoteBroker broker, string reason = "disconnected")
        {
            // Runs first so that a connected broker leaves _connectedbrokers and fires
            // BrokerDisconnected before BrokerLost.
            ev_disconnect(broker);

            Log.WriteInfo($"LOST BROKER {broker.Name} ({broker.BrokerId}): {reason}");

            // Report analytics event for broker connection loss
            var loseBrokerAnalyticsEvent = new Event
            {
                Type = "client.remoting.lost_broker",
                Properties =
                {
                    { "user_id", (PropertyValue)broker.UserId.ToString() },
                    { "broker_id", (PropertyValue)broker.BrokerId.ToString() },
                    { "reason", (PropertyValue)reason }
                }
            };
            EventManager.Instance.Report(new Event[] { loseBrokerAnalyticsEvent });

            SentryHelper.CaptureMessage(
                $"Lost connection to broker: {reason}",
                Crumb.Warning,
                new Dictionary<string, string>
                {
                    { "error_source", "broker_connection" },
                    { "broker_name", broker.Name }
                },
                new Dictionary<string, object>
                {
                    { "broker_id", broker.BrokerId.ToString() },
                    { "user_id", broker.UserId.ToString() },
                    { "reason", reason }
                });

            WriteBarrier();

            // The broker is disposed before it leaves the lists and before BrokerLost fires, so
            // BrokerLost handlers receive a disposed object.
            broker.Dispose();

            _apibrokers.Remove(broker);

            _brokers.Remove(broker);

            FireEvent(BrokerLostEvent, h => h(this, broker));
        }

        private void AddOrUpdateBroker(BrokerDiscoveryData data)
        {
            // The first broker whose Matches accepts the data is kept and updated; only when none
            // matches is a new broker built.
            var existingbroker = _brokers.FirstOrDefault(x => x.Matches(data));

            if (existingbroker != null) {
                foreach (var lostbroker in _brokers.ToList().Where(x => x.Matches(data) && x != existingbroker)) {
                    // this address matches this broker, but...
                    // client uniqueid doesn't match an existing broker. so this must be one of
                    // those weird iOS restarts of distributed discovery or something,
                    // so we'll just clean up the old connections right now and assume
                    // whatever existed presumably reconnected using the same IP.
                    // the other option would be to lose all broker entries for this IP
                    // when we lose one of them, but we shouldn't have to ever lose
                    // one of those without it leading back to disconnecting and
                    // creating a new object for this device.
                    LostBroker(lostbroker, "discovery data conflict");
                }

                existingbroker.Update(data);
                return;
            }

            WriteBarrier();

            IRemoteBroker broker;
            
            // A reply that advertises a V2 TCP port yields a RemoteBrokerV2; otherwise a
            // RemoteBrokerV1 is built. The choice is fixed at creation, because later data only
            // goes to Update.
            if (data.TcpPortV2 != null)
            {
                broker = new RemoteBrokerV2(_state, _state.RemotingThread, this, data);
            }
            else
            {
                broker = new RemoteBrokerV1(_state, _state.RemotingThread, this, data);
            }
            
            // These handlers tie connection changes, stale data and forced loss back to this
            // tracker's lists and events.
            broker.ConnectionStatusChanged += ev_connectionstatus;
            broker.StaleDiscoveryData += ev_stalediscoverydata;
            broker.ForceBrokerLost += ev_force_broker_lost;

            Log.WriteInfo("FOUND BROKER " + broker.Name + " (" + broker.BrokerId + ")");

            // The new broker is added to both lists before BrokerFound fires, so handlers already
            // see it in AllRemoteBrokers.
            _brokers.Add(broker);

            _apibrokers.Add(broker);

            FireEvent(BrokerFoundEvent, h => h(this, broker));
        }

        private void ev_connectionstatus(Eldelin.Broker.Api.RemoteBroker broker, ConnectionStatus oldstatus, ConnectionStatus newstatus)
        {
            // Each side of the transition is handled on its own. Connecting to Connected only
            // connects, Connected to Disconnected only disconnects, and an equal pair does
            // nothing.
            if (oldstatus == newstatus)
            {
                return;
            }

            if (oldstatus == ConnectionStatus.Connected)
            {
                ev_disconnect(broker);
            }

            if (newstatus == ConnectionStatus.Connected)
            {
                ev_connect(broker);
            }
        }

        private void ev_connect(Eldelin.Broker.Api.RemoteBroker broker)
        {
            SentryHelper.AddBreadcrumb($"Broker connected: {broker.Name}", "connection", Crumb.Info);

            // There is no Contains check here, so membership relies on status changes alternating
            // through ev_connectionstatus.
            _connectedbrokers.Add((Eldelin.Broker.Api.RemoteBroker)broker);

            FireEvent (BrokerConnectedEvent, h => h (this, broker));
        }

        private void ev_disconnect(Eldelin.Broker.Api.RemoteBroker broker)
        {
            // The Contains check means a second call for the same broker, as when LostBroker
            // follows a status change, fires BrokerDisconnected only once.
            if (_connectedbrokers.Contains(broker))
            {
                SentryHelper.AddBreadcrumb($"Broker disconnected: {broker.Name}", "connection", Crumb.Info);

                _connectedbrokers.Remove(broker);

                FireEvent(BrokerDisconnectedEvent, h => h(this, broker));
            }
        }

        public void Refresh(Action donecb, bool dointernetdiscovery = true)
        {
            // When disabled, the callback still runs at once, so callers waiting on donecb are
            // never left hanging.
            if (!_isenabled)
            {
                if (donecb != null)
                {
                    donecb();
                }
                return;
            }

            Guid service_id = _state.Config.IsZalsabexEssentials
                                  ? Eldelin.Broker.Api.BrokerConfig.ZalsabexEssentialsDiscoveryServiceId
                                  : Eldelin.Broker.Api.BrokerConfig.ZalsabexDiscoveryServiceId;

            // The counter rather than a flag lets scans overlap. With two concurrent refreshes it
            // goes 0→1→2→1→0, and the completion-side OnChanged fires only on the final drop to
            // zero.
            ++_isactivelyscanning;
            var data = new Dictionary<string, string>();
            data["service_id"] = service_id.ToString();
            // Each reply goes through ev_data; the completion callback runs once per scan, lowers
            // the counter and then calls donecb.
            SOOD.Connection.Instance.SendMessage(data, (addr, resp) => ev_data(addr, resp), () =>
                                                       {
                                                           if (--_isactivelyscanning == 0)
                                                           {
                                                               OnChanged();
                                                           }
                                                           if (donecb != null)
                                                           {
                                                               donecb();
                                                           }
                                                       });
            // Fires after the increment so listeners see IsActivelyScanning turn true.
            OnChanged();
            if (dointernetdiscovery) {
                // The first request creates the query and attaches the device handler; later
                // requests only ask the client to refresh, so the handler is attached once.
                if (_internetquery == null) {
                    _internetquery = ServiceManager.Client.Query (new[] { "com.roonlabs.zalsabex.broker.http", "com.roonlabs.zalsabex.broker.tcp", "com.roonlabs.zalsabex.broker.tcpv2" }, new[] { "addr:__ADDR__" });
                    _internetquery.DeviceFound += ev_internetdevicefound;
                } else {
                    ServiceManager.Client.Refresh ();
                }
            }
        }

        private void RefreshAfterInternetDiscovery() {
            // Debounce: each call bumps the sequence, and only the timer whose captured value is
            // still current acts. For example, three new IPs within 200 ms give sequences 1, 2 and
            // 3, and only timer 3 rescans, one second after the last call.
            var debounce_seq = ++_debounce_seq;
            CallingThread.Current.AddOneShotTimer (DebounceInterval, () => {
                if (debounce_seq != _debounce_seq) {
                    return;
                }
                // Passes false so this SOOD-only rescan does not re-query internet discovery; the
                // empty donecb is there because Refresh only calls donecb when it is non-null.
                Refresh (() => {}, false);
            }, null);
        }

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// Returns the first service whose id matches exactly, or null; callers treat null as
        /// "service not offered".
        /// </summary>
        private ServiceInternetDiscoveryService service_for_id(IEnumerable<ServiceInternetDiscoveryService> services, string serviceid) {
            return services.Where(x => x.ServiceId == serviceid).FirstOrDefault();

        }
    }



}
