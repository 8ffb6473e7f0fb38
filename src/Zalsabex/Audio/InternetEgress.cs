using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Base;

namespace Zalsabex.Audio
{
	// Egress guard for the internet channels: rejects destinations that
	// resolve to loopback, private, link-local or reserved addresses.
	public static class InternetEgress
	{
		// IP-literal form of the deny-list. Centralised so the URL check
		// and the resolver check share one predicate.
		// IPv4: 0.0.0.0/8, 127/8, 10/8, 172.16/12, 192.168/16,
		//       169.254/16 (link-local + cloud metadata),
		//       100.64/10 (CGNAT), 192.0.0/24, 198.18/15,
		//       224/4 (multicast) and 240/4 (reserved).
		// IPv6: ::, ::1, ::/96, fe80::/10, fc00::/7, fec0::/10, ff00::/8.
		// NAT64 (64:ff9b::/96): extract embedded IPv4, recurse.
		// IPv4-mapped IPv6 (::ffff:0:0/96): unwrap, recurse.
		// 6to4 (2002::/16): extract embedded IPv4, recurse.
		public static bool IsBlockedIp(IPAddress ip)
		{
			// A null address counts as blocked, so callers that fail to parse or resolve never
			// fall through to an allowed destination.
			if (ip == null) return true;
			// Unwrap IPv4-mapped IPv6 to its embedded IPv4.
			if (ip.IsIPv4MappedToIPv6) return IsBlockedIp(ip.MapToIPv4());
			byte[] p = ip.GetAddressBytes();
			if (ip.AddressFamily == AddressFamily.InterNetwork)
			{
				if (p[0] == 0)   return true;     // 0.0.0.0/8
				if (p[0] == 127) return true;     // 127/8
				if (p[0] == 10)  return true;     // 10/8
				if (p[0] == 172 && p[1] >= 16 && p[1] <= 31) return true;
				if (p[0] == 192 && p[1] == 168) return true;
				if (p[0] == 169 && p[1] == 254) return true;
				if (p[0] == 100 && p[1] >= 64 && p[1] <= 127) return true;  // CGNAT
				if (p[0] == 192 && p[1] == 0 && p[2] == 0)   return true;   // 192.0.0/24
				if (p[0] == 198 && (p[1] == 18 || p[1] == 19)) return true; // 198.18/15
				// One comparison covers both 224/4 and 240/4, including 255.255.255.255.
				if (p[0] >= 224) return true;     // 224/4 multicast + 240/4 reserved
				return false;
			}
			if (ip.AddressFamily == AddressFamily.InterNetworkV6)
			{
				if (IPAddress.IsLoopback(ip)) return true;             // ::1
				// The all-zero address is also matched by the 12-byte check below; the ordering
				// does not change the result.
				if (p.All(x => x == 0)) return true;                   // ::
				// IPv4-compatible ::/96 (all-zero first 12 bytes).
				if (p.Take(12).All(x => x == 0)) return true;
				// NAT64 64:ff9b::/96 -> embedded IPv4 at bytes 12..15
				if (p[0] == 0x00 && p[1] == 0x64 && p[2] == 0xff && p[3] == 0x9b)
					return IsBlockedIp(new IPAddress(p.Skip(12).ToArray()));
				// 6to4 2002::/16 -> embedded IPv4 at bytes 2..5
				if (p[0] == 0x20 && p[1] == 0x02)
					return IsBlockedIp(new IPAddress(p.Skip(2).Take(4).ToArray()));
				// These prefix checks run after the NAT64 and 6to4 branches, which return early
				// with the verdict for the embedded IPv4.
				if (p[0] == 0xfe && (p[1] & 0xc0) == 0x80) return true; // fe80::/10
				if ((p[0] & 0xfe) == 0xfc) return true;                 // fc00::/7 ULA
				if (p[0] == 0xfe && (p[1] & 0xc0) == 0xc0) return true; // fec0::/10 deprecated site-local
				if (p[0] == 0xff) return true;                          // ff00::/8 multicast
				return false;
			}
			// Any family other than IPv4 or IPv6 is refused rather than allowed.
			return true;
		}

		// Lexical-form check: extract the literal-IP host authority from a
		// scheme://host[:port]/path URL, normalise IPv6 brackets, and run
		// it through IsBlockedIp. Hostnames are not blocked here.
		public static bool IsBlockedUrlLiteral(string url)
		{
			if (string.IsNullOrEmpty(url)) return false;
			int p = url.IndexOf("://", StringComparison.Ordinal);
			if (p < 0) return false;
			string rest = url.Substring(p + 3);
			int sep = rest.IndexOfAny(new[] { '/', '?', '#' });
			string authority = sep >= 0 ? rest.Substring(0, sep) : rest;
			int at = authority.LastIndexOf('@');
			if (at >= 0) authority = authority.Substring(at + 1);
			string host = authority;
			if (host.StartsWith("[", StringComparison.Ordinal))
			{
				int close = host.IndexOf(']');
				if (close > 0) host = host.Substring(1, close - 1);
			}
			else
			{
				// Only unbracketed hosts reach here; the first colon starts the port.
				int colon = host.IndexOf(':');
				if (colon >= 0) host = host.Substring(0, colon);
			}
			// Host names that do not parse as an address return false and are left to the resolver
			// check.
			return IPAddress.TryParse(host, out IPAddress ip) && IsBlockedIp(ip);
		}

		// DNS-pinning helper: resolves the host once and checks every
		// returned address against EasyHttp.BlockedDestination.
		// Returns the resolved addresses (or null when no guard is
		// installed so the caller proceeds normally). Throws WebException
		// when nothing resolves or when any returned IP is on the deny-list.
		public static IPAddress[] PinnedOrNull(string host)
		{
			var guard = EasyHttp.BlockedDestination;
			// Without an installed guard or a host, null tells the caller to resolve on its own.
			if (guard == null || string.IsNullOrEmpty(host)) return null;
			IPAddress[] addrs;
			if (IPAddress.TryParse(host, out IPAddress literal))
				addrs = new[] { literal };
			else
				addrs = Dns.GetHostAddresses(host);
			if (addrs.Length == 0)
				throw new WebException("egress: cannot resolve " + host);
			// A single blocked address among the results refuses the whole host, not just that
			// entry.
			foreach (var a in addrs)
				if (guard(a))
					throw new WebException("egress to " + host + " refused by SSRF policy");
			return addrs;
		}
	}
}
