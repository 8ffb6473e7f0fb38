/*
 * Speaks a newline-delimited XML protocol over TCP to a player host. A background connect thread
 * opens the socket, runs the authenticator and a version check, then loops reading one XML
 * document per line and dispatching each element. Requests from any thread go through SendRequest
 * onto a write thread, which writes one document, records the reply element name it expects and
 * waits until HandleResult on the read side clears that name. Results and pushed Status updates
 * are handed back by posting to a CallingThread. A generation counter, _seq, is bumped on every
 * Connect and Disconnect and tags each attempt, so threads, timers and posted callbacks belonging
 * to an abandoned connection discard themselves.
 */
using System.Text;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net;
using System.Xml;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Base;
using Eldelin;
using Zalsabex;
using Utils = Base.Utils;

namespace Zalsabex
{
    namespace Audio
    {
        namespace HQPlayer
        {

            /// <summary>
            /// Owns at most one live connection to a host and port fixed at construction. It
            /// reports connection changes through StateChanged and player data through State and
            /// Status.
            /// </summary>
            public class Client : IDisposable
            {
                /// <summary>
                /// Splits "name:port" at the first colon; without a colon the whole string is the
                /// host and the port defaults to 4321. Example: "player:8000" gives "player" and
                /// 8000, and "player" gives "player" and 4321. If TryParseInt rejects the text
                /// after the colon, as for "player:x", the method returns false with out_host
                /// already set.
                /// </summary>
                public static bool TryParseHost(string host, out string out_host, out int out_port)
                {
                    int pos = host.IndexOf(':');
                    if (pos == -1)
                    {
                        out_host = host;
                        out_port = 4321;
                        return true;
                    }
                    out_host = host.Substring(0, pos);
                    if (!Utils.TryParseInt(host.Substring(pos + 1), out out_port))
                        return false;
                    return true;
                }

                /// <summary>
                /// Static prefix list passed to the Logger below, so all instances share it.
                /// </summary>
                readonly static string[] _log_prefixes = new string[] {
                    "transport",
                    "hqp/client",
                };

                /// <summary>
                /// Guards the connection fields: _clientstate, _seq, _client, _authenticator and
                /// _writethread are read and written under it by Connect, Disconnect, the connect
                /// thread, EmitHelper, CleanUp and SendRequest.
                /// </summary>
                readonly object _lock = new object();
                readonly string _host;
                readonly int _port;
                /// <summary>
                /// The CallingThread current when the client was constructed; state changes and
                /// unsolicited Status events are posted to it.
                /// </summary>
                readonly CallingThread _cx;
                /// <summary>
                /// Holds the periodic refresh timer so Dispose can cancel it; the connect thread
                /// calls TrySetTimer each time a connection reaches the read loop.
                /// </summary>
                readonly CallingThread.TimerOwner _refreshTimer = new CallingThread.TimerOwner();
                /// <summary>
                /// Starts Disconnected. Connect moves it to Connecting, and the connect thread then
                /// moves it to Connected or to one of the failed states.
                /// </summary>
                ClientState _clientstate = ClientState.Disconnected;

                /// <summary>
                /// _client and _authenticator hold the live connection only after the handshake
                /// succeeds; until then the connect thread keeps them in locals.
                /// </summary>
                TcpClient _client;
                Authenticator _authenticator;
                /// <summary>
                /// Connection generation. Connect and Disconnect increment it, each connect thread
                /// keeps the value it was started with, and any code that finds the two different
                /// treats its connection as abandoned and does nothing.
                /// </summary>
                int _seq;
                bool _isdisposed;
                /// <summary>
                /// Each queued function writes one request document and returns whether to keep it
                /// out of the trace log. A null entry is the stop-and-clear request queued by
                /// CleanUp.
                /// </summary>
                WorkQueueThread<Func<XmlWriter, bool>> _writethread;

                /// <summary>
                /// Receive buffer shared across ReadXmlDoc calls. _readoff is the next unread byte
                /// and _readcount the number left, with -1 marking end of stream. Only the connect
                /// thread uses them, first in the version check and then in the read loop.
                /// </summary>
                byte[] _readbuf = new byte[4096];
                int _readoff, _readcount;
                /// <summary>
                /// Guards the single pending-request slot below; the write thread waits on it and
                /// HandleResult pulses it.
                /// </summary>
                object _monitor = new object();
                /// <summary>
                /// Reply element name the write thread is waiting for, or null when nothing is
                /// pending. The queued function in SendRequest sets it, and HandleResult or a
                /// failure state change clears it.
                /// </summary>
                string _pending_response_name;
                /// <summary>
                /// Completion for the pending request: it takes the reply's result attribute and
                /// the parsed value and posts the outcome to the requester's thread.
                /// </summary>
                Action<string, object> _response_cb;
                /// <summary>
                /// When true, a matched reply is not written to the trace log.
                /// </summary>
                bool _pending_request_quiet;

                /// <summary>
                /// Debug, trace and warning output for this client; the Write* helpers below route
                /// through it.
                /// </summary>
                Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger(null, "hqtrace", null, _log_prefixes, null, false);


                /// <summary>
                /// Captures the current CallingThread before parsing host, and throws
                /// FormatException when the port part cannot be parsed. No network activity happens
                /// until Connect.
                /// </summary>
                public Client(string host)
                {
                    _cx = CallingThread.Current;
                    if (!TryParseHost(host, out _host, out _port))
                        throw new FormatException("invalid hostname: '" + host + "'");
                }


                /// <summary>
                /// Each helper prefixes "[host:port] " so messages from several clients can be told
                /// apart. The params overloads run string.Format first, so text containing literal
                /// braces has to go through a single-argument overload.
                /// </summary>
                void WriteDebug(string s)
                {
                    Log.WriteDebug("[" + _host + ":" + _port + "] " + s);
                }

                void WriteDebug(string s, params object[] args)
                {
                    Log.WriteDebug("[" + _host + ":" + _port + "] " + string.Format(s, args));
                }

                void WriteTrace(string s)
                {
                    Log.WriteTrace("[" + _host + ":" + _port + "] " + s);
                }

                void WriteTrace(string s, params object[] args)
                {
                    Log.WriteTrace("[" + _host + ":" + _port + "] " + string.Format(s, args));
                }

                void WriteWarning(string s)
                {
                    Log.WriteWarning("[" + _host + ":" + _port + "] " + s);
                }

                void WriteWarning(string s, params object[] args)
                {
                    Log.WriteWarning("[" + _host + ":" + _port + "] " + string.Format(s, args));
                }


                /// <summary>
                /// Becomes true once Dispose has run and is never reset.
                /// </summary>
                protected bool IsDisposed
                {
                    get { return _isdisposed; }
                }


                /// <summary>
                /// Raised through _cx.Post after each real change of _clientstate, with the new
                /// state. Setting the state it already has raises nothing.
                /// </summary>
                public event Action<Client, ClientState> StateChanged;

