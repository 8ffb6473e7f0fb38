/*
 * Handles two mobile-API flows on Module. A radio start runs through two callbacks:
 * RadioRequest.OnSessionCreated registers the new session in _radioSessions and asks it for one
 * item, then RadioStart.OnInitialItems answers the pending HTTP transaction with the session id,
 * status and items, or drops the session and answers 500. TestConnectivity asks an external
 * port-check service to call back into this server's HTTPS port at a given external IP. It returns
 * a status, a details dictionary and timestamped log messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Mobile
{
    public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
    {
        /// <summary>
        /// Holds what the callbacks need to answer one radio start: the owning module, the
        /// transaction to respond on, and the context and settings used to format items.
        /// </summary>
        private sealed class RadioRequest
        {
            public Module module;

            public Context cx;

            public BrowseSettings settings;

            public JDictionary description;

            public Zalsabex.Http.HttpTransaction tx;

            /// <summary>
            /// Passed to RespondJson together with the success body.
            /// </summary>
            public Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp;

            public RadioRequest()
            {
            }

            /// <summary>
            /// On success the session's SwimStatus is mapped to the status string the client
            /// receives, and any unlisted value becomes "failedUnknown" while the session is still
            /// kept. The session is stored before the first item is requested, and OnInitialItems
            /// removes it again on failure. A failed creation answers 500 and stores nothing.
            /// </summary>
            internal void OnSessionCreated(Result<Zalsabex.Broker.Music.ISwimSession> result)
            {
                if (result.IsSuccess)
                {
                    RadioStart start = new RadioStart();
                    start.request = this;
                    start.session = new MobileRadioSession(result.Value);
                    switch (start.session.SwimSession.SwimStatus)
                    {
                        case "online":
                            start.status = "startedZalsabexRadio";
                            break;
                        case "offline_library_swim":
                            start.status = "startedLibraryRadio";
                            break;
                        case "offline_no_streaming":
                            start.status = "startedLibraryRadioNoStreaming";
                            break;
                        case "offline_network_error":
                            start.status = "startedLibraryRadioNetworkError";
                            break;
                        case "offline_seed_not_found":
                            start.status = "startedLibraryRadioSeedNotFound";
                            break;
                        default:
                            start.status = "failedUnknown";
                            break;
                    }
                    module._radioSessions[start.session.SessionId] = start.session;
                    // Requests one item with an empty long array; the result goes to
                    // start.OnInitialItems, which completes the HTTP response.
                    start.session.SwimSession.GetNextItems(1, Array.Empty<long>(), new ResultCallback<IList<Zalsabex.Broker.Music.SwimSessionItem>>(start.OnInitialItems));
                    return;
                }
                module.Log.WriteWarning("failed to create session: " + result);
                tx.Response.Respond(Zalsabex.Http.HttpStatusCode.InternalServerError);
            }

            /// <summary>
            /// Formats one item with this request's context and settings, and serves as the Select
            /// projection in OnInitialItems.
            /// </summary>
            internal JDictionary ItemToApi(Zalsabex.Broker.Music.SwimSessionItem x)
            {
                return x.RadioItemToApi(cx, settings);
            }
        }

        /// <summary>
        /// Ties a created session and its status string to the request that started it until the
        /// first item arrives.
        /// </summary>
        private sealed class RadioStart
        {
            public MobileRadioSession session;

            public string status;

            public RadioRequest request;

            public RadioStart()
            {
            }

            /// <summary>
            /// Only Status.Success builds the response, formatting every returned item and adding
            /// the feedback flag and the request's description. Any other status drops the session
            /// registered in OnSessionCreated and answers 500.
            /// </summary>
            internal void OnInitialItems(Result<IList<Zalsabex.Broker.Music.SwimSessionItem>> itemresult)
            {
                if (itemresult.Status == Status.Success)
                {
                    JDictionary obj = new JDictionary
                    {
                        { "sessionId", session.SessionId },
                        { "status", status },
                        {
                            "items",
                            itemresult.Value.Select(request.ItemToApi).AsJList<JDictionary>()
                        },
                        {
                            "supportsFeedback",
                            session.SwimSession.SupportsFeedback
                        },
                        {
                            "description",
                            request.description
                        }
                    };
                    request.tx.Response.RespondJson(Zalsabex.Http.HttpStatusCode.OK, request.kp, obj);
                }
                else
                {
                    request.module.Log.WriteWarning("failed to get initial item: " + itemresult);
                    request.module.DropRadioSession(session);
                    request.tx.Response.Respond(Zalsabex.Http.HttpStatusCode.InternalServerError);
                }
            }
        }

        /// <summary>
        /// The input is checked first. A null, blank or unparsable address, or one that is neither
        /// IPv4 nor IPv6, returns InvalidArgument with empty details and a single message, and
        /// makes no network call.
        /// </summary>
        private async Task<(Status, JDictionary, JList)> TestConnectivity(string new_externalip)
        {
            if (string.IsNullOrWhiteSpace(new_externalip))
            {
                return (Status.InvalidArgument, new JDictionary(), new JList { $"{DateTime.UtcNow} TestConnectivity: Null/Empty External IP" });
            }
            if (!System.Net.IPAddress.TryParse(new_externalip, out System.Net.IPAddress address))
            {
                return (Status.InvalidArgument, new JDictionary(), new JList { $"{DateTime.UtcNow} TestConnectivity: Invalid External IP: {new_externalip}" });
            }
            string networkType = "";
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                networkType = "IPv4";
            }
            else if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                networkType = "IPv6";
            }
            else
            {
                return (Status.InvalidArgument, new JDictionary(), new JList { $"Network Type: {address.AddressFamily} Not supported" });
            }

            ConnectivityLog.WriteTrace($"Testing {networkType} Connectivity for {new_externalip}...");
            JList messages = new JList { $"{DateTime.UtcNow} check external ip address {new_externalip.ToObfuscatedIPString(_obfuscationmap)} start" };
            Status status = Status.UnexpectedError;
            EasyHttp.Params request = new EasyHttp.Params();
            request.Url = "https://porttest.example/1/port/check";
            request.UserAgent = ClientUserAgent.Instance.External;
            request.Headers = new Dictionary<string, string>();
            request.TimeOut = TimeSpan.FromSeconds(15.0);
            string guid = GetVerificationGuid();
            string port = _state.Server.HttpsPort.ToString();
            // IPv6 addresses are bracketed so the port separator is unambiguous: 2001:db8::1 with
            // port 443 becomes [2001:db8::1]:443. IPv6 uses the parsed address's text, while IPv4
            // uses the input string as given.
            string echoUri = $"https://{(address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + address + "]" : new_externalip)}:{port}/mobile/1/api/portverify/{guid}";
            JDictionary body = new JDictionary
            {
                { "echo_uri", echoUri },
                {
                    "cert_hash",
                    _state.Server.HttpsCertHash
                }
            };
            ConnectivityLog.WriteTrace("Testing " + networkType + " Connectivity...Authorize");
            // Authorization is requested for a GET of the echo URI. If it fails, the body is still
            // posted, just without echo_headers.
            Zalsabex.ServiceProxies.AuthorizeResult authorization = await DefaultAuthProvider.Authorize("GET", echoUri, null, null);
            if (authorization.IsSuccess)
            {
                body["echo_headers"] = new JDictionary
                {
                    { "Authorization", authorization.AuthorizationHeader },
                    { "Zalsabex-Date", authorization.DateHeader }
                };
            }
            ConnectivityLog.WriteTrace("Testing " + networkType + " Connectivity...Authorization Complete!");
            request.Content = EasyHttp.ContentFromJSON(body);
            ConnectivityLog.WriteTrace("Testing " + networkType + " Connectivity...Port Check");
            string error = "";
            IHttpResult response = await EasyHttp.PostAsync(request, CancellationToken.None, null);
            ConnectivityLog.WriteTrace($"Testing {networkType} Connectivity...Port Check Requested: {response.StatusCode}");
            // The reply code picks the status: 200 gives Success, 998 gives NetworkTimeout and is
            // logged as a local timeout, and anything else gives NetworkError. For NetworkError
            // the response body is read into error, and if reading throws, the exception text is
            // used instead.
            if (response.StatusCode == 200)
            {
                messages.Add($"{DateTime.UtcNow} Request from Zalsabex controlled server to Zalsabex Core at https://{new_externalip.ToObfuscatedIPString(_obfuscationmap)}:{port} was successful");
                status = Status.Success;
            }
            else if (response.StatusCode == 998)
            {
                messages.Add($"{DateTime.UtcNow} Local timeout while asking Zalsabex controlled server to check Zalsabex Core at https://{new_externalip.ToObfuscatedIPString(_obfuscationmap)}:{port}");
                status = Status.NetworkTimeout;
            }
            else
            {
                messages.Add($"{DateTime.UtcNow} Request from Zalsabex controlled server to Zalsabex Core at https://{new_externalip.ToObfuscatedIPString(_obfuscationmap)}:{port} failed with status code: {response.StatusCode}");
                try
                {
                    error = await response.GetStringAsync();
                    ConnectivityLog.WriteTrace("Testing " + networkType + " Connectivity...Port Check Error: " + error);
                    messages.Add($"{DateTime.UtcNow} content: {error}");
                }
                catch (Exception ex)
                {
                    error = ex.ToString();
                    messages.Add($"{DateTime.UtcNow} exception trying to get content: {ex.ToString()}");
                }
                status = Status.NetworkError;
            }

            // details always carries status, status code and error. error stays empty unless the
            // reply code was neither 200 nor 998.
            JDictionary details = new JDictionary
            {
                { "status", status },
                { "status_code", response.StatusCode },
                {
                    "error",
                    error.FindAndObfuscateIPStrings(_obfuscationmap)
                }
            };
            ConnectivityLog.WriteTrace($"Testing {networkType} Connectivity...Result: {status}");
            messages.Add($"{DateTime.UtcNow} Overall status of attempt to verify port opening: {status}\n");
            return (status, details, messages);
        }
    }
}
