/*
 * Listens for and answers UDP discovery requests from Squeezebox-style clients. A passive sniffer
 * raises an event when 'd' or 'e' requests arrive, and a responder answers them. Both bind a UDP
 * socket to port 3483 and run an asynchronous receive loop that re-arms itself. Start begins the
 * loop once, and Dispose ends it by setting a flag and disposing the socket. The responder answers
 * 'd' with a fixed 18-byte 'D' reply and 'e' with an 'E' reply of tag/length/value fields. A
 * static helper class reads big-endian integers, GUIDs and MAC strings from byte arrays.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Server identity used in the 'E' reply: Name answers NAME and Uuid answers UUID, and both are
	/// read each time a reply is built. State and Version are not read by the code here.
	/// </summary>
	public class SqueezeboxServerInfo
	{
		public State State;
		public string Version;
		public string Uuid;
		public string Name;
	}

	// Listen to discovery packets
	public class SqueezeboxDiscoverySniffer : IDisposable
	{
		readonly Socket       _sock;
		/// <summary>
		/// Guards Start and Dispose, while the receive callbacks read _isdisposed without taking
		/// it.
		/// </summary>
		readonly object       _lock = new object();
		bool                  _isdisposed;
		bool                  _isstarted;
		private Logger        Log = new ("squeezebox/discoverysniffer");

		public SqueezeboxDiscoverySniffer()
		{
			_sock = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp);
			// A TTL of 1 keeps outgoing datagrams from crossing a router.
			try
			{
				_sock.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.IpTimeToLive,
					1);
			}
			catch(SocketException e)
			{
				Log.WriteWarning("failed to set socket to reuseaddress, message: {0}", e);
			}

			_sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
			// Unlike SqueezeboxDiscovery, a bind failure here, such as the port already being
			// held, is not caught and escapes the constructor.
			_sock.Bind(new IPEndPoint(IPAddress.Any, 3483));
			Log.WriteInfo("init");
		}

		
		public event Action DiscoveryActivity;

		public void OnDiscoveryActivity()
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			var ev = DiscoveryActivity;
			if (ev != null)
			{
				ev();
			}
		}

		public void Start()
		{
			lock (_lock)
			{
				if (_isstarted)
					throw new InvalidOperationException();
				_isstarted = true;
				// One buffer serves every receive, which is safe only because ev_read finishes
				// with it before ReadLoop posts the next receive.
				byte[] readbuf = new byte[4096];
				ReadLoop(_sock, readbuf);
				Log.WriteInfo("starting");
			}
		}

		/// <summary>
		/// Posts a single BeginReceiveFrom whose callback handles the datagram and then calls
		/// ReadLoop again, so at most one receive is pending. Socket errors after Dispose are
		/// swallowed, and the loop stops there.
		/// </summary>
		void ReadLoop(Socket sock, byte[] readbuf)
		{
			if (_isdisposed)
			{
				return;
			}

			// Placeholder that EndReceiveFrom replaces with the sender's address.
			EndPoint clientep = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				sock.BeginReceiveFrom(
					readbuf,
					0,
					readbuf.Length,
					SocketFlags.None,
					ref clientep,
					ar => {
						if (_isdisposed)
							return;
						try
						{
							int read = sock.EndReceiveFrom(ar, ref clientep);
							ev_read(readbuf, read, (IPEndPoint)clientep);
							ReadLoop(sock, readbuf);
						}
						// Normal as this sock no longer exists
						catch(IOException)
						{}
						catch(SocketException)
						{}
						catch(ObjectDisposedException)
						{}
						catch(Exception e)
						{
							Log.WriteException("ReadLoop", e);
						}
					},
					null);
			}
			// Normal as this sock no longer exists
			catch(IOException)
			{}
			catch(SocketException)
			{}
			catch(ObjectDisposedException)
			{}
			catch(Exception e)
			{
				Log.WriteException("ReadLoop", e);
			}
		}


		void ev_read(byte[] readbuf, int read, IPEndPoint clientep)
		{
			try
			{
				// A 'd' request must be at least 18 bytes long, while an 'e' needs only its first
				// byte. All other datagrams are ignored.
				if(read >= 18 && readbuf[0] == (byte)'d')
				{
					OnDiscoveryActivity();

				}
				else if(read >= 1 && readbuf[0] == (byte)'e')
				{
					OnDiscoveryActivity();
				}
			}
			catch(Exception e)
			{
				Log.WriteException("SqueezeboxDiscoverySniffer::ev_read", e);
			}
		}

		/// <summary>
		/// Safe to call twice. Disposing the socket completes the pending receive with an exception
		/// that the loop swallows.
		/// </summary>
		public void Dispose()
		{
			lock (_lock)
			{
				if (_isdisposed)
					return;
				_isdisposed = true;
				_sock.Dispose();
			}
		}

	}

	public class SqueezeboxDiscovery : IDisposable
	{
		readonly Socket _sock;
		readonly int    _http_port;
		readonly SqueezeboxServerInfo _info;
		readonly object _lock = new object();
		bool            _isdisposed;
		bool            _isstarted;

		public SqueezeboxDiscovery(
			int slimproto_port,
			int http_port,
			SqueezeboxServerInfo info)
		{
			_http_port = http_port;
			_info = info;

			// Failures are logged rather than thrown, so the object is still built with _sock
			// possibly null; Dispose allows for this with ?. on the socket.
			try
			{
				_sock = new Socket(
					AddressFamily.InterNetwork,
					SocketType.Dgram,
					ProtocolType.Udp);
				_sock.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.Broadcast,
					1);

				try
				{
					_sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
				}
				catch
				{
				}

				_sock.Bind(new IPEndPoint(IPAddress.Any, 3483));
			}
			catch(Exception e)
			{
				Base.Log.WriteWarning("Couldn't bind to squeezebox discovery port: " + e.Message);
			}
		}

		public void Start()
		{
			lock (_lock)
			{
				if (_isstarted)
					throw new InvalidOperationException();
				_isstarted = true;
				byte[] readbuf = new byte[4096];
				_ReadLoop(_sock, readbuf);
				Base.Log.WriteInfo("[squeezebox/discovery] starting");
			}
		}

		void _ReadLoop(Socket sock, byte[] readbuf)
		{
			if (_isdisposed)
			{
				return;
			}

			EndPoint clientep = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				sock.BeginReceiveFrom(
					readbuf,
					0,
					readbuf.Length,
					SocketFlags.None,
					ref clientep,
					ar => {
						if (_isdisposed)
							return;
						try
						{
							int read = sock.EndReceiveFrom(ar, ref clientep);
							ev_read(readbuf, read, (IPEndPoint)clientep);
							_ReadLoop(sock, readbuf);
						}
						// Normal as this sock no longer exists
						catch(IOException)
						{}
						catch(SocketException)
						{}
						catch(ObjectDisposedException)
						{}
						catch(Exception e)
						{
							Base.Log.WriteException("SqueezeboxDiscovery::_ReadLoop", e);
						}
					},
					null);
			}
			// Normal as this sock no longer exists
			catch(IOException)
			{}
			catch(SocketException)
			{}
			catch(ObjectDisposedException)
			{}
			catch(Exception e)
			{
				Base.Log.WriteException("SqueezeboxDiscovery::_ReadLoop", e);
			}
		}


		void ev_read(byte[] readbuf, int read, IPEndPoint clientep)
		{
			try
			{
				// The reply is 'D', the UTF-8 name, then zero padding up to 18 bytes. For the
				// 8-byte name that is 1+8 bytes plus 9 zeros.
				if(read >= 18 && readbuf[0] == (byte)'d')
				{
					var name = "Zalsabex";
					var ms = new MemoryStream();
					ms.WriteByte((byte)'D');
					var tmp = Encoding.UTF8.GetBytes(name);
					ms.Write(tmp, 0, tmp.Length);
					while(ms.Length < 18)
					{
						ms.WriteByte(0);
					}
					var resp = ms.ToArray();

					try
					{
						_sock.SendTo(resp, clientep);
					}
					catch(Exception e)
					{
						Base.Log.WriteWarning("Error sending squeezebox discovery response: " + e.Message);
					}
					return;
				}
				else if(read >= 1 && readbuf[0] == (byte)'e')
				{
					var off = 1;

					// Any address that reaches the reply was set by a match below, because an
					// unmatched request returns before replying.
					var answer_addr = IPAddress.Loopback;
					var discovery_addr = clientep.Address;
					var found_subnet = false;

					// 127.0.0.1 always works, no need to calculate
					if (IPAddress.IsLoopback(discovery_addr))
					{
						answer_addr = discovery_addr;
						found_subnet = true;
					}
					else
					{
						// See if there are any of our interfaces which exactly match
						var subnets = Eldelin.IPAddresses.GetSubNets();
						foreach (var subnet in subnets)
						{
							if (subnet.Item1 == discovery_addr)
							{
								answer_addr = discovery_addr;
								found_subnet = true;
								break;
							}
						}

						// Otherwise look for one which matches the subnet
						if (!found_subnet)
						{
							foreach (var subnet in subnets)
							{
								var iface = subnet.Item1;
								var netmask = subnet.Item2.GetAddressBytes();
								var network = iface.GetAddressBytes();
								for (var i=0; i<network.Length; i++)
								{
									network[i] = (byte)(netmask[i] & network[i]);
								}

								var disccli = discovery_addr.GetAddressBytes();
								// The length check skips pairs where one address is IPv4 and the
								// other IPv6.
								if (disccli.Length == network.Length)
								{
									for (var i=0; i<disccli.Length; i++)
									{
										disccli[i] = (byte)(netmask[i] & disccli[i]);
									}

									var disccli_subnet = new IPAddress(disccli);
									var network_addr = new IPAddress(network);
									if (disccli_subnet.Equals(network_addr))
									{
										answer_addr = iface;
										found_subnet = true;
										break;
									}
								}
							}
						}
					}

					// When no interface shares the client's network, the interfaces are logged and
					// no reply is sent.
					if(!found_subnet)
					{
						Eldelin.Debug.WriteWarning("[squeezebox/discovery] Couldn't find the network that has {0}", discovery_addr);
						foreach (var sn in Eldelin.IPAddresses.GetSubNets())
						{
							Eldelin.Debug.WriteWarning("[squeezebox/discovery]     I have iface {0} netmask {1}", sn.Item1, sn.Item2);
						}
						return;
					}


					// Work out what to send back
					var groups = new List<string>();
					// The request body is a run of 4-byte tag, 1-byte length and value. Only tags
					// are kept and values are stepped over. For example, "NAME" with length 0
					// moves off from 1 to 6.
					while(off < read)
					{
						var tag = Encoding.UTF8.GetString(readbuf, off, 4);
						var len = readbuf[off + 4];
						off = off + 5 + len;
						groups.Add(tag);
					}

					// Each recognised tag is echoed in request order as tag, one length byte and a
					// UTF-8 value. Unknown tags are dropped, so an empty match yields just "E".
					var ms = new MemoryStream();
					ms.WriteByte((byte)'E');
					foreach(var tag in groups)
					{
						string value = null;
						if(tag == "IPAD")
							value = answer_addr.ToString();
						else if(tag == "NAME")
							value = _info.Name;
						else if(tag == "JSON")
							value = _http_port.ToString();
						else if(tag == "VERS")
							value = "7.7.5";
						else if(tag == "UUID")
							value = _info.Uuid;

						if(value != null)
						{
							// Writing exactly 4 bytes works because only the ASCII tags listed
							// above reach this point.
							ms.Write(Encoding.UTF8.GetBytes(tag), 0, 4);
							var bytes = Encoding.UTF8.GetBytes(value);
							ms.WriteByte((byte)bytes.Length);
							ms.Write(bytes, 0, bytes.Length);
						}

					}
					try
					{
						_sock.SendTo(ms.ToArray(), clientep);
					}
					catch(Exception e)
					{
						Base.Log.WriteWarning("Error sending squeezebox discovery response: " + e.Message);
					}
				}
			}
			catch(Exception e)
			{
				Base.Log.WriteException("SqueezeboxDiscovery::ev_read", e);
			}
		}

		public void Dispose()
		{
			lock (_lock)
			{
				if (_isdisposed)
					return;
				_isdisposed = true;
				_sock?.Dispose();
			}
		}

	}

	static class SqueezeboxUtils
	{
		/// <summary>
		/// Big-endian readers. GetInt16 returns an int, so bytes FF FE give 65534, not a negative
		/// number.
		/// </summary>
		public static int GetInt16(byte[] b, int off)
		{
			return b[off] << 8 | b[off + 1];
		}

		public static uint GetUInt32(byte[] b, int off)
		{
			return (uint)b[off + 0] << 24 | (uint)b[off + 1] << 16 | (uint)b[off + 2] << 8 | b[off + 3];
		}

		public static int GetInt32(byte[] b, int off)
		{
			// With the top bit set the result is negative: bytes 80 00 00 01 give int.MinValue +
			// 1.
			return b[off + 0] << 24 | b[off + 1] << 16 | b[off + 2] << 8 | b[off + 3];
		}

		public static long GetInt64(byte[] b, int off)
		{
			// Composed from two unsigned halves so the low word cannot sign-extend into the high
			// one.
			return (long)GetUInt32(b, off) << 32 | GetUInt32(b, off + 4);
		}

		public static string GetUuid(byte[] b, int off=0)
		{
			var ba = new byte[16];
			Buffer.BlockCopy(b, off, ba, 0, 16);
			// Guid(byte[]) reads its first three fields little-endian, so the text differs from a
			// plain hex dump of the 16 bytes.
			return new Guid(ba).ToString();
		}

		/// <summary>
		/// Six bytes as lowercase hex joined by colons, such as 00:04:20:ab:cd:ef.
		/// </summary>
		public static string GetMacAddress(byte[] b, int off=0)
		{
			var sb = new StringBuilder();
			for(var i=0; i<6; i++)
			{
				if(i != 0) sb.Append(':');
				sb.AppendFormat("{0:x2}", b[off + i]);
			}
			return sb.ToString();
		}
	}
}