                /// <summary>
                /// Caller must hold _lock. Moving to Disconnected or a failed state also drops the
                /// pending reply name. A write thread that is waiting for a reply then leaves its
                /// wait loop at its next 500 ms wake-up instead of waiting for a reply that will
                /// never come.
                /// </summary>
                void _Locked_ChangeState(ClientState state)
                {
                    if (_clientstate == state)
                        return;
                    _clientstate = state;
                    if (state == ClientState.Disconnected ||
                        state == ClientState.ConnectionFailed ||
                        state == ClientState.ConnectionFailedAuthError ||
                        state == ClientState.ConnectionFailedSigError || 
                        state == ClientState.ConnectionFailedVersionError)
                        _pending_response_name = null;
                    // The state value is captured for each call, so every posted callback reports
                    // the state set at that moment, even if _clientstate has changed again before
                    // the callback runs.
                    _cx.Post(() =>
                    {
                        if (StateChanged != null)
                            StateChanged(this, state);
                    });
                }

                /// <summary>
                /// Returns without action while an attempt is in progress and throws once
                /// connected. From Disconnected or any failed state it starts a fresh attempt on a
                /// new thread.
                /// </summary>
                public void Connect()
                {
                    lock (_lock)
                    {
                        if (_clientstate == ClientState.Connecting)
                            return;
                        if (_clientstate == ClientState.Connected)
                            throw new InvalidOperationException("already connected");

                        _Locked_ChangeState(ClientState.Connecting);

                        // The new generation is passed to the thread. A later Disconnect or
                        // Connect that increments _seq makes this attempt abandon itself at its
                        // next check.
                        int seq = ++_seq;
                        var t = new Thread(_ConnectThread);
                        // Background thread, so an attempt blocked in connect or receive does not
                        // keep the process alive.
                        t.IsBackground = true;
                        t.Start(seq);
                    }
                }

                /// <summary>
                /// Incrementing _seq first makes the running connect thread, its write handler and
                /// any posted callbacks see a stale generation. Closing the socket then unblocks
                /// the reader, whose finally block leaves the state alone because the generation no
                /// longer matches. Called while already disconnected, it only sets Disconnected
                /// again, which raises nothing.
                /// </summary>
                public void Disconnect()
                {
                    lock (_lock)
                    {
                        ++_seq;
                        if (_client != null)
                        {
                            // Closing the client makes a receive blocked on the connect thread
                            // fail, which ends that thread.
                            _client.Close();
                            _client = null;
                        }
                        if (_authenticator != null)
                        {
                            // Dropping the authenticator makes PlaylistAdd use the plain uri form
                            // until the next connection succeeds.
                            _authenticator.Close();
                            _authenticator = null;
                        }
                        _Locked_ChangeState(ClientState.Disconnected);
                    }
                }

                /// <summary>
                /// Posts ac to _cx and runs it under _lock only if seq is still current when the
                /// post runs. Events from a connection that has since been dropped or replaced are
                /// discarded.
                /// </summary>
                void EmitHelper(int seq, Action ac)
                {
                    _cx.Post(() =>
                    {
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;
                            ac();
                        }
                    });
                }

                public event Action<Client, HQPlayerStateFull> State;

                /// <summary>
                /// Copies the delegate to a local before the null test, so a handler removed on
                /// another thread between the test and the call cannot cause a null invocation.
                /// </summary>
                void OnStateFull(HQPlayerStateFull state)
                {
                    var te = State;
                    if (te != null)
                        te(this, state);
                }

                public event Action<Client, HQPlayerStatus> Status;

                /// <summary>
                /// Reached only through EmitHelper, for Status documents that matched no pending
                /// request.
                /// </summary>
                void OnStatus(HQPlayerStatus status)
                {
                    var te = Status;
                    if (te != null)
                        te(this, status);
                }

                /// <summary>
                /// Set when a connection reaches Connected, from the socket's local address. It
                /// keeps its last value after a disconnect.
                /// </summary>
                public IPEndPoint LocalEndPoint
                {
                    get;
                    private set;
                }

