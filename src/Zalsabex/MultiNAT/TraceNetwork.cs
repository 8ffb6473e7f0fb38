using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zalsabex.MultiNAT
{
	/// <summary>
	/// Finds the routers between this machine and the internet. The local IPv4 address and the
	/// first router come from the interface that has a default gateway. Routers further out are
	/// found by pings with a growing TTL towards the host named by the command-line setting
	/// "multinattracetarget": every private hop is a router of the chain, and the first public
	/// hop is the ISP's. Without that setting the chain is the default gateway alone.
	/// </summary>
	public class TraceNetwork
	{
		const int MaxHops = 8;
		const int PingTimeoutMs = 1000;

		MultiNatLogger _logger;

		public IPAddress LocalIP { get; private set; }

		public IPAddress IspIP { get; private set; }

		public void SetLogger(MultiNatLogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Returns whether the trace ran to its end, and the routers found, nearest first.
		/// </summary>
		public async Task<(bool isDone, List<IPAddress> routers)> TraceRouters()
		{
			var routers = new List<IPAddress>();
			IPAddress gateway = null;
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					continue;
				var props = nic.GetIPProperties();
				var gw = props.GatewayAddresses.Select(g => g.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !a.Equals(IPAddress.Any));
				var local = props.UnicastAddresses.Select(u => u.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
				if (gw != null && local != null)
				{
					gateway = gw;
					LocalIP = local;
					break;
				}
			}
			if (gateway == null)
			{
				_logger?.WriteWarning("No IPv4 default gateway found");
				return (LocalIP != null, routers);
			}
			if (!IsPrivateIP(gateway))
			{
				// The gateway itself is public: no NAT in the path.
				IspIP = gateway;
				return (true, routers);
			}
			routers.Add(gateway);

			string target = CommandLine.Get("multinattracetarget");
			if (string.IsNullOrEmpty(target))
				return (true, routers);

			IPAddress targetip;
			try
			{
				targetip = (await Dns.GetHostAddressesAsync(target)).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
			}
			catch (SocketException e)
			{
				_logger?.WriteWarning($"Could not resolve trace target {target}: {e.Message}");
				return (false, routers);
			}
			if (targetip == null)
				return (false, routers);

			using var ping = new Ping();
			var buffer = new byte[32];
			for (int ttl = 2; ttl <= MaxHops; ttl++)
			{
				PingReply reply;
				try
				{
					reply = await ping.SendPingAsync(targetip, PingTimeoutMs, buffer, new PingOptions(ttl, true));
				}
				catch (PingException e)
				{
					_logger?.WriteWarning($"Trace ping with TTL {ttl} failed: {e.Message}");
					return (false, routers);
				}
				if (reply.Status != IPStatus.TtlExpired && reply.Status != IPStatus.Success)
					continue;
				var hop = reply.Address;
				if (!IsPrivateIP(hop))
				{
					IspIP = hop;
					return (true, routers);
				}
				if (!routers.Contains(hop))
					routers.Add(hop);
				if (reply.Status == IPStatus.Success)
					return (true, routers);
			}
			return (true, routers);
		}

		/// <summary>
		/// RFC 1918 ranges, link-local and loopback, and the carrier-grade NAT range.
		/// </summary>
		public static bool IsPrivateIP(IPAddress ip)
		{
			if (ip == null || ip.AddressFamily != AddressFamily.InterNetwork)
				return false;
			var b = ip.GetAddressBytes();
			return b[0] == 10
				|| (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
				|| (b[0] == 192 && b[1] == 168)
				|| (b[0] == 169 && b[1] == 254)
				|| b[0] == 127
				|| IsCGNAT(ip);
		}

		/// <summary>
		/// The shared address space of carrier-grade NAT, 100.64.0.0/10.
		/// </summary>
		public static bool IsCGNAT(IPAddress ip)
		{
			if (ip == null || ip.AddressFamily != AddressFamily.InterNetwork)
				return false;
			var b = ip.GetAddressBytes();
			return b[0] == 100 && b[1] >= 64 && b[1] <= 127;
		}
	}

	/// <summary>
	/// Finds open TCP ports on a router by connecting to them, many at a time, each attempt
	/// limited to a short timeout.
	/// </summary>
	public static class PortScanner
	{
		const int ConnectTimeoutMs = 300;
		const int Parallel = 64;

		static MultiNatLogger _logger;

		public static void SetLogger(MultiNatLogger logger)
		{
			_logger = logger;
		}

		public static async Task<List<int>> FindOpenPorts(string ip, IEnumerable<int> ports)
		{
			var address = IPAddress.Parse(ip);
			var open = new List<int>();
			foreach (var chunk in ports.Chunk(Parallel))
			{
				var results = await Task.WhenAll(chunk.Select(async port => (port, isopen: await IsOpen(address, port))));
				open.AddRange(results.Where(r => r.isopen).Select(r => r.port));
			}
			open.Sort();
			return open;
		}

		public static Task<List<int>> DeepPortScan(string ip, int from, int to)
		{
			_logger?.WriteInfo($"Scanning ports {from} to {to} on {ip}");
			return FindOpenPorts(ip, Enumerable.Range(from, to - from + 1));
		}

		static async Task<bool> IsOpen(IPAddress address, int port)
		{
			using var client = new TcpClient();
			using var cts = new CancellationTokenSource(ConnectTimeoutMs);
			try
			{
				await client.ConnectAsync(address, port, cts.Token);
				return true;
			}
			catch (Exception e) when (e is SocketException || e is OperationCanceledException)
			{
				return false;
			}
		}
	}
}
