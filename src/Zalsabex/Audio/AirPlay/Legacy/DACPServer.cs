/*
 * Serves the HTTP control endpoint that a remote uses to send playback commands, and registers
 * with DACPManager so that it is advertised over mDNS. Start opens the listener and registers with
 * the manager. Incoming GET requests under /ctrl-int/1/ are reduced to a command name and a volume
 * value and raised through Control. The manager raises Query when it answers an mDNS lookup for
 * this server's id. Stop unregisters before closing the listener, and Dispose calls Stop once.
 */
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.Logging;
using System;
using System.Linq;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    public class DACPServer : IDisposable
    {
        readonly DACPManager _manager;

        HttpServer _httpserver;
        bool _isdisposed = false;
        string _active_remote;
        string _dacp_id;
        bool _started;
        readonly object _lock = new object();

        Logger Log = new Logger("airplay/dacp", "airplaydebug", Bits.Gate("zalsabex.broker.transport.airplay_debug"));

        public DACPServer(DACPManager manager)
        {
            _manager = manager;

            // The id is the first 16 of the GUID's 32 hex digits, upper-cased. The manager matches
            // incoming query names against this string.
            _dacp_id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();

            // Set once from the current tick count and not changed afterwards in this class.
            _active_remote = DateTime.UtcNow.Ticks.ToString();
        }

        void ev_http_request(HttpTransaction tx)
        {
            try
            {
                if (tx.Request.Method == HttpMethod.Get &&
                    tx.Request.Path.StartsWith("/ctrl-int/1/", StringComparison.Ordinal))
                {
                    Log.WriteDebug("RECEIVED GET " + tx.Request.RawPath);

                    var path = tx.Request.Path.Substring("/ctrl-int/1/".Length).Trim();

                    var volume = 0.0;

                    // For example, setproperty?dmcp.device-volume=-20 becomes the command
                    // setvolume with value -20. Because the path changes here, a request carrying
                    // both keys is treated as setvolume, and the prevent-playback check below no
                    // longer matches.
                    if (path == "setproperty" && tx.Request.QueryData.Contains("dmcp.device-volume"))
                    {
                        volume = Zendazo.Runtime.Utils.ParseDouble(tx.Request.QueryData["dmcp.device-volume"]);
                        path = "setvolume";
                    }

                    if (path == "setproperty" && tx.Request.QueryData.Contains("dmcp.device-prevent-playback"))
                    {
                        var stop = Zendazo.Runtime.Utils.ParseInt(tx.Request.QueryData["dmcp.device-prevent-playback"]);

                        // Any other value leaves the command as setproperty.
                        if (stop == 1)
                        {
                            path = "preventplayback";
                        }
                    }

                    Log.WriteTrace("got command '" + path + "' value=" + volume);

                    // Commands other than the two mapped ones are passed through with value 0. An
                    // exception thrown by a Control handler ends in the 500 response below.
                    OnControl(path, volume);

                    tx.Response.Respond(HttpStatusCode.NoContent);
                }
                else
                {
                    Log.WriteDebug("NOTFOUND");

                    tx.Response.Respond(HttpStatusCode.NotFound);
                }

            }
            catch (Exception ex)
            {
                Log.WriteError("while handling HTTP request: " + ex);

                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }
        }

        public int BoundPort
        {
            get
            {
                // Valid only between Start and Stop, because _httpserver is null at other times.
                return _httpserver.BoundPort;
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_started)
                {
                    return;
                }

                // Port 0 is passed to the listener. The port actually used is read later through
                // BoundPort.
                _httpserver = new HttpServer(0, 100);
                _httpserver.HandleRequest += ev_http_request;

                _httpserver.Start();

                // Registration comes after the listener starts, so the manager only sees servers
                // that have a listening port.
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

                // The server is unregistered before the listener is disposed, so the manager stops
                // answering for it first.
                _manager.RemoveDACPServer(this);

                _httpserver.Dispose();
                _httpserver = null;
            }
        }

        public string DACPId
        {
            get
            {
                return _dacp_id;
            }
        }

        public string ActiveRemote
        {
            get
            {
                return _active_remote;
            }
        }

        void OnControl(string s, double value)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // null test and the call.
            var handler = Control;
            if (null != handler) { handler(this, s, value); }
        }

        public event Action<DACPServer, string, double> Control;

        public void OnQuery()
        {
            var handler = Query;
            if (null != handler) { handler(this); }
        }

        public event Action<DACPServer> Query;

        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }

                _isdisposed = true;

                // Stop takes the same lock again, which Monitor allows on the same thread. If the
                // server had been started, _httpserver is null once Stop returns.
                Stop();

                if (_httpserver != null)
                {
                    try
                    {
                        _httpserver.Dispose();
                    }
                    catch { }
                }
            }
        }
    }
}