                /// <summary>
                /// Runs the whole life of one connection. Setup happens under _lock, the blocking
                /// connect and handshake outside it, and then the read loop runs until the peer
                /// closes or an exception ends it. Every exit passes through the catch blocks and
                /// finally, which map the outcome to a state only if this attempt is still the
                /// current generation.
                /// </summary>
                void _ConnectThread(object state)
                {
                    int seq = (int) state;
                    TcpClient tcpclient = null;
                    Authenticator authenticator = null;
                    NetworkStream ns = null;
                    WorkQueueThread<Func<XmlWriter, bool>> writethread = null;

                    try
                    {
                        // Checks the generation again to cover a Disconnect or a new Connect
                        // between Connect starting the thread and the thread running.
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;

                            tcpclient = new TcpClient();
                            authenticator = new Authenticator();
                            // Connect has already set Connecting, so this normally raises nothing.
                            _Locked_ChangeState(ClientState.Connecting);
                        }

                        //Open TCP Connection
                        tcpclient.Connect(_host, _port);
                        //Start Authenticator Stream Over TCP Connection (Begin Authentication)
                        authenticator.Start(tcpclient, _host, _port);
                        //Will Throw Exception if HQPlayer Not Correct Version for Signature Protocol Support, We Get Here if No Exception Thrown
                        EnsureCorrectHQPlayerVersion(tcpclient);
                        //Finish Authentication
                        authenticator.Authenticate();

                        // The handshake ran without the lock. If a Disconnect happened meanwhile,
                        // return here and let finally close the socket that was never published.
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;
                            // Published only after the handshake succeeded; until now PlaylistAdd,
                            // CleanUp and Disconnect could not see this socket or authenticator.
                            _client = tcpclient;
                            _authenticator = authenticator;
                            _Locked_ChangeState(ClientState.Connected);
                            // Read after _client is set. The cast holds because a TCP socket's
                            // local endpoint is an IPEndPoint.
                            LocalEndPoint = (IPEndPoint) _client.Client.LocalEndPoint;
                            // The write thread is created here but started only after ns is
                            // assigned below. Its handler captures ns and writes through it, so it
                            // must not run before the stream exists.
                            _writethread = writethread = new WorkQueueThread<Func<XmlWriter, bool>>();
                            // Runs on the write thread for each queued request. seq here is this
                            // connection's generation, so a request that reaches a replaced or
                            // dropped connection is not sent and its callback never runs.
                            _writethread.ProcessRequest += ac =>
                            {
                                try
                                {
                                    lock (_lock)
                                    {
                                        if (_seq != seq)
                                            return;
                                    }

                                    // The null request writes Stop and then PlaylistClear as two
                                    // separate documents. It registers no pending reply, so both
                                    // replies reach HandleResult unmatched and are ignored, and
                                    // the handler does not wait for them.
                                    if (ac == null)
                                    {
                                        var ms = new MemoryStream();
                                        var xw = new XmlTextWriter(ms, Encoding.UTF8);
                                        xw.WriteStartDocument();
                                        xw.WriteStartElement("Stop");
                                        xw.WriteEndElement();
                                        xw.WriteEndDocument();
                                        xw.Flush();
                                        // The trailing byte 10 is the line feed that ends each
                                        // document; ReadXmlDoc splits incoming replies on the same
                                        // byte.
                                        ms.WriteByte(10);
                                        var bytes = ms.ToArray();
                                        ns.Write(bytes, 0, bytes.Length);
                                        WriteDebug("SENT RAW {0}", Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                                        WriteTrace("SENT {0}", Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                                        ns.Flush();

                                        ms = new MemoryStream();
                                        xw = new XmlTextWriter(ms, Encoding.UTF8);
                                        xw.WriteStartDocument();
                                        xw.WriteStartElement("PlaylistClear");
                                        xw.WriteEndElement();
                                        xw.WriteEndDocument();
                                        xw.Flush();
                                        ms.WriteByte(10);
                                        bytes = ms.ToArray();
                                        ns.Write(bytes, 0, bytes.Length);
                                        WriteDebug("SENT RAW {0}", Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                                        WriteTrace("SENT {0}", Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                                        ns.Flush();

                                    }
                                    else
                                    {
                                        // Normal request: the queued function sets the pending
                                        // reply name and callback, writes its document into xw and
                                        // returns its quiet flag.
                                        var ms = new MemoryStream();
                                        var xw = new XmlTextWriter(ms, Encoding.UTF8);
                                        var quiet = ac(xw);
                                        xw.Flush();
                                        ms.WriteByte(10);
                                        var bytes = ms.ToArray();
                                        ns.Write(bytes, 0, bytes.Length);
                                        WriteDebug("SENT RAW {0}", Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                                        // Raw bytes always go to the debug log. Quiet requests,
                                        // such as the periodic refresh, are kept out of the trace
                                        // log.
                                        if (!quiet)
                                            WriteTrace("SENT {0}", Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                                        ns.Flush();
                                        // Waits until HandleResult clears the pending name, or
                                        // until a failure state change clears it. The 500 ms
                                        // timeout re-checks the condition, which is how a clear in
                                        // _Locked_ChangeState, done without a pulse, is noticed.
                                        // The next queued function throws if a name is still
                                        // pending, so this wait keeps requests from overlapping.
                                        lock (_monitor)
                                            while (_pending_response_name != null)
                                                Monitor.Wait(_monitor, 500);
                                    }


                                }
                                catch (Exception ex)
                                {
                                    // Errors from a connection that is no longer current are
                                    // dropped. Otherwise any write failure, including the throw
                                    // for a name still pending, is logged and ends the connection
                                    // through Disconnect.
                                    lock (_lock)
                                    {
                                        if (_seq != seq)
                                            return;
                                    }
                                    Base.Log.WriteException("in HQPlayerStatus::WriteThread", ex);
                                    Disconnect();
                                }
                            };
                        }

                        using (ns = tcpclient.GetStream())   // need to save this to use in write thread
                        {
                            // Started only now that ns is set; from here on the write thread can
                            // send queued requests.
                            writethread.Start();

                            // initial seed requests

                            GetStatus(null, false, true);
                            // The GetStatus call above sends subscribe="1" with no callback; later
                            // Status documents that arrive with no Status request pending are
                            // raised as Status events. Refresh() with quiet false then fetches all
                            // six parts of the full state once.
                            Refresh();

                            // Every 2000 ms a quiet, abbreviated refresh fetches only the volume
                            // range and state. The callback returns true once this connection is
                            // no longer current and false after queuing a refresh;
                            // AddPeriodicTimer interprets that return value.
                            _refreshTimer.TrySetTimer(() => CallingThread.Current.AddPeriodicTimer(2000,()=>
                            {
                                if (_seq != seq)
                                    return true;
                                Refresh(true);
                                return false;
                            }));

                            // main read loop

                            _readoff = _readcount = 0;
                            // Reading starts from an empty buffer because the read position was
                            // reset just above, after the version check.
                            string doc;
                            // Each iteration handles one line-delimited document. The loop ends
                            // when ReadXmlDoc sees the peer close, and finally then moves
                            // Connected to Disconnected.
                            while ((doc = ReadXmlDoc(tcpclient.Client)) != null)
                            {
                                // Every received document goes to the debug log. The trace log
                                // gets only matched replies to requests that were not quiet, and
                                // unsolicited Status documents.
                                WriteDebug("GOT RAW {0}", doc);

                                // The document is read node by node. Elements with a result
                                // attribute complete a pending request through HandleResult, and
                                // list replies collect their items across several nodes before
                                // dispatch.
                                var reader = XmlReader.Create(new StringReader(doc));
                                // Accumulators for list replies, fresh for each document. The
                                // opening element creates the list, item elements append to it,
                                // and the end element dispatches it and resets it to null.
                                List<HQPlayerPlaylistItem> items = null;
                                List<HQPlayerOptionsItem> opts = null;
                                List<HQPlayerRatesItem> rates = null;

                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.Name)
                                        {
                                            case "VolumeRange":
                                                {
                                                    // enabled counts as true only when the attribute is
                                                    // exactly "1".
                                                    var x = new HQPlayerVolumeRange
                                                    {
                                                        Min = Utils.ParseDouble(reader.GetAttribute("min")),
                                                        Max = Utils.ParseDouble(reader.GetAttribute("max")),
                                                        IsEnabled = reader.GetAttribute("enabled") == "1",
                                                    };
                                                    // Dispatched at the element itself, because
                                                    // VolumeRange and State carry all their data in
                                                    // attributes.
                                                    HandleResult("VolumeRange", doc, reader.GetAttribute("result"), x);
                                                    break;
                                                }

                                            case "State":
                                                {
                                                    var x = new HQPlayerState
                                                    {
                                                        State = Utils.ParseInt(reader.GetAttribute("state")),
                                                        Mode = Utils.ParseInt(reader.GetAttribute("mode")),
                                                        Filter = Utils.ParseInt(reader.GetAttribute("filter")),
                                                        Shaper = Utils.ParseInt(reader.GetAttribute("shaper")),
                                                        Rate = Utils.ParseInt(reader.GetAttribute("rate")),
                                                        Volume = Utils.ParseDouble(reader.GetAttribute("volume")),
                                                    };
                                                    // active_rate and active_mode are optional.
                                                    // ActiveRate is set only when the attribute is
                                                    // present, and ActiveMode only for "0" (PCM) or "1"
                                                    // (SDM); any other value leaves it unset.
                                                    var ar = reader.GetAttribute("active_rate");
                                                    var am = reader.GetAttribute("active_mode");
                                                    if (ar != null)
                                                        x.ActiveRate = Utils.ParseInt(ar); ;
                                                    if (am == "0")
                                                        x.ActiveMode = "PCM";
                                                    if (am == "1")
                                                        x.ActiveMode = "SDM";
                                                    HandleResult("State", doc, reader.GetAttribute("result"), x);
                                                    break;
                                                }

                                            case "Status":
                                                {
                                                    var x = new HQPlayerStatus
                                                    {
                                                        State = (HQPlayerTransportState) Utils.ParseInt(reader.GetAttribute("state")),
                                                        Track = Utils.ParseInt(reader.GetAttribute("track")),
                                                        Min = Utils.ParseInt(reader.GetAttribute("min")),
                                                        Sec = Utils.ParseInt(reader.GetAttribute("sec")),
                                                        Clips = Utils.ParseInt(reader.GetAttribute("clips")),
                                                        BeginMin = Utils.ParseInt(reader.GetAttribute("begin_min")),
                                                        BeginSec = Utils.ParseInt(reader.GetAttribute("begin_sec")),
                                                        OutputDelay = Utils.ParseInt(reader.GetAttribute("output_delay")),
                                                        Position = Utils.ParseDouble(reader.GetAttribute("position")),
                                                    };

                                                    // A Status reply that matches a pending GetStatus
                                                    // completes that request. Otherwise it is a
                                                    // subscription push and is raised as a Status event
                                                    // on _cx, provided this connection is still current
                                                    // when the post runs.
                                                    if (!HandleResult("Status", doc, reader.GetAttribute("result"), x))
                                                    {
                                                        WriteTrace("GOT UNSOLICITED {0}", doc);
                                                        EmitHelper(seq, () =>
                                                        {
                                                            OnStatus(x);
                                                        });
                                                    }
                                                    break;
                                                }

                                            case "PlaylistGet":
                                                {
                                                    // The list is created on the opening element.
                                                    // XmlReader reports no EndElement for a self-closing
                                                    // <PlaylistGet/>, so the empty list is dispatched
                                                    // right away; otherwise dispatch waits for the end
                                                    // element handled below.
                                                    items = new List<HQPlayerPlaylistItem>();
                                                    if (reader.IsEmptyElement)
                                                    {
                                                        HandleResult("PlaylistGet", doc, reader.GetAttribute("result"), new HQPlayerPlaylist { Items = items });
                                                        items = null;
                                                    }
                                                    break;
                                                }

                                            case "GetModes":
                                                {
                                                    // GetModes, GetFilters and GetShapers all fill the
                                                    // same opts list. This works because each reply is
                                                    // its own document and opts starts as null for every
                                                    // document.
                                                    opts = new List<HQPlayerOptionsItem>();
                                                    if (reader.IsEmptyElement)
                                                    {
                                                        HandleResult("GetModes", doc, reader.GetAttribute("result"), new HQPlayerOptions { Items = opts });
                                                        opts = null;
                                                    }
                                                    break;
                                                }

                                            case "GetFilters":
                                                {
                                                    opts = new List<HQPlayerOptionsItem>();
                                                    if (reader.IsEmptyElement)
                                                    {
                                                        HandleResult("GetFilters", doc, reader.GetAttribute("result"), new HQPlayerOptions { Items = opts });
                                                        opts = null;
                                                    }
                                                    break;
                                                }

                                            case "GetShapers":
                                                {
                                                    opts = new List<HQPlayerOptionsItem>();
                                                    if (reader.IsEmptyElement)
                                                    {
                                                        HandleResult("GetShapers", doc, reader.GetAttribute("result"), new HQPlayerOptions { Items = opts });
                                                        opts = null;
                                                    }
                                                    break;
                                                }

                                            case "GetRates":
                                                {
                                                    rates = new List<HQPlayerRatesItem>();
                                                    if (reader.IsEmptyElement)
                                                    {
                                                        HandleResult("GetRates", doc, reader.GetAttribute("result"), new HQPlayerRates { Items = rates });
                                                        rates = null;
                                                    }
                                                    break;
                                                }

                                            // Item elements append to the list opened by their
                                            // parent, so each one needs that parent to have come
                                            // first in the same document.
                                            case "FiltersItem":
                                                {
                                                    opts.Add(new HQPlayerOptionsItem
                                                    {
                                                        Index = Utils.ParseInt(reader.GetAttribute("index")),
                                                        Value = Utils.ParseInt(reader.GetAttribute("value")),
                                                        Name = reader.GetAttribute("name"),
                                                    });
                                                    break;
                                                }

                                            case "ModesItem":
                                                {
                                                    opts.Add(new HQPlayerOptionsItem
                                                    {
                                                        Index = Utils.ParseInt(reader.GetAttribute("index")),
                                                        Value = Utils.ParseInt(reader.GetAttribute("value")),
                                                        Name = reader.GetAttribute("name"),
                                                    });
                                                    break;
                                                }

                                            case "ShapersItem":
                                                {
                                                    opts.Add(new HQPlayerOptionsItem
                                                    {
                                                        Index = Utils.ParseInt(reader.GetAttribute("index")),
                                                        Value = Utils.ParseInt(reader.GetAttribute("value")),
                                                        Name = reader.GetAttribute("name"),
                                                    });
                                                    break;
                                                }

                                            case "RatesItem":
                                                {
                                                    // Rate items carry an index and a rate value but no
                                                    // name, unlike the option items above.
                                                    rates.Add(new HQPlayerRatesItem
                                                    {
                                                        Index = Utils.ParseInt(reader.GetAttribute("index")),
                                                        Rate = Utils.ParseInt(reader.GetAttribute("rate")),
                                                    });
                                                    break;
                                                }

                                            case "PlaylistItem":
                                                {
                                                    // Text fields are kept as raw attribute strings,
                                                    // null when absent; only index and length are
                                                    // parsed.
                                                    items.Add(new HQPlayerPlaylistItem
                                                    {
                                                        Index = Utils.ParseInt(reader.GetAttribute("index")),
                                                        Uri = reader.GetAttribute("uri"),
                                                        Artist = reader.GetAttribute("artist"),
                                                        Performer = reader.GetAttribute("performer"),
                                                        Album = reader.GetAttribute("album"),
                                                        Song = reader.GetAttribute("song"),
                                                        Length = Utils.ParseDouble(reader.GetAttribute("length")),
                                                    });
                                                    break;
                                                }

                                            // These replies carry only a result attribute.
                                            // HandleResult gets a null value, and the non-generic
                                            // callback counts the reply as success only when
                                            // result reads "ok" in any letter case.
                                            case "PlaylistAdd":
                                                HandleResult("PlaylistAdd", doc, reader.GetAttribute("result"));
                                                break;

                                            case "PlaylistRemove":
                                                HandleResult("PlaylistRemove", doc, reader.GetAttribute("result"));
                                                break;

                                            case "PlaylistMoveUp":
                                                HandleResult("PlaylistMoveUp", doc, reader.GetAttribute("result"));
                                                break;

                                            case "PlaylistMoveDown":
                                                HandleResult("PlaylistMoveDown", doc, reader.GetAttribute("result"));
                                                break;

                                            case "PlaylistClear":
                                                HandleResult("PlaylistClear", doc, reader.GetAttribute("result"));
                                                break;

                                            case "SelectTrack":
                                                HandleResult("SelectTrack", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Play":
                                                HandleResult("Play", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Pause":
                                                HandleResult("Pause", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Stop":
                                                HandleResult("Stop", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Previous":
                                                HandleResult("Previous", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Next":
                                                HandleResult("Next", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Backward":
                                                HandleResult("Backward", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Forward":
                                                HandleResult("Forward", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Seek":
                                                HandleResult("Seek", doc, reader.GetAttribute("result"));
                                                break;

                                            case "VolumeDown":
                                                HandleResult("VolumeDown", doc, reader.GetAttribute("result"));
                                                break;

                                            case "VolumeUp":
                                                HandleResult("VolumeUp", doc, reader.GetAttribute("result"));
                                                break;

                                            case "VolumeMute":
                                                HandleResult("VolumeMute", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Volume":
                                                HandleResult("Volume", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Mode":
                                                HandleResult("Mode", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Filter":
                                                HandleResult("Filter", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Shaper":
                                                HandleResult("Shaper", doc, reader.GetAttribute("result"));
                                                break;

                                            case "Rate":
                                                HandleResult("Rate", doc, reader.GetAttribute("result"));
                                                break;
                                        }
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        // An end element has no attributes, so GetAttribute
                                        // returns null and these dispatches pass a null result,
                                        // which the generic callback in SendRequest<T> counts as
                                        // success.
                                        switch (reader.Name)
                                        {
                                            case "PlaylistGet":
                                                HandleResult("PlaylistGet", doc, reader.GetAttribute("result"), new HQPlayerPlaylist { Items = items });
                                                items = null;
                                                break;

                                            case "GetModes":
                                                HandleResult("GetModes", doc, reader.GetAttribute("result"), new HQPlayerOptions { Items = opts });
                                                opts = null;
                                                break;

                                            case "GetShapers":
                                                HandleResult("GetShapers", doc, reader.GetAttribute("result"), new HQPlayerOptions { Items = opts });
                                                opts = null;
                                                break;

                                            case "GetFilters":
                                                HandleResult("GetFilters", doc, reader.GetAttribute("result"), new HQPlayerOptions { Items = opts });
                                                opts = null;
                                                break;

                                            case "GetRates":
                                                HandleResult("GetRates", doc, reader.GetAttribute("result"), new HQPlayerRates { Items = rates });
                                                rates = null;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (AuthenticationError ex)
                    {
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;
                            if (_clientstate == ClientState.Connecting)
                            {
                                WriteWarning("Authentication Error Occured");
                                WriteTrace("Authentication Error Details:\n"+"{0}", ex);
                                _Locked_ChangeState(ClientState.ConnectionFailedAuthError);
                            }
                            else if (_clientstate == ClientState.Connected)
                            {
                                WriteWarning("Authentication Error Occured After Connecting, This Should Never Occur, Details:\n"+"{0}", ex);
                                _Locked_ChangeState(ClientState.Disconnected);
                            }
                            else
                            {
                                Base.Log.WriteException("in Client::ConnectThread", ex);
                                return;
                            }
                        }
                    }
                    catch (SignatureError ex)
                    {
                        // Same mapping as the authentication case, with ConnectionFailedSigError
                        // while connecting.
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;
                            if (_clientstate == ClientState.Connecting)
                            {
                                WriteWarning("Signature Error Occured: Please Update Either Zalsabex or HQPlayer");
                                WriteTrace("SignatureError Error Details:\n"+"{0}", ex);
                                _Locked_ChangeState(ClientState.ConnectionFailedSigError);
                            }
                            else if (_clientstate == ClientState.Connected)
                            {
                                WriteWarning("Signature Error Occured After Connecting, This Should Never Occur, Details:\n"+"{0}", ex);
                                _Locked_ChangeState(ClientState.Disconnected);
                            }
                            else
                            {
                                Base.Log.WriteException("in Client::ConnectThread", ex);
                                return;
                            }
                        }
                    }
                    catch (HQPlayerVersionError ex)
                    {
                        // EnsureCorrectHQPlayerVersion runs only during the handshake, so the
                        // Connecting branch is the one normally taken and sets
                        // ConnectionFailedVersionError.
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;
                            if (_clientstate == ClientState.Connecting)
                            {
                                WriteWarning("Version Error Occured: Please Update HQPlayer to Version >= 4.16.2 or HQPlayer Embedded to Version >= 4.29.3 (min Engine Version 4.50.8)");
                                WriteTrace("Version Error Details:\n"+"{0}", ex);
                                _Locked_ChangeState(ClientState.ConnectionFailedVersionError);
                            }
                            else if (_clientstate == ClientState.Connected)
                            {
                                WriteWarning("Version Error Occured After Connecting, This Should Never Occur, Details:\n"+"{0}", ex);
                                _Locked_ChangeState(ClientState.Disconnected);
                            }
                            else
                            {
                                Base.Log.WriteException("in Client::ConnectThread", ex);
                                return;
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        lock (_lock)
                        {
                            if (seq != _seq)
                                return;

                            if (_clientstate == ClientState.Connecting)
                            {
                                _Locked_ChangeState(ClientState.ConnectionFailed);
                            }
                            else if (_clientstate == ClientState.Connected)
                            {
                                WriteTrace("Disconnected: " + ex.Message);
                                _Locked_ChangeState(ClientState.Disconnected);
                            }
                            else
                            {
                                Base.Log.WriteException("in Client::ConnectThread", ex);
                                return;
                            }
                        }

                    }
                    finally
                    {
                        lock (_lock)
                        {
                            if (seq == _seq)
                            {
                                if (_clientstate == ClientState.Connecting)
                                {
                                    _Locked_ChangeState(ClientState.ConnectionFailed);
                                }
                                else if (_clientstate == ClientState.Connected)
                                {
                                    _Locked_ChangeState(ClientState.Disconnected);
                                }
                            }
                            // Compared by reference, so an older attempt never clears the client
                            // or write thread of a newer connection.
                            if (tcpclient == _client)
                                _client = null;
                            if (writethread == _writethread)
                                _writethread = null;
                        }
                        // Close and Stop are wrapped separately, so an error while closing the
                        // socket still lets the write thread be stopped.
                        try { if (tcpclient != null) tcpclient.Close(); }
                        catch { }
                        try { if (writethread != null) writethread.Stop(); }
                        catch { }
                    }
                }

                bool CheckMinVersion(string v, string minV)
                {
                    String[] _v = v.Split('.');
                    String[] _minV = minV.Split('.');
                    for (var i = 0; i < _v.Length || i < _minV.Length; i++)
                    {
                        var vNum = i < _v.Length ? Utils.ParseInt(_v[i]) : 0;
                        var minVNum = i < _minV.Length ? Utils.ParseInt(_minV[i]) : 0;
                        if (vNum > minVNum)
                        {
                            return true;
                        }
                        else if (vNum < minVNum)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                /// <summary>
                /// Sends GetInfo on the raw stream and reads documents until the first element
                /// arrives, so it has to run on the connect thread before the read loop. It returns
                /// only when the engine attribute meets the minimum. An unknown-command reply, a
                /// missing engine attribute or a lower version throws HQPlayerVersionError; any
                /// other first element throws a plain Exception.
                /// </summary>
                public void EnsureCorrectHQPlayerVersion(TcpClient client)
                {
                    //will need to update this number when minimum version of HQPlayer required changes
                    string minVersion = "4.50.8";
                    
                    // The stream is not disposed here; the read loop later gets and disposes the
                    // same client's stream.
                    var ns = client.GetStream();
                    var ms = new MemoryStream();
                    var xw = new XmlTextWriter(ms, Encoding.UTF8);
                    xw.WriteStartDocument();
                    xw.WriteStartElement("GetInfo");
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                    xw.Flush();
                    ms.WriteByte(10);
                    var bytes = ms.ToArray();
                    ns.Write(bytes, 0, bytes.Length);
                    Log.WriteTrace("SENT " + Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                    ns.Flush();

                    // Starts from an empty receive buffer, so no earlier bytes are read as part of
                    // the reply.
                    _readoff = _readcount = 0;
                    string doc;
                    while ((doc = ReadXmlDoc(client.Client)) != null)
                    {
                        Log.WriteTrace("GOT " + doc);

                        var reader = XmlReader.Create(new StringReader(doc));

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {   
                                if (reader.Name == "GetInfo")
                                {
                                    // engine is read before ReadInnerXml, because ReadInnerXml
                                    // moves the reader past the element.
                                    var version = reader.GetAttribute("engine");
                                    // A peer without GetInfo support answers with this error text
                                    // as the element content.
                                    if (reader.ReadInnerXml()=="Unknown command GetInfo")
                                    {
                                        //Pre v.4.16.2 HQPlayer Version
                                        throw new HQPlayerVersionError("Unable to Get HQPlayer Version: HQPlayer Does Not Recognize Get Info Command");
                                    }
                                    else if (version==null)
                                    {
                                        //Should Never Occur Unless Updates in Future to HQPlayer
                                        throw new HQPlayerVersionError("Unable to Get HQPlayer Version: HQPlayer GetInfo Missing 'engine' Attribute");
                                    }
                                    else if (!CheckMinVersion(version,minVersion))
                                    {
                                        throw new HQPlayerVersionError(string.Format("HQPlayer 'engine' Attribute is: {0}", version));
                                    }
                                    else
                                    {
                                        return; 
                                    }
                                }
                                else
                                {
                                    // Any first element other than GetInfo counts as a protocol
                                    // failure instead of being skipped.
                                    throw new Exception("Unable to Get HQPlayer's Version: Incorrect Packet Recieved");
                                }
                            }
                        }
                    }
                    // Reached when ReadXmlDoc returns null before any element has arrived.
                    throw new Exception("Unable to Check HQPlayer's Version");
                }

                /// <summary>
                /// Passes quiet as both abbreviate and quiet. The initial call fetches all six
                /// parts with tracing, and the periodic call fetches only the volume range and
                /// state without it. Failures are ignored; only a complete HQPlayerStateFull raises
                /// the State event.
                /// </summary>
                void Refresh(bool quiet = false)
                {
                    GetStateFull(result =>
                    {
                        if (result.IsSuccess)
                            OnStateFull(result.Value);
                    }, quiet, quiet);
                }


                /// <summary>
                /// Returns the next document without its line feed, receiving more bytes only when
                /// the buffer is used up. Example: one receive of "&lt;a/&gt;\n&lt;b/&gt;\n"
                /// returns "&lt;a/&gt;" and leaves five bytes, so the next call returns
                /// "&lt;b/&gt;" without receiving. After the peer closes, this call and every later
                /// one return null, and any partial line is dropped.
                /// </summary>
                string ReadXmlDoc(Socket s)
                {
                    if (_readcount == -1)
                        return null;

                    var ms = new MemoryStream();
                    for (; ; )
                    {
                        // Receive blocks until data arrives. A return of zero means the peer
                        // closed the connection, and _readcount stays at -1 from then on.
                        if (_readcount == 0)
                        {
                            _readcount = s.Receive(_readbuf, 0, _readbuf.Length, SocketFlags.None);
                            if (_readcount == 0)
                            {
                                _readcount = -1;
                                break;
                            }
                            _readoff = 0;
                        }
                        while (_readcount > 0)
                        {
                            byte c = _readbuf[_readoff];
                            ++_readoff;
                            --_readcount;
                            if (c == 10)
                                return Encoding.UTF8.GetString(ms.ToArray());
                            ms.WriteByte(c);
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Called by the read loop for every reply element. When request_name equals the
                /// pending name, it clears the slot, wakes the write thread, runs the callback
                /// outside _monitor and returns true. A different name is logged and the slot stays
                /// pending; that case and the case with nothing pending both return false, which is
                /// how the Status case detects pushes.
                /// </summary>
                bool HandleResult(string request_name, string doc, string result, object val = null)
                {
                    WriteDebug("HandleResult {0}", request_name);
                    Action<string, object> ac = null;
                    lock (_monitor)
                    {
                        if (_pending_response_name != null)
                        {
                            if (request_name == _pending_response_name)
                            {
                                if (!_pending_request_quiet)
                                    WriteTrace("GOT {0}", doc);
                                ac = _response_cb;
                                _pending_response_name = null;
                                _response_cb = null;
                                // Pulse wakes the write thread waiting in its handler, so the next
                                // queued request can go out.
                                Monitor.Pulse(_monitor);
                            }
                            else if (_pending_response_name != null)
                            {
                                WriteDebug("waiting for {0} but got {1}", _pending_response_name, request_name);
                            }
                        }
                    }
                    if (ac != null)
                    {
                        // Runs on the read thread, outside _monitor. The callbacks built by
                        // SendRequest only post to the requester's thread, so the read loop is not
                        // held up.
                        ac(result, val);
                        WriteDebug("dispatched {0}", request_name);
                        return true;
                    }

                    return false;
                }

                /// <summary>
                /// Queues the null request that stops playback and clears the playlist, then sleeps
                /// 300 ms so it has a chance to be written. The sleep happens after _lock is
                /// released, so the write thread can send meanwhile.
                /// </summary>
                public void CleanUp()
                {
                    bool queued = false;
                    lock (_lock)
                    {
                        // Checked under _lock because _writethread is set only while connected and
                        // is cleared in the connect thread's finally block.
                        if (_clientstate == ClientState.Connected)
                        {
                            this._writethread.QueueRequest(null);
                            queued = true;
                        }
                    }
                    if (queued)
                        System.Threading.Thread.Sleep(300);
                }

                /// <summary>
                /// Queues a request and returns without waiting. The outcome reaches cb_result
                /// later, posted to the CallingThread that made this call. When not connected, the
                /// callback gets UnexpectedError through a post instead of a queued write.
                /// </summary>
                void SendRequest(string response_name, ResultCallback cb_result, Action<XmlWriter> ac, bool quiet = false)
                {
                    WriteDebug("Send Request {0}", response_name);
                    // A null callback becomes a no-op, so the completion code below can call it
                    // unconditionally.
                    if (cb_result == null)
                        cb_result = _ => { };
                    var cx = CallingThread.Current;
                    lock (_lock)
                    {
                        if (_clientstate == ClientState.Connected)
                        {
                            _writethread.QueueRequest(xw =>
                            {
                                // The pending name is set before ac writes the request, so a reply
                                // that arrives at once already finds it. A name still set here
                                // means an earlier reply never cleared it; the throw is caught by
                                // the write handler, which then disconnects.
                                lock (_monitor)
                                {
                                    if (_pending_response_name != null)
                                        throw new InvalidOperationException("_pending_response_name should be null here");
                                    WriteDebug("Set _pending_response_name to {0}", response_name);
                                    _pending_request_quiet = quiet;
                                    _pending_response_name = response_name;
                                }
                                _response_cb = (status, val) =>
                                {
                                    // result is compared to "ok" without regard to case. Anything
                                    // else becomes UnexpectedError carrying the reply's result
                                    // text.
                                    if (status.ToLowerInvariant() == "ok")
                                    {
                                        cx.Post(() =>
                                        {
                                            cb_result(Base.Status.Success);
                                        });
                                    }
                                    else
                                    {
                                        cx.Post(() =>
                                        {
                                            cb_result(new Result(Base.Status.UnexpectedError, status));
                                        });
                                    }
                                };
                                ac(xw);
                                return quiet;
                            });
                        }
                        else
                        {
                            // Posted rather than called directly, so the failure goes through the
                            // same CallingThread as a normal completion.
                            cx.Post(() =>
                            {
                                cb_result(Base.Status.UnexpectedError);
                            });
                        }
                    }
                }

                /// <summary>
                /// Same flow as the non-generic overload, but a successful completion casts the
                /// parsed value to T. The response name must therefore be one whose parser case
                /// passes a T, for example "PlaylistGet" with HQPlayerPlaylist.
                /// </summary>
                void SendRequest<T>(string response_name, ResultCallback<T> cb_result, Action<XmlWriter> ac, bool quiet = false)
                {
                    WriteDebug("Send Request {0}", response_name);
                    if (cb_result == null)
                        cb_result = _ => { };
                    var cx = CallingThread.Current;
                    lock (_lock)
                    {
                        if (_clientstate == ClientState.Connected)
                        {
                            _writethread.QueueRequest(xw =>
                            {
                                lock (_monitor)
                                {
                                    if (_pending_response_name != null)
                                        throw new InvalidOperationException("_pending_response_name should be null here");
                                    WriteDebug("Set _pending_response_name to {0}", response_name);
                                    _pending_request_quiet = quiet;
                                    _pending_response_name = response_name;
                                }
                                _response_cb = (status, val) =>
                                {
                                    // A null result counts as success because list replies are
                                    // dispatched from end elements, which have no result
                                    // attribute. Example: <GetRates result="OK">...</GetRates> is
                                    // dispatched at </GetRates> with null and succeeds with the
                                    // collected rates.
                                    if (status == null||status.ToLowerInvariant() == "ok")
                                    {
                                        cx.Post(() =>
                                        {
                                            cb_result((T) val);
                                        });
                                    }
                                    else
                                    {
                                        cx.Post(() =>
                                        {
                                            cb_result(new Result<T>(Base.Status.UnexpectedError, status));
                                        });
                                    }
                                };
                                ac(xw);
                                return quiet;
                            });
                        }
                        else
                        {
                            cx.Post(() =>
                            {
                                cb_result(Base.Status.UnexpectedError);
                            });
                        }
                    }
                }

                public void PlaylistAdd(string uri, bool queued, ResultCallback cb_result = null, bool quiet = false)
                {
                    // Once authenticated, the uri is sent encrypted as secure_uri with a fresh
                    // nonce, and plain uri is used only otherwise. Without an authenticator the
                    // plain form is queued, which fails the callback when not connected.
                    if (_authenticator != null && _authenticator.Authenticated())
                    {
                        // A new nonce is taken for each call and sent with the ciphertext, both
                        // Base64-encoded. This form is written without an XML declaration and
                        // always sends clear="0".
                        byte[] nonce = _authenticator.GetNonce();
                        SendRequest("PlaylistAdd", cb_result, xw =>
                        {
                            xw.WriteStartElement("PlaylistAdd");
                            xw.WriteAttributeString("secure_uri",  Authenticator.Base64Encode(_authenticator.Encrypt(Encoding.UTF8.GetBytes(uri),nonce)));
                            xw.WriteAttributeString("nonce", Authenticator.Base64Encode(nonce));
                            xw.WriteAttributeString("queued", queued ? "1" : "0");
                            xw.WriteAttributeString("clear", "0");
                            xw.WriteEndElement();

                        }, quiet);
                    }
                    else
                    {
                        SendRequest("PlaylistAdd", cb_result, xw =>
                        {
                            xw.WriteStartDocument();
                            xw.WriteStartElement("PlaylistAdd");
                            xw.WriteAttributeString("uri", uri);
                            xw.WriteAttributeString("queued", queued ? "1" : "0");
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                        }, quiet);
                    }
                }

                /// <summary>
                /// Sends index without checking it; success depends only on the reply's result
                /// attribute.
                /// </summary>
                public void PlaylistRemove(int index, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("PlaylistRemove", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("PlaylistRemove");
                        xw.WriteAttributeString("index", index.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Completes when a PlaylistMoveUp reply arrives; its result attribute decides
                /// success.
                /// </summary>
                public void PlaylistMoveUp(int index, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("PlaylistMoveUp", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("PlaylistMoveUp");
                        xw.WriteAttributeString("index", index.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void PlaylistMoveDown(int index, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("PlaylistMoveDown", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("PlaylistMoveDown");
                        xw.WriteAttributeString("index", index.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Completes with an HQPlayerPlaylist built from the PlaylistItem children,
                /// dispatched at the reply's end element or at once for an empty reply.
                /// </summary>
                public void PlaylistGet(ResultCallback<HQPlayerPlaylist> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("PlaylistGet", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("PlaylistGet");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// The null request queued by CleanUp writes the same element directly, without a
                /// callback and without going through this method.
                /// </summary>
                public void PlaylistClear(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("PlaylistClear", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("PlaylistClear");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Completes on the SelectTrack reply; the index is sent as given.
                /// </summary>
                public void SelectTrack(int index, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("SelectTrack", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("SelectTrack");
                        xw.WriteAttributeString("index", index.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Like the transport commands below it, this sends an empty element and completes
                /// when the reply with the same name arrives.
                /// </summary>
                public void Play(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Play", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Play");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void Pause(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Pause", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Pause");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// CleanUp's null request also writes a Stop element, without waiting for its
                /// reply.
                /// </summary>
                public void Stop(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Stop", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Stop");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void Previous(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Previous", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Previous");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void Next(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Next", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Next");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void Backward(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Backward", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Backward");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void Forward(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Forward", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Forward");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// The position is written as a whole number through int.ToString.
                /// </summary>
                public void Seek(int position, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Seek", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Seek");
                        xw.WriteAttributeString("position", position.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void VolumeDown(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("VolumeDown", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("VolumeDown");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void VolumeUp(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("VolumeUp", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("VolumeUp");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void VolumeMute(ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("VolumeMute", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("VolumeMute");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// value.ToString() follows the current culture, so the decimal separator written
                /// depends on the process culture.
                /// </summary>
                public void SetVolume(double value, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Volume", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Volume");
                        xw.WriteAttributeString("value", value.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void SetMode(double value, ResultCallback cb_result = null, bool quiet = false)
                {
                    // The reply is awaited under the name "Mode". The parser matches Mode,
                    // Filter, Shaper and Rate replies by their element names.
                    SendRequest("Mode", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Mode");
                        xw.WriteAttributeString("value", value.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Waits for a Filter reply, which the parser passes on with a null value.
                /// </summary>
                public void SetFilter(double value, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Filter", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Filter");
                        xw.WriteAttributeString("value", value.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void SetShaper(double value, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Shaper", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Shaper");
                        xw.WriteAttributeString("value", value.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Takes a double like the other setters; a whole value such as 3 is written as
                /// "3".
                /// </summary>
                public void SetRate(double value, ResultCallback cb_result = null, bool quiet = false)
                {
                    SendRequest("Rate", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Rate");
                        xw.WriteAttributeString("value", value.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Completes with the options collected from ModesItem children; GetFilters and
                /// GetShapers follow the same pattern with their own item elements.
                /// </summary>
                public void GetModes(ResultCallback<HQPlayerOptions> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("GetModes", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("GetModes");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void GetFilters(ResultCallback<HQPlayerOptions> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("GetFilters", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("GetFilters");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                public void GetShapers(ResultCallback<HQPlayerOptions> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("GetShapers", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("GetShapers");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Completes with the HQPlayerRates collected from RatesItem children.
                /// </summary>
                public void GetRates(ResultCallback<HQPlayerRates> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("GetRates", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("GetRates");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// The request and reply element are both VolumeRange, so the pending name is
                /// "VolumeRange", not the method name.
                /// </summary>
                public void GetVolumeRange(ResultCallback<HQPlayerVolumeRange> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("VolumeRange", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("VolumeRange");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// The State reply is parsed into an HQPlayerState together with its optional
                /// active rate and mode.
                /// </summary>
                public void GetState(ResultCallback<HQPlayerState> cb_result = null, bool quiet = false)
                {
                    this.SendRequest("State", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("State");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// With subscribe set, the request also asks for Status pushes. The connect thread
                /// does this once per connection; later Status documents with no Status request
                /// pending are raised as events.
                /// </summary>
                public void GetStatus(ResultCallback<HQPlayerStatus> cb_result = null, bool quiet = false, bool subscribe = false)
                {
                    this.SendRequest("Status", cb_result, xw =>
                    {
                        xw.WriteStartDocument();
                        xw.WriteStartElement("Status");
                        if (subscribe)
                            xw.WriteAttributeString("subscribe", "1");
                        xw.WriteEndElement();
                        xw.WriteEndDocument();
                    }, quiet);
                }

                /// <summary>
                /// Issues up to six requests and fills one HQPlayerStateFull from their values.
                /// cb_result receives it after every request succeeds, or receives the first
                /// failure, and is never called more than once.
                /// </summary>
                public void GetStateFull(ResultCallback<HQPlayerStateFull> cb_result, bool abbreviate = false, bool quiet = false)
                {
                    // The conditional operator binds more loosely than +, so left is 2 when
                    // abbreviated (volume range and state) and 0 + 3 + 3 = 6 otherwise, matching
                    // the requests issued below.
                    int left = abbreviate ? 2 : 0 + 3 + 3;

                    var sf = new HQPlayerStateFull();
                    bool done = false;

                    // Counts successes down and delivers the filled value when the last one
                    // arrives. A failed request never calls finish, so after any failure left
                    // cannot reach zero and no success follows the reported error.
                    Action finish = () =>
                    {
                        if (--left == 0)
                            cb_result(sf);
                    };

                    // Only the full fetch requests the four option lists.
                    if (!abbreviate)
                    {
                        GetModes(modesresult =>
                        {
                            if (modesresult.IsSuccess)
                            {
                                sf.Modes = modesresult.Value;
                                finish();
                            }
                            else
                            {
                                if (!done)
                                {
                                    done = true;
                                    // The failed result is wrapped as the failure of the combined
                                    // result; done keeps any later failure from reporting again.
                                    cb_result(new Result<HQPlayerStateFull>(modesresult));
                                }
                            }
                        }, quiet);

                        GetFilters(filtersresult =>
                        {
                            if (filtersresult.IsSuccess)
                            {
                                sf.Filters = filtersresult.Value;
                                finish();
                            }
                            else
                            {
                                if (!done)
                                {
                                    done = true;
                                    cb_result(new Result<HQPlayerStateFull>(filtersresult));
                                }
                            }
                        }, quiet);

                        GetShapers(shapersresult =>
                        {
                            if (shapersresult.IsSuccess)
                            {
                                sf.Shapers = shapersresult.Value;
                                finish();
                            }
                            else
                            {
                                if (!done)
                                {
                                    done = true;
                                    cb_result(new Result<HQPlayerStateFull>(shapersresult));
                                }
                            }
                        }, quiet);

                        GetRates(ratesresult =>
                        {
                            if (ratesresult.IsSuccess)
                            {
                                sf.Rates = ratesresult.Value;
                                finish();
                            }
                            else
                            {
                                if (!done)
                                {
                                    done = true;
                                    cb_result(new Result<HQPlayerStateFull>(ratesresult));
                                }
                            }
                        }, quiet);
                    }

                    // The volume range and state are requested in both the full and the
                    // abbreviated fetch.
                    GetVolumeRange(volumerangeresult =>
                    {
                        if (volumerangeresult.IsSuccess)
                        {
                            sf.VolumeRange = volumerangeresult.Value;
                            finish();
                        }
                        else
                        {
                            if (!done)
                            {
                                done = true;
                                cb_result(new Result<HQPlayerStateFull>(volumerangeresult));
                            }
                        }
                    }, quiet);

                    GetState(stateresult =>
                    {
                        if (stateresult.IsSuccess)
                        {
                            sf.State = stateresult.Value;
                            finish();
                        }
                        else
                        {
                            if (!done)
                            {
                                done = true;
                                cb_result(new Result<HQPlayerStateFull>(stateresult));
                            }
                        }
                    }, quiet);
                }

                /// <summary>
                /// Cancels the refresh timer and closes the socket, swallowing any exception,
                /// including the one raised when no client is set. _seq is left unchanged, so the
                /// connect thread treats its failed read as the current connection and reports
                /// Disconnected.
                /// </summary>
                public void Dispose()
                {
                    _refreshTimer.DisposeAndCancel();
                    _isdisposed = true;
                    try { _client.Close(); }
                    catch { }
                }
            }
        }
    }
}
