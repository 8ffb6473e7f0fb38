/*
 * Listens for TCP connections and hands each accepted socket to an RnetJsonConnection, keeping it
 * in a list until it is reported destroyed. Connection events and incoming requests are posted
 * onto the CallingThread captured at construction, where the HandleRequest, ConnectionCreated and
 * ConnectionDestroyed handlers run. Each request comes with an RnetJsonRequestContext, through
 * which the handler sends any number of non-final responses followed by at most one final response
 * under the request's id. Start must run once before BoundPort is read; Dispose stops accepting
 * and disposes each tracked connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex;

namespace Eldelin {
/// <summary>
/// A single request received on an RnetJsonServer connection. Responses are sent back
/// on that connection under the request's id.
/// </summary>
public class RnetJsonRequestContext {
    readonly RnetJsonConnection _conn;
    readonly int _rid;
    /// <summary>
    /// Set by the first final response or by Dispose. Once it is set, a further Respond or
    /// RespondNonFinal throws unless the context is disposed, so a request gets at most one final
    /// response.
    /// </summary>
    bool _did_final;
    bool _isdisposed;

    public long ClientId { get { return _conn.ClientId; } }
    public IPEndPoint RemoteEndPoint { get { return _conn.RemoteEndPoint; } }
    public RnetJsonConnection Connection { get { return _conn; } }

    internal RnetJsonRequestContext(RnetJsonConnection conn, int rid) {
        _conn = conn;
        _rid = rid;
    }
    // jobj must be a JSON object (JDictionary) per the protocol contract
    public void Respond(object jobj) {  // the final response to this request
        // The check and the send happen under the connection's lock, so two threads cannot both
        // pass the _did_final check; the flag is set before sending.
        lock(_conn.L) {
            if (_isdisposed) { return; }
            if (!(jobj is JDictionary)) {
                throw new ArgumentException("response object must be a JDictionary");
            }
            if (_did_final) {
                throw new InvalidOperationException("already sent final response on this cx");
            }
            _did_final = true;
            _conn.Respond(this, _rid, jobj, true);
        }
    }
    public void RespondNonFinal(object jobj) {  // a partial response; more responses will follow
        lock(_conn.L) {
            if (_isdisposed) { return; }
            if (!(jobj is JDictionary)) {
                throw new ArgumentException("response object must be a JDictionary");
            }
            if (_did_final) {
                throw new InvalidOperationException("already sent final response on this cx");
            }
            _conn.Respond(this, _rid, jobj, false);
        }
    }

    public event Action<RnetJsonRequestContext> Gone;

    /// <summary>
    /// Disposing before a final response was sent raises Gone once, inside the connection lock.
    /// After that, Respond calls are ignored.
    /// </summary>
    public void Dispose() {
        lock(_conn.L) {
            if (_isdisposed) { return; }
            _isdisposed = true;
            if (_did_final == false) {
                _did_final = true;
                Gone?.Invoke(this);
            }
        }
    }
}

public class RnetJsonServer : IDisposable {
    bool        _isdisposed;
    readonly IPEndPoint _listenep;
    Socket      _listensock;
    /// <summary>
    /// CallingThread of the constructing thread; the public events are raised on it through Post.
    /// </summary>
    CallingThread _cx;

    static bool _debug = Zalsabex.CommandLine.Get("rnettrace") != null;

    protected virtual string LogName { get { return "rnet/RnetJsonServer"; } }

    internal void WriteDebug(string s) { if (_debug) Log.WriteDebug( "["+LogName+"] "+s); }
    internal void WriteDebug(string s, params object[] args) { if (_debug) Log.WriteDebug("["+LogName+"] "+string.Format(s, args)); }
    internal void WriteTrace(string s) { Log.WriteTrace("["+LogName+"] "+s); }
    internal void WriteTrace(string s, params object[] args) { Log.WriteTrace("["+LogName+"] "+string.Format(s, args)); }
    internal void WriteWarning(string s) { Log.WriteWarning("["+LogName+"] "+s); }
    internal void WriteWarning(string s, params object[] args) { Log.WriteWarning("["+LogName+"] "+string.Format(s, args)); }

    public RnetJsonServer()
        : this(new IPEndPoint(IPAddress.Any, 0)) {
    }

    public RnetJsonServer(int port)
        : this(new IPEndPoint(IPAddress.Any, port)) {
    }

    /// <summary>
    /// Guards _listensock, _connections and the disposed flag. The lock is reentrant, so Start can
    /// read BoundPort while holding it.
    /// </summary>
    protected internal readonly object L = new object();
    readonly List<RnetJsonConnection> _connections = new List<RnetJsonConnection>();

    public RnetJsonServer(IPEndPoint listenep) {
        _listenep = listenep;
        _cx = CallingThread.Current;
    }

    /// <summary>
    /// The port this server actually bound. With no port specified at construction the
    /// OS assigns an ephemeral port. Only meaningful once the server is started.
    /// </summary>
    public int BoundPort {
        get {
            lock(L) {
                if (_isdisposed) { throw new ObjectDisposedException("RnetJsonServer"); }
                if (_listensock == null) { throw new InvalidOperationException("RnetJsonServer must be started before reading BoundPort"); }
                return ((IPEndPoint)_listensock.LocalEndPoint).Port;
            }
        }
    }

    /// <summary>
    /// Request handling is deferred to the calling thread; with no handler attached, the request
    /// gets no response from here.
    /// </summary>
    internal void OnRequest(RnetJsonRequestContext cx, object jobj) {
        _cx.Post(() => {
            HandleRequest?.Invoke(cx, jobj);
        });
    }

    internal void OnConnectionCreated(RnetJsonConnection conn) {
        _cx.Post(() => {
            ConnectionCreated?.Invoke(conn);
        }); 
    }

    /// <summary>
    /// The connection is removed on the calling thread, under L, right before ConnectionDestroyed
    /// fires.
    /// </summary>
    internal void OnConnectionDestroyed(RnetJsonConnection conn) {
        _cx.Post(() => {
            lock(L) {
                _connections.Remove(conn);
            }
            ConnectionDestroyed?.Invoke(conn);
        }); 
    }

    public event RnetJsonRequestHandler HandleRequest;
    public event RnetJsonConnectionHandler ConnectionCreated;
    public event RnetJsonConnectionHandler ConnectionDestroyed;

    /// <summary>
    /// Binds the listening socket and starts accepting connections.
    /// </summary>
    public void Start() {
        lock(L) {
            if (_isdisposed) { throw new ObjectDisposedException("RnetJsonServer"); }
            if (_listensock != null) { throw new InvalidOperationException("RnetJsonServer was already started"); }

            // IPv4 only, with a backlog of 10. A failure to set ReuseAddress is only logged as a
            // warning, and the bind uses a LenientIPEndPoint built from the configured address and
            // port.
            _listensock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try {
                _listensock.SetSocketOption(SocketOptionLevel.Socket,
                                           SocketOptionName.ReuseAddress, 1);
            } catch (SocketException e) {
                WriteWarning("failed to set socket to reuseaddress, message: {0}", e);
            }

            _listensock.Bind(new LenientIPEndPoint(_listenep.Address, _listenep.Port));
            _listensock.Listen(10);
            _BeginAccept();
            WriteTrace("Listening on port "+BoundPort);
        }
    }

    void _BeginAccept() {
        lock(L) {
            if (_isdisposed) { return; }
            _listensock.BeginAccept(ev_accept, null);
        }
    }

    /// <summary>
    /// Completes one accept, re-arms the next right away, then wraps the socket with NoDelay set.
    /// I/O and socket errors re-arm and continue, while ObjectDisposedException ends the accept
    /// loop.
    /// </summary>
    void ev_accept(IAsyncResult r) {
        try {

            lock(L) {
                if (_isdisposed) { return; }
                WriteDebug("accepting connection");
                Socket s = _listensock.EndAccept(r);
                s.NoDelay = true;
                _BeginAccept();
                RnetJsonConnection conn = new RnetJsonConnection(this, s);
                _connections.Add(conn);
                OnConnectionCreated(conn);
            }
        } catch (IOException) {
            // not interested in IOExceptions. Try again.
            _BeginAccept();
        } catch (SocketException) {
            _BeginAccept();
        } catch (ObjectDisposedException) {
            // disposed.
        } catch (Exception e) {
            WriteWarning("[rnet/jsonserver] Error accepting connection: {0}", e);
        }
    }

    /// <summary>
    /// Disposes each tracked connection, then closes the listener and ignores close errors. Repeat
    /// calls do nothing, and later Start or BoundPort calls throw ObjectDisposedException.
    /// </summary>
    public void Dispose() {
        lock(L) {
            if (_isdisposed) { return; }
            _isdisposed = true;
            foreach (var cx in _connections) {
                cx.Dispose();
            }
            _connections.Clear();
            if (_listensock != null) {
                try {
                    _listensock.Close();
                } catch {
                }
                _listensock = null;
            }
        }
    }
}

}
