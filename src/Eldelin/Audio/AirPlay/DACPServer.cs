/*
 * Runs a small HTTP listener that accepts remote-control commands as GET requests under
 * /ctrl-int/1/ and turns each one into a Control event carrying a command name and a numeric
 * value. Start creates the listener, hooks ev_http_request and registers the instance with the
 * DACPManager. Stop unregisters the instance and disposes the listener. A single lock and a
 * started flag guard both calls, so repeating either one does nothing. DACPId and ActiveRemote are
 * fixed per instance, and Query is raised only when OnQuery is called from outside.
 */
using System;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;

namespace Eldelin.Audio.AirPlay
{
    public class DACPServer : IDisposable
    {
        private readonly DACPManager _manager;
        private HttpServer _httpserver;
        private bool _isdisposed;
        private string _active_remote;
        private string _dacp_id;
        private bool _started;
        private readonly object _lock = new object ();
        private Logger Log = new Logger ("airplay/dacp", "airplaydebug", "zalsabex.broker.transport.airplay_debug");

        public DACPServer (DACPManager manager)
        {
            _manager = manager;
            // A GUID in "N" format is 32 hex digits; keeping the first 16 and upper-casing them
            // gives an identifier that stays the same for the life of this instance.
            _dacp_id = Guid.NewGuid ().ToString ("N").Substring (0, 16).ToUpperInvariant ();
            // The current UTC tick count as a decimal string, also fixed once the instance is
            // constructed.
            _active_remote = DateTime.UtcNow.Ticks.ToString ();
        }

        private void ev_http_request (HttpTransaction tx)
        {
            try
            {
                if (tx.Request.Method == HttpMethod.Get &&
                    tx.Request.Path.StartsWith ("/ctrl-int/1/"))
                {
                    Log.WriteDebug ("RECEIVED GET " + tx.Request.RawPath);
                    // The command is the rest of the path after the prefix, so
                    // /ctrl-int/1/playpause yields playpause; any command not rewritten below
                    // reaches OnControl unchanged with value 0.
                    var cmd = tx.Request.Path.Substring ("/ctrl-int/1/".Length).Trim ();
                    double value = 0;

                    // The volume check runs first and renames cmd, so a setproperty carrying both
                    // the volume and the prevent-playback parameters is reported only as
                    // setvolume.
                    if (cmd == "setproperty" && tx.Request.QueryData.Contains ("dmcp.device-volume"))
                    {
                        value = tx.Request.QueryData["dmcp.device-volume"].ParseDouble ();
                        cmd = "setvolume";
                    }

                    if (cmd == "setproperty" &&
                        tx.Request.QueryData.Contains ("dmcp.device-prevent-playback") &&
                        tx.Request.QueryData["dmcp.device-prevent-playback"].ParseInt () == 1)
                    {
                        cmd = "preventplayback";
                    }

                    Log.WriteTrace ("got command '" + cmd + "' value=" + value);
                    // Handlers run synchronously on the request's thread before the 204 is sent,
                    // and an exception thrown by a handler falls to the catch below and becomes a
                    // 500.
                    OnControl (cmd, value);

                    tx.Response.Respond (HttpStatusCode.NoContent);
                }
                else
                {
                    Log.WriteDebug ("NOTFOUND");
                    tx.Response.Respond (HttpStatusCode.NotFound);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError ("while handling HTTP request: " + ex);
                tx.Response.Respond (HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Reads the port from the live server, so it is only usable between Start and Stop; before
        /// Start and after Stop _httpserver is null.
        /// </summary>
        public int BoundPort { get { return _httpserver.BoundPort; } }

        public void Start ()
        {
            lock (_lock)
            {
                if (_started)
                    return;

                _httpserver = new HttpServer (0, 100);
                _httpserver.HandleRequest += ev_http_request;
                _httpserver.Start ();

                _manager.AddDACPServer (this);

                _started = true;
            }
        }

        public void Stop ()
        {
            lock (_lock)
            {
                if (!_started)
                    return;

                _started = false;

                _manager.RemoveDACPServer (this);
                _httpserver.Dispose ();
                _httpserver = null;
            }
        }

        public string DACPId { get { return _dacp_id; } }
        public string ActiveRemote { get { return _active_remote; } }

        private void OnControl (string s, double value)
        {
            // Copying the delegate to a local first means a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            var handler = Control;
            if (handler != null)
                handler (this, s, value);
        }

        public event Action<DACPServer, string, double> Control;

        public void OnQuery ()
        {
            var handler = Query;
            if (handler != null)
                handler (this);
        }

        public event Action<DACPServer> Query;

        public void Dispose ()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;

                // Stop takes the same lock again, which C# allows because a lock is re-entrant on
                // the thread that holds it; if the server is running, Stop unregisters it from the
                // manager and disposes it.
                Stop ();

                if (_httpserver != null)
                {
                    try
                    {
                        _httpserver.Dispose ();
                    }
                    catch {}
                }
            }
        }
    }
}
