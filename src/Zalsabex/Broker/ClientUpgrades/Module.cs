/*
 * Answers client update checks over HTTP. A GET or HEAD to /updates/1/CheckForUpdates carrying
 * client_version and client_id query values gets a JSON reply whose status is Unknown, UpToDate or
 * Available. The constructor chooses a webroot directory. HandleWebRequest checks both values
 * against regexes before ReadManifestFile loads webroot/updates/<client_id>/MANIFEST.json. Every
 * reply passes through a Respond overload, which traces the path, status and body size before
 * sending.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.Logging;
using Zalsabex;
using Base;

namespace Zalsabex.Broker.ClientUpgrades {
    public class Module : SharedRequestProcessor<Module, MiscThread> {
        internal readonly State _state;
        private readonly Logger Log = new Logger("clientupgrades", "clientupgradesdebug", BitsManagement.Bits.Gate("zalsabex.broker.clientupgrades_debug"), null, null, false);
        private string _webroot;

        public Module(State state) {
            _state = state;
            _state.Updates.Changed += ev_updates_changed;

            // With a source root set, the webroot inside the source tree is used. Otherwise each
            // resource search path is probed, and _webroot stays null if no webroot directory
            // exists under any of them.
            if (AppEnvironment.SourceRoot != null) { // Dev: running in-place
                _webroot = Path.Combine(AppEnvironment.SourceRoot, "Broker", "Core", "webroot");
            } else {
                // The loop does not break, so a later existing directory overwrites an earlier
                // match and the last one found wins.
                foreach(var resourceSearchPath in AppEnvironment.ResourceSearchPaths) {
                    var binsearchpath = Path.Combine(resourceSearchPath, "webroot");
                    if(Directory.Exists(binsearchpath)) {
                        _webroot = binsearchpath;
                    }
                }
            }
        }

        private void ev_updates_changed(Api.Updates updates) {
            Log.WriteTrace($"Updates changed! IsSupported: {updates.IsSupported}, Status: {updates.Status}, Progress: {updates.Progress}");
        }

        public int HttpPort
        {
            get { return _state.Server.HttpPort; }
        }

        /// <summary>
        /// Returns null when the file is missing, when its top-level JSON is not an object, or when
        /// reading or decoding throws. Each of those cases writes its own log line.
        /// </summary>
        JDictionary ReadManifestFile(string clientId) {
            var manifestFilesRoot = Path.Combine(_webroot, "updates", clientId);
            var manifestFilePath = Path.Combine(manifestFilesRoot, "MANIFEST.json");

            if(File.Exists(manifestFilePath)) {
                try {
                    var json = File.ReadAllText(manifestFilePath);
                    var parsedJson = JSON.JsonDecode(json) as JDictionary;
                    if(parsedJson != null) {
                        return parsedJson;
                    } else {
                        Log.WriteError("Failed to parse version file for clientId: " + clientId);
                        return null;
                    }
                } catch(Exception ex) {
                    Log.WriteError("Failed to read or parse version file for clientId: " + clientId + ". Error: " + ex.Message);
                }
            } else {
                Log.WriteInfo("Version info not found for clientId: " + clientId);
            }

            return null;
        }

        /// <summary>
        /// Echoes the request values back unchanged, so either field may be null or an unvalidated
        /// string.
        /// </summary>
        internal void RespondUnknown(HttpTransaction tx, string clientId, string clientVer) {
            tx.Response.Headers.SetHeader("Content-Type", "application/json");

            Respond(tx, (HttpStatusCode)200, JSON.JsonEncode(new JDictionary {
                { "status", "Unknown" },
                { "client_id", clientId },
                { "client_version", clientVer },
                { "data", "" }
            }));
        }

        internal void HandleWebRequest(HttpTransaction tx)
        {
            // Methods other than GET and HEAD get a 404 rather than a method-not-allowed status.
            if (tx.Request.Method != HttpMethod.Get && tx.Request.Method != HttpMethod.Head) {
                Respond(tx, (HttpStatusCode)404);
                return;
            }

            if (tx.Request.Path == "/updates/1/CheckForUpdates") {
                // WebUtility.UrlDecode returns null for a null input, so an absent parameter
                // arrives as null and is caught by the IsNullOrEmpty checks below.
                var client_version = System.Net.WebUtility.UrlDecode(tx.Request.QueryData["client_version"]);
                var client_id = System.Net.WebUtility.UrlDecode(tx.Request.QueryData["client_id"]);

                var clientVerRegex = new
                    Regex(@"^\d+(\.\d+){0,2}$");

                if(String.IsNullOrEmpty(client_version) || !clientVerRegex.IsMatch(client_version)) {
                    RespondUnknown(tx, client_id, client_version);
                    return;
                }

                // Accepts non-empty segments of letters, digits, underscore or hyphen joined by
                // single dots. "app.desktop" matches, while "a..b", ".a" and "a/b" fail, so no
                // path separator or empty segment reaches the manifest path.
                var clientIdRegex = new 
                    Regex(@"^[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)*$");
                
                if(String.IsNullOrEmpty(client_id) || !clientIdRegex.IsMatch(client_id)) {
                    RespondUnknown(tx, client_id, client_version);
                    return;
                }

                var versionData = ReadManifestFile(client_id);

                if(versionData == null) {
                    RespondUnknown(tx, client_id, client_version);
                    return;
                }

                // Compares strings, not version numbers: a manifest value of "1.0.0" against a
                // client sending "1.0" counts as different and falls through to Available.
                if(versionData["client_version"].ToString() == client_version) {
                    tx.Response.Headers.SetHeader("Content-Type", "application/json");

                    Respond(tx, (HttpStatusCode)200, JSON.JsonEncode(new JDictionary {
                        { "status", "UpToDate" },
                        { "client_id", client_id },
                        { "client_version", client_version },
                        { "data", "" }
                    }));
                    return;
                }

                tx.Response.Headers.SetHeader("Content-Type", "application/json");

                // Reached whenever the strings differ, including when the client reports a higher
                // version than the manifest. The URLs are built from the already validated
                // client_id.
                Respond(tx, (HttpStatusCode)200, JSON.JsonEncode(new JDictionary {
                    { "status", "Available" },
                    { "client_id", client_id },
                    { "client_version", client_version },
                    { "data", new JDictionary {
                        {
                            "available_version",
                            versionData["client_version"]
                        },
                        {
                            "manifest_url",
                            "/web/updates/" + client_id + "/MANIFEST.json"
                        },
                        {
                            "manifest_sig_url",
                            "/web/updates/" + client_id + "/MANIFEST.json.sig.b64"
                        }
                    }}
                }));
                return;
            }

            Respond(tx, (HttpStatusCode)404);
        }

        /// <summary>
        /// A null bodydesc interpolates as empty text, as in the status-only overload.
        /// </summary>
        private void LogRequest(HttpTransaction tx, HttpStatusCode status, string bodydesc = null)
        {
            Log.WriteTrace($"{tx.Request.Path} => {(int)status} {bodydesc} in");
        }

        /// <summary>
        /// The body is treated as a format string, so literal braces in it must be doubled. Calls
        /// passing only a body bind to the plain string overload below instead, which is why the
        /// JSON replies avoid string.Format.
        /// </summary>
        public void Respond(HttpTransaction tx, HttpStatusCode status, string body, params object[] ps)
        {
            body = string.Format(body, ps);
            LogRequest(tx, status, $"{body.Length} chars");
            tx.Response.Respond(status, body);
        }

        public void Respond(HttpTransaction tx, HttpStatusCode status, string body)
        {
            LogRequest(tx, status, $"{body.Length} chars");
            tx.Response.Respond(status, body);
        }

        /// <summary>
        /// Logs the length in bytes, where the string overloads log characters.
        /// </summary>
        public void Respond(HttpTransaction tx, HttpStatusCode status, byte[] body)
        {
            LogRequest(tx, status, $"{body.Length} bytes");
            tx.Response.Respond(status, body);
        }

        /// <summary>
        /// The stream's length is not known here, so the trace records only "streaming".
        /// </summary>
        public void Respond(HttpTransaction tx, HttpStatusCode status, Stream body)
        {
            LogRequest(tx, status, "streaming");
            tx.Response.Respond(status, body);
        }

        /// <summary>
        /// tocopy is passed straight to the response as the byte count to copy from the stream.
        /// </summary>
        public void Respond(HttpTransaction tx, HttpStatusCode status, Stream body, long tocopy)
        {
            LogRequest(tx, status, $"streaming: {tocopy} bytes");
            tx.Response.Respond(status, body, tocopy);
        }

        /// <summary>
        /// Sends a status with no body, used for the 404 replies.
        /// </summary>
        public void Respond(HttpTransaction tx, HttpStatusCode status)
        {
            LogRequest(tx, status);
            tx.Response.Respond(status);
        }
    }
}
