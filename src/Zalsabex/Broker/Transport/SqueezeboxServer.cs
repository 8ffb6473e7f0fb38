/*
 * Runs a Squeezebox-compatible server. It accepts SlimProto player connections on a TCP socket and
 * serves HTTP for one-shot registered GET handlers, cover art, and a cometd-style endpoint at
 * /cometd used by controller apps. Each accepted socket becomes a SqueezeboxClient in _clients,
 * and that client's player-status events are pushed to every Comet connection subscribed to the
 * player's MAC. A CometConnection queues events until the streaming HTTP response hands it a
 * buffer, then flushes them together as one JSON array. HTTP callbacks and accepted sockets are
 * posted onto the thread captured at construction, and a five-second timer re-pushes server
 * status; Start must be called once, and Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.JSONExtensions;
using HttpStatusCode = Zalsabex.Http.HttpStatusCode;

namespace Zalsabex.Broker.Transport
{
	public class SqueezeboxServer : IDisposable
	{
		/// <summary>
		/// Used to split a Comet response channel path into its segments.
		/// </summary>
		static readonly char[] _slash_separators = new[]{'/'};

		/// <summary>
		/// Unix epoch, the base for the whole-second date_epoch value sent in "date" replies.
		/// </summary>
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Remembers the channel and id a client used in a request, so later pushes carry the same
		/// values and the client can match them to that request.
		/// </summary>
		class CometSubscription
		{
			public CometConnection Connection;
			public string ResponseChannel;
			public string ResponseId;

			public void Send(object data)
			{
				Connection.Send(new JDictionary {
					{ "channel", ResponseChannel },
					{ "id",      ResponseId },
					{ "data",    data }
				});
			}
		}

		/// <summary>
		/// Per-clientId Comet state: events gather in PendingEvents and go out only when the HTTP
		/// layer supplies a response buffer through SetBuffer.
		/// </summary>
		class CometConnection
		{
			public string ClientId;

			public readonly List<JDictionary> PendingEvents =
				new List<JDictionary>();

			public HttpBuffer PendingBuffer;
			/// <summary>
			/// Stays null until the client sends a serverstatus request; update_server_status sends
			/// nothing while it is null.
			/// </summary>
			public CometSubscription ServerStatus;

			/// <summary>
			/// Keyed by player MAC exactly as the controller sent it; ev_playerstatus compares keys
			/// case-sensitively, unlike GetClientForPlayer.
			/// </summary>
			public readonly Dictionary<string, CometSubscription> PlayerStatus =
				new Dictionary<string, CometSubscription>();

			/// <summary>
			/// Flushes only when events are pending and a buffer is held, so Send and SetBuffer may
			/// arrive in either order. For example, three queued events become one buffer holding
			/// "[{...},{...},{...}]".
			/// </summary>
			void _Step()
			{
				if (PendingEvents.Count > 0 && PendingBuffer != null)
				{
					var evs = new JList(PendingEvents);
					PendingBuffer.Buffer = Encoding.UTF8.GetBytes(JSON.JsonEncode(evs, false));

					// When this is true, the trace is skipped: that happens when the batch is a
					// single event whose channel contains "serverstatus", which keeps the periodic
					// status push out of the log.
					var should_debug = false;

					if (evs.Count == 1)
					{
						var ev0 = PendingEvents[0];

						if (ev0 != null)
						{
							var channel = ev0.GetOptString("channel");

							if (channel != null)
							{
								if (channel.Contains("serverstatus"))
								{
									should_debug = true;
								}
							}
						}
					}

					if (!should_debug)
					{
						WriteTrace("[COMET] " + JSON.JsonEncode(evs, false));
					}

					// Offset and Count must cover the whole encoded array before Complete hands
					// the buffer back to the HTTP layer.
					PendingBuffer.Offset = 0;
					PendingBuffer.Count = PendingBuffer.Buffer.Length;
					PendingBuffer.Complete();
					PendingEvents.Clear();
					// Dropping the reference means a completed buffer is never written again; the
					// next flush waits for a fresh buffer.
					PendingBuffer = null;
				}
			}

			public void SetBuffer(HttpBuffer buf)
			{
				PendingBuffer = buf;
				_Step();
			}

			public void Send(JDictionary ev)
			{
				PendingEvents.Add(ev);
				_Step();
			}
		}

		/// <summary>
		/// The thread that constructed the server. HTTP callbacks, cometd bodies and accepted
		/// sockets are posted here, so _comet, _pending_http and the Comet connections are touched
		/// from this thread.
		/// </summary>
		readonly CallingThread     _cx;
		readonly SqueezeboxDiscovery _discovery;

		readonly Socket _acceptsock;
		readonly SqueezeboxServerInfo _info;
		readonly object _lock = new object();
		bool _isstarted;
		bool _isdisposed;

		readonly List<SqueezeboxClient> _clients = new List<SqueezeboxClient>();
		/// <summary>
		/// Candidate ports, 9000 first followed by the app-specific range; the port actually bound
		/// is read back into HttpPort.
		/// </summary>
		readonly HttpServer _http = new HttpServer(0, 100, null, null, new[]{9000}.Concat(Eldelin.ZalsabexPorts.AppSpecificPortRange));
		/// <summary>
		/// One-shot GET handlers keyed by exact request path; a handler is removed after it serves
		/// its first request.
		/// </summary>
		Dictionary<string, Action<HttpTransaction> > _pending_http = new Dictionary<string, Action<HttpTransaction>>();

		/// <summary>
		/// Randomly seeded; each handshake increments it and formats it as eight hex digits. For
		/// example, 0x1A2B3C4D yields "1a2b3c4e", and a wrapped value of -1 yields "ffffffff".
		/// </summary>
		int                             _clientidgen = Eldelin.Utils.Random.Next();
		/// <summary>
		/// Filled from the handshake "ext" data and used to add a uuid to each player in
		/// serverstatus replies.
		/// </summary>
		Dictionary<string, string>      _mac_to_uuid = new Dictionary<string, string>();
		/// <summary>
		/// Live streaming Comet connections by clientId; an entry is removed when its response
		/// ends.
		/// </summary>
		Dictionary<string, CometConnection> _comet = new Dictionary<string, CometConnection>();
			
		public SqueezeboxServer(SqueezeboxServerInfo info)
		{
			_cx      = CallingThread.Current;
			_info = info;

			_acceptsock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);


			// Tries the fixed port first; if that bind throws, the OS picks a port. The port
			// actually bound is read back and advertised through discovery.
			try
			{
				_acceptsock.Bind(new LenientIPEndPoint(IPAddress.Any, 3483));
			}
			catch
			{
				_acceptsock.Bind(new LenientIPEndPoint(IPAddress.Any, 0));
			}

			_acceptsock.Listen(100);

			SlimProtoPort = ((IPEndPoint)_acceptsock.LocalEndPoint).Port;

			_http.Start();
			_http.HandleRequest += ev_http_request;
			// Debug messages from the HTTP server are discarded; only errors are logged.
			_http.DebugMessage += m => {
			};
			_http.ErrorMessage += (m,e) => {
				if(e != null)
					Log.WriteException(m, e);
				else
					Log.WriteError("[squeezebox/server] [http] "+m);
			};

			HttpPort = _http.BoundPort;
			// Discovery is created only after both ports are known, because it advertises them.
			_discovery = new SqueezeboxDiscovery(SlimProtoPort, HttpPort, info);
			
			WriteInfo("listening for slimproto clients on port {0}, http clients on port {1}", SlimProtoPort, HttpPort);

			// Every 5000 ms, ev_comet_refresh re-sends server status on each Comet connection;
			// after disposal it returns true instead of false.
			CallingThread.Current.AddPeriodicTimer(5000, ev_comet_refresh);
		}

		internal void UnregisterHttpHandler(string path)
		{
			// Removing a path that was never registered is harmless.
			_pending_http.Remove(path);
		}

		internal void RegisterHttpHandler(string path, Action<HttpTransaction> cb)
		{
			// Replaces any handler already registered for the same path.
			_pending_http[path] = cb;
		}

		/// <summary>
		/// Dispatches requests in a fixed order: a registered GET path, POST /cometd, the cover-art
		/// pattern, and otherwise a logged 404. The work is posted to _cx so shared dictionaries
		/// are touched from that thread only.
		/// </summary>
		void ev_http_request(HttpTransaction tx)
		{
			_cx.Post(() => {
				tx.Response.Headers.SetHeader("Server", "Zalsabex (" + Eldelin.Debug.Version.DisplayValue + " - " + Eldelin.Debug.Version.MachineValue + ")");

				Action<HttpTransaction> handler;
				// Only GET matches registered paths; a POST to a registered path falls through to
				// the later branches.
				if(tx.Request.Method == HttpMethod.Get && _pending_http.TryGetValue(tx.Request.Path, out handler))
				{
					handler(tx);
					// Removing the handler after one call makes each registration serve exactly
					// one request.
					_pending_http.Remove(tx.Request.Path);
				}
				else if(tx.Request.Method == HttpMethod.Post && tx.Request.Path == "/cometd")
				{
					if(tx.Request.IsStreamingRequestBody)
					{
						var ms = new MemoryStream();
						// Collects the body chunk by chunk, completing each buffer to release it.
						// After the last chunk, the UTF-8 body is handled on _cx, whichever thread
						// delivered the chunk.
						tx.Request.BeginStreamingRequestBody(buf => {
							ms.Write(buf.Buffer, buf.Offset, buf.Count);
							buf.Complete();

							if(buf.IsLastBuffer)
							{
								WriteTrace("[COMET] GOT "+(Encoding.UTF8.GetString(ms.ToArray())));
								_cx.Post(() => {
									ev_cometd_request(tx, Encoding.UTF8.GetString(ms.ToArray()));
								});
							}
						});
					}
					else
					{
						tx.Response.Respond(HttpStatusCode.BadRequest);
					}
				}
				else if(Regex.Match(tx.Request.Path, @"/music/(.+?)/cover_(\d+)x(\d+)_m") is var m && m.Success)
				{
					var image_zpic = m.Groups[1].Value;

					// This exact id string serves the bundled placeholder PNG; a missing resource
					// or a failed read gives 404.
					if(image_zpic == 999999999.ToString())
					{
						try
						{
							var path = AppEnvironment.PathForResource("squeezebox_noimage.png");

							if(path != null)
							{
								tx.Response.Respond(File.ReadAllBytes(path));
							}
							else
							{
								tx.Response.Respond(HttpStatusCode.NotFound);
							}
						}
						catch
						{
							tx.Response.Respond(HttpStatusCode.NotFound);
						}
					}
					else
					{
						var width  = m.Groups[2].Value.ParseInt();
						var height = m.Groups[3].Value.ParseInt();

						Api.Image image;
						// Ids beginning with "http" are treated as image URLs; any other id is
						// parsed as a long and looked up in the image collection.
						if(image_zpic.StartsWith("http", StringComparison.Ordinal))
						{
							image = ImageCollection.GetApiImageFromUrl(image_zpic);
						}
						else
						{
							image = _info.State.Images.GetImage(Base.Utils.ParseLong(image_zpic));
						}

						// Scales to the larger dimension, so 300x200 requests Size 300 as JPEG.
						// The response is sent later from the callback, with 404 on failure.
						_info.State.Images.GetDisplayImageBytes(image, new ImageScaleSpec{Size = Math.Max(width, height)}, Meltelio.ImageFormat.Jpeg, result =>  {
							if(result.IsSuccess) tx.Response.Respond(result.Value.ToArray());
							else                 tx.Response.Respond(HttpStatusCode.NotFound);
						});
					}
				}
				else
				{
					// Unknown requests are traced with their query data; any streamed body is read
					// to the end before the 404 is sent.
					WriteTrace("[HTTP] Unexpected {0} {1} from {2}", tx.Request.Method, tx.Request.RawPath, tx.Request.RemoteEndPoint);
					foreach(string key in tx.Request.QueryData.Keys)
					{
						WriteTrace("[HTTP]     {0} => {1}", key, tx.Request.QueryData.Get(key));
					}

					if(tx.Request.IsStreamingRequestBody)
					{
						var ms = new MemoryStream();

						tx.Request.BeginStreamingRequestBody(buf =>
						{
							ms.Write(buf.Buffer, buf.Offset, buf.Count);
							buf.Complete();

							if(buf.IsLastBuffer)
							{
								WriteTrace("[HTTP] GOT "+(Encoding.UTF8.GetString(ms.ToArray())));
								tx.Response.Respond(HttpStatusCode.NotFound);
							}
						});
					}
					else
					{
						tx.Response.Respond(HttpStatusCode.NotFound);
					}
				}
			});
		}

		/// <summary>
		/// The body is a JSON array of messages, each producing a reply in resp. Replies that go on
		/// the stream are queued before the deferred pushes, because the deferred actions run only
		/// at the end.
		/// </summary>
		void ev_cometd_request(HttpTransaction tx, string body)
		{
			var json = JSON.JsonDecode(body) as JList;

			// A body that does not decode to a JSON list gets 404.
			if(json == null)
			{
				WriteTrace("[COMET] returning NotFound because not a list");
				tx.Response.Respond(HttpStatusCode.NotFound);
				return;
			}

			CometConnection  conn = null;
			var resp          = new JList();
            string clientid = null;
            string connectiontype = null;
            bool bTerminateStream = false;
            var deferred = new List<Action>();

			foreach(var item in json)
			{
				string channel = item.GetOptString("channel");

				// A message without connectionType or clientId inherits the value from an earlier
				// message in the same batch.
				connectiontype = item.GetOptString("connectionType") ?? connectiontype;
                clientid = item.GetOptString("clientId") ?? clientid;

				if(channel == "/meta/handshake")
				{
					// A handshake always mints a new id, replacing any clientId supplied earlier;
					// later messages in the batch use the new id.
					clientid = (++_clientidgen).ToString("x8");

                    var jdext = item.GetOptObject("ext");
                    if (jdext != null)
                    {
                        string mac = jdext.GetOptString("mac");
                        string uuid = jdext.GetOptString("uuid");
                        if (mac != null && uuid != null)
                        {
                            // Both mac and uuid must be present; a later handshake for the same
                            // mac overwrites the uuid.
                            _mac_to_uuid[mac] = uuid;
                        }
                    }

					resp.Add(new JDictionary {
						{ "successful", true },
						{ "version", "1.0" },
						{ "channel", "/meta/handshake" },
						{ "advice", new JDictionary {
							{ "reconnect", "reconnect" },
							{ "timeout", 60000 },
							{ "interval", 0 }
						}},
						{ "clientId", clientid },
						{ "supportedConnectionTypes", new JList{"streaming"} }
					});
				}

				else if(channel == "/meta/subscribe")
				{
					resp.Add(new JDictionary {
						{ "successful", !bTerminateStream },
						{ "clientId", clientid },
						{ "subscription", item.GetString("subscription") },
						{ "channel", channel }
					});
				}

				else if(channel == "/slim/unsubscribe")
				{
					resp.Add(new JDictionary {
						{ "successful", true },
						{ "clientId", clientid },
						{ "channel", channel },
						{ "id", item.GetString("id") }
					});
				}

				else if(channel == "/meta/reconnect")
				{
                    // sure, fine, reconnect yourself
                    var jdresp = new JDictionary();
                    if(_comet.ContainsKey(clientid))
                    {
                    jdresp["successful"] = true;
                    }
                    else
                    {
                        // but if we don't recogonize you, end the stream.  either you terminated it, or
                        // the app had a hiccup And needs to start over.
                        bTerminateStream = true;
                        jdresp["successful"] = false;
                    }

                    jdresp["clientId"] = clientid;
                    jdresp["channel"] = channel;
                    // The "r" format gives an RFC 1123 date string in UTC.
                    jdresp["timestamp"] = DateTime.UtcNow.ToString("r");
                    jdresp["advice"] = new JDictionary {
                        {"interval",0},
                        {"reconnect", "handshake"}
                    };

					resp.Add(jdresp);
				}

				else if(channel == "/meta/connect")
				{
					// Connect always succeeds and advises a 5000 ms interval.
					resp.Add(new JDictionary {
						{ "successful", true },
						{ "clientId", clientid },
						{ "channel", channel },
						{ "timestamp", DateTime.UtcNow.ToString("r") },
                        { "advice", new JDictionary {
                            {"interval",5000}
                        }}
					});
				}

				else if(channel == "/slim/subscribe" || channel == "/slim/request")
				{
					// The response channel's first path segment becomes the clientId. For example,
					// "/abcd1234/slim/serverstatus" gives "abcd1234", overriding any clientId from
					// earlier messages.
					var jddata   = item.GetOptObject("data");
					var response = jddata.GetOptString("response");

					// <something>/<something>/<clientid>/<other stuff>
					clientid = response.Split(_slash_separators, StringSplitOptions.RemoveEmptyEntries)[0];

					var data     = new JDictionary {
						{ "successful", true },
						{ "clientId", clientid },
						{ "channel", channel }
					};

					if(item.GetOptString("id") != null)
					{
						data["id"] = item.GetString("id");
					}

					resp.Add(data);

					// The request has the shape [playerMac, [command, args...]], for example
					// ["00:04:20:aa:bb:cc", ["mixer","volume",50]]. An empty MAC gives a null
					// client, so the commands that need a player are skipped.
					var request = jddata.GetOptObject("request") as JList;
					if(request != null)
					{
                        var squeezeTarget = request[0] as string;
						var command = request[1] as JList;

                        var client = GetClientForPlayer(squeezeTarget);
						if(command != null)
						{
							var what = command[0] as string;
							var rest = command.Skip(1).ToArray();

							if(what == "serverstatus")
							{
								if(_comet.TryGetValue(clientid, out conn))
								{
									// Stores the subscription so the five-second refresh keeps
									// pushing status on the same channel and id.
									conn.ServerStatus = new CometSubscription {
										Connection      = conn,
										ResponseId      = item.GetString("id"),
										ResponseChannel = response
									};

									// Deferred so this batch's replies reach the stream before the
									// status push.
									deferred.Add(() => update_server_status(conn));
								}
							}

							else if(what == "firmwareupgrade")
							{
								if(_comet.TryGetValue(clientid, out conn))
								{
									var sendme = new JDictionary {
										{ "id", item.GetString("id") },
										{ "data", new JDictionary {
											{ "firmwareUpgrade", 0 }
										}},
										{ "channel", response }
									};

									deferred.Add(() => conn.Send(sendme));
								}
							}

							else if(what == "date")
							{
								if(_comet.TryGetValue(clientid, out conn))
								{
									var sendme = new JDictionary {
										{"id", item.GetString("id")},
										{"data",new JDictionary {
											{"date_epoch", (int)(DateTime.UtcNow - Epoch).TotalSeconds},
											{"date", "0000-00-00T00:00:00+00:00"},
										}},
										{"channel",response}
									};

									deferred.Add(() => conn.Send(sendme));
								}
							}

							else if(what == "mixer" && client != null)
							{
								if((string)rest[0] == "volume")
								{
									if(!string.IsNullOrEmpty(squeezeTarget))
									{
										// The cast requires a boxed double from the decoded JSON
										// and truncates it, so 37.9 becomes 37.
										client.OnUserVolume((int)(double)rest[1]);
									}
								}

								if((string)rest[0] == "muting" && (string)rest[1] == "toggle")
								{
									client.OnUserMuteToggle();
								}

								// A "seq_no:12" argument sets SequenceNumber to 12, which
								// serverstatus reports back for that player.
								foreach(var o in rest)
								{
									if(o is string && ((string)o).StartsWith("seq_no:", StringComparison.Ordinal))
									{
										var seq_no = ((string)o).Substring("seq_no:".Length);
										client.SequenceNumber = seq_no.ParseInt();
									}
								}
							}

							else if(what == "power" && client != null)
							{
								foreach(var o in rest)
								{
									if(o is string && ((string)o).StartsWith("seq_no:", StringComparison.Ordinal))
									{
										var seq_no = ((string)o).Substring("seq_no:".Length);
										client.SequenceNumber = seq_no.ParseInt();
									}
								}							
							}

							else if(what == "mode" && client != null)
							{
								// Unrecognised modes are ignored, but the request is still
								// acknowledged.
								switch(rest[0] as string)
								{
								case "play": client.OnControl(SqueezeboxControl.Play); break;
								case "pause": client.OnControl(SqueezeboxControl.Pause); break;
								case "stop": client.OnControl(SqueezeboxControl.Stop); break;
								}

								if(_comet.TryGetValue(clientid, out conn))
								{
									var sendme = new JDictionary {
										{"id", item.GetString("id")},
										{"channel",response}
									};

									// Sent at once rather than deferred, so on an existing stream
									// this acknowledgement comes before the batch's replies.
									conn.Send(sendme);
								}
							}

							else if(what == "pause" && client != null)
							{
								client.OnControl(SqueezeboxControl.Pause);

								if(_comet.TryGetValue(clientid, out conn))
								{
									var sendme = new JDictionary {
										{"id", item.GetString("id")},
										{"channel",response}
									};

									conn.Send(sendme);
								}
							}

							else if(what == "button" && client != null)
							{
								switch(rest[0] as string)
								{
								case "jump_fwd": client.OnControl(SqueezeboxControl.Next); break;
								case "jump_rew": client.OnControl(SqueezeboxControl.Previous); break;
								case "repeat": client.OnControl(SqueezeboxControl.Repeat); break;
								case "shuffle": client.OnControl(SqueezeboxControl.Shuffle); break;
								}

								if(_comet.TryGetValue(clientid, out conn))
								{
									var sendme = new JDictionary {
										{"id", item.GetString("id")},
										{"channel", response}
									};

									conn.Send(sendme);
								}
							}

							else if(what == "status" && client != null)
							{
								if(_comet.TryGetValue(clientid, out conn))
								{
									// A subscribe registers for pushes keyed by player MAC and
									// asks the client for fresh status, which comes back through
									// ev_playerstatus. A plain request gets a single reply with
									// the current status.
									if(channel == "/slim/subscribe")
									{
										conn.PlayerStatus[squeezeTarget] = new CometSubscription {
											Connection      = conn,
											ResponseId      = item.GetString("id"),
											ResponseChannel = response
										};

										client.NotifyPlayerStatus();
									}
									else
									{
										var sendme = new JDictionary {
											{"id", item.GetString("id")},
											{"data", client.GetPlayerStatus()},
											{"channel",response}
										};

										conn.Send(sendme);
									}
								}
							}

							else if(what == "connect" && client != null)
							{
								var payload = new byte[4];
								payload[0] = 0;
								payload[1] = 0;
								payload[2] = 0;
								payload[3] = 1;
								// Sends a four-byte payload to the player under the "serv"
								// command; nothing is written to the Comet stream.
								client.Send("serv", payload);
							}

							else if(what == "menu")
							{
								if(_comet.TryGetValue(clientid, out conn))
								{
									// Replies with an empty menu: count 0 and no items.
									var sendme = new JDictionary {
										{"id", item.GetString("id")},
										{"data", new JDictionary {
											{"count", 0},
											{"offset", 0},
											{"item_loop", new JList()}
										}},
										{"channel",response}
									};

									deferred.Add(() => conn.Send(sendme));
								}
							}
						}
					}
				}
			}

			// Streaming clients get their replies through the connection's event stream; all other
			// clients get resp as a single JSON response body.
			if(connectiontype == "streaming")
			{
				if(clientid == null)
				{
					// A streaming request with no clientId from any message in the batch gets 400.
					tx.Response.Respond(HttpStatusCode.BadRequest);
				}
				else
				{
					// conn may already be set by a command in this batch; otherwise an existing
					// connection is reused or a new one is created.
					if(conn == null && !_comet.TryGetValue(clientid, out conn))
					{
						conn = new CometConnection {
							ClientId = clientid
						};
					}

					tx.Response.Headers.ContentType = "text/json";

					foreach(JDictionary msg in resp)
						conn.Send(msg);

					// Each buffer the HTTP layer provides flushes the queued events on _cx. When
					// the response ends, the clientId is removed, so a later /meta/reconnect with
					// that id is refused.
					tx.Response.BeginResponse(HttpStatusCode.OK, buffer => {
						_cx.Post(() => {
							conn.SetBuffer(buffer);
						});
					}, () => {
						_cx.Post(() => {
							_comet.Remove(clientid);
						});
						
					});

					// Replaces any earlier connection stored under the same clientId.
					_comet[clientid] = conn;
				}
			}
			else
			{
				WriteTrace("[COMET] SENT " + JSON.JsonEncode(resp, false));
				tx.Response.Headers.ContentType = "text/json";
				tx.Response.Respond(JSON.JsonEncode(resp, false));
			}

			// Run last, after the stream or response has received this batch's replies.
			foreach(var cb in deferred)
			{
				cb();
			}
		}

		/// <summary>
		/// Compares MACs case-insensitively and skips clients that have no DeviceData yet. An empty
		/// MAC returns null without a warning; an unmatched MAC logs one.
		/// </summary>
		SqueezeboxClient GetClientForPlayer(string player_mac)
		{
            if(player_mac == "")
            {
                return null;
            }

			foreach(var c in _clients)
			{
				if(c.DeviceData != null && c.DeviceData.MacAddress.ToLower() == player_mac.ToLower())
				{
					return c;
				}
			}

			Eldelin.Debug.WriteWarning("player not found: " + player_mac);

			return null;
		}

		/// <summary>
		/// Builds and pushes the serverstatus payload. It lists only clients with DeviceData,
		/// taking each uuid from the handshake map or leaving it null, and sets "player count" to
		/// the number listed.
		/// </summary>
		void update_server_status(CometConnection conn)
		{
			if(conn.ServerStatus == null)
				return;

			var players = _clients.Where(x => x.DeviceData != null).ToArray();
				
			var output = new JDictionary {
				{ "channel", conn.ServerStatus.ResponseChannel },
				{ "id", conn.ServerStatus.ResponseId },
				{ "data", new JDictionary {
					{ "version", "7.7.5" },
					{ "uuid", _info.Uuid },
					{ "info total genres", 0 },
					{ "sn player count", 0 },
					{ "lastscan", "0" },
					{ "info total albums", 0 },
					{ "info total songs", 0 },
					{ "info total artists", 0 },
					{ "players_loop", new JList() }
				}}
			};

			var players_loop = (JList)((JDictionary)output["data"])["players_loop"];
			int ii = 0;

			foreach(var player in players)
			{
				var jd = new JDictionary {
					{ "model", player.DeviceData.ModelKey },
					{ "name", player.DeviceData.Model },
					{ "connected", 1 },
					{ "ip", player.DeviceData.IPEndPoint.ToString() },
                    { "uuid", null },
					{ "playerid", player.DeviceData.MacAddress },
					{ "displaytype", "none" },
					{ "isplayer", 1 },
					{ "seq_no", player.SequenceNumber },
					{ "canpoweroff", 1 },
					{ "power", 1 }
				};

                string uuid;
                if (_mac_to_uuid.TryGetValue(player.DeviceData.MacAddress, out uuid))
                {
                    jd["uuid"] = uuid;
                }

				players_loop.Add(jd);
				++ii;
			}

			((JDictionary)output["data"])["player count"] = players_loop.Count;
			((JDictionary)output["data"])["version"] = "7.7.5";
			((JDictionary)output["data"])["other player count"] = 0;

			conn.Send(output);
		}

		/// <summary>
		/// Returns true once the server is disposed and false otherwise; while running, it pushes
		/// status to every live Comet connection.
		/// </summary>
		bool ev_comet_refresh()
		{
			if(_isdisposed)
				return true;

			foreach(var conn in _comet.Values)
			{
				update_server_status(conn);
			}

			return false;
		}

		static void WriteTrace(string s) { Log.WriteTrace("[squeezebox/server] "+s); }
		static void WriteTrace(string s, params object[] args) { Log.WriteTrace("[squeezebox/server] "+string.Format(s, args)); }

		static void WriteInfo(string s) { Log.WriteInfo("[squeezebox/server] "+s); }
		static void WriteInfo(string s, params object[] args) { Log.WriteInfo("[squeezebox/server] "+string.Format(s, args)); }

		static void WriteDebug(string s) { Log.WriteDebug("[squeezebox/server] "+s); }
		static void WriteDebug(string s, params object[] args) { Log.WriteDebug("[squeezebox/server] "+string.Format(s, args)); }

		public int SlimProtoPort { get; private set; }
		public int HttpPort { get; private set; }

		/// <summary>
		/// Throws InvalidOperationException on a second call. The sockets and HTTP server are
		/// already open from the constructor; this only starts discovery and accepting.
		/// </summary>
		public void Start()
		{
			lock(_lock)
			{
				if(_isstarted)
				{
					throw new InvalidOperationException();
				}

				_isstarted = true;
				
				_discovery.Start();
				_AcceptLoop(_acceptsock);
			}
		}

		/// <summary>
		/// Keeps exactly one accept outstanding: each completion re-arms in its finally block.
		/// After Dispose, the _isdisposed checks stop re-arming, and exceptions from closing the
		/// socket are swallowed.
		/// </summary>
		void _AcceptLoop(Socket acceptsock)
		{
			if(_isdisposed)
			{
				return;
			}

			try
			{
				acceptsock.BeginAccept(ar =>
				{
					if(_isdisposed)
					{
						return;
					}

					try
					{
						var clientsock = acceptsock.EndAccept(ar);
						// Handles the new socket on _cx rather than on the accept callback's
						// thread.
						_cx.Post(() => ev_client(clientsock));
					}
					catch(IOException)
					{
					}
					catch(SocketException)
					{
					}
					catch(ObjectDisposedException)
					{
					}
					catch(Exception error)
					{
						Log.WriteException("SqueezeboxServer::_AcceptLoop", error);
					}
					finally
					{
						_AcceptLoop(acceptsock);
					}
				}, null);
			}
			catch(IOException)
			{
			}
			catch(SocketException)
			{
			}
			catch(ObjectDisposedException)
			{
			}
			catch(Exception error)
			{
				Log.WriteException("SqueezeboxServer::_AcceptLoop", error);
			}
		}

		void ev_client(Socket clientsock)
		{
			// Subscribes before adding the client, so its status events fan out to Comet
			// subscribers from the start.
			var client = new SqueezeboxClient(this, clientsock);
			client.PlayerStatus += ev_playerstatus;

			_clients.Add(client);
		}

		/// <summary>
		/// Sends the status to every Comet connection subscribed under this client's exact MAC
		/// string.
		/// </summary>
		void ev_playerstatus(SqueezeboxClient client, JDictionary jd)
		{
			foreach(var conn in _comet.Values)
			foreach(var kv in conn.PlayerStatus)
			{
				if(kv.Key == client.DeviceData.MacAddress)
				{
					kv.Value.Send(jd);
				}
			}
		}

		public event Action<SqueezeboxServer, SqueezeboxClient> HandleClient;

		internal void _NotifyClientConnected(SqueezeboxClient client)
		{
			// Copied to a local so the delegate cannot become null between the check and the call.
			var cb = HandleClient;
			if(cb != null) cb(this, client);
		}

		internal void _RemoveClient(SqueezeboxClient client)
		{
			lock(_lock)
			{
				_clients.Remove(client);
			}
		}

		/// <summary>
		/// A second call returns at once. Each close is wrapped so one failure doesn't skip the
		/// rest, and clients are disposed from a copy, so changes to _clients during disposal
		/// cannot break the loop.
		/// </summary>
		public void Dispose()
		{
			lock(_lock)
			{
				if(_isdisposed)
				{
					return;
				}

				_isdisposed = true;

				if(_discovery != null)
				{
					_discovery.Dispose();
				}

				try { _acceptsock.Close(); } catch {}
				try { _http.Dispose(); } catch {}

				foreach(var client in _clients.ToArray())
				{
					client.Dispose();
				}
			}
		}
	}
}
