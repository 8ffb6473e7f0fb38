/*
 * Decides which addresses SOOD traffic may come from or be answered at, and where a reply to a
 * received announcement goes. ReplyEndpoint starts from the wire source, applies the
 * announcement's reply port and address, and then applies the same destination rules as
 * IsBadReplyDestination, allowing loopback only for traffic that arrived over loopback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Eldelin.SOOD
{
   // Address policy shared by everything that receives or sends SOOD.
   public static class SoodUtils
   {
      public static bool IsUnspecifiedSource(IPAddress addr)
      {
         // Null is not treated as unspecified. Callers that must reject null do it themselves.
         if (null == addr)
            return false;

         if (addr.Equals(IPAddress.Any))
            return true;

         if (addr.Equals(IPAddress.IPv6Any))
            return true;

         // IPv6 can write an IPv4 address a second way: "::ffff:0.0.0.0", which IPAddress does
         // not compare equal to Any.
         if (addr.IsIPv4MappedToIPv6 && addr.MapToIPv4().Equals(IPAddress.Any))
            return true;

         return false;
      }

      // Whether a SOOD reply may NOT be sent to this address: unspecified, loopback, multicast
      // and broadcast addresses have no single host behind them.
      public static bool IsBadReplyDestination(IPAddress addr)
      {
         return IsBadReplyDestination(addr, false);
      }

      // As above, but allowLoopback lets a loopback destination through.
      public static bool IsBadReplyDestination(IPAddress addr, bool allowLoopback)
      {
         // Runs before the null test, which is harmless because IsUnspecifiedSource returns false
         // for null. A null address is therefore never reported as bad.
         if (IsUnspecifiedSource(addr))
            return true;
         if (null == addr)
            return false;

         IPAddress check = IpAddressUtils.Normalize(addr);
         if (!allowLoopback && IpAddressUtils.IsLoopback(check))
            return true;

         byte[] ab = check.GetAddressBytes();

         // Multicast and broadcast.
         if (check.AddressFamily == AddressFamily.InterNetwork) {
            if (ab[0] >= 224 && ab[0] <= 239)
               return true;
            if (check.Equals(IPAddress.Broadcast))
               return true;
         }
         if (check.AddressFamily == AddressFamily.InterNetworkV6 && ab[0] == 0xFF)
            return true;   // ff00::/8

         return false;
      }

      // The endpoint a SOOD announcement may be answered at: the address it arrived from, moved
      // to its _replyport and _replyaddr when those are given, unless the result cannot be
      // reached. A loopback destination is allowed only when the announcement came over loopback.
      public static IPEndPoint ReplyEndpoint(IPEndPoint wireSource, IReadOnlyDictionary<string, string> props)
      {
         if (null == wireSource || IsUnspecifiedSource(wireSource.Address))
            return null;

         // Judged on the wire source, not on the final address. A loopback announcement may name a
         // LAN _replyaddr, but a LAN announcement cannot redirect a reply to loopback.
         bool loopback = IpAddressUtils.IsLoopback(wireSource.Address);

         IPEndPoint ep = wireSource;

         // A port outside 1 through 65535, or one that does not parse, is ignored and the wire
         // port is kept.
         if (props.TryGetValue("_replyport", out string port_text) &&
             int.TryParse(port_text, out int port) && port > 0 && port <= 65535) {
            ep = new IPEndPoint(ep.Address, port);
         }

         // The address is applied after the port, so a reply to the _replyaddr uses the overridden
         // port when one was given.
         if (props.TryGetValue("_replyaddr", out string reply) && IPAddress.TryParse(reply, out IPAddress reply_addr))
            ep = new IPEndPoint(reply_addr, ep.Port);

         return IsBadReplyDestination(ep.Address, loopback) ? null : ep;
      }
   }
}
