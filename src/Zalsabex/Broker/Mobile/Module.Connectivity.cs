/*
 * Checks whether the server's HTTPS port can be reached from outside and records why or why not,
 * alongside a small logger wrapper and a recursive track collector. RunVerificationAttempt starts
 * public IPv4 discovery, IPv6 local address discovery and an optional MultiNAT mapping, then
 * drives them through one Task.WhenAny loop that adds follow-up tasks as results arrive. Those
 * follow-ups are reachability tests once an address is known, and NAT-PMP and UPnP mapping when
 * MultiNAT is skipped or fails. Each finished task writes into a shared diagnostics dictionary and
 * the caller's log list. The combined outcome is compared with the module's stored status and
 * addresses, which are replaced and announced only when something differs. ConnectivityLogger
 * forwards messages to a Logger only while its Bit reads false, and iut gathers tracks from a
 * folder tree up to a limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Audio.UPnP;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.NAT_PMP;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.MultiNAT;

namespace Zalsabex.Broker.Mobile
{
    public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
    {
        /// <summary>
        /// Wraps a Logger so that each message is written only while the Bit reads false. Each
        /// formatted overload builds the string with string.Format and hands it to the matching
        /// single-string overload, which performs the check.
        /// </summary>
        private class ConnectivityLogger
        {
            private Logger _log;
            private Bit _bit;

            public ConnectivityLogger(Logger log, Bit bit)
            {
                this._log = log;
                this._bit = bit;
            }

            public void WriteDebug(string s, params object[] args)
            {
                // With a single string argument, overload resolution picks WriteDebug(string), an
                // exact match without params expansion, so this is not a recursive call; the same
                // holds for every formatted overload below.
                WriteDebug(string.Format(s, args));
            }

            public void WriteTrace(string s, params object[] args)
            {
                WriteTrace(string.Format(s, args));
            }

            public void WriteInfo(string s, params object[] args)
            {
                WriteInfo(string.Format(s, args));
            }

            public void WriteWarning(string s, params object[] args)
            {
                WriteWarning(string.Format(s, args));
            }

            public void WriteError(string s, params object[] args)
            {
                WriteError(string.Format(s, args));
            }

            public void WriteCritical(string s, params object[] args)
            {
                WriteCritical(string.Format(s, args));
            }

            /// <summary>
            /// Logging is on while the Bit's GetBool(false) result is false. The Bit is read again
            /// for every message, so a change to it applies to the next write.
            /// </summary>
            private bool Enabled
            {
                get
                {
                    return !this._bit.GetBool(false);
                }
            }

            public void WriteDebug(string s)
            {
                if (Enabled)
                {
                    _log.WriteDebug(s);
                }
            }

            public void WriteTrace(string s)
            {
                if (Enabled)
                {
                    _log.WriteTrace(s);
                }
            }

            public void WriteInfo(string s)
            {
                if (Enabled)
                {
                    _log.WriteInfo(s);
                }
            }

            public void WriteWarning(string s)
            {
                if (Enabled)
                {
                    _log.WriteWarning(s);
                }
            }

            public void WriteError(string s)
            {
                if (Enabled)
                {
                    _log.WriteError(s);
                }
            }

            public void WriteCritical(string s)
            {
                if (Enabled)
                {
                    _log.WriteCritical(s);
                }
            }

            /// <summary>
            /// Has no formatted overload, so callers pass a finished message together with the
            /// exception.
            /// </summary>
            public void WriteException(string s, Exception e)
            {
                if (Enabled)
                {
                    _log.WriteException(s, e);
                }
            }
        }

        /// <summary>
        /// Runs one full verification pass and returns the diagnostics gathered, appending
        /// timestamped entries to log_json, which the caller owns. reason only appears in the trace
        /// lines of the two early exits. Module state is written back only when the outcome differs
        /// from what is stored. Exceptions are caught inside, so the caller always gets a
        /// dictionary, possibly only partly filled.
        /// </summary>
        private async Task<JDictionary> RunVerificationAttempt(string reason, JList log_json)
        {
            var diagnostics = new JDictionary();

            try
            {
                // Both early exits return an empty dictionary and leave the stored status and
                // addresses untouched.
                if (_remoteaccessstatus == RemoteAccessStatus.ManualPortInUse)
                {
                    ConnectivityLog.WriteTrace("Port Verification started due to: " + reason + ", not testing port opening in router because the Zalsabex Core is set to use a manually selected port that is in use by another program on the same machine");
                    return new JDictionary();
                }

                if (!_is_remote_access_enabled)
                {
                    ConnectivityLog.WriteTrace("Port Verification started due to: " + reason + ", not testing port opening because automatic config is disabled");
                    return new JDictionary();
                }

                // The IPv4 local address chosen here selects the adapter whose gateways later
                // filter which NAT-PMP and UPnP devices are used; a successful MultiNAT mapping
                // can still replace it.
                var (_, new_localip, addresslog) = await GetLocalAddressForExternalConnection(AddressFamily.InterNetwork);
                log_json.Add(addresslog);
                log_json.Add($"{DateTime.UtcNow} Got local address of {new_localip.ToObfuscatedString(_obfuscationmap)} for interface that connects to the external world\n");

                // now that we've got a local address, let's look for the network interface that has it
                var adapter = GetNetworkInterfaceForLocalAddress(new_localip);
                // If no adapter matched, adapter is null and the device loops in the fallback
                // branch accept a device regardless of the gateway list.
                var gatewayaddresses = NetworkAdapterHelper.GetGatewayAddresses(adapter);
                foreach (var localaddr in gatewayaddresses)
                {
                    ConnectivityLog.WriteDebug("local address for gateway: {0}", localaddr.ToString());
                }

                // Null means not found yet; the first successful source fills each value, and at
                // the end they are compared with the stored fields.
                string new_externalip = null;
                string new_externalipv6 = null;
                string new_routerexternalipaddress = null;
                JDictionary natpmp_diag = new();
                JDictionary upnp_diag = new();
                JDictionary multinat_diag = new();

                // verify_status starts as a failure and becomes Success only once some
                // reachability test reports it; new_status stays Ready unless that never happens.
                Status verify_status = Status.UnexpectedError;
                var new_status = RemoteAccessStatus.Ready;

                // task_names labels each task for tracing; every task added to task_list needs an
                // entry, because the pending-task trace indexes it directly rather than with
                // TryGetValue.
                var task_list = new List<Task>();
                var task_names = new Dictionary<Task, string>();

                // GetServerAddress supplies the public IPv4 address as a (status, response, logs)
                // tuple; on success the loop starts a reachability test on it.
                var externalip_task = GetServerAddress();
                task_list.Add(externalip_task);
                task_names[externalip_task] = "DiscoverIPv4";

                // Both discovery tasks start at once and run concurrently with everything that
                // follows.
                var localipv6_task = GetLocalAddressForExternalConnection(AddressFamily.InterNetworkV6);
                task_list.Add(localipv6_task);
                task_names[localipv6_task] = "DiscoverIPv6";           

                Task<MapResult> multinat_task = null;
                Task skip_multinat_task = null;

                // multinat_diag keeps Status.NotFound only when MultiNAT is disabled; otherwise it
                // moves from NotAttempted to Failed or Success.
                multinat_diag["status"] = Status.NotFound;
                if (_multinat_enabled)
                {
                    multinat_diag["status"] = "NotAttempted";
                    // MapPort is awaited before the loop begins, so the MultiNAT task is already
                    // complete when it joins task_list, and NAT-PMP and UPnP can only start after
                    // it has ended.
                    multinat_task = MultiNATManager.MapPort(_state.Server.HttpsPort.Value, true);
                    await multinat_task;
                    task_list.Add(multinat_task);
                    task_names[multinat_task] = "MultiNAT";
                    ConnectivityLog.WriteTrace($"Multi-NAT Finished. Success: {multinat_task.Result.Success}, Error: {multinat_task.Result.Error}");
                }
                else
                {
                    // A completed placeholder still passes through the loop, so the disabled case
                    // reaches the same NAT-PMP and UPnP fallback branch as a failed mapping.
                    skip_multinat_task = Task.CompletedTask;
                    task_list.Add(skip_multinat_task);
                    task_names[skip_multinat_task] = "SkipMultiNAT";
                }

                Task<(Status status, JDictionary server_response, string local_ip, JList log_json)> natpmp_task = null;
                natpmp_diag["status"] = Status.NotFound;

                Task<(Status status, JDictionary server_response, string externalip, JList log_json)> upnp_task = null;
                Task<(Status status, JDictionary server_response, string local_ip, JList log_json)> upnpipv6_task = null;
                upnp_diag["status"] = Status.NotFound;
                RootDevice rd = null;
                Task<(Status status, JDictionary server_response, JList log_json)> initial_verify_task = null;
                Task<(Status status, JDictionary server_response, JList log_json)> initial_verify_ipv6_task = null;
                Task<(Status status, JDictionary server_response, JList log_json)> config_verify_task = null;

                // The list grows while it drains: handling one finished task can add reachability
                // tests or router mapping tasks, and the loop ends only once nothing is pending.
                while (task_list.Count > 0)
                {
                    ConnectivityLog.WriteTrace($"Waiting for Connectivity tasks to finish. Pending Tasks Count: {task_list.Count}, Tasks: {string.Join(", ", task_list.Select(task => task_names[task]))}");
                    // WhenAny only reports which task finished; each branch awaits it again to
                    // read the result, which does not block because it is complete. Dispatch
                    // compares by reference, and tasks never started stay null, so they match no
                    // finished task.
                    var task = await Task.WhenAny(task_list);
                    ConnectivityLog.WriteTrace("Connectivity task finished. Task: " + (task_names.TryGetValue(task, out var name) ? name : "Unknown Task"));
                    // Removing the handled task is what lets the loop end; left in, WhenAny would
                    // return it again at once.
                    task_list.Remove(task);

                    if (task == externalip_task)
                    {
                        var (status, response, logs) = await externalip_task;
                        log_json.Add(logs);
                        if (status == Status.Success)
                        {
                            new_externalip = response;

                            // The public IPv4 address is tested as soon as it is known,
                            // independent of any router mapping.
                            initial_verify_task = TestConnectivity(new_externalip);
                            task_list.Add(initial_verify_task);
                            task_names[initial_verify_task] = "VerifyConnectivityIPv4";

                        }
                    }
                    else if (task == localipv6_task)
                    {
                        var (status, response, logs) = await localipv6_task;
                        log_json.Add(logs);
                        if (status == Status.Success)
                        {
                            if (new_externalipv6 == null)
                            {
                                // Wrapped in square brackets after trimming _bracket_trim_chars
                                // from both ends, the form an IPv6 literal takes as a URL host;
                                // the null check keeps any value already set.
                                new_externalipv6 = "[" + response.ToString().Trim(_bracket_trim_chars) + "]";
                            }
                            initial_verify_ipv6_task = TestConnectivity(new_externalipv6);
                            task_list.Add(initial_verify_ipv6_task);
                            task_names[initial_verify_ipv6_task] = "VerifyConnectivityIPv6";

                            // IPv6 UPnP mapping starts here only if the fallback branch already
                            // chose a UPnP root device; if the device is picked later, no IPv6
                            // mapping is started in this pass.
                            if (rd != null)
                            {
                                upnpipv6_task = UPnPTryAutoConfigIPv6(rd, new_externalipv6);
                                task_list.Add(upnpipv6_task);
                                task_names[upnpipv6_task] = "UPnPConfigIPv6";
                            }
                        }
                    }
                    else if (task == initial_verify_task)
                    {
                        var (status, response, logs) = await initial_verify_task;
                        log_json.Add(logs);
                        diagnostics["ipv4_connectivity"] = response;
                        // Success is sticky: once any test succeeds, later failures cannot undo
                        // it, while before that the most recently finished test decides. For
                        // example, IPv4 Success followed by an IPv6 failure still leaves Success.
                        if (verify_status != Status.Success)
                        {
                            verify_status = status;
                        }
                    }
                    else if (task == initial_verify_ipv6_task)
                    {
                        var (status, response, logs) = await initial_verify_ipv6_task;
                        log_json.Add(logs);
                        diagnostics["ipv6_connectivity"] = response;
                        if (verify_status != Status.Success)
                        {
                            verify_status = status;
                        }
                    }
                    else if (task == config_verify_task)
                    {
                        var (status, response, logs) = await config_verify_task;
                        log_json.Add(logs);
                        // This re-test after router mapping writes the same key as the initial
                        // IPv4 test, so whichever of the two finishes later is what the
                        // diagnostics show.
                        diagnostics["ipv4_connectivity"] = response;
                        if (verify_status != Status.Success)
                        {
                            verify_status = status;
                        }
                    }
                    else if (task == natpmp_task)
                    {
                        var (status, server_response, router_externalip, logs) = await natpmp_task;
                        log_json.Add(logs);
                        natpmp_diag = server_response;
                        if (status == Status.Success)
                        {
                            // At most one post-mapping re-test starts, from whichever of NAT-PMP
                            // or UPnP succeeds first, and only if the public IPv4 address is
                            // already known; if discovery finishes later, only the initial test
                            // covers it.
                            if (config_verify_task == null && new_externalip != null)
                            {
                                config_verify_task = TestConnectivity(new_externalip);
                                task_list.Add(config_verify_task);
                                task_names[config_verify_task] = "VerifyConfigNatPmP";
                            }                     
                            // The first successful source of the router's own external address
                            // wins, whether NAT-PMP, UPnP or MultiNAT.
                            if (new_routerexternalipaddress == null)
                            {
                                new_routerexternalipaddress = router_externalip;
                            }
                        }
                    }
                    else if (task == upnp_task)
                    {
                        var (status, server_response, router_externalip, logs) = await upnp_task;
                        log_json.Add(logs);
                        // The device's server_response replaces the NotAttempted dictionary as a
                        // whole.
                        upnp_diag = server_response;
                        if (status == Status.Success)
                        {
                            if (config_verify_task == null && new_externalip != null)
                            {
                                config_verify_task = TestConnectivity(new_externalip);
                                task_list.Add(config_verify_task);
                                task_names[config_verify_task] = "VerifyConfigUPnP";
                            }
                            if (new_routerexternalipaddress == null)
                            {
                                new_routerexternalipaddress = router_externalip;
                            }
                        }
                    }
                    else if (task == multinat_task || task == skip_multinat_task)
                    {
                        // Disabled and failed MultiNAT share this fallback; when the placeholder
                        // is used, multinat_task is null and short-circuiting keeps its Result
                        // from being read.
                        if (task == skip_multinat_task || !multinat_task.Result.Success)
                        {
                            _multinat_success = false;
                            // skip_multinat_task is non-null only in the disabled case, which
                            // tells the two reasons apart.
                            if (skip_multinat_task != null)
                            {
                                log_json.Add($"{DateTime.UtcNow} Skipping MultiNAT because it is disabled");
                            }
                            else
                            {
                                var err = MultiNATManager.DescribeError(multinat_task.Result.Error);
                                log_json.Add($"{DateTime.UtcNow} MultiNAT connectivity failed: {err}");
                                multinat_diag["status"] = "Failed";
                                multinat_diag["error"] = err;
                            }

                            // if multinat failed, first try natpmp
                            foreach (var dev in _natpmp_device_by_ip.Values)
                            {
                                // At most one NAT-PMP device is tried: the first whose gateway
                                // belongs to the outbound adapter, or simply the first when no
                                // adapter was found; the others are only noted in the log.
                                if (adapter == null || gatewayaddresses.Contains(dev.GatewayIP))
                                {
                                    natpmp_diag["status"] = "NotAttempted";
                                    natpmp_task = NATPMPTryAutoConfig(dev);
                                    task_list.Add(natpmp_task);
                                    task_names[natpmp_task] = "NatPmpConfig";
                                    break;
                                }
                                else
                                {
                                    log_json.Add($"{DateTime.UtcNow} ignoring UPnP device because remote address {dev.GatewayIP.ToString()} is not in the list of gateway addresses: {string.Join(", ", gatewayaddresses.Select(x => x.ToString()))}");
                                }
                            }

                            // UPnP starts alongside NAT-PMP rather than after it, with the same
                            // first-match rule; the chosen device is kept in rd for the IPv6
                            // mapping.
                            foreach (var rootdevice in _upnp_rootdevice_by_ip.Values)
                            {
                                if (adapter == null || gatewayaddresses.Contains(rootdevice.RemoteIP))
                                {
                                    rd = rootdevice;
                                    upnp_diag["status"] = "NotAttempted";
                                    upnp_task = UPnPTryAutoConfig(rd);
                                    task_list.Add(upnp_task);
                                    task_names[upnp_task] = "UPnPConfig";
                                    break;
                                }
                                else
                                {
                                    log_json.Add($"{DateTime.UtcNow} ignoring UPnP device because remote address {rootdevice.RemoteIP.ToString()} is not in the list of gateway addresses: {string.Join(", ", gatewayaddresses.Select(x => x.ToObfuscatedString(_obfuscationmap)))}");
                                }
                            }
                            // Skips the success handling below; the newly added tasks are picked
                            // up by later iterations.
                            continue;
                        }

                        _multinat_success = true;
                        var res = multinat_task.Result;
                        var errdesc = MultiNATManager.DescribeError(multinat_task.Result.Error);
                        log_json.Add($"{DateTime.UtcNow} MultiNAT successfull: {errdesc}");
                        multinat_diag["status"] = "Success";
                        multinat_diag["error"] = errdesc;
                        multinat_diag["routers"] = res.RoutersDetected;
                        multinat_diag["routers_mapped"] = res.RoutersMapped;

                        // A successful MultiNAT mapping overrides the local address found earlier
                        // with the one it reports.
                        new_localip = res.LocalIP;
                        if (new_routerexternalipaddress == null)
                        {
                            new_routerexternalipaddress = res.ExternalIP;
                        }
                    }
                }

                ConnectivityLog.WriteTrace($"All Connectivity tasks completed! Tasks Pending {task_list.Count}");
                // The analytics event is sent only when MultiNAT actually ran, and
                // fallback_success is reported as N/A.
                if (multinat_task != null)
                {
                    string fallback_success = "N/A";

                    ConnectivityLog.WriteTrace("Processing results...");
                    var res = multinat_task.Result;

                    EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                    {
                        Type = "core.roonmobile.connectivity_multinat",
                        Properties = {
                            {"success", res.Success },
                            {"error_code", res.Error.ToString() },
                            {"error_desc", MultiNATManager.DescribeError(res.Error) },
                            {"routers_count", res.RoutersDetected },
                            {"routers_mapped", res.RoutersMapped },
                            {"fallback_success", fallback_success }
                        }
                    });
                }

                ConnectivityLog.WriteTrace("Gathering diagnostics data...");
                diagnostics["external_ip"] = new JDictionary()
                {
                    {"actual_external_ip", new_externalip.ToObfuscatedIPString(_obfuscationmap) },
                    {"actual_external_ipv6", new_externalipv6.ToObfuscatedIPString(_obfuscationmap) },
                    {"router_external_ip", new_routerexternalipaddress.ToObfuscatedIPString(_obfuscationmap) }
                };

                if (new_routerexternalipaddress != null && new_externalip != null && new_routerexternalipaddress != new_externalip)
                {
                    diagnostics["status"] = "MultipleNatFound";
                }

                diagnostics["natpmp_autoconfig"] = natpmp_diag;
                diagnostics["upnp_autoconfig"] = upnp_diag;
                diagnostics["multinat_autoconfig"] = multinat_diag;

                ConnectivityLog.WriteTrace($"New Status: {verify_status}");
                // Without any successful check, the status depends on whether the public IPv4
                // address was found at all. If it was missing, the status is NoInternet;
                // otherwise it is AutomaticConfigFailed. new_status stays Ready only when a check
                // succeeded.
                if (verify_status != Status.Success)
                {
                    if (new_externalip == null)
                    {
                        new_status = RemoteAccessStatus.NoInternet;
                    }
                    else
                    {
                        new_status = RemoteAccessStatus.AutomaticConfigFailed;
                    }
                }

                // && binds tighter than ||, so the local address counts as a change only when one
                // was found; a null new_localip never clears the stored one.
                if (new_status != _remoteaccessstatus || new_externalip != _externalipaddress
                        || new_externalipv6 != _externalipv6address || new_routerexternalipaddress != _routerexternalipaddress
                        || new_localip != null && new_localip != _localipaddress)
                {
                    ConnectivityLog.WriteTrace($"Status Changed: {new_status}");

                    // WriteBarrier(false) comes before any stored field is written, and Announce
                    // and OnChanged are called only after all of them are assigned.
                    WriteBarrier(false);

                    _TransitionRemoteAccessStatus(new_status);
                    _externalipaddress = new_externalip;
                    _externalipv6address = new_externalipv6;
                    _routerexternalipaddress = new_routerexternalipaddress;
                    if (new_localip != null)
                    {
                        _localipaddress = new_localip;
                        // The physical address is looked up from the new local address, so the two
                        // stay paired.
                        _physicaladdress = NetworkAdapterHelper.GetPhysicalAddress(GetNetworkInterfaceForLocalAddress(_localipaddress));
                    }

                    ConnectivityLog.WriteTrace("Announcing...");
                    Announce(false);

                    ConnectivityLog.WriteTrace("OnChanged Event");
                    OnChanged();
                    ConnectivityLog.WriteTrace("Status Change Done!");
                }
            }
            catch (Exception e)
            {
                // Whatever diagnostics were filled before the exception are still returned below.
                ConnectivityLog.WriteException($"{DateTime.UtcNow} Exception while attempting port verification:", e);
                log_json.Add($"{DateTime.UtcNow} Exception while attempting port verification: {e}");
            }
            ConnectivityLog.WriteTrace("Exiting Verification Task: " + diagnostics.ToOneLine());
            return diagnostics;
        }

        /// <summary>
        /// Collects tracks from items and their subfolders into tracks. Each level's tracks are
        /// added first, in order, and its folders are descended into afterwards, one subtree at a
        /// time. The limit is checked right after each add, and return leaves only the current
        /// call, so calls for the remaining sibling folders still run.
        /// </summary>
        internal static void iut(IEnumerable<FolderItem> items, List<TrackLite> tracks, int limit)
        {
            // Folders are held back so that tracks at this level come before any track from a
            // subfolder; for example, items [F1, T1, T2] yields T1, T2, then F1's tracks.
            var folders = new List<LibraryFolder>();
            foreach (var item in items)
            {
                if (item is LibraryTrack track)
                {
                    tracks.Add(track);
                    if (tracks.Count >= limit)
                        return;
                }
                else if (item is LibraryFolder folder)
                {
                    folders.Add(folder);
                }
            }
            foreach (var folder in folders)
            {
                iut(folder.Items, tracks, limit);
            }
        }
    }
}
