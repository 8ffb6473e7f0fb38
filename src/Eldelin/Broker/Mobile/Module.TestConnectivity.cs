using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

using Base;

using MusicDb;

using Metadata.Messages;
using Metadata.Messages.Media;
using Metadata.Messages.Tracks;

using Zalsabex.Messages;

using Eldelin.Broker.Api;
using Eldelin.Broker.Metadata;
using Eldelin.Common;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Mobile
{
    public partial class Module: SharedObject<Module, MobileThread>, Mobile
    {
        /// <summary>
        /// Explicit values keep each member's number fixed even if members are reordered.
        /// </summary>
        internal enum BrokerLoadStatus
        {
            Ready = 0,
            NotReady = 1,
            BackupInProgress = 2,
            DatabaseCorrupt = 3,
        }

        public async Task<(Status, JDictionary, JList)> TestConnectivity(string new_externalip)
        {
            if (string.IsNullOrWhiteSpace(new_externalip))
            {
                // Invalid input returns at once with an empty dictionary and a one-line log, and
                // no network request is made.
                return (Status.InvalidArgument, new JDictionary(), new JList { $"{DateTime.UtcNow} TestConnectivity: Null/Empty External IP" });
            }
            if (!IPAddress.TryParse(new_externalip, out var new_addr))
            {
                return (Status.InvalidArgument, new JDictionary(), new JList { $"{DateTime.UtcNow} TestConnectivity: Invalid External IP: {new_externalip}" });
            }

            var addrtype = "";
            if (new_addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                addrtype = "IPv4";
            }
            else if (new_addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                addrtype = "IPv6";
            }
            else
            {
                // Only IPv4 and IPv6 are accepted; any other address family is rejected as an
                // invalid argument.
                return (Status.InvalidArgument, new JDictionary(), new JList { $"Network Type: {new_addr.AddressFamily} Not supported" });
            }

            ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity for {new_externalip}...");

            var log = new JList();
            log.Add($"{DateTime.UtcNow} check external ip address {new_externalip.ToObfuscatedIPString(_obfuscationmap)} start");

            var status = Status.UnexpectedError;

            int timeout_secs = 15;

            var easyhttpparams = new EasyHttp.Params
            {
                Url = "https://porttest.example/1/port/check",
                UserAgent = UserAgentStrings.ZalsabexExternal,
                Headers = new Dictionary<string, string>(),
                TimeOut = TimeSpan.FromSeconds(timeout_secs),
            };

            //Build a request that will send me back their complete request
            string verificationGuid = GetVerificationGuid();
            var server_port = _state.Server.HttpsPort.ToString();

            var uri_host = new_addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? $"[{new_addr}]" : new_externalip;
            var uri = $"https://{uri_host}:{server_port}/mobile/1/api/portverify/{verificationGuid}";

            var content = new JDictionary()
            {
                { "echo_uri", uri },
                { "cert_hash", _state.Server.HttpsCertHash }
            };

            ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity...Authorize");

            // Authorize the request
            var auth_res = await DefaultAuthProvider.Authorize("GET", uri, null, null);

            // If authorization fails, the check is still posted, only without echo_headers for the
            // callback.
            if (auth_res.IsSuccess)
            {
                content["echo_headers"] = new JDictionary
                {
                    { "Authorization", auth_res.AuthorizationHeader },
                    { "Zalsabex-Date", auth_res.DateHeader }
                };
            }

            ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity...Authorization Complete!");

            easyhttpparams.Content = EasyHttp.ContentFromJSON(content);

            ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity...Port Check");

            string content_error = "";

            var httpresult = await EasyHttp.PostAsync(easyhttpparams);

            ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity...Port Check Requested: {httpresult.StatusCode}");

            // 200 means the service reached the server; 998 is treated as a local timeout; any
            // other code is a network error.
            if (httpresult.StatusCode == 200)
            {
                log.Add($"{DateTime.UtcNow} Request from Zalsabex controlled server to Zalsabex Core at https://{new_externalip.ToObfuscatedIPString(_obfuscationmap)}:{server_port} was successful");
                status = Status.Success;
            }
            else if (httpresult.StatusCode == 998)
            {
                log.Add($"{DateTime.UtcNow} Local timeout while asking Zalsabex controlled server to check Zalsabex Core at https://{new_externalip.ToObfuscatedIPString(_obfuscationmap)}:{server_port}");
                status = Status.NetworkTimeout;
            }
            else
            {
                log.Add($"{DateTime.UtcNow} Request from Zalsabex controlled server to Zalsabex Core at https://{new_externalip.ToObfuscatedIPString(_obfuscationmap)}:{server_port} failed with status code: {httpresult.StatusCode}");

                try
                {
                    // Reading the error body is wrapped so that a failed read still ends as
                    // NetworkError, with the exception text kept in place of the body.
                    content_error = await httpresult.GetStringAsync();
                    ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity...Port Check Error: {content_error}");
                    log.Add($"{DateTime.UtcNow} content: {content_error}");
                }
                catch (Exception ex)
                {
                    content_error = ex.ToString();
                    log.Add($"{DateTime.UtcNow} exception trying to get content: {ex.ToString()}");
                }

                status = Status.NetworkError;
            }

            var json = new JDictionary()
            {
                { "status", status },
                { "status_code", (int)httpresult.StatusCode },
                { "error", content_error.FindAndObfuscateIPStrings(_obfuscationmap) }
            };

            ConnectivityLog.WriteTrace($"Testing {addrtype} Connectivity...Result: {status}");

            log.Add($"{DateTime.UtcNow} Overall status of attempt to verify port opening: {status}\n");

            return (status, json, log);
        }
    }
}
