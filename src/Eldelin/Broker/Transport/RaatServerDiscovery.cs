/*
 * Finds RAAT servers in two ways: from local SOOD broadcast replies and from an internet discovery
 * query. Each answer becomes a RaatServerDiscoveryData, and RaatServerDiscovered is raised on the
 * thread that constructed the object. Start subscribes to unsolicited SOOD messages and refreshes
 * immediately and again five seconds later. Refresh sends a SOOD query whose replies go to
 * ev_data, and it creates or refreshes the internet query, whose results go to
 * ev_internetdevicefound. Internet results can register new user IPs on the SOOD connection, which
 * schedules a debounced local-only Refresh. Both paths report a server whose machine id matches
 * this machine's current or last id at 127.0.0.1.
 */
namespace Eldelin.Broker.Transport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Base;
    using Zalsabex.ServiceProxies.DiscoveryService;
    using Eldelin.JSONExtensions;
    using Zalsabex.ServiceProxy.DiscoveryService;
    using Zalsabex.JSONExtensions;
    using Eldelin.SOOD;

    public class RaatServerDiscovery: IDisposable
    {
        /// <summary>
        /// Captured at construction; every discovery event is posted here, so subscribers always
        /// see events on the constructing thread.
        /// </summary>
        private CallingThread _cx;
        /// <summary>
        /// Guards Start and Stop against double subscription, and is checked inside posted
        /// callbacks so events queued before Stop are dropped.
        /// </summary>
        private bool _isrunning;

        private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Incremented on each RefreshAfterInternetDiscovery call; a pending timer refreshes only
        /// if no later increment happened.
        /// </summary>
        private int _debounce_seq = 0;
        /// <summary>
        /// Created lazily by the first Refresh that does internet discovery; later refreshes reuse
        /// it.
        /// </summary>
        private ServiceInternetDiscoveryQuery _internetquery;

        public RaatServerDiscovery()
        {
            _cx = CallingThread.Current;
        }

        /// <summary>
        /// The same server can be reported many times: on every refresh, by both discovery paths,
        /// and once per usable endpoint.
        /// </summary>
        public event Action<RaatServerDiscovery, RaatServerDiscoveryData> RaatServerDiscovered;

        public void Start()
        {
            if (_isrunning)
                return;
            _isrunning = true;
            // Unsolicited SOOD messages come through this handler, separately from the reply
            // callback passed to SendMessage in Refresh.
            Connection.Instance.MessageReceived += OnSoodMessage;
            Refresh();
            // One-shot, so Start itself produces exactly two refreshes; any later ones come from
            // callers or from internet discovery.
            CallingThread.Current.AddOneShotTimer(5 * 1000, () => { Refresh(); });
        }

        public void Stop()
        {
            if (!_isrunning)
                return;
            _isrunning = false;
            // Only the SOOD subscription is removed; internet results arriving after this are
            // dropped by the _isrunning check in the posted callback.
            Connection.Instance.MessageReceived -= OnSoodMessage;
        }

        private void OnSoodMessage(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            // The response callback is not used; unsolicited messages are handled exactly like
            // query replies.
            ev_data(addr, data);
        }

        /// <summary>
        /// When the testinetdiscovery command-line option is present, ev_data discards all SOOD
        /// data, so only internet discovery results are reported.
        /// </summary>
        private bool TestInternetDiscovery = EldelinCommandLine.Get("testinetdiscovery") != null;

        private void RefreshAfterInternetDiscovery()
        {
            // Example: three new IPs added within a second give sequence numbers 1, 2 and 3; the
            // timers for 1 and 2 see a mismatch and return, so only one refresh runs, about a
            // second after the last addition.
            var debounce_seq = ++_debounce_seq;

            CallingThread.Current.AddOneShotTimer(DebounceInterval, () =>
            {
                if (debounce_seq != _debounce_seq)
                    return;

                // Local-only, so this refresh does not refresh the internet query that triggered
                // it.
                Refresh(dointernetdiscovery: false);
            });
        }

        private void ev_internetdevicefound(ServiceInternetDiscoveryQuery query, ServiceInternetDiscoveryDevice device)
        {
            // Local endpoints may have changed so trigger a Refresh.
            foreach (var svc in device.Services)
            {
                // Every service's endpoints are registered, not only the tcp service's, and this
                // happens before the device id is checked.
                foreach (var local in svc.LocalEndpoints)
                {
                    try
                    {
                        var addr = IPAddress.Parse(new Uri(local).Host);
                        // A refresh is scheduled only when AddUserIP returns true. A malformed URI
                        // or a non-IP host is logged for that endpoint and the loop continues.
                        if(Eldelin.SOOD.Connection.Instance.AddUserIP(addr))
                            RefreshAfterInternetDiscovery();
                    }
                    catch(Exception x)
                    {
                        Base.Log.WriteWarning($"[internetdiscovery] error parsing endpoint '{local}' to IP address => " + x.Message);
                    }
                }
            }

            try
            {
                // Devices without the raatserver/ prefix stop here, after their endpoints were
                // already registered above.
                if (!device.DeviceId.StartsWith("raatserver/", StringComparison.Ordinal))
                    return;

                // Only the tcp service supplies the port, the versions and the signing keys.
                var tcp_svc = device.Services.Where(x => x.ServiceId == "com.roonlabs.raatserver.tcp").FirstOrDefault();
                if (tcp_svc == null)
                    return;

                var unique_id = device.DeviceId.Substring("raatserver/".Length);
                // The port is taken from the first endpoint only and applied to every address
                // reported below; with no endpoints, First throws and the device is logged and
                // skipped.
                var tcp_port = new Uri(tcp_svc.LocalEndpoints.First()).Port;
                // Non-Opt getters read required properties; any exception they raise reaches the
                // catch below, so the device is skipped.
                var protocol_version = tcp_svc.Properties.GetInt("protocolVersion");
                var config_version = tcp_svc.Properties.GetInt("configVersion");
                var raat_version = tcp_svc.Properties.GetString("raatVersion");
                var code_signing_keys = tcp_svc.Properties.GetOptString("codeSigningKeys");

                // Dev only when explicitly true; a missing or false value gives false.
                var is_dev = device.Properties.GetOptBool("isDev") == true;
                var vendor = device.Properties.GetOptString("vendor");
                var model = device.Properties.GetOptString("model");
                var os_version = device.Properties.GetString("osVersion");
                var machine_name = device.Properties.GetString("machineName");
                // A malformed machineId makes Guid.Parse throw, which skips the device through the
                // catch.
                var machine_id = Guid.Parse(device.Properties.GetString("machineId"));

                // Parsing runs on the discovery callback's thread; only building the data and
                // raising the event is marshalled to _cx.
                _cx.Post(() =>
                {
                    if (!_isrunning) return;

                    foreach (var local in tcp_svc.LocalEndpoints)
                    {
                        // Endpoints that aren't absolute URIs or whose host isn't an IP literal
                        // are skipped silently here.
                        if (!Uri.TryCreate(local, UriKind.Absolute, out var uri)) continue;
                        var host = uri.Host;
                        if (!IPAddress.TryParse(host, out var addr)) continue;

                        if (machine_id == MachineId.GetMachineId() ||
                            (MachineId.GetLastMachineId() is { } lm && machine_id == lm))
                            addr = IPAddress.Parse("127.0.0.1");

                        // Keys string is split on commas, empties dropped and entries trimmed: "a,
                        // b,,c" gives [a, b, c], and null gives an empty list.
                        var data = new RaatServerDiscoveryData
                        {
                            Address = addr,
                            Port = tcp_port,
                            UniqueId = unique_id,
                            ProtocolVersion = protocol_version,
                            ConfigVersion = config_version,
                            IsDev = is_dev,
                            RaatVersion = raat_version,
                            MachineName = machine_name,
                            MachineId = machine_id,
                            OSVersion = os_version,
                            Vendor = vendor,
                            Model = model,
                            IsInternetDiscovery = true,
                            CodeSigningKeys = (code_signing_keys ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                        };

                        OnRaatServerDiscovered(data);

                        if (IPAddress.IsLoopback(addr))
                            break;
                    }
                });
            }
            catch (Exception x)
            {
                Base.Log.WriteWarning($"[distributedbroker] error processing internet discovery device {device}: {x}");
            }
        }

        private void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            if (TestInternetDiscovery)
                return;

            try
            {
                string tcp_port_string;
                string is_dev;
                string unique_id;
                string protocol_version_string;
                string config_version_string;
                string service_id_string;
                string machine_id_string;
                
                is_dev = null;
                // Any missing required key, or a blank unique_id, silently drops the message; no
                // other value is checked for whitespace.
                if (!data.TryGetValue("unique_id", out unique_id) || string.IsNullOrWhiteSpace(unique_id))
                    return;
                if (!data.TryGetValue("service_id", out service_id_string))
                    return;
                if (!data.TryGetValue("machine_name", out var machine_name))
                    return;
                if (!data.TryGetValue("machine_id", out machine_id_string))
                    return;
                if (!data.TryGetValue("os_version", out var os_version))
                    return;
                if (!data.TryGetValue("tcp_port", out tcp_port_string))
                    return;
                if (!data.TryGetValue("protocol_version", out protocol_version_string))
                    return;
                if (!data.TryGetValue("config_version", out config_version_string))
                    return;
                if (!data.TryGetValue("raat_version", out var raat_version))
                    return;

                int tcp_port;
                int protocol_version;
                int config_version;
                Guid service_id;
                Guid machine_id;
                
                // A non-numeric port or version drops the message.
                if (!Utils.TryParseInt(tcp_port_string, out tcp_port))
                    return;
                if (!Utils.TryParseInt(protocol_version_string, out protocol_version))
                    return;
                if (!Utils.TryParseInt(config_version_string, out config_version))
                    return;
                
                if (!Guid.TryParse(service_id_string, out service_id))
                    return;
                if (!Guid.TryParse(machine_id_string, out machine_id))
                    return;
                
                // Replies for other services are ignored, since unsolicited messages of any
                // service arrive here too.
                if (service_id != RAATServer.ServiceId)
                    return;
                
                // Only the literal "1" counts as dev; is_dev is reused as a flag, "true" or null,
                // and read when building the data.
                if (data.TryGetValue("is_dev", out is_dev) && is_dev == "1")
                    is_dev = "true";
                else
                    is_dev = null;

                // Optional keys; when absent, the value is null.
                if (!data.TryGetValue("vendor", out var vendor))
                    vendor = null;
                if (!data.TryGetValue("model", out var model))
                    model = null;
                if (!data.TryGetValue("code_signing_keys", out var code_signing_keys))
                    code_signing_keys = null;

                // Messages whose address fails EnsureIPv4Address are dropped; the ref parameter
                // lets the call replace addr.
                if (!Utils.EnsureIPv4Address(ref addr))
                    return;

                // If we ourselves are the remote RAATServer use loopback address instead of our own external IP.
                if (machine_id == MachineId.GetMachineId() ||
                    (MachineId.GetLastMachineId() is { } lm && machine_id == lm))
                    addr = IPAddress.Parse("127.0.0.1");


                // Parsed values are captured by the lambda; the event fires on _cx only if still
                // running when the lambda executes.
                _cx.Post(() =>
                {
                    if (_isrunning)
                    {
                        var discdata = new RaatServerDiscoveryData();

                        discdata.Address = addr;
                        discdata.Port = tcp_port;
                        discdata.UniqueId = unique_id;
                        discdata.ProtocolVersion = protocol_version;
                        discdata.ConfigVersion = config_version;
                        discdata.IsDev = (is_dev == "true");
                        discdata.RaatVersion = raat_version;
                        discdata.MachineName = machine_name;
                        discdata.MachineId = machine_id;
                        discdata.OSVersion = os_version;
                        discdata.Vendor = vendor;
                        discdata.Model = model;
                        discdata.IsInternetDiscovery = false;
                        discdata.CodeSigningKeys = (code_signing_keys ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x=>x.Trim()).ToList();

                        OnRaatServerDiscovered(discdata);
                    }
                });
            }
            catch (Exception x)
            {
                // Parsing errors are logged and not rethrown, so one bad message does not affect
                // later ones.
                Base.Log.WriteException("[raat] [sood] error processing data", x);
            }
        }

        private void OnRaatServerDiscovered(RaatServerDiscoveryData data)
        {
            // The delegate is null when no handler is subscribed.
            if (RaatServerDiscovered != null)
                RaatServerDiscovered(this, data);
        }

        public void Dispose()
        {
            // Same as Stop, so repeated Dispose calls return early.
            Stop();
        }

        public void Refresh(bool dointernetdiscovery = true)
        {
            Log.WriteTrace("[raatserver] [sood] Refreshing device list");
            
            // local discovery
            Dictionary<string, string> txdata = new Dictionary<string, string>();
            // The query carries only the service id; replies pass through ev_data with the same
            // filtering as unsolicited messages.
            txdata["service_id"] = RAATServer.ServiceId.ToString();
            Connection.Instance.SendMessage(txdata, (a, b) => { ev_data(a, b); }, () => { });



            if (dointernetdiscovery)
            {
                // Internet discovery
                if (_internetquery == null)
                {
                    // The DeviceFound handler is attached once, when the query is first created.
                    _internetquery = ServiceManager.Client.Query(new[] { "com.roonlabs.raatserver.tcp" }, new[] { "addr:__ADDR__" });
                    _internetquery.DeviceFound += ev_internetdevicefound;
                }
                else
                {
                    // Later internet refreshes go through the shared ServiceManager client instead
                    // of creating a new query.
                    ServiceManager.Client.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Mutable record filled by both discovery paths; IsInternetDiscovery tells which path produced
    /// it.
    /// </summary>
    public sealed class RaatServerDiscoveryData
    {
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public string MachineName { get; set; }
        public Guid MachineId { get; set; }
        public bool IsDev { get; set; }
        public string UniqueId { get; set; }
        public int ProtocolVersion { get; set; }
        public int ConfigVersion { get; set; }
        public string RaatVersion { get; set; }
        public string OSVersion { get; set; }
        public string Vendor { get; set; }
        public string Model { get; set; }
        public bool IsInternetDiscovery { get; set; }
        /// <summary>
        /// Starts empty; both discovery paths replace it with the parsed list.
        /// </summary>
        public IList<string> CodeSigningKeys { get; set; } = new List<string>();

        public string Summary => $"RaatServer {MachineName} @ {Address}:{Port}{(IsDev ? " (dev)" : "")}";

        public override string ToString()
        {
            return Summary;
        }
    }
}
