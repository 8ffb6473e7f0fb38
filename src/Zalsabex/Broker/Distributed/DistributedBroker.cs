/*
 * Keeps the set of remote brokers found on the network and reports when they appear, disappear,
 * connect and disconnect. Discovery data comes from two sources: SOOD replies handled in ev_data,
 * and internet discovery devices handled in ev_internetdevicefound. Both handlers parse the data,
 * drop records that describe this broker or come from the other dev/production environment, and
 * pass a BrokerDiscoveryData through Post to AddOrUpdateBroker. AddOrUpdateBroker either updates a
 * matching broker or creates a RemoteBrokerV1/V2 and listens for its status changes. Enable must
 * run before Refresh will do anything; it also starts a timer that expires unconnected brokers,
 * and Disable undoes all of this. The class also hands out per-session LevelDB stores under a
 * "sessions" cache folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Zalsabex.Analytics;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.DiscoveryService;
using Eldelin;
using Eldelin.SOOD;

namespace Zalsabex.Broker.Distributed
{
    /// <summary>
    /// This class manages all known remote brokers
    /// </summary>
    public class DistributedBroker : SharedObject<DistributedBroker, MiscThread>, Zalsabex.Broker.Api.DistributedBroker,
        IClientSessionStore
    {
        /// <summary>
        /// Shared application state; it supplies the config (cache path, own unique id), the
        /// remoting thread passed to new brokers, and the reachability and wake notifications.
        /// </summary>
        private readonly State _state;

        /// <summary>
        /// Clears the session store and hooks network and wake events. The broker lists start empty
        /// and nothing is discovered until Enable is called.
        /// </summary>
        public DistributedBroker(State state)
        {
            _state = state;

            // Session data from an earlier run is not kept. The folder is deleted on every
            // construction, and any failure to delete is ignored so that construction continues.
            // CreateDirectory then makes sure the folder exists in either case.
            string sessiondir = Path.Combine(state.Config.CacheLocation, "sessions");

            if (Directory.Exists(sessiondir))
            {
                try
                {
                    Directory.Delete(sessiondir, true);
                }
                catch
                {
                }
            }

            Directory.CreateDirectory(sessiondir);
            _sessiondir = sessiondir;
            _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
            _state.SystemNotification.DidWake += ev_didwake;

            Log.WriteInfo("V2 Protocol Support is enabled");
        }

        /// <summary>
        /// A network change or wake from sleep can make the known addresses out of date, so both
        /// handlers queue a full Refresh through Post. The Refresh does nothing while tracking is
        /// disabled.
        /// </summary>
        void ev_reachability_changed(NetworkReachability reachability)
        {
            Post(() => { Refresh(null); });
        }

        void ev_didwake()
        {
            Post(() => { Refresh(null); });
        }

        /// <summary>
        /// Each session gets its own folder named by the Guid in "n" format, which is 32 hex digits
        /// with no hyphens. Calling this twice with the same id opens the same path.
        /// </summary>
        public IClientSession GetSession(Guid sessionid)
        {
            return new LevelDbClientSession(Path.Combine(_sessiondir, sessionid.ToString("n")));
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares the same broker lists, state
        /// object and session folder as the original.
        /// </summary>
        protected override DistributedBroker Copy()
        {
            return (DistributedBroker)MemberwiseClone();
        }

        /// <summary>
        /// SOOD messages received while enabled are handled the same way as replies to our own
        /// Refresh query. The response callback is not used.
        /// </summary>
        void ev_message(IPAddress addr, Dictionary<string, string> data,
            Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }

        /// <summary>
        /// Handles one device from the internet discovery query. It first learns local IPs from the
        /// device's services, then builds broker data when the device is a broker that offers both
        /// the HTTP and TCP services.
        /// </summary>
        void ev_internetdevicefound(ServiceInternetDiscoveryQuery query, ServiceInternetDiscoveryDevice device)
        {
            //
            // First, if any of our internet discovery providers have local endpoints, that means we
            // have a local route. Add the IP addresses as being on a local network
            //

            foreach (var svc in device.Services)
            {
                // Every local endpoint of every service, not only broker services, is handed to
                // SOOD as an extra address to query. A bad endpoint only logs a warning, so the
                // remaining endpoints are still tried.
                foreach (var endpoint in svc.LocalEndpoints)
                {
                    try
                    {
                        var path = new Uri(endpoint);
                        var addr = IPAddress.Parse(path.Host);

                        // Only when AddUserIP returns true is a refresh requested. That refresh is
                        // debounced, so a device with several new endpoints produces one refresh
                        // rather than one per address.
                        if (Eldelin.SOOD.Connection.Instance.AddUserIP(addr))
                        {
                            RefreshAfterInternetDiscovery();
                        }
                    }
                    catch (Exception ex)
                    {
                        Base.Log.WriteWarning("[internetdiscovery] error parsing endpoint '" + endpoint +
                                              "' to IP address => " + ex.Message);
                    }
                }
            }

            try
            {
                if (!device.DeviceId.StartsWith("broker/", StringComparison.Ordinal))
                    return;

                var httpservice = device.Services.Where(x => x.ServiceId == "com.roonlabs.zalsabex.broker.http")
                    .FirstOrDefault();
                var tcpservice = device.Services.Where(x => x.ServiceId == "com.roonlabs.zalsabex.broker.tcp")
                    .FirstOrDefault();

                // HTTP and TCP (V1) services are both required. The V2 TCP service is optional,
                // and when it is missing tcp_port_v2 stays null, which later selects
                // RemoteBrokerV1.
                if (httpservice == null || tcpservice == null)
                    return;

                var tcpserviceV2 = device.Services.Where(x => x.ServiceId == "com.roonlabs.zalsabex.broker.tcpv2")
                    .FirstOrDefault();

                Guid unique_id = Guid.Parse(device.DeviceId.Substring("broker/".Length));
                // Ports come from the first local endpoint of each service. A service with no
                // endpoints throws here, and the outer catch handles it.
                int tcp_port = new Uri(tcpservice.LocalEndpoints.First()).Port;
                int? tcp_port_v2 = tcpserviceV2 == null
                    ? null
                    : new Uri(tcpserviceV2.LocalEndpoints.First())
                        .Port;
                int http_port = new Uri(httpservice.LocalEndpoints.First()).Port;
                string protocol_version = tcpservice.Properties.GetString("protocolVersion");
                string protocol_hash = tcpservice.Properties.GetString("protocolHash");
                string devtype = device.Properties.GetString("deviceType");
                string devclass = device.Properties.GetString("deviceClass");
                // A missing isDev property counts as production (false).
                bool isdev = device.Properties.GetOptBool("isDev") ?? false;
                string name = device.Properties.GetString("name");
                string userid = device.Properties.GetOptString("userId");
                string displayVersion = device.Properties.GetString("displayVersion");
                string osVersion = device.Properties.GetString("osVersion");

                // Unknown or missing type and class strings become the Unknown values instead of
                // failing the whole record.
                DeviceType deviceType = Enum.TryParse(devtype, out DeviceType dt) ? dt : DeviceType.Unknown;
                DeviceClass deviceClass = Enum.TryParse(devclass, out DeviceClass dc) ? dc : DeviceClass.Unknown;

                httpservice.Properties.GetOptBool("supportsRemoting");

                string machine_id_string = device.Properties.GetOptString("machineId");

                //
                // Ignore ourselves
                //

                if (unique_id == _state.Config.UniqueId)
                    return;

                //
                // Ignore brokers from a different environment (dev vs production)
                //
                if (isdev != AppEnvironment.IsDevEnvironment)
                {
                    // The trace is gated per broker id through _devmismatch_warned, so a broker
                    // that keeps announcing does not flood the log.
                    if (_devmismatch_warned.ShouldWarn(unique_id))
                        Log.WriteTrace(
                            $"discovery: ignoring broker {BrokerIdLog.Short(unique_id)} -- its is_dev={isdev} does not match ours ({AppEnvironment.IsDevEnvironment}). Pass -nodev to see production servers from a dev build (-nonstrict alone only relaxes the protocol hash)."
                        );
                    return;
                }

                // The values captured above are used inside the posted action. One broker record
                // is added for each TCP local endpoint whose host is a literal IP; endpoints whose
                // host is a hostname are skipped.
                Post(() =>
                {
                    foreach (var ep in tcpservice.LocalEndpoints)
                    {
                        string host = new Uri(ep).Host;

                        if (IPAddress.TryParse(new Uri(ep).Host, out IPAddress addr))
                        {
                            //
                            // This shouldn't really be needed as we're using the loopback address already
                            // to determine whether we're local or not. However some mac tun device have
                            // their interface address (utun0 -> 10.9.89.206/24) appearing on the loopback
                            // interface (lo0 -> 127.0.0.1) which makes it impossible to work out the
                            // difference. As a belt'n'braces we check the machine id in the properties and
                            // assume that a discovery corresponding to this one is actually us
                            //

                            if (
                                Guid.TryParse(machine_id_string, out Guid svc_mach_id)
                                &&
                                (svc_mach_id == MachineId.GetMachineId()
                                 || svc_mach_id == MachineId.GetLastMachineId()
                                ))
                                addr = IPAddress.Loopback;

                            // Records from this path are marked IsInternetDiscovery = true so they
                            // can be told apart from SOOD records, which pass false.
                            AddOrUpdateBroker(
                                new BrokerDiscoveryData
                                {
                                    Name = name,
                                    Address = addr,
                                    UniqueId = unique_id,
                                    ProtocolVersion = protocol_version,
                                    ProtocolHash = protocol_hash,
                                    TcpPort = tcp_port,
                                    TcpPortV2 = tcp_port_v2,
                                    HttpPort = http_port,
                                    DeviceType = deviceType,
                                    DeviceClass = deviceClass,
                                    IsDev = isdev,
                                    DisplayVersion = displayVersion,
                                    OSVersion = osVersion,
                                    UserId = userid,
                                    IsInternetDiscovery = true
                                }
                            );
                        }
                    }
                });
            }
            catch (Exception e)
            {
                Base.Log.WriteWarning(
                    $"error processing internet discovery device {device}: {e}");
            }
        }

        /// <summary>
        /// Parses one SOOD reply (string key/value pairs from the given address) into broker data.
        /// Any required field that is missing or malformed drops the reply silently.
        /// </summary>
        void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            string name;
            Guid unique_id;
            string protocol_version;
            string protocol_hash;
            int tcp_port;
            int? tcp_port_v2 = null;
            int http_port;
            DeviceType device_type;
            DeviceClass device_class;
            bool is_dev = false;
            string displayVersion;
            string osVersion;
            string userid;

            // When the testinetdiscovery command-line option is set, SOOD data is ignored so that
            // only the internet discovery path can create brokers.
            if (TestInternetDiscovery)
                return;

            try
            {
                // Required keys are checked in order and parsing stops at the first failure. For
                // example, a reply with tcp_port "abc" fails TryParseInt and returns before
                // service_id is compared.
                if (!data.TryGetValue("unique_id", out string unique_id_string)
                    || !data.TryGetValue("name", out name)
                    || !data.TryGetValue("service_id", out string service_id)
                    || !data.TryGetValue("tcp_port", out string tcp_p)
                    || !data.TryGetValue("http_port", out string http_p)
                    || !data.TryGetValue("protocol_version", out protocol_version)
                    || !data.TryGetValue("protocol_hash", out protocol_hash)
                    || !data.TryGetValue("device_type", out string dev_t)
                    || !data.TryGetValue("device_class", out string dev_c)
                    || !Base.Utils.TryParseInt(tcp_p, out tcp_port)
                    || !Base.Utils.TryParseInt(http_p, out http_port)
                    || !Guid.TryParse(unique_id_string, out unique_id)
                    || !Guid.TryParse(service_id, out Guid service_idguid)
                   )
                {
                    // Can't decode it
                    return;
                }

                // These optional keys leave their variables null when absent. A null userid later
                // becomes "" in lost-broker analytics.
                data.TryGetValue("user_id", out userid);
                data.TryGetValue("os_version", out osVersion);
                data.TryGetValue("display_version", out displayVersion);

                // A tcp_port_v2 that is missing or not a number leaves the V2 port null, so the
                // broker is created as V1 instead of the reply being rejected.
                if (data.TryGetValue("tcp_port_v2", out string v2port)
                    && Base.Utils.TryParseInt(v2port, out int tcp_p2))
                    tcp_port_v2 = tcp_p2;

                //
                // Determine if this is a zalsabex devices
                //
                if (service_idguid != BrokerConfig.ZalsabexDiscoveryServiceId)
                {
                    return;
                }

                // Only the exact string "1" marks a dev broker; any other value counts as
                // production.
                if (data.TryGetValue("is_dev", out string dev) && dev == "1")
                    is_dev = true;

                if (!Enum.TryParse(dev_t, out device_type))
                    device_type = DeviceType.Unknown;

                if (!Enum.TryParse(dev_c, out device_class))
                    device_class = DeviceClass.Unknown;

                //
                // Ignore ourselves
                //
                if (unique_id == _state.Config.UniqueId)
                    return;

                if (is_dev != AppEnvironment.IsDevEnvironment)
                {
                    if (_devmismatch_warned.ShouldWarn(unique_id))
                        Log.WriteTrace(
                            $"discovery: ignoring broker {BrokerIdLog.Short(unique_id)} -- its is_dev={is_dev} does not match ours ({AppEnvironment.IsDevEnvironment}). Pass -nodev to see production servers from a dev build (-nonstrict alone only relaxes the protocol hash).");
                    return;
                }

                //
                // Sometimes the IP address given to use by SOOD is our non-loopback identity
                // which isn't useful to us
                //
                if (IPAddresses.GetAll().Contains(addr))
                    addr = IPAddress.Loopback;

                Post(() =>
                {
                    AddOrUpdateBroker(
                        new BrokerDiscoveryData
                        {
                            Name = name,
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
                            DisplayVersion = displayVersion,
                            OSVersion = osVersion,
                            UserId = userid,
                            IsInternetDiscovery = false
                        }
                    );
                });
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("error processing SOOD data", ex);
            }
        }

        // Builds the analytics properties reported when a broker is lost
        internal static IDictionary<string, PropertyValue> BuildLostBrokerAnalyticsProperties(
            string userId, string brokerId, string reason)
        {
            return new Dictionary<string, PropertyValue>
            {
                { "user_id", userId ?? "" },
                { "broker_id", brokerId ?? "" },
                { "reason", reason ?? "" }
            };
        }

        /// <summary>
        /// Removes a broker completely. It fires Disconnected first if the broker was connected,
        /// then Lost, so listeners never see a lost broker that is still connected. The reason is
        /// logged and sent to analytics.
        /// </summary>
        void LostBroker(IRemoteBroker broker, string reason = "disconnected")
        {
            ev_disconnect(broker);

            Log.WriteInfo($"LOST BROKER {broker.Name} ({broker.BrokerId}): {reason}");

            // The disk checkpoint is written before the broker is disposed and removed, in the
            // same way AddOrUpdateBroker does before adding one.
            WriteBarrier();

            broker.Dispose();

            // Both lists are updated before BrokerLostEvent fires, so handlers see lists that no
            // longer contain the broker.
            _apibrokers.Remove(broker);
            _brokers.Remove(broker);
            FireEvent(BrokerLostEvent, h => h(this, broker));

            // Report the lost broker along with the reason
            string brokerIdStr = broker.BrokerId.ToString();
            // An analytics failure is logged and swallowed, so it cannot undo or interrupt a
            // removal that has already happened.
            try
            {
                EventManager.Instance?.Report(new[]
                {
                    new Zalsabex.Analytics.Event
                    {
                        Type = "client.remoting.lost_broker",
                        Properties = BuildLostBrokerAnalyticsProperties(broker.UserId, brokerIdStr, reason)
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteException("LostBroker: analytics dispatch failed", ex);
            }
        }


        /// <summary>
        /// Dispatches an add event for BrokerFound/BrokerLost/BrokerConnected/BrokerDisconnected
        /// </summary>
        void AddOrUpdateBroker(BrokerDiscoveryData data)
        {
            // is this an updated version of an existing broker?
            IRemoteBroker existingbroker = _brokers.FirstOrDefault(x => x.Matches(data));

            // Matches decides identity. If several brokers match the same data, the first one is
            // kept and updated and the others are removed as lost, so at most one entry per match
            // is left.
            if (existingbroker != null)
            {
                // Evict any other broker entry that also matches this discovery data
                foreach (IRemoteBroker stale in _brokers.Where(x => x.Matches(data) && !ReferenceEquals(x, existingbroker)).ToList())
                    LostBroker(stale, "discovery data conflict");

                existingbroker.Update(data);
                return;
            }

            //
            // Create a disk checkpoint before adding a new broker to avoid on-disk corruption in the
            // event of a hard crash
            //
            WriteBarrier();

            // The protocol is chosen once at creation, from whether a V2 TCP port was discovered.
            // Later updates through Update do not change the broker's class.
            IRemoteBroker broker;

            if (data.TcpPortV2 != null)
                broker = new RemoteBrokerV2(_state, _state.RemotingThread, this, data);
            else
                broker = new RemoteBrokerV1(_state, _state.RemotingThread, this, data);

            // These three subscriptions are how a broker reports back: status changes drive the
            // connected list, and both other events end in LostBroker.
            broker.ConnectionStatusChanged += ev_connectionstatus;
            broker.StaleDiscoveryData += ev_stalediscoverydata;
            broker.ForceBrokerLost += ev_force_broker_lost;

            Log.WriteInfo("FOUND BROKER " + broker.Name + " (" + broker.BrokerId + ")");

            //
            // Now add to keep track of this
            //

            _brokers.Add(broker);
            // _brokers is the internal list used for matching; _apibrokers is the same set exposed
            // as AllRemoteBrokers. Every add and remove touches both.
            _apibrokers.Add(broker);

            //
            // Now that all of our lists are consistent we can fire our events
            //

            FireEvent(BrokerFoundEvent, h => h(this, broker));
        }

        /// <summary>
        /// Monitors the connection status of the broker
        /// </summary>
        void ev_connectionstatus(RemoteBroker broker, ConnectionStatus oldstatus, ConnectionStatus newstatus)
        {
            // Handles both sides of a transition. Connected→Connecting fires only Disconnected,
            // Connecting→Connected fires only Connected, and a change that does not involve
            // Connected fires nothing.
            if (oldstatus == newstatus)
                return;
            if (oldstatus == ConnectionStatus.Connected)
                ev_disconnect(broker);
            if (newstatus == ConnectionStatus.Connected)
                ev_connect(broker);
        }

        void ev_connect(RemoteBroker broker)
        {
            Log.WriteInfo("broker connected: " + broker.Name);
            // No Contains check is made here. Duplicate adds are avoided only because
            // ev_connectionstatus calls this solely on a transition into Connected.
            _connectedbrokers.Add(broker);
            FireEvent(BrokerConnectedEvent, h => h(this, broker));
        }

        void ev_disconnect(RemoteBroker broker)
        {
            // The Contains guard makes this safe to call twice. LostBroker calls it even when a
            // status change has already removed the broker, and the Disconnected event still fires
            // only once.
            if (_connectedbrokers.Contains(broker))
            {
                Log.WriteInfo("broker disconnected: " + broker.Name);
                _connectedbrokers.Remove(broker);
                FireEvent(BrokerDisconnectedEvent, h => h(this, broker));
            }
        }

        /// <summary>
        /// Set by Enable and cleared by Disable. While false, Refresh only runs its callback and
        /// sends nothing.
        /// </summary>
        private bool _isenabled;

        /// <summary>
        /// Both values are in seconds. An unconnected broker not seen for more than 30 s is
        /// dropped, and after a long gap between timer ticks, cleanup pauses for 30 s.
        /// </summary>
        private const int InactiveBrokerTTL = 30;
        private const int CleanUpGracePeriod = 30;

        /// <summary>
        /// Starts tracking: listens for SOOD messages, runs an immediate Refresh and starts a
        /// cleanup timer that runs every 5000 ms.
        /// </summary>
        public void Enable()
        {
            Log.WriteTrace("Enabling remote broker tracking");

            _isenabled = true;
            Connection.Instance.MessageReceived += ev_message;

            // Each Enable takes a new sequence number, and Disable also increments it. A timer
            // from an earlier Enable sees the mismatch and returns true, while the current timer
            // returns false.
            int enableseq = ++_enableseq;

            Refresh(null);

            DateTime last_check = DateTime.UtcNow;
            DateTime grace_period_end = DateTime.MinValue;

            // Starts at -1 so the first tick can never trigger the "all brokers dropped" refresh.
            int prev_connected_brokers = -1;

            CallingThread.Current.AddPeriodicTimer(5000, () =>
            {
                if (enableseq != _enableseq)
                    return true;

                DateTime now = RealTime.UtcNow;

                if (now < grace_period_end)
                {
                    Log.WriteDebug(
                        $"In grace period for cleanup, last_check = {last_check}, now = {now}, grace_period_end = {grace_period_end}");
                    return false;
                }

                // The threshold is Math.Max(30 * 3, 60) = 90 s. For example, if the last tick was
                // at 12:00:00 and the next runs at 12:05:00 after a sleep, cleanup is skipped and
                // paused until 12:05:30. This gives brokers time to be seen again before any is
                // expired.
                if (now - last_check > TimeSpan.FromSeconds(Math.Max(InactiveBrokerTTL * 3, 60)))
                {
                    last_check = now;

                    //
                    // If its been more than the interval then we probably just woke up or our network
                    // changed, so we should enter a safe period
                    //

                    grace_period_end = now + TimeSpan.FromSeconds(CleanUpGracePeriod);

                    Log.WriteDebug(
                        $"Entering grace period for cleanup, last_check = {last_check}, now = {now}, grace_period_end = {grace_period_end}"
                    );

                    return false;
                }

                int cc = 0;

                // The loop iterates over a snapshot because LostBroker removes entries from
                // _brokers during the loop.
                foreach (var b in _brokers.ToArray())
                {
                    var brokerLastSeenDelta = now - b.LastSeen;

                    Log.WriteDebug("Checking lastseen for {0}, lastseen = {1} seconds",
                        b.BrokerId, brokerLastSeenDelta.TotalSeconds
                    );

                    // Connected brokers are never expired by age. An unconnected broker last seen
                    // 31 s ago is removed, while one seen 29 s ago is kept.
                    if (!b.IsConnected)
                    {
                        if (brokerLastSeenDelta.TotalSeconds > InactiveBrokerTTL)
                        {
                            var broker = b;
                            LostBroker(broker, $"not seen in {brokerLastSeenDelta.TotalSeconds}");
                        }
                    }

                    OnChanged();
                    cc += b.IsConnected ? 1 : 0;
                }

                // When the previous tick had at least one connected broker and this one has none,
                // a fresh discovery is started. For example, 2 connected followed by 0 connected
                // triggers a Refresh, but 0 followed by 0 does not.
                if (prev_connected_brokers > 0 && cc == 0)
                {
                    Log.WriteTrace(
                        $"{prev_connected_brokers} connected brokers -> {0} connected brokers, refreshing");
                    Refresh(null);
                }

                prev_connected_brokers = cc;
                last_check = now;

                return false;
            });
        }


        //
        // Allows the discovery system to stop & clean up
        //
        public void Disable()
        {
            _isenabled = false;
            Log.WriteTrace("Disabling remote broker tracking");
            Connection.Instance.MessageReceived -= ev_message;
            // The internet query is stopped and dropped, so the next Refresh after a later Enable
            // creates a new one.
            if (_internetquery != null)
            {
                _internetquery.DeviceFound -= ev_internetdevicefound;
                _internetquery.Stop();
                _internetquery = null;
            }

            _enableseq++;

            WriteBarrier();

            foreach (var broker in _brokers.ToArray())
            {
                LostBroker(broker, "disabling");
            }

            _apibrokers.Clear();
            _connectedbrokers.Clear();
            _brokers.Clear();
        }

        /// <summary>
        /// Both broker-raised events remove the broker, passing a different reason for logging and
        /// analytics.
        /// </summary>
        void ev_stalediscoverydata(RemoteBroker broker)
        {
            LostBroker((IRemoteBroker)broker, "stale discovery data");
        }

        void ev_force_broker_lost(RemoteBroker broker)
        {
            LostBroker((IRemoteBroker)broker, "force broker lost");
        }

        int _enableseq;

        /// <summary>
        /// Sends a SOOD query for the broker service id. Replies go to ev_data, and donecb runs
        /// when SOOD reports completion. With dointernetdiscovery set, it also starts or refreshes
        /// the internet discovery query.
        /// </summary>
        public void Refresh(Action donecb, bool dointernetdiscovery = true)
        {
            if (!_isenabled)
            {
                // When disabled, donecb is still called, so callers waiting on it always get their
                // callback.
                if (donecb != null)
                    donecb();

                return;
            }

            Guid myserviceid = BrokerConfig.ZalsabexDiscoveryServiceId;

            // This is a counter, not a flag, so overlapping refreshes keep IsActivelyScanning true
            // until the last one completes. OnChanged runs when the count returns to zero and
            // again right after sending.
            _isactivelyscanning++;

            var d = new Dictionary<string, string>();
            d["service_id"] = myserviceid.ToString();
            Connection.Instance.SendMessage(d,
                (ip, data) => { ev_data(ip, data); },
                () =>
                {
                    --_isactivelyscanning;

                    if (_isactivelyscanning == 0)
                        OnChanged();

                    if (donecb != null)
                        donecb();
                }
            );
            OnChanged();


            if (dointernetdiscovery)
            {
                // The query is created once and reused. Later refreshes ask the shared client to
                // refresh rather than adding a second DeviceFound subscription.
                if (_internetquery == null)
                {
                    _internetquery = Zalsabex.ServiceManager.Client.Query(_internetquery_serviceids,
                        new[] { "addr:__ADDR__" });
                    _internetquery.DeviceFound += ev_internetdevicefound;
                }
                else
                {
                    Zalsabex.ServiceManager.Client.Refresh();
                }
            }
        }

        /// <summary>
        /// These ids match the services that ev_internetdevicefound looks up on each device.
        /// </summary>
        static readonly string[] _internetquery_serviceids = new[]
            { "com.roonlabs.zalsabex.broker.http", "com.roonlabs.zalsabex.broker.tcp", "com.roonlabs.zalsabex.broker.tcpv2" };

        ServiceInternetDiscoveryQuery _internetquery;

        static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1);
        private readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("remoting/distributedbroker", "remotingdebug",
            Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.remoting_debug"));
        int _debounce_seq = 0;

        /// <summary>
        /// Debounces refreshes caused by internet discovery. Each call increments _debounce_seq,
        /// and only the timer whose sequence is still current runs, one second later. For example,
        /// three calls within a second lead to a single Refresh. That refresh skips internet
        /// discovery, so it does not restart the query that triggered it.
        /// </summary>
        void RefreshAfterInternetDiscovery()
        {
            int debounce_seq = ++_debounce_seq;

            CallingThread.Current.AddOneShotTimer(DebounceInterval, () =>
            {
                if (debounce_seq != _debounce_seq)
                    return;

                Refresh(() => { }, false);
            });
        }

        /// <summary>
        /// Read from the command line once, when the object is created.
        /// </summary>
        bool TestInternetDiscovery = CommandLine.Get("testinetdiscovery") != null;

        private readonly string _sessiondir;

        //
        // State
        //
        readonly SharedList<RemoteBroker, MiscThread> _connectedbrokers = new SharedList<RemoteBroker, MiscThread>();
        readonly SharedList<RemoteBroker, MiscThread> _apibrokers = new SharedList<RemoteBroker, MiscThread>();
        readonly List<IRemoteBroker> _brokers = new List<IRemoteBroker>();
        /// <summary>
        /// Number of SOOD queries still in flight; nonzero means IsActivelyScanning is true.
        /// </summary>
        private int _isactivelyscanning;

        //
        // Events
        //
        protected void OnChanged()
        {
            // ChangedEvent fires when a refresh starts, when the last in-flight query completes,
            // and on each broker checked by the cleanup timer.
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// These event objects are static, so handlers added through any DistributedBroker
        /// instance, including Copy results, are registered on the same shared event objects.
        /// </summary>
        static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker>> ChangedEvent =
            new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker>>();

        static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerFoundEvent =
            new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();

        static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerLostEvent =
            new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();

        static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerConnectedEvent =
            new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();

        static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerDisconnectedEvent =
            new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();

        /// <summary>
        /// Shared by both discovery paths and created with 256 as its constructor argument.
        /// </summary>
        private static readonly WarnOncePerKey<Guid> _devmismatch_warned = new WarnOncePerKey<Guid>(256);

        //
        // Distributed Broker API implementation
        //
        public event Action<Zalsabex.Broker.Api.DistributedBroker> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Callers through the API interface go through Post instead of calling Refresh directly.
        /// The default of true for internet discovery applies.
        /// </summary>
        void Zalsabex.Broker.Api.DistributedBroker.Refresh(Action donecb)
        {
            Post(() => { Refresh(donecb); });
        }

        string Zalsabex.Broker.Api.DistributedBroker.ProtocolVersion => Constants.ProtocolVersion;

        string Zalsabex.Broker.Api.DistributedBroker.ProtocolHash => Constants.ProtocolHash;

        bool Zalsabex.Broker.Api.DistributedBroker.StrictVersionChecking => Constants.StrictVersionChecking;

        /// <summary>
        /// True while at least one SOOD query from Refresh has not yet completed.
        /// </summary>
        bool Zalsabex.Broker.Api.DistributedBroker.IsActivelyScanning => _isactivelyscanning != 0;

        /// <summary>
        /// Both lists are the shared lists kept in step by ev_connect/ev_disconnect and by
        /// AddOrUpdateBroker/LostBroker, so callers observe live contents.
        /// </summary>
        public DataList<RemoteBroker> ConnectedRemoteBrokers => _connectedbrokers;

        public DataList<RemoteBroker> AllRemoteBrokers => _apibrokers;

        event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>
            Zalsabex.Broker.Api.DistributedBroker.BrokerFound
        {
            add { AddHandler(BrokerFoundEvent, value); }
            remove { RemoveHandler(BrokerFoundEvent, value); }
        }

        event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>
            Zalsabex.Broker.Api.DistributedBroker.BrokerLost
        {
            add { AddHandler(BrokerLostEvent, value); }
            remove { RemoveHandler(BrokerLostEvent, value); }
        }

        event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>
            Zalsabex.Broker.Api.DistributedBroker.BrokerConnected
        {
            add { AddHandler(BrokerConnectedEvent, value); }
            remove { RemoveHandler(BrokerConnectedEvent, value); }
        }

        event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>
            Zalsabex.Broker.Api.DistributedBroker.BrokerDisconnected
        {
            add { AddHandler(BrokerDisconnectedEvent, value); }
            remove { RemoveHandler(BrokerDisconnectedEvent, value); }
        }
    }
}
