/*
 * Lets entitled clients write lines into the server log and ask whether that logging is on. Both
 * requests first require the display_zone entitlement, and a client without it gets Unauthorized.
 * Both read the enabled flag from the client_log_enabled bit on every request instead of caching
 * it. When logging is off, log requests are accepted and dropped. When it is on, the level picks
 * the log method, and the client, message and optional JSON data are written under a fixed
 * clientlog prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.ZalsabexApi
{
    public class ClientLogService : ApiService
    {
        public IList<string> ServiceIds => new[] { "com.roonlabs.client_log:1" };

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            switch (reqname)
            {
                case "log":
                    req_log(rcx, request);
                    break;

                case "enabled":
                    req_enabled(rcx, request);
                    break;

                default:
                    rcx.Complete("InvalidRequest");
                    break;
            }
        }

        private void req_enabled(ApiRequestContext rcx, JDictionary request)
        {
            if (!rcx.Client.Entitlements.Contains("display_zone"))
            {
                rcx.Complete("Unauthorized");
                return;
            }

            var enabled = BitsManagement.Bits.Get("zalsabex.broker.api.client_log_enabled").GetBool();
            rcx.Complete("Success", new() { { "enabled", enabled } });
        }

        private void req_log(ApiRequestContext rcx, JDictionary request)
        {
            if (!rcx.Client.Entitlements.Contains("display_zone"))
            {
                rcx.Complete("Unauthorized");
                return;
            }

            var enabled = BitsManagement.Bits.Get("zalsabex.broker.api.client_log_enabled").GetBool();
            if (!enabled)
            {
                // Logging that is turned off still replies Success, so clients need not call
                // enabled first.
                rcx.Complete("Success");
                return;
            }

            // Missing fields get defaults: a request with only message "x" logs at info as the
            // client, a space and "x".
            var level = request.GetOptString("level") ?? "info";
            var message = request.GetOptString("message") ?? "";
            // data is JSON-encoded and appended after a space; when it is absent nothing is
            // appended, so no trailing space is logged.
            var datastr = request.ContainsKey("data") ? " " + JSON.JsonEncode(request["data"]) : "";

            switch (level)
            {
                case "trace":
                    Log.WriteTrace("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, datastr);
                    break;

                case "debug":
                    Log.WriteDebug("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, datastr);
                    break;

                case "warn":
                    Log.WriteWarning("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, datastr);
                    break;

                case "error":
                    Log.WriteError("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, datastr);
                    break;

                // Unknown level strings fall through to info along with "info" itself.
                case "info":
                default:
                    Log.WriteInfo("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, datastr);
                    break;
            }

            rcx.Complete("Success");
        }
    }
}
