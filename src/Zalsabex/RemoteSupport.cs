/*
 * Opens a remote support connection in the background and serves named requests over it. The
 * constructor picks a transport from the URL scheme: "ws" or "wss" connects a ClientWebSocket, and
 * "mootcp" opens a TCP socket, then sends an instance name and a GUID taken from the URL path.
 * Once a MooConnection exists, each request is looked up by name in RemoteSupportCommands and run.
 * An "exit" request, a disconnect, or any failure during setup all drop the connection through
 * Dispose. MooJSONExtensions decodes JSON request bodies and builds named replies that can carry
 * an optional JSON dictionary.
 */
using System;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Zalsabex.Moo;

namespace Zalsabex
{
	public class RemoteSupport
	{
		string _url;
		MooConnection? _moo;

		public RemoteSupport (string url)
		{
			_url = url;
			// The Uri constructor throws on a malformed url here, on the caller's thread, before
			// any background work starts.
			Uri u = new Uri (url);
			// Setup runs on the thread pool, so the constructor returns at once and _moo stays
			// null until setup finishes. Exceptions inside are caught and end in Dispose rather
			// than reaching the caller.
			Task.Run (async () => {
				try {
					if (u.Scheme == "ws" || u.Scheme == "wss") {
						// requests can block for a while (DNS resolution, slow tunnel, etc) during which time we can't make more request
						// until the earlier ones complete or fail. Allow a larger pool here to allow support to run concurrently
						System.Net.ServicePointManager.FindServicePoint(u).ConnectionLimit = 20;

						ClientWebSocket ws = new ClientWebSocket ();
						// The token cancels after 5000 ms, so a connect that takes longer throws
						// and is handled by the catch below.
						await ws.ConnectAsync (new Uri(url), new System.Threading.CancellationTokenSource(5000).Token);
						_moo = new MooConnection (new MooClientWebSocketTransport(ws));
					} else if (u.Scheme == "mootcp") {
						TcpClient conn = new TcpClient (u.Host, u.Port);
						byte[] instance = System.Text.Encoding.UTF8.GetBytes (u.AbsolutePath.Substring (1).Split(_pathseparator)[0]);
						await conn.GetStream ().WriteAsync (instance, 0, instance.Length);
						Guid guid;
						// With only one path segment, the [1] index throws and the outer catch
						// disposes. A segment that does not decode leaves _moo null, so no
						// handlers are attached below.
						if (UID.TryDecodeGUID (u.AbsolutePath.Substring (1).Split(_pathseparator)[1], out guid)) {
							await conn.GetStream ().WriteAsync (guid.ToByteArray(), 0, 16);
							_moo = new MooConnection (new MooSocketTransport (conn.Client));
						} else {
							Dispose ();
						}
					}

					// An unrecognized scheme also leaves _moo null here, so nothing is started.
					if (_moo != null) {
						_moo.RequestReceived += ev_command;
						// A disconnect for any reason clears the connection. Both handlers are
						// attached before Start is called.
						_moo.Disconnected += (reason) => {
							Dispose();
						};
						_moo.Start ();
					}
				} catch (Exception) {
					Dispose ();
				}
			});
		}

		/// <summary>
		/// Errors from MooConnection.Dispose are swallowed and _moo is always cleared, so calling
		/// this again from exit, disconnect or a setup failure is harmless.
		/// </summary>
		void Dispose()
		{
			try {
				if (_moo != null) {
					_moo.Dispose ();
				}
			} catch {
			}
			_moo = null;
		}

		/// <summary>
		/// Unknown names get "InvalidRequest". A found command is expected to complete cx itself.
		/// "exit" closes the connection without replying. Anything thrown by the lookup or the
		/// command is answered with "UnexpectedError" plus its message and stack trace.
		/// </summary>
		void ev_command(MooRequestContext cx, MooMessage msg)
		{
			try {
				string name = msg.Name;
				if (name == "exit") {
					Dispose ();
					return;
				}
				var cmd = RemoteSupportCommands.Instance.Get (name);
				if ( cmd == null ) {
					cx.Complete ("InvalidRequest");
				} else {
					cmd.Action (cx, msg);
				}
			} catch (Exception ex) {
				cx.Complete ("UnexpectedError", new Base.JDictionary {
					{"message",ex.Message},
					{"stacktrace",ex.StackTrace}
				});
			}
		}

		private readonly static char[] _pathseparator = { '/' };
	}

    public static class MooJSONExtensions
    {
        /// <summary>
        /// The content type must be exactly "application/json". The decoded value is cast to
        /// JDictionary, so a top-level array or scalar makes the cast throw, and that is rethrown
        /// wrapped with the original as inner exception.
        /// </summary>
        public static Base.JDictionary GetJDictionaryContent(this MooMessage msg)
        {
            if (msg.ContentType != "application/json")
            {
                throw new Exception($"invalid content type {msg.ContentType ?? "NULL"}");
            }

            string content;
            try {
                content = msg.Content.AsString();
            }
            catch (Exception ex) {
                throw new Exception($"could not parse content into a JSON object: {msg.Content.AsString()}", ex);
            }

            try {
                return (Base.JDictionary)Base.JSON.JsonDecode(content);
            }
            catch (Exception ex) {
                throw new Exception($"could not get content from moo message", ex);
            }
        }

		public static void Complete (this MooRequestContext rcx, string name, Base.JDictionary? jd = null)
		{
			rcx.Complete (MakeResponse (name, jd));
		}
		public static void Continue (this MooRequestContext rcx, string name, Base.JDictionary? jd = null)
		{
			rcx.Continue (MakeResponse (name, jd));
		}

		/// <summary>
		/// Without jd the reply carries only a name and no content type. With jd, the dictionary is
		/// serialized on one line as the JSON body.
		/// </summary>
		static MooMessage MakeResponse (string name, Base.JDictionary? jd = null)
		{
			MooMessage msg = new MooMessage { Name = name };
			if (jd != null) {
				msg.ContentType = "application/json";
				msg.Content.Set (jd.ToOneLine ());
			}
			return msg;
		}
	}
}
