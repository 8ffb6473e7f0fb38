/*
 * Handles the mobile client's radio-session API requests and runs the remote-access check that
 * decides whether the server can be reached from outside the local network. Each radio handler
 * reads track ids from the JSON body and passes them to the session's SwimSession before answering
 * the HTTP transaction. The next handler answers later, from a callback. CheckConnectivity starts
 * address discovery and port-mapping attempts as concurrent tasks and handles each one as it
 * finishes; a finished task may start follow-up tasks. It then compares what it found with the
 * module's stored address and status fields, and updates and announces only when something
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using Base;
using Zalsabex.Http;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Audio.UPnP;
using Zalsabex.MultiNAT;
using Eldelin.Broker.Music;

using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.JSONExtensions;
using HttpStatusCode = Zalsabex.Http.HttpStatusCode;

namespace Eldelin.Broker.Mobile
{
    public partial class Module : SharedObject<Module, MobileThread>, Eldelin.Broker.Api.Mobile
    {
        /// <summary>
        /// Static, so one provider is shared by every Module instance; it starts as a
        /// NullAuthProvider and can be replaced at any time through the setter.
        /// </summary>
        public static IAuthProvider DefaultAuthProvider { get; set; } = new NullAuthProvider();

        /// <summary>
        /// Wraps a Logger so that connectivity messages can be switched off by a Bit flag without
        /// changing any call site. The flag is read again on every call, so a change takes effect
        /// from the next message.
        /// </summary>
        private class ConnectivityLogger
        {
            private Logger _log;
            private Bit _bit;
            public ConnectivityLogger(Logger log, Bit bit)
            {
                _log = log;
                _bit = bit;
            }
            /// <summary>
            /// Each formatting overload runs string.Format first and only then reaches the flag
            /// check in the single-string overload; a format string whose placeholders exceed the
            /// arguments throws FormatException even when logging is off.
            /// </summary>
            public void WriteDebug(string s, params object[] args) => WriteDebug(string.Format(s, args));
            public void WriteTrace(string s, params object[] args) => WriteTrace(string.Format(s, args));
            public void WriteInfo(string s, params object[] args) => WriteInfo(string.Format(s, args));
            public void WriteWarning(string s, params object[] args) => WriteWarning(string.Format(s, args));
            public void WriteError(string s, params object[] args) => WriteError(string.Format(s, args));
            public void WriteCritical(string s, params object[] args) => WriteCritical(string.Format(s, args));
            /// <summary>
            /// Each plain overload calls _bit.GetBool(true) and forwards to the matching Logger
            /// method only when that returns true.
            /// </summary>
            public void WriteDebug(string s) { if (_bit.GetBool(true)) _log.WriteDebug(s); }
            public void WriteTrace(string s) { if (_bit.GetBool(true)) _log.WriteTrace(s); }
            public void WriteInfo(string s) { if (_bit.GetBool(true)) _log.WriteInfo(s); }
            public void WriteWarning(string s) { if (_bit.GetBool(true)) _log.WriteWarning(s); }
            public void WriteError(string s) { if (_bit.GetBool(true)) _log.WriteError(s); }
            public void WriteCritical(string s) { if (_bit.GetBool(true)) _log.WriteCritical(s); }
            /// <summary>
            /// Same gate as the other writers; the exception is passed through to the Logger
            /// together with the message.
            /// </summary>
            public void WriteException(string s, Exception e) { if (_bit.GetBool(true)) _log.WriteException(s, e); }
        }

        /// <summary>
        /// Converts every id in "trackIds" with TinySooidFromApi, hands the list and the "value"
        /// flag to the session, then answers 200 with no body. The response does not depend on
        /// anything ThumbsUp returns.
        /// </summary>
        private async Task API_radio_thumbsup(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
        {
            var soo_ids = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();
            // "value" is read as a bool and becomes the second argument to ThumbsUp.
            var ids = body.GetBool("value");

            session.SwimSession.ThumbsUp(soo_ids, ids);

            tx.Response.Respond(HttpStatusCode.OK);
        }

        /// <summary>
        /// Same id conversion as thumbs-up, without a flag; always answers 200 once ThumbsDown
        /// returns.
        /// </summary>
        private async Task API_radio_thumbsdown(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
        {
            var soo_ids = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();

            session.SwimSession.ThumbsDown(soo_ids);

            tx.Response.Respond(HttpStatusCode.OK);
        }

        /// <summary>
        /// Forwards the converted ids to NotifyPicked and answers 200 with no body.
        /// </summary>
        private async Task API_radio_notifypicked(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
        {
            var soo_ids = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();

            session.SwimSession.NotifyPicked(soo_ids);

            tx.Response.Respond(HttpStatusCode.OK);
        }

        /// <summary>
        /// Forwards the converted ids to PickAnother and answers 200 with no body.
        /// </summary>
        private async Task API_radio_pickanother(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
        {
            var soo_ids = body.GetStringList("trackIds").Select(x => x.TinySooidFromApi()).ToList();

            session.SwimSession.PickAnother(soo_ids);

            tx.Response.Respond(HttpStatusCode.OK);
        }

        /// <summary>
        /// The context and browse settings are captured before the call so that the callback can
        /// convert items with them. Because the response is written inside the callback, the HTTP
        /// reply is sent when GetNextItems reports back, not when this method returns.
        /// </summary>
        private async Task API_radio_next(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
        {
            Context cx = GetContext();
            BrowseSettings settings = new BrowseSettings(body);
            int itemCount = body.GetInt("itemCount");
            // Ids in "flushTrackIds" go through the same TinySooidFromApi conversion as the other
            // radio handlers and are passed to GetNextItems together with the count.
            List<long> flushTrackIds = body.GetStringList("flushTrackIds").Select(x => x.TinySooidFromApi()).ToList();

            // Only Status.Success produces items; every other status, whatever its cause, is
            // answered with 404 and "failedSessionExpired".
            session.SwimSession.GetNextItems(itemCount, flushTrackIds, (Result<IList<SwimSessionItem>> result) =>
            {
                if (result.Status == Status.Success)
                {
                    // Each SwimSessionItem is turned into its API form by RadioItemToApi using the
                    // captured context and settings, and the results are collected into the
                    // "items" list; kp is passed through to RespondJson.
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary()
                    {
                        { "items", result.Value.Select(x => x.RadioItemToApi(cx, settings)).AsJList() }
                    });
                }
                else
                {
                    tx.Response.RespondJson(HttpStatusCode.NotFound, kp, new JDictionary()
                    {
                        { "status", "failedSessionExpired" }
                    });

                }
            });
        }

        /// <summary>
        /// The session is ended before its id is removed from _radioSessions, so later requests
        /// with this id no longer find it; the reply is a plain 200.
        /// </summary>
        private async Task API_radio_end(HttpTransaction tx, KeypairResponse kp, MobileRadioSession session, JDictionary body)
        {
            session.End();
            _radioSessions.Remove(session.SessionId);
            tx.Response.Respond(HttpStatusCode.OK);
        }

        /// <summary>
        /// Both overloads announce, with true here and false in Unchanged, and return false; the
        /// returned value carries no result of its own.
        /// </summary>
        private bool Changed()
        {
            Announce(true);
            return false;
        }
        private bool Unchanged()
        {
            Announce(false);
            return false;
        }

        /// <summary>
        /// The dictionary argument is ignored; the announcement is queued through Post instead of
        /// being made inline.
        /// </summary>
        private void Changed(JDictionary j)
        {
            Post(() => Announce(true));
        }

        /// <summary>
        /// Hex form of the SHA-256 digest of zero bytes, computed once when the type is initialised
        /// and shared by all instances.
        /// </summary>
        private static readonly string EmptyContentHash = Utils.ConvertToBase16(SHA256.Create().ComputeHash(new byte[0]));

        /// <summary>
        /// Static, so handlers registered here are shared across all Module instances; each handler
        /// receives the Mobile API interface.
        /// </summary>
        private static Event<Action<Eldelin.Broker.Api.Mobile>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.Mobile>>();
        /// <summary>
        /// Ignores its argument and queues OnCanceled through Post, like the JDictionary overload
        /// of Changed.
        /// </summary>
        private void Canceled(JDictionary j)
        {
            Post(new Action(OnCanceled));
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Doesn't need to be localized because it's runtime config settings")]
        internal static string DecryptKey(string ciphertext_base16)
        {
            int tag_length = ZalsabexPlatform.Invoke(132, 0);
            byte[] ciphertext = Utils.ConvertFromBase16(ciphertext_base16);
            byte[] key = new byte[ciphertext.Length - tag_length];
            var decryptResult = ZalsabexPlatform.Invoke(12983, 0, ciphertext, key, ciphertext.Length);
            // Any nonzero result from the platform call is treated as failure, and the code is put
            // into the exception message.
            if (decryptResult != 0)
            {
                throw new Exception($"decrypt key failed: {decryptResult}");
            }

            return Utils.ConvertToBase16(key);

        }

        /// <summary>
        /// The ip is inserted exactly as given, so an IPv6 address must already carry brackets (for
        /// example "[fe80::1]") to form a valid URL, in the same way CheckConnectivity brackets
        /// new_externalipv6.
        /// </summary>
        private string _satisfyaddress(string ip)
        {
            return $"https://{ip}:{_state.Server.HttpsPort}/mobile/1/api";
        }

        /// <summary>
        /// Collects tracks into the caller's list until it holds at least limit entries. At each
        /// level the tracks are taken first and the subfolders are walked afterwards, in order.
        /// Example: limit 3, with tracks A and B and a subfolder F holding C and D: A and B are
        /// added, then F is walked, C is added, and the walk stops at 3. Because the count is
        /// checked only after an add, a call with limit 0, or with a list that is already full,
        /// still adds the first track it meets.
        /// </summary>
        internal static void Walk(IEnumerable<FolderItem> items, List<TrackLite> tracks, int limit)
        {
            List<LibraryFolder> folders = new List<LibraryFolder>();
            foreach (var item in items)
            {
                if (item is LibraryTrack lt)
                {
                    tracks.Add(lt);
                    if (tracks.Count >= limit)
                        return;
                    continue;
                }
                if (item is LibraryFolder lf)
                {
                    // Folders are only gathered here, so that every track at this level is added
                    // before any recursion starts.
                    folders.Add(lf);
                }
            }
            // not enough yet, walk the folders
            foreach (var lf in folders)
            {
                if (tracks.Count >= limit)
                    return;
                // Recursion depth follows how deeply the folders are nested; the shared list and
                // limit stop every level once the count is reached.
                Walk(lf.Items, tracks, limit);
            }
        }


        // Initiate verification of TCP port forwarding / NAT
        // - enabled and set to automatic
        // - attempts to auto-configure port forwarding
        private async Task<JDictionary> CheckConnectivity(string reason, JList log_json)
        {
            // Holds the collected results and is returned even after an exception; the two early
            // returns give an empty dictionary instead.
            JDictionary diagnostics = new JDictionary();
            
            try
            {
                // Manual-port mode is checked before the enabled flag and skips all testing.
                if (_remoteaccessstatus == RemoteAccessStatus.ManualPortSet)
                {
                    ConnectivityLog.WriteTrace("Port Verification started due to: " + reason + ", not testing port opening in router because the Zalsabex Core is set to use a manually selected port that is in use by another program on the same machine");
                    return new JDictionary();
                }

                if (!_is_remote_access_enabled)
                {
                    ConnectivityLog.WriteTrace("Port Verification started due to: " + reason + ", not testing port opening because automatic config is disabled");
                    return new JDictionary();
                }
              
                // The IPv4 local address is awaited before anything else because the adapter and
                // gateway list used to filter router devices depend on it.
                var (localip_result, new_localip, localip_logs) = await GetLocalAddressForExternalConnection(AddressFamily.InterNetwork);
                log_json.Add(localip_logs);

                log_json.Add($"{DateTime.UtcNow} Got local address of {new_localip.ToObfuscatedString(_obfuscationmap)} for interface that connects to the external world\n");
                // The gateway addresses of this adapter are later used to accept only the NAT-PMP
                // and UPnP devices that sit at one of those gateways; when the adapter is null,
                // that filter is skipped and any device is accepted.
                var adapter = GetNetworkInterfaceForLocalAddress(new_localip);
                var gatewayaddresses = NetworkAdapterHelper.GetGatewayAddresses(adapter);

                foreach (var gatewayAddress in gatewayaddresses)
                {
                    ConnectivityLog.WriteDebug("local address for gateway: {0}", gatewayAddress.ToString());
                }

                string new_externalip = null;
                string new_externalipv6 = null;
                string new_routerexternalipaddress = null;

                var natpmp_diag = new JDictionary();
                var upnp_diag = new JDictionary();
                var multinat_diag = new JDictionary();

                // The status starts as Reachable and is lowered after the loop only if no
                // verification produced Success.
                var verify_status = Status.UnexpectedError;
                var new_status = RemoteAccessStatus.Reachable;

                // task_list holds the pending tasks, and task_names gives each a label for the
                // trace logs. The loop removes each finished task and may add follow-ups, so it
                // ends only when no started or follow-up task is still pending.
                var task_list = new List<Task>();
                var task_names = new Dictionary<Task, string>();

                // IPv4 and IPv6 address discovery start together and are handled in whichever
                // order they finish.
                var externalip_task = GetServerAddress();
                task_list.Add(externalip_task);
                task_names[externalip_task] = "DiscoverIPv4";

                var localipv6_task = GetLocalAddressForExternalConnection(AddressFamily.InterNetworkV6);
                task_list.Add(localipv6_task);
                task_names[localipv6_task] = "DiscoverIPv6";

                Task<MapResult> multinat_task = null;
                Task skip_multinat_task = null;

                multinat_diag["status"] = Status.NotFound;

                // When enabled, the Multi-NAT mapping is awaited here, so it is already complete
                // when added to the list. When disabled, an already completed placeholder task
                // takes its place, so the same loop branch runs the NAT-PMP and UPnP fallback.
                if (_multinat_enabled)
                {
                    multinat_diag["status"] = "NotAttempted";
                    multinat_task = MultiNATManager.MapPort((int) _state.Server.HttpsPort.Value, true);
                    await multinat_task;
                    task_list.Add(multinat_task);
                    task_names[multinat_task] = "MultiNAT";

                    ConnectivityLog.WriteTrace($"Multi-NAT Finished. Success: {multinat_task.Result.Success}, Error: {multinat_task.Result.Error}");
                }
                else
                {
                    skip_multinat_task = Task.CompletedTask;

                    task_list.Add(skip_multinat_task);
                    task_names[skip_multinat_task] = "SkipMultiNAT";
                }

                // The NAT-PMP and UPnP tasks stay null until the Multi-NAT branch starts them;
                // until then, comparing a finished task with them never matches.
                Task<(Status, JDictionary, string, JList)> natpmp_task = null;
                natpmp_diag["status"] = Status.NotFound;

                // upnp
                Task<(Status, JDictionary, string, JList)> upnp_task = null;
                Task<(Status, JDictionary, string, JList)> upnp_ipv6_task = null;
                upnp_diag["status"] = Status.NotFound;
                // Remembers the chosen UPnP device so that an IPv6 address found later can request
                // a mapping on the same device.
                RootDevice rd = null;

                Task<(Status, JDictionary, JList)> initial_verify_task = null;
                Task<(Status, JDictionary, JList)> initial_verify_ipv6_task = null;
                Task<(Status, JDictionary, JList)> config_verify_task = null;

                while (task_list.Count > 0)
                {
                    var debug_log_tasks = ConnectivityLog;
                    debug_log_tasks.WriteTrace($"Waiting for Connectivity tasks to finish. Pending Tasks Count: {task_list.Count}, Tasks: {string.Join(", ", task_list.Select(task => task_names[task]))}");

                    // WhenAny returns the first task to finish. A finished task that matches no
                    // branch below, such as upnp_ipv6_task, is simply removed from the list.
                    var task = await Task.WhenAny(task_list);
                    ConnectivityLog.WriteTrace($"Connectivity task finished. Task: {(task_names.ContainsKey(task) ? task_names[task] : "Unknown Task")}");
                    task_list.Remove(task);
                    
                    // A found external IPv4 address starts a verification against it. A failed
                    // discovery leaves new_externalip null, which later produces EchoServiceFailed
                    // if no verification succeeded.
                    if (task == externalip_task)
                    {
                        var result = await externalip_task;
                        log_json.Add(result.Item3);
                        
                        if (result.Item1 == Status.Success)
                        {
                            new_externalip = result.Item2;

                            initial_verify_task = TestConnectivity(new_externalip);
                            task_list.Add(initial_verify_task);
                            task_names[initial_verify_task] = "VerifyConnectivityIPv4";
                        }
                    }
                    else if (task == localipv6_task)
                    {
                        var result = await localipv6_task;
                        log_json.Add(result.Item3);

                        if (result.Item1 == Status.Success)
                        {
                            if(new_externalipv6 == null)
                            {
                                // Strips any brackets and adds one pair, so "2001:db8::1" and
                                // "[2001:db8::1]" both become "[2001:db8::1]", the form a URL
                                // needs.
                                new_externalipv6 = '[' + result.Item2.ToString().Trim('[', ']') + ']';    
                            }
                            
                            initial_verify_ipv6_task = TestConnectivity(new_externalipv6);
                            task_list.Add(initial_verify_ipv6_task);
                            task_names[initial_verify_ipv6_task] = "VerifyConnectivityIPv6";

                            // If we already had task to try to configure UPnP for external IP - try again with external IPv6 address
                            if (rd != null) 
                            {
                                upnp_ipv6_task = UPnPTryAutoConfigIPv6(rd, new_externalipv6);

                                task_list.Add(upnp_ipv6_task);
                                task_names[upnp_ipv6_task] = "UPnPConfigIPv6";
                            }
                        }
                    }
                    else if (task == initial_verify_task)
                    {
                        var result = await initial_verify_task;
                        log_json.Add(result.Item3);
                        diagnostics["ipv4_connectivity"] = result.Item2;

                        // The first Success is kept, and any later non-success result only
                        // replaces another non-success. For example, if IPv4 fails and IPv6 then
                        // succeeds, the result is Success, and a later failure does not undo it.
                        if (verify_status != Status.Success)
                            verify_status = result.Item1;
                    }
                    else if (task == initial_verify_ipv6_task)
                    {
                        var result = await initial_verify_ipv6_task;
                        log_json.Add(result.Item3);
                        diagnostics["ipv6_connectivity"] = result.Item2;

                        if (verify_status != Status.Success)
                            verify_status = result.Item1;
                    }
                    else if (task == config_verify_task)
                    {
                        var result = await config_verify_task;
                        log_json.Add(result.Item3);
                        // Writes the same "ipv4_connectivity" key as the initial IPv4 check, so
                        // whichever of the two finishes last decides that entry.
                        diagnostics["ipv4_connectivity"] = result.Item2;

                        if (verify_status != Status.Success)
                            verify_status = result.Item1;
                    }
                    else if (task == natpmp_task)
                    {
                        var result = await natpmp_task;
                        log_json.Add(result.Item4);
                        natpmp_diag = result.Item2;
                        
                        if (result.Item1 == Status.Success)
                        {
                            // At most one configuration verification is started across NAT-PMP and
                            // UPnP, and only once the external IPv4 address is known.
                            if (config_verify_task == null && new_externalip != null)
                            {
                                config_verify_task = TestConnectivity(new_externalip);
                                task_list.Add(config_verify_task);
                                task_names[config_verify_task] = "VerifyConfigNatPmP";
                            }
                            // Whichever of NAT-PMP, UPnP or Multi-NAT first reports the router's
                            // external address decides the value; later reports are ignored.
                            if (new_routerexternalipaddress == null)
                            {
                                new_routerexternalipaddress = result.Item3;
                            }
                        }
                    }
                    else if (task == upnp_task)
                    {
                        var result = await upnp_task;
                        log_json.Add(result.Item4);
                        upnp_diag = result.Item2;

                        if (result.Item1 == Status.Success)
                        {
                            if (config_verify_task == null && new_externalip != null)
                            {
                                config_verify_task = TestConnectivity(new_externalip);
                                task_list.Add(config_verify_task);
                                task_names[config_verify_task] = "VerifyConfigUPnP";
                            }

                            if (new_routerexternalipaddress == null)
                            {
                                new_routerexternalipaddress = result.Item3;
                            }
                        }
                    }
                    else if (task == multinat_task || task == skip_multinat_task)
                    {
                        // The reference check on the placeholder comes first, so
                        // multinat_task.Result is never read while multinat_task is null.
                        if (ReferenceEquals(task, skip_multinat_task) || !multinat_task.Result.Success)
                        {
                            _multinat_success = false;
                            
                            // A non-null placeholder means Multi-NAT was disabled rather than
                            // having failed.
                            if (skip_multinat_task != null)
                            {
                                log_json.Add($"{DateTime.UtcNow} Skipping MultiNAT because it is disabled");
                            }
                            else
                            {
                                var error_desc = MultiNATManager.DescribeError(multinat_task.Result.Error);

                                log_json.Add($"{DateTime.UtcNow} MultiNAT connectivity failed: {error_desc}");

                                multinat_diag["status"] = "Failed";
                                multinat_diag["error"] = error_desc;
                            }

                            // Only the first device that passes the gateway filter gets a NAT-PMP
                            // configuration task; break ensures at most one attempt.
                            foreach (var device in _natpmp_device_by_ip.Values)
                            {
                                if (adapter != null && !gatewayaddresses.Contains(device.GatewayIP))
                                {
                                    log_json.Add($"{DateTime.UtcNow} ignoring UPnP device because remote address {device.GatewayIP.ToString()} is not in the list of gateway addresses: {string.Join(", ", gatewayaddresses.Select(x => x.ToString()))}");
                                }
                                else
                                {
                                    natpmp_diag["status"] = "NotAttempted";
                                    natpmp_task = NATPMPTryAutoConfig(device);

                                    task_list.Add(natpmp_task);
                                    task_names[natpmp_task] = "NatPmpConfig";
                                    break;
                                }
                            }
                            // I hope this is only discovering UPnP devices that are attached to the default gateway
                            foreach (var device in _upnp_rootdevice_by_ip.Values)
                            {
                                if (adapter != null && !gatewayaddresses.Contains(device.RemoteIP))
                                {
                                    log_json.Add($"{DateTime.UtcNow} ignoring UPnP device because remote address {device.RemoteIP.ToString()} is not in the list of gateway addresses: {string.Join(", ", gatewayaddresses.Select(x => x.ToObfuscatedString(_obfuscationmap)))}");
                                }
                                else
                                {
                                    // Commence port forwarding
                                    rd = device;

                                    upnp_diag["status"] = "NotAttempted";
                                    upnp_task = UPnPTryAutoConfig(rd);

                                    task_list.Add(upnp_task);
                                    task_names[upnp_task] = "UPnPConfig";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // On Multi-NAT success, no NAT-PMP or UPnP attempt is started, and the
                            // local IP reported by Multi-NAT replaces the discovered one.
                            _multinat_success = true;

                            // Multi-NAT success!
                            var mapResult = multinat_task.Result;
                            var mapDesc = MultiNATManager.DescribeError(multinat_task.Result.Error);
                              
                            log_json.Add($"{DateTime.UtcNow} MultiNAT successfull: {mapDesc}");

                            multinat_diag["status"] = "Success";
                            multinat_diag["error"] = mapDesc;
                            multinat_diag["routers"] = mapResult.RoutersDetected;
                            multinat_diag["routers_mapped"] = mapResult.RoutersMapped;

                            new_localip = mapResult.LocalIP;

                            if (new_routerexternalipaddress == null)
                            {
                                new_routerexternalipaddress = mapResult.ExternalIP;
                            }
                        }

                    }
                }

                ConnectivityLog.WriteTrace($"All Connectivity tasks completed! Tasks Pending {task_list.Count}");

                // Added for Multi-NAT telemetry
                if (multinat_task != null)
                {
                    var fallbackMapped = "N/A";

                    ConnectivityLog.WriteTrace("Processing results...");
                    MapResult mapResult = multinat_task.Result;

                    //Report Multi-NAT telemetry
                    Zalsabex.Analytics.EventManager.Instance.Report(
                       new Zalsabex.Analytics.Event()
                       {
                           Type = "core.roonmobile.connectivity_multinat",
                           Properties =
                               {
                                   {"success", mapResult.Success},
                                   {"error_code", mapResult.Error.ToString() },
                                   {"error_desc", MultiNATManager.DescribeError(mapResult.Error) },
                                   {"routers_count", mapResult.RoutersDetected },
                                   {"routers_mapped", mapResult.RoutersMapped },
                                   {"fallback_success", fallbackMapped }
                               }
                       });
                }

                ConnectivityLog.WriteTrace("Gathering diagnostics data...");
                diagnostics["external_ip"] =
                    new JDictionary()
                    {
                        { "actual_external_ip",  new_externalip.ToObfuscatedIPString(_obfuscationmap) },
                        { "actual_external_ipv6",  new_externalipv6.ToObfuscatedIPString(_obfuscationmap) },
                        { "router_external_ip",  new_routerexternalipaddress.ToObfuscatedIPString(_obfuscationmap) },
                    };

                // Conflict between router's external IPv4 and Zalsabex's view of the external IPv4. This may occur because they have multiple routers
                if (new_routerexternalipaddress != null && new_routerexternalipaddress != new_externalip)
                {
                    diagnostics["status"] = "MultipleNatFound";
                }

                diagnostics["natpmp_autoconfig"] = natpmp_diag;
                diagnostics["upnp_autoconfig"] = upnp_diag;
                diagnostics["multinat_autoconfig"] = multinat_diag;
                ConnectivityLog.WriteTrace($"New Status: {verify_status}");

                // Without a successful verification, the status becomes EchoServiceFailed when no
                // external IPv4 address was found and Unreachable when one was found.
                if (verify_status != Status.Success)
                {
                    if (new_externalip == null) // We were unable to determine our external IP address this time.
                    {
                        new_status = RemoteAccessStatus.EchoServiceFailed;
                    }
                    else
                    {
                        // Our external IP is determined, but external connectivity test was unsuccessful
                        new_status = RemoteAccessStatus.Unreachable;
                    }  
                }

                // The local IP is compared by reference, so a different IPAddress object holding
                // the same value still counts as a change. A null new_localip never triggers an
                // update on its own.
                if (new_status != _remoteaccessstatus || new_externalip != _externalipaddress || new_externalipv6 != _externalipv6address || new_routerexternalipaddress != _routerexternalipaddress || (new_localip != null && !ReferenceEquals(new_localip, _localipaddress)))
                {
                    ConnectivityLog.WriteTrace($"Status Changed: {new_status}");
                    // All stored fields are updated before Announce and OnChanged run, so
                    // listeners see the new values.
                    WriteBarrier(false);
                    _TransitionRemoteAccessStatus(new_status);
                    _externalipaddress = new_externalip;
                    _externalipv6address = new_externalipv6;
                    _routerexternalipaddress = new_routerexternalipaddress;
                    if (new_localip != null)
                    {
                        _localipaddress = new_localip;
                        // The physical address is re-read from the adapter of the new local
                        // address, so the two stay in step.
                        _physicaladdress = NetworkAdapterHelper.GetPhysicalAddress(GetNetworkInterfaceForLocalAddress(_localipaddress));
                    }
                    ConnectivityLog.WriteTrace("Announcing...");
                    Announce(false);
                    ConnectivityLog.WriteTrace("OnChanged Event");
                    OnChanged();
                    ConnectivityLog.WriteTrace("Status Change Done!");
                }
            }
            catch (Exception exc)
            {
                // Any exception ends the check early; the partial diagnostics are still returned,
                // and the exception text is also added to the caller's log list.
                ConnectivityLog.WriteException($"{DateTime.UtcNow} Exception while attempting port verification:", exc);
                log_json.Add($"{DateTime.UtcNow} Exception while attempting port verification: {exc}");
            }
            
            ConnectivityLog.WriteTrace("Exiting Verification Task: " + diagnostics.ToOneLine());
            return diagnostics;
        }
    }
}
