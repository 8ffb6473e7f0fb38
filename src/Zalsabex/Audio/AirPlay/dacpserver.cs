/*
 * Runs a small HTTP endpoint that receives DACP remote-control requests and raises them as Control
 * events. Each instance gets a random 16-character id, which DACPManager matches against mDNS
 * queries. Start brings up the HTTP server and then registers with the registry so queries can be
 * answered with its port; Stop unregisters before closing the server. GET requests under
 * /ctrl-int/1/ are parsed into a command and a number and answered with 204, and any other request
 * gets 404.
 */
using System;
using Base;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay
{
    public class DACPServer : IDisposable
    {
        readonly IDacpRegistry _manager;
        HttpServer _httpserver;
        bool _isdisposed;
        string _active_remote;
        string _dacp_id;
        bool _started;

        readonly object _lock = new object();

        Logger Log = new Logger("airplay/dacp", "airplaydebug", AirPlayDebug.Gate, null, null, false);

        public DACPServer(IDacpRegistry manager)
        {
            _manager = manager;

            // The id is the first 16 hex digits of a fresh GUID, upper-cased, for example
            // 1A2B3C4D5E6F7A8B.
            _dacp_id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            // Active-Remote value: the current UTC ticks as a decimal string.
            _active_remote = (DateTime.UtcNow.Ticks).ToString();
        }

        void ev_http_request(HttpTransaction tx)
        {
            try
            {
                if (tx.Request.Method == HttpMethod.Get &&
                    tx.Request.Path.StartsWith("/ctrl-int/1/", StringComparison.Ordinal))
                {
                    Log.WriteDebug("RECEIVED GET " + tx.Request.RawPath);

                    var query = tx.Request.QueryData;
                    // The verb is the path after the prefix, trimmed; a query key that is absent
                    // reads as null.
                    var (command, value) = ParseControl(
                        tx.Request.Path.Substring("/ctrl-int/1/".Length).Trim(),
                        key => query.Contains(key) ? query[key] : null);
                    Log.WriteTrace("got command '" + command + "' value=" + value);
                    OnControl(command, value);
                    // Handlers run before the reply is sent, so a Control handler that throws
                    // turns the reply into a 500.
                    tx.Response.Respond(HttpStatusCode.NoContent);
                }
                else
                {
                    Log.WriteDebug("NOTFOUND");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                }
            }
            catch (Exception e)
            {
                Log.WriteError("while handling HTTP request: " + e);
                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>DACP path verb + value from a request path and its query.</summary>
        /// <remarks>The path holds the verb and the query holds the value:
        /// <c>setproperty</c> asks for different things depending on which property
        /// it sets, and that property lives in the query string, not the path.</remarks>
        internal static (string command, double value) ParseControl(string command, Func<string, string> query)
        {
            // Volume wins when both keys are present. With dmcp.device-volume=-15.5 the result is
            // ("setvolume", -15.5); with dmcp.device-prevent-playback=1 it is ("preventplayback",
            // 1), and with 0 it is ("allowplayback", 0).
            if (command == "setproperty")
            {
                string vol = query("dmcp.device-volume");
                if (vol != null)
                {
                    return ("setvolume", Zendazo.Runtime.Utils.ParseDouble(vol));
                }

                string pp = query("dmcp.device-prevent-playback");
                if (pp != null)
                {
                    int prevent = Zendazo.Runtime.Utils.ParseInt(pp);
                    return (prevent == 1 ? "preventplayback" : "allowplayback", prevent);
                }
            }

            // Any other verb, or setproperty with neither key, passes through with value 0, for
            // example ("playpause", 0).
            return (command, 0);
        }

        /// <summary>
        /// Reads 0 whenever the server is not started, and DACPManager sends no answer for a server
        /// whose port is 0.
        /// </summary>
        public int BoundPort => _httpserver?.BoundPort ?? 0;

        public void Start()
        {
            lock (_lock)
            {
                if (_started)
                {
                    return;
                }

                _httpserver = new HttpServer(0);
                _httpserver.HandleRequest += ev_http_request;
                _httpserver.Start();
                // Registration happens only after the HTTP server has started, so the manager does
                // not list this server before then.
                _manager.AddDACPServer(this);
                _started = true;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!_started)
                {
                    return;
                }
                _started = false;

                // Unregistering comes before disposal, so the manager stops answering for this
                // server. A query already in flight may still read BoundPort as 0, and then
                // nothing is sent.
                _manager.RemoveDACPServer(this);
                _httpserver.Dispose();
                _httpserver = null;
            }
        }
        public string DACPId { get { return _dacp_id; } }
        public string ActiveRemote { get { return _active_remote; } }

        public event Action<DACPServer, string, double> Control;

        void OnControl(string s, double value)
        {
            if (Control != null)
            {
                Control(this, s, value);
            }
        }

        public event Action<DACPServer> Query;

        /// <summary>
        /// DACPManager calls this when an mDNS query names this server's id.
        /// </summary>
        public void OnQuery()
        {
            if (Query != null) Query(this);
        }

        /// <summary>
        /// Stop takes _lock again while this method holds it; C# locks are re-entrant on the same
        /// thread, so this does not deadlock. Later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (!_isdisposed)
                {
                    _isdisposed = true;

                    Stop();
                    if (_httpserver != null)
                    {
                        try
                        {
                            _httpserver.Dispose();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
