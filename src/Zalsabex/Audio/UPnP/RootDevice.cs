/*
 * Builds the record of a discovered UPnP root device from its location URL, its discovery headers
 * and its XML description. The constructor first opens a TCP connection to the location's host and
 * port. That connection yields the remote address, and from it the matching local interface
 * address. It then records the scheme-and-authority base URL, reads the cache lifetime from the
 * headers and parses the XML. Every failure surfaces as InvalidDeviceInfoException. The base URL
 * must be set before parsing, because it is handed to the Device built from the description.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Eldelin;

namespace Zalsabex.Audio.UPnP
{
	public class RootDevice
	{
		/// <summary>
		/// Null until ProcessDiscovery runs, and while null IsExpired stays false.
		/// </summary>
		private DateTime?	_expiration;

		private Device		_root;
		private string		_baseurl;

		private IPAddress	_localip;
		private IPAddress	_remoteip;
		private IPEndPoint  _remoteipep;

		public RootDevice(string loc, Dictionary<string,string> headers, string devicedescription, string usn)
		{
			try {
				var remoteurl = new Uri(loc);

				// The connection is used only to learn addresses and is disposed at the end of the
				// block.
				using (var cli = new TcpClient()) {
					cli.Connect(remoteurl.Host, remoteurl.Port);

					// A literal IP host is used as given; a host name instead takes the address
					// the socket actually connected to.
					if (IPAddress.TryParse(remoteurl.Host, out _remoteip))
					{
						_remoteipep = new IPEndPoint(_remoteip, remoteurl.Port);
					}
					else
					{
						var rep = (IPEndPoint)cli.Client.RemoteEndPoint;
						_remoteip	= rep.Address;
						_remoteipep	= rep;
					}

					if (!IPAddresses.TryGetLocalInterfaceAddress(_remoteip, out _localip)) {
						throw new InvalidDeviceInfoException("Couldn't find local interface address for remote ip: " + (_remoteip == null ? null : _remoteip.ToString()));
					}
				}
			}
			catch (InvalidDeviceInfoException) {
				throw;
			}
			catch {
				throw new InvalidDeviceInfoException("Couldn't Connnect");
			}

			_baseurl = new Uri(loc).GetLeftPart(UriPartial.Authority);

			ProcessDiscovery(headers);

			try {
				// Setting XmlResolver to null stops external references in the description from
				// being resolved.
				_ParseDeviceDescription(new XmlTextReader(new System.IO.StringReader(devicedescription)) { XmlResolver = null }, usn);
			}
			catch (Exception e) {
				throw new InvalidDeviceInfoException($"Failed to parse device description for loc: {loc}, usn: {usn}, devicedescription: {devicedescription}{Environment.NewLine}  {e}", e);
			}
		}

		#region Public Properties

		public IPAddress LocalIP
		{
			get { return _localip; }
		}

		public IPAddress RemoteIP
		{
			get { return _remoteip; }
		}

		public IPEndPoint RemoteIPEP
		{
			get { return _remoteipep; }
		}

		public string BaseUrl
		{
			get { return _baseurl; }
		}

		/// <summary>
		/// Returns the first match in AllDevices order, root first, comparing the suffix
		/// case-insensitively, or null. For example "MediaRenderer:1" matches
		/// "urn:schemas-upnp-org:device:MediaRenderer:1".
		/// </summary>
		public Device FindDevice(string devtype)
		{
			foreach (var dev in this.AllDevices) {
				if (dev.DeviceType.EndsWith(devtype, StringComparison.OrdinalIgnoreCase))
					return dev;
			}

			return null;
		}

		public Device Root
		{
			get { return _root; }
		}

		/// <summary>
		/// Lazily yields the root and then the root's own AllDevices; the sequence is empty when
		/// there is no root.
		/// </summary>
		public IEnumerable<Device> AllDevices {
			get {
 				if (_root != null) {
					yield return _root;

					foreach(var dev in _root.AllDevices) {
						yield return dev;
					}
				}
			}
		}

		public bool IsExpired
		{
			get { return _expiration.HasValue && DateTime.Now > _expiration.Value; }
		}

		#endregion

		internal void ProcessDiscovery(Dictionary<string,string> headers)
		{
			string [] must_have_keys = { "CACHE-CONTROL", "LOCATION", "USN" };

			foreach (var key in must_have_keys) {
				if (!headers.ContainsKey(key)) {
					throw new InvalidDeviceInfoException("Device Discovery message is missing required header '" + key + "'");
				}
			}

			var expiration = headers["CACHE-CONTROL"];

			// "max-age = 1800" becomes "1800" after cutting at '=' and trimming; a value without
			// '=' is parsed as it is.
			int idx = expiration.IndexOf('=');
			if (idx != -1) {
				expiration = expiration.Substring(idx+1).Trim();
			}

			int seconds;
			if (!Int32.TryParse(expiration, out seconds))	{
				throw new InvalidDeviceInfoException("Invalid CACHE-CONTROL header: " + expiration);
			}

			// Measured from the local clock at the time the headers are processed.
			_expiration = DateTime.Now + new TimeSpan(0, 0, seconds);
		}

		private void _ParseDeviceDescription(XmlTextReader r, string usn)
		{
			bool in_root = false;

			// A device element counts only after <root> has opened. Reaching </root> ends parsing
			// normally, but running out of input first throws.
			if (r.Read()) {
				do {
					if (r.NodeType == XmlNodeType.Element) {
						if (r.Name == "root") {
							in_root = true;
						}
						else if (in_root && r.Name == "device") {
							_root = new Device(_baseurl, r, usn);
						}
					}
					else if (r.NodeType == XmlNodeType.EndElement && r.Name == "root") {
						return;
					}
				}
				while (r.Read());
			}

			throw new InvalidDeviceInfoException("Missing </root> element");
		}

		public override string ToString()
		{
			return _root.ToString();
		}
	}
}
