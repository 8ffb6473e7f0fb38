/*
 * Keeps a UPnP device service usable from this program: it calls SOAP actions on the service,
 * subscribes to its change events and wraps the replies of a few AVTransport actions. Service is
 * built from the service element of a device description and holds the control, event and
 * description URLs. DoAction posts a SOAP envelope to the control URL and collects the output
 * arguments into an ActionResult. The typed result classes read those arguments by name.
 * EventSubscription sends SUBSCRIBE with a callback URL pointing at its own TCP listener, parses
 * each NOTIFY it receives and renews before the granted timeout runs out. All of its shared state
 * is guarded by one lock, and cancelation ends every later callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Base;

namespace Eldelin.Audio.UPnP
{
	/// <summary>
	/// One-shot event subscription. Subscribe may be called once, and after Cancel or Dispose every
	/// callback returns without raising events or re-arming the listener.
	/// </summary>
	public class EventSubscription : IDisposable
	{
		public event EventPropertyValueDelegate PropertyValuesUpdated;
		public event SubscriptionStatusDelegate SubscriptionStatusChanged;

		/// <summary>
		/// Set once by Cancel and never cleared. It is read under _lock before any callback touches
		/// the listener or raises an event.
		/// </summary>
		private bool _iscanceled;

		private Uri _uri;

		/// <summary>
		/// SID returned by the device, trimmed, and sent back with every renewal.
		/// </summary>
		private string _sid;

		/// <summary>
		/// Current SUBSCRIBE request. Both the first subscription and each renewal replace it, and
		/// _SubscribeWebResponseCallback ends whichever request is current.
		/// </summary>
		private HttpWebRequest _request;

		/// <summary>
		/// One-shot renewal timer, replaced after each successful subscribe response.
		/// </summary>
		private Timer _timer;

		private TcpListener _listener;
		/// <summary>
		/// Used only to connect once to the event URL to learn which local address reaches the
		/// device. It is closed straight after.
		/// </summary>
		private TcpClient _client;

		private object _lock = new object();

		internal EventSubscription(Uri uri)
		{
			this._uri = uri;
		}
		/// <summary>
		/// Collects every element child of each property element in the UPnP event namespace as a
		/// name/value pair, using the qualified name. For example, a property holding
		/// TransportState with text PLAYING gives ("TransportState","PLAYING"). A blank body, or
		/// one with no pairs, raises no event. Handler exceptions are logged and rethrown, so the
		/// notification handler answers 500.
		/// </summary>
		void _ParseEventMessage(string body)
		{
			if (body.Trim() == "") { return; }
			XmlDocument doc = new XmlDocument();
			// A null resolver stops the parser from loading external resources named in the
			// document.
			doc.XmlResolver = null;
			doc.Load(new StringReader(body));

			List<KeyValuePair<string, string>> vars = new List<KeyValuePair<string, string>>();

			foreach (XmlElement propertyset in doc.GetElementsByTagName("property", "urn:schemas-upnp-org:event-1-0"))
			{
				foreach (XmlNode n in propertyset.ChildNodes)
				{
					XmlElement propertyele = n as XmlElement;
					if (propertyele != null)
					{
						string k = propertyele.Name;
						string v = propertyele.InnerText;
						vars.Add(new KeyValuePair<string, string>(k, v));
					}
				}
			}

			try
			{
				if (PropertyValuesUpdated != null && vars.Count > 0)
				{
					PropertyValuesUpdated(vars);
				}
			}
			catch (Exception e)
			{
				Log.WriteWarning("[upnp/service] error in event handler: {0}", e);
				throw;
			}
		}

		/// <summary>
		/// Only starts the address probe, so it returns before the subscription exists. The result
		/// arrives later through SubscriptionStatusChanged. A second call, or a call after Cancel,
		/// throws.
		/// </summary>
		internal void Subscribe()
		{
			lock (_lock)
			{
				if (_client != null || _listener != null || _iscanceled)
				{
					throw new InvalidOperationException();
				}
				_client = new TcpClient();
				_client.BeginConnect(_uri.Host, _uri.Port, _TcpClientConnectCallback, null);
			}
		}

		/// <summary>
		/// Synchronous renewal using the current SID, run on the caller's thread. It does not touch
		/// the timer or _sid. A non-200 reply fails with the status name, for example
		/// "PreconditionFailed" for 412. A transport error with no response fails with the
		/// WebException status.
		/// </summary>
		public ActionResult TryRenew()
		{
			HttpWebRequest r = (HttpWebRequest)WebRequest.Create(_uri);
			_AddResubHeaders(r);

			HttpWebResponse response;

			try
			{
				response = (HttpWebResponse)r.GetResponse();
			}
			catch (WebException e)
			{
				response = (HttpWebResponse)e.Response;
				if (response == null)
				{
					return new ActionResult(true, e.Status.ToString());
				}
			}
			var code = response.StatusCode;
			response.Dispose();

			if (code != HttpStatusCode.OK)
			{
				return new ActionResult(true, code.ToString());
			}
			return new ActionResult(false, null);
		}

		/// <summary>
		/// Runs after the probe connection. It picks the local address to advertise, then starts
		/// the listener and sends SUBSCRIBE under _lock, so Cancel cannot run between these steps.
		/// </summary>
		private void _TcpClientConnectCallback(IAsyncResult result)
		{
			try
			{
				_client.EndConnect(result);

				// Prefers a local interface address matching the device's address, and falls back
				// to the socket's own local endpoint.
				IPAddress localaddr;

				// find our listen interface
				if (!IPAddresses.TryGetLocalInterfaceAddress(((IPEndPoint)_client.Client.RemoteEndPoint).Address, out localaddr))
				{
					// If we couldn't match the IP of any local interface maybe we're connected
					// to a remote port forward / VPN. Use the ip from the socket.
					localaddr = ((IPEndPoint)_client.Client.LocalEndPoint).Address;

					// We need IPv4 so don't use IPv6 to connect to a server
					if (localaddr.IsIPv4MappedToIPv6)
					{
						// Turns an IPv4-mapped IPv6 address back into plain IPv4, so the callback
						// URL holds a dotted IPv4 address.
						localaddr = localaddr.MapToIPv4();
					}
				}
				// The probe connection has served its purpose. Notifications arrive on the
				// listener instead.
				_client.Close();

				lock (_lock)
				{
					if (_iscanceled) { return; }
					// A listener that already exists means setup has already run, so it is not
					// repeated.
					if (_listener != null) { return; }
					// Port 0 lets the OS choose a free port. The chosen port is read back from
					// LocalEndpoint for the CALLBACK header. The backlog is 10 pending
					// connections.
					_listener = new TcpListener(localaddr, 0);
					_listener.Start(10);
					_listener.BeginAcceptTcpClient(this._HandleNotificationCallback, null);
					_request = (HttpWebRequest)WebRequest.Create(_uri);
					_request.Method = "SUBSCRIBE";
					_request.Headers["CALLBACK"] = "<http://" + localaddr + ":" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/>";
					_request.Headers["NT"] = "upnp:event";
					// Asks for 1800 seconds. The device may grant a different value, which the
					// response callback parses and uses for renewal.
					_request.Headers["TIMEOUT"] = "Second-1800";
					_request.ContentLength = 0;
					// A 30000 ms limit on the SUBSCRIBE round trip.
					_request.Timeout = 30000;
					_request.BeginGetResponse(this._SubscribeWebResponseCallback, null);
				}
			}
			catch (Exception e)
			{
				// Any failure during setup is reported as status false, unless the subscription
				// was canceled meanwhile. Handler exceptions are swallowed here.
				Log.WriteException("Exception in _TcpClientConnectCallback", e);
				lock (_lock)
				{
					if (_iscanceled) { return; }
					try
					{
						if (SubscriptionStatusChanged != null)
						{
							SubscriptionStatusChanged(false);
						}
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Handles one incoming connection: it reads the header block, checks for NOTIFY, reads the
		/// body and answers 200, 400 or 500. The finally block always re-arms the accept unless
		/// canceled, so connections are handled one after another.
		/// </summary>
		void _HandleNotificationCallback(IAsyncResult result)
		{
			try
			{
				lock (_lock)
				{
					if (_iscanceled) { return; }
				}
				// EndAcceptTcpClient is called outside _lock. If Cancel stopped the listener
				// meanwhile, the resulting exception reaches the general catch.
				using (TcpClient client = _listener.EndAcceptTcpClient(result))
				{
					MemoryStream mstream = new MemoryStream();
					NetworkStream ns = client.GetStream();
					// Reads go through the buffer, while replies are written straight to the
					// network stream.
					Stream stream = new BufferedStream(ns);
					TextWriter writer = new StreamWriter(ns);
					// read until \r\n\r\n
					int bytecount = 0;
					// Reads byte by byte up to each CRLF and counts that line's bytes. It stops at
					// the first line of exactly 2 bytes, the empty line. For example, "NOTIFY /
					// HTTP/1.1\r\n" counts 19 and continues, and then "\r\n" counts 2 and stops.
					do
					{
						bytecount = 0;
						int lastbyte = 0;
						int curbyte = 0;
						do
						{
							lastbyte = curbyte;
							mstream.WriteByte((byte)(curbyte = stream.ReadByte()));
							if (curbyte < 0)
							{
								throw new Exception("Premature End Of Stream");
							}
							bytecount++;
						} while (curbyte != 10 || lastbyte != 13);
					} while (bytecount != 2); // 1 \r\n for status code, 1 more for end of headers

					// parse bytes read
					string res = Encoding.UTF8.GetString(mstream.ToArray());

					// Empty entries are dropped, so headers[0] is the request line and the rest
					// are header lines.
					string[] headers = res.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

					// parse status line
					if (!headers[0].Trim().ToLowerInvariant().StartsWith("notify"))
					{
						// Answers 400 before throwing, and the general catch only logs the error.
						writer.Write("HTTP/1.0 400 Bad Request\r\n\r\n");
						writer.Flush();
						throw new Exception("not a notify request");
					}

					// parse headers
					int contentlength = -1;
					// Only Content-Length is used, matched case-insensitively. Int32.Parse throws
					// on a non-numeric value, which drops this connection through the general
					// catch.
					for (int i = 1; i < headers.Length; i++)
					{
						string[] kv = headers[i].Split(new char[] { ':' }, 2);
						if (kv.Length == 2)
						{
							string k = kv[0].Trim();
							string v = kv[1].Trim();

							if (0 == String.Compare(k, "content-length", true))
							{
								contentlength = Int32.Parse(v);
							}
						}
					}

					byte[] buf;
					// -1 is the sentinel left when no Content-Length header was seen.
					if (contentlength == -1)
					{
						// no content-length, read until the connection is closed
						MemoryStream ms = new MemoryStream();
						_CopyStream(stream, ms);
						buf = ms.ToArray();
					}
					else
					{
						if (contentlength < 0) { throw new Exception("invalid content-length"); }
						// grow the buffer with the bytes actually received instead of the announced length
						MemoryStream ms = new MemoryStream();
						// Reads in chunks of at most 32768 bytes until exactly contentlength bytes
						// are taken. For example, 40000 is read as 32768 and then 7232. A stream
						// that ends early throws "short read".
						byte[] chunk = new byte[32768];
						int toread = contentlength;
						while (toread > 0)
						{
							int n = stream.Read(chunk, 0, Math.Min(chunk.Length, toread));
							if (n <= 0) { throw new Exception("short read"); }
							ms.Write(chunk, 0, n);
							toread -= n;
						}
						buf = ms.ToArray();
					}

					// The body is decoded as UTF-8, whatever charset the request declares.
					string body = System.Text.Encoding.UTF8.GetString(buf);

					try
					{
						// Parsing and raising events happen under _lock, so Cancel cannot finish
						// while handlers run, and a canceled subscription sends no reply at all.
						lock (_lock)
						{
							if (_iscanceled) { return; }
							this._ParseEventMessage(body);
						}
						writer.Write("HTTP/1.0 200 OK\r\n\r\n");
						writer.Flush();
					}
					catch
					{
						// Covers XML errors and handler exceptions that _ParseEventMessage
						// rethrows.
						writer.Write("HTTP/1.0 500 Internal Server Error\r\n\r\n");
						writer.Flush();
					}
				}
			}
			catch (SocketException e)
			{
				// A socket error ends the whole subscription. Any other error drops only this
				// connection.
				Debug.WriteWarning("Canceling event subscription due to error handling notification socket: " + e);
				this.Cancel();
			}
			catch (Exception e)
			{
				Debug.WriteWarning("Error handling notification socket: " + e);
			}
			finally
			{
				lock (_lock)
				{
					if (!_iscanceled)
					{
						// The next accept is queued only after this connection is fully handled,
						// so notifications are never processed in parallel.
						_listener.BeginAcceptTcpClient(this._HandleNotificationCallback, null);
					}
				}
			}
		}

		/// <summary>
		/// Copies until Read returns 0, which for a network stream means the peer closed the
		/// connection.
		/// </summary>
		static void _CopyStream(Stream from, Stream to)
		{
			byte[] buf = new byte[32768];
			while (true)
			{
				int len = from.Read(buf, 0, buf.Length);
				if (len <= 0) { break; }
				to.Write(buf, 0, len);
			}
		}

		/// <summary>
		/// Handles the response to the first SUBSCRIBE and to every timer renewal. A WebException
		/// that carries a response is treated like a normal reply, so its status code is still
		/// checked and logged.
		/// </summary>
		private void _SubscribeWebResponseCallback(IAsyncResult result)
		{
			try
			{
				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)_request.EndGetResponse(result);
				}
				catch (WebException e)
				{
					response = (HttpWebResponse)e.Response;
				}
				string body;
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					body = reader.ReadToEnd();
				}
				lock (_lock)
				{
					if (_iscanceled) { return; }
					string sid = response.Headers.Get("SID");
					string timeoutstr = response.Headers.Get("TIMEOUT");
					int timeout = -1;
					// Success needs 200, a SID header and a TIMEOUT value that _ParseTimeout
					// accepts. Anything else reports false.
					bool ok = (response.StatusCode == HttpStatusCode.OK && sid != null && timeoutstr != null && _ParseTimeout(timeoutstr, out timeout));
					if (!ok)
					{
						Debug.WriteWarning("[upnp] Subscription failed, subscription uri: {0}, status code: {1}", _uri, response.StatusCode);
					}
					// Raised for every response, so listeners hear about each renewal as well.
					if (SubscriptionStatusChanged != null)
					{
						SubscriptionStatusChanged(ok);
					}

					if (ok)
					{
						_sid = sid.Trim();

						// An infinite grant gives -1 here, so no renewal timer is scheduled.
						if (timeout > 0)
						{
							if (this._timer != null)
							{
								try { this._timer.Dispose(); }
								catch { }
							}
							// Renews at half the granted time. For example, Second-1800 gives 1800
							// * 1000 / 2 = 900000 ms, so the renewal fires after 15 minutes.
							// Timeout.Infinite makes the timer fire once, and the next response
							// schedules a new one.
							this._timer = new Timer(this._ReSubscribeCallback, null, timeout * 1000 / 2, Timeout.Infinite);
						}
						// Any body in the SUBSCRIBE response is handled like a notification. An
						// empty body returns early without raising an event.
						_ParseEventMessage(body);
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteWarning("Exception in _SubscribeWebResponseCallback, URI: {0}: {1}", _uri, e);
				lock (_lock)
				{
					if (_iscanceled) { return; }
					try
					{
						if (SubscriptionStatusChanged != null)
						{
							Debug.WriteWarning("[upnp] Subscription failed: " + e.Message);
							SubscriptionStatusChanged(false);
						}
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Runs on a timer thread. The renewal carries only the SID and TIMEOUT, not CALLBACK or
		/// NT, and its response goes through _SubscribeWebResponseCallback, which schedules the
		/// next renewal.
		/// </summary>
		private void _ReSubscribeCallback(object state)
		{
			_request = (HttpWebRequest)WebRequest.Create(_uri);
			_AddResubHeaders(_request);
			_request.BeginGetResponse(_SubscribeWebResponseCallback, null);
		}

		private void _AddResubHeaders(HttpWebRequest request)
		{
			request.Method = "SUBSCRIBE";
			request.Headers["SID"] = _sid;
			request.Headers["TIMEOUT"] = "Second-1800";
			request.Timeout = 30000;
		}

		/// <summary>
		/// Trims and lowercases the value, then strips an optional "second-" prefix. For example,
		/// "Second-1800" becomes 1800 and returns true. "infinite" gives -1 and returns true.
		/// Anything non-numeric returns false.
		/// </summary>
		private bool _ParseTimeout(string timeout, out int timeout_seconds)
		{
			timeout = timeout.Trim().ToLowerInvariant();
			if (timeout.StartsWith("second-"))
			{
				timeout = timeout.Substring("second-".Length);
			}
			if (timeout == "infinite")
			{
				timeout_seconds = -1;
				return true;
			}
			else
			{
				return Int32.TryParse(timeout, out timeout_seconds);
			}
		}

		public void Dispose()
		{
			Cancel();
		}
		/// <summary>
		/// The finalizer cancels too, so a dropped subscription still stops its listener and timer.
		/// </summary>
		~EventSubscription()
		{
			Dispose();
		}
		/// <summary>
		/// Idempotent: only the first call releases the listener and timer. Stopping the listener
		/// makes a pending accept end, and its callback then sees the flag and does not re-arm.
		/// </summary>
		public void Cancel()
		{
			Log.WriteTrace("[upnp/service] canceling subscription, URI: {0}", _uri);
			lock (_lock)
			{
				if (_iscanceled) { return; }
				_iscanceled = true;
				if (_listener != null)
				{
					try { _listener.Stop(); }
					catch { }
					_listener = null;
				}
				if (_timer != null)
				{
					try { _timer.Dispose(); }
					catch { }
					_timer = null;
				}
			}
		}
	}

	//
	// upnp 'service'
	// see http://en.wikipedia.org/wiki/Universal_Plug_and_Play#AV_Architecture for an overview
	// 
	// controlURL is used to perform operations on the service
	// eventSubURL is used to monitor the service for changes
	// SCPDURL (service control protocol description) describes the operations which can be performed and changes that can be monitored on the service
	//
	public class Service
	{
		#region public members
		/// <summary>
		/// Returns straight away. Callers learn the outcome from the returned object's
		/// SubscriptionStatusChanged event.
		/// </summary>
		public EventSubscription Subscribe()
		{
			var eventsub = new EventSubscription(_eventsuburl);
			eventsub.Subscribe();
			return eventsub;
		}

		/// <summary>
		/// Downloads and parses the SCPD document on first access using HTTP/1.0 without
		/// keep-alive. Later reads return the cached Schema.
		/// </summary>
		public Schema Schema 
		{
			get
			{
				if (this._schema == null)
				{
					WebRequest webrequest = WebRequest.Create(this.SCPDUri);
					((HttpWebRequest)webrequest).ProtocolVersion = HttpVersion.Version10;
					((HttpWebRequest)webrequest).KeepAlive = false;
					Schema r;
					using (var response = webrequest.GetResponse())
					{
						r = new Schema(new XmlTextReader(response.GetResponseStream()) { XmlResolver = null });
					}

					_schema = r;
				}
				return _schema;
			}
		}
		public int Version
		{
			get
			{
				return _version;
			}
		}

		/// <summary>
		/// -1 means no override, so the version parsed from serviceType is used.
		/// </summary>
		int _overrideversion = -1;
		int _EffectiveVersion
		{
			get
			{
				if (_overrideversion != -1)
				{
					return _overrideversion;
				}
				else
				{
					return _version;
				}
			}
		}

		/// <summary>
		/// Runs the blocking DoAction on the thread pool.
		/// </summary>
		public Task<ActionResult> DoActionAsync(string actionname, params string[] args)
		{
			return Task.Run(() =>
			{
				return DoAction(actionname, args);
			});
		}

		/// <summary>
		/// args alternate name and value. For example, DoAction("Play", "InstanceID", "0", "Speed",
		/// "1") sends two arguments. A transport or HTTP failure returns a failed ActionResult
		/// instead of throwing. On success the result holds each output argument by local name.
		/// </summary>
		public ActionResult DoAction(string actionname, params string[] args)
		{
			if (0 != (args.Length % 2))
			{
				//
				// args has key,value,key,value ordering
				//
				throw new ArgumentException("Incorrect args count");
			}

			byte[] reqdata;

			// The type and version are joined again, giving, for example,
			// "urn:schemas-upnp-org:service:AVTransport" + ":" + 1.
			string servicetype_ver = this.ServiceType + ":" + this._EffectiveVersion;

			const string envns = "http://schemas.xmlsoap.org/soap/envelope/";

			using (MemoryStream mstream = new MemoryStream())
			using (XmlWriter req = XmlWriter.Create(mstream, new XmlWriterSettings
			{
				Encoding = new UTF8Encoding(false),
				Indent = true,
				IndentChars = "\t"
			}))
			{
				// create xml request
				req.WriteStartDocument();
				// Builds s:Envelope/s:Body/u:action, with the action element in the versioned
				// service-type namespace.
				req.WriteStartElement("s", "Envelope", envns);
				req.WriteAttributeString("encodingStyle", envns, "http://schemas.xmlsoap.org/soap/encoding/");
				req.WriteStartElement("Body", envns);
				req.WriteStartElement("u", actionname, servicetype_ver);
				for (int i = 0; i < args.Length; i += 2)
				{
					string arg = args[i];
					string val = args[i + 1];

					// Arguments are written with no namespace, in the order they were given.
					req.WriteStartElement(arg, "");
					req.WriteString(val);
					req.WriteEndElement();
				}
				req.WriteEndElement();
				req.WriteEndElement();
				req.WriteEndElement();
				req.WriteEndDocument();
				req.Close();
				reqdata = mstream.ToArray();
			}

			HttpWebRequest r = (HttpWebRequest)WebRequest.Create(this.ControlUri);
			// Sets the connection limit on the shared service point for this control URL's host.
			r.ServicePoint.ConnectionLimit = 10;
			r.Method = "POST";
			r.ContentType = "text/xml; charset=\"utf-8\"";
			// The SOAPAction header is the quoted "type:version#action".
			r.Headers["SOAPAction"] = "\"" + servicetype_ver + "#" + actionname + "\"";
			string res;
			HttpWebResponse response;
			try
			{
				using (var requestStream = r.GetRequestStream())
				{
					requestStream.Write(reqdata, 0, reqdata.Length);
				}
				response = (HttpWebResponse)r.GetResponse();
			}
			catch (WebException e)
			{
				// An HTTP error that carries a response falls through, so the device's fault body
				// becomes the failure message.
				response = (HttpWebResponse)e.Response;
				if (response == null)
				{
					Log.WriteWarning("[upnp/service] DoAction Request: {0}", e.Message);
					return new ActionResult(true, "doaction request return statuscode: " + e.Status);
				}
			}
			catch (Exception e)
			{
				Log.WriteWarning("[upnp/service] DoAction Request: {0}", e.Message);
				return new ActionResult(true, e.Message);
			}
			try
			{
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					res = reader.ReadToEnd();
				}
				if (response.StatusCode != HttpStatusCode.OK)
				{
					return new ActionResult(true, res);
				}
			}
			catch (Exception e)
			{
				Log.WriteWarning("[upnp/service] DoAction Response: {0}", e.Message);
				return new ActionResult(true, e.Message);
			}

			// A forward-only scan: the first flag marks being inside the SOAP Body and the second
			// marks being inside <actionResponse>. Only element children of that response become
			// values in the result.
			bool inEnvelope = false;
			bool inBody = false;

			ActionResult result = new ActionResult(false, null);

			using (var reader = new XmlTextReader(new StringReader(res)) { XmlResolver = null })
			{
				if (reader.Read())
				{
					while (true)
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.NamespaceURI.StartsWith(envns) && reader.LocalName == "Body")
							{
								inEnvelope = true;
							}
							else if (inEnvelope)
							{
								if (reader.LocalName == actionname + "Response")
								{
									inBody = true;
								}
								else if (inBody)
								{
									// ReadElementString already moves past the element, so
									// continue skips the extra Read.
									result[reader.LocalName] = reader.ReadElementString();
									continue;
								}
							}
						}
						else if (reader.NodeType == XmlNodeType.EndElement)
						{
							if (reader.NamespaceURI.StartsWith(envns) && reader.LocalName == "Body")
							{
								inEnvelope = false;
							}
							else if (inEnvelope && reader.LocalName == actionname + "Response")
							{
								inBody = false;
							}
						}
						if (!reader.Read())
						{
							break;
						}
					}
				}
			}
			return result;
		}
		#endregion

		#region public properties
		public string ServiceType
		{
			get { return _servicetype; }
		}
		public int ServiceVersion
		{
			get { return _version; }
		}
		public string ServiceId
		{
			get { return _serviceid; }
		}
		public Uri ControlUri
		{
			get { return _controlurl; }
		}
		public Uri SCPDUri
		{
			get { return _scpdurl; }
		}
		#endregion

		#region construction
		/// <summary>
		/// Expects the reader to be inside a service element. It reads the known child elements
		/// until &lt;/service&gt;, then validates. Unknown elements are skipped.
		/// </summary>
		internal Service(string baseurl, XmlTextReader r)
		{
			if (r.Read())
			{
				while (true)
				{
					if (r.NodeType == XmlNodeType.Element)
					{
						if (r.Name == "serviceType")
						{
							string type = r.ReadElementString();
							// Splits off a numeric trailing segment as the version. For example,
							// "urn:schemas-upnp-org:service:AVTransport:1" gives type
							// "...:AVTransport" and version 1. A non-numeric tail keeps the whole
							// string as the type, and _version stays 0.
							int lastcolon = type.LastIndexOf(':');
							if (lastcolon >= 0)
							{
								if (Int32.TryParse(type.Substring(lastcolon + 1), out this._version))
								{
		 							type = type.Substring(0, lastcolon);
								}
							}
							_servicetype = type;
							continue;
						}
						else if (r.Name == "serviceId")
						{
							_serviceid = r.ReadElementString();
							continue;
						}
						else if (r.Name == "controlURL")
						{
							_controlurl = new Uri(_Combine(baseurl, r.ReadElementString()));
							continue;
						}
						else if (r.Name == "eventSubURL")
						{
							string eventsuburl = r.ReadElementString();
							// A blank eventSubURL leaves the field null, which _Validate rejects.
							if (eventsuburl.Trim() != "")
							{
								_eventsuburl = new Uri(_Combine(baseurl, eventsuburl));
							}
							continue;
						}
						else if (r.Name == "SCPDURL")
						{
							_scpdurl = new Uri(_Combine(baseurl, r.ReadElementString()));
							continue;
						}
					}
					else if (r.NodeType == XmlNodeType.EndElement && r.Name == "service")
					{
						_Validate();
						return;
					}
					if (!r.Read())
					{
						// error
						break;
					}
				}
			}
			// Reached only when the reader runs out before </service>.
			throw new InvalidDeviceInfoException("missing closing </service> tag");
		}

		string _Combine(string baseurl, string p)
		{
			// if part has a host and scheme then does not need a base
			if (p.StartsWith("http://"))
			{
				return p;
			}
			if (!p.StartsWith("/")) { p = "/" + p; }
			return baseurl + p;
		}

		/// <summary>
		/// Changes only the version used in DoAction's namespace and SOAPAction, not Version or
		/// ServiceVersion. Passing -1 restores the parsed version.
		/// </summary>
		public void OverrideVersion(int version)
		{
			this._overrideversion = version;
		}
		#endregion

		#region implementation
		/// <summary>
		/// All five description values are required. The first one missing throws
		/// InvalidDeviceInfoException.
		/// </summary>
		void _Validate()
		{
			if (this._controlurl == null)
			{
				throw new InvalidDeviceInfoException("Service: missing controlURL");
			}
			if (this._eventsuburl == null)
			{
				throw new InvalidDeviceInfoException("Service: missing eventSubURL");
			}
			if (this._scpdurl == null)
			{
				throw new InvalidDeviceInfoException("Service: missing SCPDURL");
			}
			if (this._servicetype == null)
			{
				throw new InvalidDeviceInfoException("Service: missing serviceType");
			}
			if (this._serviceid == null)
			{
				throw new InvalidDeviceInfoException("Service: missing serviceId");
			}
		}
		#endregion

		#region fields
		string _servicetype;
		int _version;
		string _serviceid;
		Uri _controlurl;
		Uri _eventsuburl;
		Uri _scpdurl;
		Schema _schema;
		#endregion

		#region overrides
		public override string ToString()
		{
			return "Service={ ServiceType=" + this.ServiceType +
			" ServiceVersion=" + this.ServiceVersion +
			" ServiceId=" + this.ServiceId +
			" ControlUri=" + this.ControlUri +
			" SCPDUri=" + this.SCPDUri +
			" }";
		}
		#endregion
	}

	//
	// wrapper class for the GetMediaInfo action of the AVTransport service
	//
	public class MediaInfoActionResult : ActionResult
	{
		/// <summary>
		/// Parsed with Int32.Parse, so a non-numeric NrTracks makes the constructor throw. All
		/// fields keep their defaults when the action failed.
		/// </summary>
		public readonly int NrTracks;
		public readonly string MediaDuration;
		public readonly string CurrentURI;
		public readonly string CurrentURIMetaData;
		public readonly string NextURI;
		public readonly string NextURIMetaData;
		public readonly string PlayMedium;
		public readonly string RecordMedium;
		public readonly string WriteStatus;

		/// <summary>
		/// Copies the base result, then reads each output argument by name only on success.
		/// </summary>
		internal MediaInfoActionResult(ActionResult result)
			: base(result)
		{
			if (Failed)
			{
				return;
			}
			NrTracks = Int32.Parse(this["NrTracks"]);
			MediaDuration = this["MediaDuration"];
			CurrentURI = this["CurrentURI"];
			CurrentURIMetaData = this["CurrentURIMetaData"];
			NextURI = this["NextURI"];
			NextURIMetaData = this["NextURIMetaData"];
			PlayMedium = this["PlayMedium"];
			RecordMedium = this["RecordMedium"];
			WriteStatus = this["WriteStatus"];
		}
		public override string ToString()
		{
			if (Failed)
			{
				return "MediaInfoActionResult={ FAILED=" + FailureMessage + " }";
			}
			return "MediaInfoActionResult={ " +
				"NrTracks=" + NrTracks +
				" MediaDuration=" + MediaDuration +
				" CurrentURI=" + CurrentURI +
				" CurrentURIMetaData=" + CurrentURIMetaData +
				" NextURI=" + NextURI +
				" NextURIMetaData=" + NextURIMetaData +
				" PlayMedium=" + PlayMedium +
				" RecordMedium=" + RecordMedium +
				" WriteStatus=" + WriteStatus +
				" }";
		}
	}
	//
	// wrapper class for the GetTransportInfo action of the AVTransport service
	//
	public class TransportInfoActionResult : ActionResult
	{
		public readonly string TransportState;
		public readonly string TransportStatus;
		public readonly string CurrentSpeed;

		/// <summary>
		/// The fields keep their defaults when the action failed.
		/// </summary>
		internal TransportInfoActionResult(ActionResult result)
			: base(result)
		{
			if (Failed)
			{
				return;
			}
			TransportState = result["TransportState"];
			TransportStatus = result["TransportStatus"];
			CurrentSpeed = result["CurrentSpeed"];
		}
		public override string ToString()
		{
			if (Failed)
			{
				return "TransportInfoAcionResult={ FAILED=" + FailureMessage + " }";
			}
			return "TransportInfoAcionResult={ " +
				"TransportState=" + TransportState +
				" TransportStatus=" + TransportStatus +
				" CurrentSpeed=" + CurrentSpeed +
				" }";
		}
	}

	//
	// wrapper class for the GetTransportSettings action of the AVTransport service
	//
	public class TransportSettingsActionResult : ActionResult
	{
		public readonly string PlayMode;
		public readonly string RecQualityMode;

		/// <summary>
		/// PlayMode and RecQualityMode are copied as returned only on success.
		/// </summary>
		internal TransportSettingsActionResult(ActionResult result)
			: base(result)
		{
			if (Failed)
			{
				return;
			}
			PlayMode = result["PlayMode"];
			RecQualityMode = result["RecQualityMode"];
		}
		public override string ToString()
		{
			if (Failed)
			{
				return "TransportSettingsAcionResult={ FAILED=" + FailureMessage + " }";
			}
			return "TransportSettingsAcionResult={ " +
				"PlayMode=" + PlayMode +
				" RecQualityMode=" + RecQualityMode +
				" }";
		}
	}

	//
	// wrapper class for the GetCurrentTransportActions action of the AVTransport service
	//
	public class CurrentTransportActionsActionResult : ActionResult
	{
		/// <summary>
		/// The Actions string is kept exactly as the device returned it.
		/// </summary>
		public readonly string Actions;

		internal CurrentTransportActionsActionResult(ActionResult result)
			: base(result)
		{
			if (Failed)
			{
				return;
			}
			Actions = result["Actions"];
		}

		public override string ToString()
		{
			if (Failed)
			{
				return "TransportSettingsAcionResult={ FAILED=" + FailureMessage + " }";
			}
			return "TransportSettingsAcionResult={ " + "Actions=" + Actions + " }";
		}
	}
}
