/*
 * Discovers SSDP root devices on the local network and keeps a table of them keyed by USN. Start
 * binds a multicast listener and a unicast search socket, then runs a 60-second search timer and a
 * 10-second expiration timer. Datagrams from either socket go through _HandleUdp, which parses the
 * header block and passes it to _HandleNotify. A new alive device is fetched over HTTP from its
 * LOCATION and added under _lock, which raises DeviceFound; byebye messages and expiry remove
 * devices and raise DeviceLost. Retain and Release hand out one reference-counted shared instance,
 * and LateAttachRelay holds a raised value back until its first handler attaches.
 */
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Eldelin;
using Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Audio.UPnP
{
	/// <summary>
	/// The constructor does no I/O, so no socket, timer or search exists until Start is called.
	/// </summary>
	public class DeviceTracker : IDisposable
	{
		/// <summary>
		/// Set once by Shutdown. The timers, the receive loops and the searches all check it, so no
		/// new work starts after the sockets are closed.
		/// </summary>
		private bool _isdisposed;
		/// <summary>
		/// Makes Start run only once. Nothing resets it, so a call to Start after Shutdown returns
		/// at once and does nothing.
		/// </summary>
		private bool _started;

		/// <summary>
		/// _listensock receives NOTIFY traffic on the SSDP group and also sends searches.
		/// _searchsock sends from a port the OS picks, and the replies come back to it by unicast.
		/// </summary>
		private MulticastSocketReceiver _listensock;
		private Socket _searchsock;

		private Timer _searchtimer;
		private Timer _expirationtimer;

		/// <summary>
		/// Guards _devices and _invalidmessages for the snapshot properties, for expiry and for the
		/// add and remove paths in _HandleNotify.
		/// </summary>
		private object _lock = new object();

		/// <summary>
		/// Keyed by USN, after the RINCON trim in _HandleNotify. A second alive message for a known
		/// key updates that device and does not fetch its description again.
		/// </summary>
		private Dictionary<string, RootDevice> _devices = new Dictionary<string, RootDevice>();
		/// <summary>
		/// Keeps only the latest rejection for each USN; a repeat replaces the earlier one.
		/// </summary>
		private Dictionary<string, InvalidDeviceInfoException> _invalidmessages = new Dictionary<string, InvalidDeviceInfoException>();
		/// <summary>
		/// IPs that are also queried directly by unicast. They come from AddInitialSearchIps and
		/// from the RemoteIP of each device that is added, and this set is locked on itself, not on
		/// _lock.
		/// </summary>
		private HashSet<string> _cached_device_ips = new HashSet<string>();
		/// <summary>
		/// When this bit reads true (the default passed is true), every Search also queries the
		/// cached IPs.
		/// </summary>
		private Bit _cached_device_bit = Bits.Get("zalsabex.broker.core.upnp_search_cached_ips");

		private Random _random = new Random((int)DateTime.Now.Ticks);

		/// <summary>
		/// A standard SSDP discovery request for root devices, sent to the multicast group on port
		/// 1900. MX:3 lets devices spread their replies over up to three seconds.
		/// </summary>
		private static readonly byte[] __search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN:\"ssdp:discover\"\r\nMX:3\r\nST:upnp:rootdevice\r\n\r\n");

		private static readonly string [] __crlf = new string[] { "\r\n" };
		/// <summary>
		/// Serializes _HandleUdp between the multicast callback and the unicast receive loop, which
		/// can run on different threads.
		/// </summary>
		private object _handlelock = new object();
        /// <summary>
        /// A USN listed here is dropped before the allowlists are checked.
        /// </summary>
        private readonly HashSet<string> _blocklist = new();

        public bool ListeningToMulticast => _listensock?.Sockets.Select(x => x != null).Any() ?? false;

        /// <summary>
        /// If any of the three lists is non-empty, a message passes only when one entry is a
        /// substring of its USN, its SERVER or its LOCATION. If all three are empty, every message
        /// passes.
        /// </summary>
        public List<string> USNAllowlist = new List<string>();
		public List<string> ServerAllowlist = new List<string>();
		public List<string> LocationAllowlist = new List<string>();

		/// <summary>
		/// A new handler is called at once for each device already known, so a late subscriber sees
		/// the same devices as an early one. Only the new handler gets this replay.
		/// </summary>
		public event DeviceFoundDelegate DeviceFound
		{
			add {
				_DeviceFound += value;
				foreach (var dev in _devices.Values) {
					value(dev);
				}
			}
			remove {
				_DeviceFound -= value;
			}
		}
		public event DeviceLostDelegate DeviceLost;

		public event InvalidDeviceFoundDelegate InvalidDevice;

		#region private fields

		private event DeviceFoundDelegate _DeviceFound;

		#endregion

		#region Sigleton Pattern

		private static readonly Logger Log = new Logger("upnp/discovery", "upnpdiscovery", Bits.Gate("zalsabex.broker.transport.upnp.discovery_debug"));
		/// <summary>
		/// The number of Retain calls not yet matched by Release.
		/// </summary>
		private static int _ref_count;
		private static object _singletonlock = new object();
		private static DeviceTracker _instance;

		#endregion

		public DeviceTracker()
		{
		}

		/// <summary>
		/// Both receivers are set up before the timers start, so replies to the first search can be
		/// received. Both timers have a due time of 0, so a search and an expiry check run right
		/// after Start.
		/// </summary>
		public void Start()
		{
			if (_started)
				return;

			_started			= true;

			_listensock = new MulticastSocketReceiver(new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900), 16384 /* rcvbuf */);
			_listensock.Data += ev_multicast_data;
			_listensock.Bind();

			_searchsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try {
				// A TTL of 1 keeps the search datagrams on the local subnet. If setting it fails,
				// the failure is only logged and the socket is used anyway.
				_searchsock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
			}
			catch (SocketException e) {
				Log.WriteWarning("failed to set socket to reuseaddress, message: {0}", e);
			}

			// Port 0 makes the OS choose a free port; replies to searches sent from this socket
			// arrive here.
			_searchsock.Bind(new IPEndPoint(IPAddress.Any, 0));

			// Starts the receive loop, which re-arms itself. A 64 KB buffer holds any UDP
			// datagram.
			_ReceiveUnicast(_searchsock, new byte[65536] /* rcvbuf */);

			// Runs every 60 seconds. Exceptions are caught and logged, so a failed search does not
			// break the timer callback.
			_searchtimer = new Timer((d) => {
				if (_isdisposed)
					return;

				try {
					Search();
				}
				catch(Exception ex) {
					Log.WriteDebug("Search Failed: " + ex);
				}
			}, null, 0, 60000);

			_expirationtimer = new Timer((d) => {
				_CheckExpiration();
			}, null, 0, 10000);

			// IPs added by AddInitialSearchIps before Start could not be searched while
			// _listensock was null, so they are queried here.
			if (_cached_device_ips.Count != 0)
			{
				lock (_cached_device_ips)
				{
					foreach (var ip_string in _cached_device_ips)
					{
						SearchIpAsync(ip_string);
					}
				}
			}
		}

		public List<RootDevice> RootDevices
		{
			get {
				lock (_lock) {
					return new List<RootDevice>(_devices.Values);
				}
			}
		}

		public List<InvalidDeviceInfoException> InvalidMessages
		{
			get {
				lock (_lock) {
					return new List<InvalidDeviceInfoException>(_invalidmessages.Values);
				}
			}

		}

		/// <summary>
		/// Returns once the work is handed to the thread pool. Search sleeps five times for 0 to
		/// 499 ms each, so it can block a caller for up to about 2.5 seconds.
		/// </summary>
		public async void SearchAsync()
		{
			await Task.Run(() => Search());
		}

		/// <summary>
		/// Sends the request three times through each socket, with random pauses between sends, so
		/// that replies reach both sockets. UDP does not guarantee delivery, which is why each
		/// request is repeated.
		/// </summary>
		public void Search()
		{
			Log.WriteDebug("Search");
			if (_isdisposed)
				return;

			EndPoint destim = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

			try {
				// The cached IPs are queried in separate tasks before the multicast sends start.
				if (_cached_device_bit.GetBool(true))
				{
					lock (_cached_device_ips)
					{
						foreach (var ip_string in _cached_device_ips)
						{
							SearchIpAsync(ip_string);
						}
					}
				}

				_listensock.Send(__search);

				Thread.Sleep(_random.Next(500));
				_listensock.Send(__search);
				Thread.Sleep(_random.Next(500));
				_listensock.Send(__search);
				Thread.Sleep(_random.Next(500));

				_searchsock.SendTo(__search, destim);

				Thread.Sleep(_random.Next(500));
				_searchsock.SendTo(__search, destim);
				Thread.Sleep(_random.Next(500));
				_searchsock.SendTo(__search, destim);
			}
			catch(Exception ex) {
				Log.WriteDebug("Exception in upnp Discovery Search: " + ex);
			}
		}

		public async void SearchIpAsync(string ip)
		{
			await Task.Run(() => SearchIp(ip));
		}

		/// <summary>
		/// The unicast form of the search: the HOST header names the target IP and no MX header is
		/// sent. Blank input returns before anything is logged. IPAddress.Parse runs before the try
		/// block, so a malformed IP string throws to the caller instead of being logged.
		/// </summary>
		public void SearchIp(string ip)
		{
			if (string.IsNullOrWhiteSpace(ip))
				return;
			Log.WriteDebug("Search IP: {0}", ip);
			if (_isdisposed)
				return;

			EndPoint destim = new IPEndPoint(IPAddress.Parse(ip), 1900);

			try {
				var search_by_ip = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + ip + ":1900\r\nMAN:\"ssdp:discover\"\r\nST:upnp:rootdevice\r\n\r\n");
				_searchsock.SendTo(search_by_ip, destim);

				Thread.Sleep(_random.Next(500));
                _searchsock.SendTo(search_by_ip, destim);
                Thread.Sleep(_random.Next(500));
                _searchsock.SendTo(search_by_ip, destim);
			}
			catch(Exception ex) {
				Log.WriteDebug("Exception in upnp Discovery Search: " + ex);
			}
		}

		/// <summary>
		/// The IPs are searched at once only if Start has already set _listensock; otherwise they
		/// are only cached, and Start queries them. Blank entries are kept out of the cache, but
		/// they still reach SearchIp, which ignores them.
		/// </summary>
		public void AddInitialSearchIps(IEnumerable<string> ips)
		{
			if (_listensock != null)
			{
				foreach (var ip in ips)
				{
					SearchIpAsync(ip);
				}
			}
			lock (_cached_device_ips)
			{
				_cached_device_ips.AddAll(ips.Where(ip => !string.IsNullOrWhiteSpace(ip)));
			}
		}

		/// <summary>
		/// Matches on the root UDN, not on the USN key. Only the first match is removed, and
		/// DeviceLost is raised for it.
		/// </summary>
		public void RemoveDevice(string udn)
		{
			Log.WriteTrace("removing device: {0}", udn);
			foreach (var dev in _devices.Values.ToList())
			{
				if (dev.Root.UDN == udn)
				{
					_devices.Remove(dev.Root.USN);
					if (DeviceLost == null)
						break;
					DeviceLost(dev);
					break;
				}
			}
		}

		/// <summary>
		/// Ignores empty datagrams and anything that arrives after Shutdown. An
		/// ObjectDisposedException from a socket that is closing is swallowed without logging.
		/// </summary>
		private void ev_multicast_data(Socket s, IPEndPoint ep, byte[] buf, int bytes)
		{
			try {
				if (bytes > 0 && !_isdisposed) {
					lock (_handlelock) {
						_HandleUdp(buf, bytes);
					}
				}
			}
			catch(ObjectDisposedException) {}
			catch(Exception ex) {
				Log.WriteDebug("Exception in upnp Discovery _ReceiveMulticast: " + ex);
			}
		}

		/// <summary>
		/// Each completed receive starts the next one in its finally block, so one call keeps a
		/// receive pending until _isdisposed is set. The buffer is reused safely because _HandleUdp
		/// has already decoded it into a string before the next receive begins.
		/// </summary>
		private void _ReceiveUnicast(Socket s, byte[] buf)
		{
			EndPoint ep = null;

			try {
				// BeginReceiveFrom needs an IPv4 EndPoint to match the socket; EndReceiveFrom
				// replaces it with the sender's address.
				ep = new IPEndPoint(0, 0);
				s.BeginReceiveFrom(buf, 0, buf.Length, SocketFlags.None, ref ep, (r) => {
					try {
						int bytes = s.EndReceiveFrom(r, ref ep);

						if (bytes > 0 && !_isdisposed) {
							lock (_handlelock) {
								_HandleUdp(buf, bytes);
							}
						}
					}
					catch(ObjectDisposedException) {}
					catch(Exception ex) {
						Log.WriteDebug("Exception in upnp Discovery _ReceiveUnicast: " + ex);
					}
					finally {
						if (!_isdisposed) {
							_ReceiveUnicast(s, buf);
						}
					}
				}, null);
			}
			catch(ObjectDisposedException) {}
			catch(Exception ex) {
				// If BeginReceiveFrom itself throws, the loop starts again directly, because no
				// callback will run to re-arm it.
				Log.WriteDebug("Exception in upnp Discovery _ReceiveUnicast: " + ex);
				if (!_isdisposed) {
					_ReceiveUnicast(s, buf);
				}
			}
		}

		/// <summary>
		/// Runs every 10 seconds. Expired keys are collected first because a Dictionary cannot be
		/// changed while it is being enumerated. DeviceLost is raised while _lock is held, so a
		/// handler must not wait on another thread that needs _lock.
		/// </summary>
		private void _CheckExpiration()
		{
			Log.WriteDebug("_CheckExpiration");

			lock (_lock) {
				var expired = new List<string>();

				foreach (var pair in _devices) {
					if (pair.Value.IsExpired) {
						expired.Add(pair.Key);
					}
				}

				foreach (var uuid in expired) {
					RootDevice dev;
					if (_devices.TryGetValue(uuid, out dev)) {
						Log.WriteTrace("device expired: {0}", dev.Root.UDN);
						_devices.Remove(uuid);
						if (DeviceLost != null) {
							DeviceLost(dev);
						}
					}
				}
			}
		}

		/// <summary>
		/// Accepts a search response (a status line that starts with HTTP and contains 200) or a
		/// NOTIFY * request. Any other first line, such as another host's M-SEARCH, ends
		/// processing. Header names are upper-cased, so _HandleNotify can look them up by fixed
		/// upper-case keys; if a header repeats, the last value wins.
		/// </summary>
		private void _HandleUdp(byte[] buf, int count)
		{
			string s;

			try {
				s = Encoding.UTF8.GetString(buf, 0, count);
			}
			catch {
				return;
			}

			var lines = s.Split(__crlf, StringSplitOptions.RemoveEmptyEntries);

			if (lines.Length == 0)
				return;

			bool first = true;
			Dictionary<string,string> headers = new Dictionary<string, string>();

			foreach (string txt in lines) {
				var line = txt.Trim();
				if (first) {
					// A search response has no NTS header, so it is given ssdp:alive and then
					// follows the same alive path as a NOTIFY.
					if (line.StartsWith("HTTP", StringComparison.Ordinal) && line.Contains("200")) {
						// NOTIFY messages on upnp 1.1 will need to set this value
						headers["NTS"] = "ssdp:alive";
						first = false;
					}
					else {
						if (!line.StartsWith("NOTIFY", StringComparison.Ordinal)) {
							// the first packet is not one we want to handle
							return;
						}

						// Removes the six-character NOTIFY verb; the request target that remains
						// must be *.
						line = line.Substring(6).Trim();
						if (!line.StartsWith('*')) {
							return;
						}
						first = false;
					}
				}
				else {
					// Splits at the first colon only, so a LOCATION URL keeps the colons after its
					// scheme and its port. Lines without a colon are skipped.
					int idx = line.IndexOf(':');
					if (idx != -1) {
						string key   = line.Substring(0, idx).ToUpper();
						string value = line.Substring(idx+1).Trim();
						headers[key] = value;
					}
				}
			}

			_HandleNotify(headers);
		}

		/// <summary>
		/// Checks the headers, applies the blocklist and allowlists, and then acts only on
		/// root-device messages. ssdp:alive refreshes a known device or fetches the description at
		/// LOCATION to build a new one; ssdp:byebye removes the device. A byebye needs only NTS,
		/// USN and either NT or ST, while an alive message also needs LOCATION and SERVER.
		/// </summary>
		private void _HandleNotify(Dictionary<string,string> headers)
		{
			Log.WriteDebug("================================================");
			Log.WriteDebug("Got SSDP notify");

			foreach (var header in headers)
				Log.WriteDebug("    ===> {0} = {1}", header.Key, header.Value);

			Log.WriteDebug("================================================");

			string nts, loc, usn, nt, server;

			if (!headers.TryGetValue("NTS", out nts)) {
				Log.WriteDebug("missing NTS key");
				return;
			}

			if (!headers.ContainsKey("LOCATION") && nts != "ssdp:byebye") {
				Log.WriteDebug("missing Location key and not byebye message");
				return;
			}

			if (!headers.TryGetValue("USN", out usn)) {
				Log.WriteDebug("missing USN key");
				return;
			}

			if (!headers.ContainsKey("SERVER") && nts != "ssdp:byebye") {
				Log.WriteDebug("missing SERVER key and not byebye message");
				return;
			}

			if (!headers.ContainsKey("NT") && !headers.ContainsKey("ST")) {
				Log.WriteDebug("missing ST or NT key");
				return;
			}

			loc = headers.TryGetValue("LOCATION", out var location) ? location : "";
			// NT comes from a NOTIFY and ST from a search response. The check above guarantees
			// that one of them is present.
			nt	= headers.TryGetValue("NT", out var NT) ? NT : headers["ST"];

			if (!headers.TryGetValue("SERVER", out server))
				server = "";

            if (_blocklist.Contains(usn))
            {
                Log.WriteDebug($"Blocking because USN {usn} is in blocklist");
                return;
            }

            // The allowlists are OR-ed, so one substring match in any list is enough. A blocked
            // device is reported through _ReportInvalid instead of being dropped silently.
            if (USNAllowlist.Count != 0 || ServerAllowlist.Count != 0 || LocationAllowlist.Count != 0) {
				bool block = true;
				foreach (var item in USNAllowlist)
				{
					if (usn.Contains(item))
					{
						Log.WriteDebug("Allowing because usn " + item + " is contained in " + usn);
						block = false;
						break;
					}
				}
				foreach (var item in ServerAllowlist)
				{
					if (server.Contains(item))
					{
						Log.WriteDebug("Allowing because server " + item + " is contained in " + server);
						block = false;
						break;
					}
				}
				foreach (var item in LocationAllowlist)
				{
					if (loc.Contains(item))
					{
						Log.WriteDebug("Allowing because loc " + item + " is contained in " + loc);
						block = false;
						break;
					}
				}
				if (block)
				{
					Log.WriteDebug("device not in allow list");
					_ReportInvalid(usn, new InvalidDeviceInfoException($"Discovery: blocked device {nt} because none of usn {usn}, server {server}, location {loc} are in allow lists"));
					return;
				}
			}
            
            Log.WriteDebug("    ===> {0} = {1}", "NT", nt);
			// Devices also announce other NT values; only the upnp:rootdevice message is tracked.
			if (nt != "upnp:rootdevice") {
				Log.WriteDebug("not a rootdevice");
				return;
			}

			if (headers["NTS"] == "ssdp:alive") {
				// For a USN that contains RINCON, everything from the first "01400" onward is cut.
				// For example, if "01400" first appears at index 20, the key becomes the first 20
				// characters. A match at index 0, or no match, leaves the USN unchanged.
				if (usn.Contains("RINCON"))
				{
					int postudn = usn.IndexOf("01400", StringComparison.Ordinal);
					if (postudn > 0)
					{
						usn = usn.Substring(0, postudn);
					}
				}
				var HaveDevice = false;
				Log.WriteDebug("checking usn: {0}", usn);
				lock (_lock)
				{
					HaveDevice = _devices.ContainsKey(usn);
				}

				Log.WriteDebug("has dev for usn {0}: {1}", usn, HaveDevice);
				// A known device only receives the new headers through ProcessDiscovery; its
				// description is not fetched again.
				if (HaveDevice)
				{
					try
					{
						_devices[usn].ProcessDiscovery(headers);
					}
					catch (InvalidDeviceInfoException e)
					{
						_ReportInvalid(usn, e);
					}
				}
				else {
                    // Only absolute http or https LOCATION values are fetched. Anything else is
                    // reported as invalid.
                    if (!Uri.TryCreate(loc, UriKind.Absolute, out var locuri) ||
                        (locuri.Scheme != Uri.UriSchemeHttp && locuri.Scheme != Uri.UriSchemeHttps)) {
                        Log.WriteDebug("unsupported location: {0}", loc);
                        _ReportInvalid(usn, new InvalidDeviceInfoException("Discovery: unsupported LOCATION header: " + loc));
                        return;
                    }

                    // HTTP/1.0 without keep-alive means the connection is closed after the single
                    // description fetch.
                    var req			= WebRequest.Create(locuri);

                    Log.WriteDebug("[Initiating HTTP request to {0}]", loc);

                    ((HttpWebRequest)req).ProtocolVersion = HttpVersion.Version10;
                    ((HttpWebRequest)req).KeepAlive		= false;

                    // The fetch is asynchronous, so two alive messages for the same new USN can
                    // both start one. TryAdd keeps the first device that is built and discards the
                    // other without raising DeviceFound.
                    req.BeginGetResponse((r) => {
                        try {
                            using (var resp = req.EndGetResponse(r)) {

                                string devicedescription;

                                using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
                                    devicedescription = reader.ReadToEnd();

                                lock (_lock) {
                                    RootDevice rdev;

                                    try {
                                        rdev = new RootDevice(loc, headers, devicedescription, usn);
                                    }
                                    catch (InvalidDeviceInfoException e) {
                                        _ReportInvalid(usn, e);
                                        return;
                                    }

                                    if (_devices.TryAdd(usn, rdev)) {
                                        Log.WriteDebug("adding usn: {0}", usn);
                                        // Caching the device's IP means later searches also query
                                        // it directly by unicast.
                                        _cached_device_ips.Add(rdev.RemoteIP.ToString());
                                        if (_DeviceFound != null)
                                        {
                                            _DeviceFound(rdev);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex) {
                            Log.WriteDebug("Exception in upnp Discovery _HandleNotify: " + ex);
                        }
                    }, null);
                }
            }
            else if (headers["NTS"] == "ssdp:byebye")
            {
                Log.WriteDebug("Got SSDP Device shutdown message:");
                foreach (var item in headers)
                    Log.WriteDebug("    ===> {0} = {1}", item.Key, item.Value);
                // Removal and DeviceLost happen under _lock, the same way as in expiry.
                lock (_lock)
                {
                    RootDevice device;
                    if (_devices.TryGetValue(usn, out device))
                    {
                        Log.WriteDebug("got byebye message for: {0}", device.Root.UDN);
                        _devices.Remove(usn);
                        if (DeviceLost != null)
                        {
                            DeviceLost(device);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Raises InvalidDevice and stores the exception as the latest one for this USN; the
		/// InvalidMessages property exposes it.
		/// </summary>
		private void _ReportInvalid(string usn, InvalidDeviceInfoException e)
		{
			Log.WriteDebug("[upnp/discovery] report invalid for usn {0}: {1}", usn, e);
			if (InvalidDevice != null)
			{
				InvalidDevice(e);
			}
			_invalidmessages[usn] = e;
		}

		/// <summary>
		/// Repeat calls return at the _isdisposed check under _lock. Closing the sockets ends the
		/// receive loops, and they do not re-arm once _isdisposed is true.
		/// </summary>
		public void Shutdown()
		{
			Log.WriteDebug("[upnp/discovery] disposing tracker");
			lock (_lock) {
				if (_isdisposed)
					return;

				_isdisposed	= true;

				if (_searchsock != null) {
					_searchsock.Close();
					_searchsock = null;
				}

				if (_listensock != null) {
					_listensock.Dispose();
					_listensock = null;
				}

				if (_searchtimer != null) {
					_searchtimer.Dispose();
					_searchtimer = null;
				}

				if (_expirationtimer != null) {
					_expirationtimer.Dispose();
					_expirationtimer = null;
				}
			}
		}

		/// <summary>
		/// Clears the shared instance if it is this tracker, so the next Retain builds a new one.
		/// When called from the finalizer (disposing is false), only that step runs and the sockets
		/// and timers are not touched.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock(_lock) {
				lock(_singletonlock) {
					if (_instance == this) {
						_instance = null;
					}
				}

				if (disposing) {
					Shutdown();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~DeviceTracker()
		{
			Dispose(false);
		}

		/// <summary>
		/// Each call adds one reference. raise_event is true only for the call that creates the
		/// instance. The new tracker is not started yet; Start does nothing after its first call,
		/// so any retainer may call it.
		/// </summary>
		public static (DeviceTracker tracker, bool raise_event) Retain()
		{
			lock (_singletonlock)
			{
				_ref_count++;

				if (_instance != null) {
					return (_instance, false);
				}

				// first retainer, make the instance
				_instance = new DeviceTracker();
				return (_instance, true);
			}
		}

		/// <summary>
		/// Every Release must pair with one Retain. When the count reaches zero, the instance is
		/// disposed, which also clears _instance, so a later Retain creates a new tracker. For
		/// example, Retain, Retain, Release leaves the count at 1 and the tracker alive.
		/// </summary>
		public static void Release()
		{
			lock (_singletonlock)
			{
				_ref_count--;
				if (_ref_count == 0)
				{
					// release the instance
					_instance.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// Forwards raised values to a multicast delegate. Before any handler is attached, only the
	/// latest value is kept, and the first handler receives it when it attaches. Values raised
	/// during that delivery are queued and delivered in order afterwards, and later handlers get no
	/// replay.
	/// </summary>
	public sealed class LateAttachRelay<TDelegate, TArg>
		where TDelegate : Delegate
	{
		/// <summary>
		/// Makes the actual call, because a generic TDelegate cannot be invoked directly.
		/// </summary>
		private readonly Action<TDelegate, TArg> _invoke;
		private readonly System.Threading.Lock _lock = new();
		private TDelegate _handler;
		/// <summary>
		/// Set by the first Add and never cleared. Once all handlers have been removed, new values
		/// are dropped instead of held.
		/// </summary>
		private bool _ever_attached;
		private bool _has_pending;
		private TArg _pending;
		/// <summary>
		/// While the first handler is receiving the pending value, Raise puts values into _deferred
		/// instead of dispatching them, so they cannot arrive ahead of the pending value.
		/// </summary>
		private bool _flushing;
		private Queue<TArg> _deferred;

		public LateAttachRelay(Action<TDelegate, TArg> invoke)
		{
			_invoke = invoke ?? throw new ArgumentNullException(nameof(invoke));
		}

		private void Dispatch(TDelegate handler, TArg value)
		{
			_invoke(handler, value);
		}

		/// <summary>
		/// The first handler attached gets the last value raised before it; values raised while
		/// that one is delivered queue behind it, so handlers see them in order.
		/// </summary>
		public void Add(TDelegate handler)
		{
			TArg pending = default;
			bool flush = false;
			lock (_lock)
			{
				// Combine returns the handler itself when _handler is null.
				_handler = (TDelegate)Delegate.Combine(_handler, handler);
				if (!_ever_attached)
				{
					_ever_attached = true;
					if (_has_pending)
					{
						pending = _pending;
						_pending = default;
						_has_pending = false;
						_flushing = flush = true;
					}
				}
			}
			// Flush runs outside the lock, so handler code never runs while _lock is held.
			if (flush)
				Flush(handler, pending);
		}

		public void Remove(TDelegate handler)
		{
			lock (_lock)
			{
				_handler = (TDelegate)Delegate.Remove(_handler, handler);
			}
		}

		/// <summary>
		/// Calls the attached handlers on the caller's thread. Before any handler was ever attached
		/// the value is kept for the first one; once they are all detached it is dropped.
		/// </summary>
		public void Raise(TArg value)
		{
			TDelegate handler;
			lock (_lock)
			{
				if (_flushing)
				{
					(_deferred ??= new Queue<TArg>()).Enqueue(value);
					return;
				}
				handler = _handler;
				if (handler == null)
				{
					// For example, Raise(1) and then Raise(2) with no handler leaves only 2
					// pending, and the next Add delivers 2.
					if (!_ever_attached)
					{
						_pending = value;
						_has_pending = true;
					}
					return;
				}
			}
			// Dispatches to a snapshot of the handler list taken under the lock, outside the lock.
			Dispatch(handler, value);
		}

		/// <summary>
		/// Delivers the pending value to the first handler only. It then drains _deferred to the
		/// full current handler list, reading _handler again each round so that handlers added or
		/// removed meanwhile take effect. The empty check and the clearing of _flushing happen in
		/// the same lock, so a value Raise queues is never left undelivered.
		/// </summary>
		private void Flush(TDelegate handler, TArg value)
		{
			bool done = false;
			try
			{
				while (true)
				{
					// The handler is null if every handler was removed during the flush; that
					// value is then skipped.
					if (handler != null)
						Dispatch(handler, value);
					lock (_lock)
					{
						if (_deferred == null || _deferred.Count == 0)
						{
							_flushing = false;
							done = true;
							return;
						}
						value = _deferred.Dequeue();
						handler = _handler;
					}
				}
			}
			finally
			{
				// If a handler throws, the queued values are discarded and Raise goes back to
				// dispatching directly. The exception still reaches the caller of Add.
				if (!done)
				{
					lock (_lock)
					{
						_flushing = false;
						_deferred?.Clear();
					}
				}
			}
		}
	}
}
