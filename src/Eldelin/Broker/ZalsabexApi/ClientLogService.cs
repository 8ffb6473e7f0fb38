/*
 * Answers two requests of a websocket API service. "enabled" reports whether the client-log bit is
 * set, and "log" writes a client's message to the server log at the level the client names. Both
 * need the "display_zone" entitlement and answer "Unauthorized" without it. Any other request name
 * gets "InvalidRequest". The bit is read again on each request, so toggling it takes effect on the
 * next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker.ZalsabexApi {
	///
	/// Receives client-side log messages over the websocket API and writes
	/// them to the broker's server-side logs
	///
	/// This service is gated by the zalsabex.broker.api.client_log_enabled bit.
	/// If it's not set, clients should stop calling the endpoint.
	///
	public class ClientLogService : ApiService {
		/// <summary>
		/// The single service id this class answers to. A new array is returned on each read.
		/// </summary>
		public IList<string> ServiceIds => new[] { "com.roonlabs.client_log:1" };

		public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request) {
			switch (reqname) {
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

		void req_enabled(ApiRequestContext rcx, JDictionary request) {
			if (rcx.Client.Entitlements.Contains("display_zone") == false) {
				rcx.Complete("Unauthorized");
				return;
			}

			bool enabled = Bits.Get("zalsabex.broker.api.client_log_enabled").GetBool();
			rcx.Complete("Success", new JDictionary {
				{ "enabled", enabled }
			});
		}

		void req_log(ApiRequestContext rcx, JDictionary request) {
			if (rcx.Client.Entitlements.Contains("display_zone") == false) {
				rcx.Complete("Unauthorized");
				return;
			}

			// With the bit off, the message is dropped but the reply is still "Success".
			if (Bits.Get("zalsabex.broker.api.client_log_enabled").GetBool() == false) {
				rcx.Complete("Success");
				return;
			}

			// level defaults to "info" and message to empty. A "data" value, when present, is
			// JSON-encoded and appended after one space.
			var level = request.GetOptString("level") ?? "info";
			var message = request.GetOptString("message") ?? "";
			var data = request.ContainsKey("data")
				? " " + JSON.JsonEncode(request["data"])
				: "";

			switch (level) {
				case "trace":
					Log.WriteTrace("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, data);
					break;
				case "debug":
					Log.WriteDebug("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, data);
					break;
				case "warn":
					Log.WriteWarning("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, data);
					break;
				case "error":
					Log.WriteError("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, data);
					break;
				// Any level other than the four named above, including "info" and unknown values,
				// is written at info level.
				default:
					Log.WriteInfo("[roonapi/clientlog] {0} {1}{2}", rcx.Client, message, data);
					break;
			}

			rcx.Complete("Success");
		}
	}
}
