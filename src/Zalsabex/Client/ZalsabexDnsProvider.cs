using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Base;
using Zalsabex.BitsManagement;
using static Base.EasyHttp;

namespace Zalsabex.Client
{
    /// <summary>
    /// The name lookup EasyHttp connects through: the system resolver's first IPv4 address, else
    /// its first address. The system resolver tells no time to live, so a result is good for a
    /// minute. A failed lookup answers Failure and EasyHttp falls back to its own resolution.
    /// </summary>
    internal class ZalsabexDnsProvider : IDnsProvider
    {
        readonly Bit _bit_debug = Bits.Get("zalsabex.debug.roondns");

        public async Task<DnsResult> Query(string hostname, CancellationToken canceltoken = default(CancellationToken))
        {
            try
            {
                var addrs = await Dns.GetHostAddressesAsync(hostname, canceltoken);
                var addr = addrs.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addrs.FirstOrDefault();
                if (addr == null)
                    return DnsResult.Failure;
                if (_bit_debug.GetBool(false))
                    Log.WriteInfo("[roondns] {0} -> {1}", hostname, addr);
                return new DnsResult { IsSuccess = true, Address = addr, Expiration = DateTime.UtcNow.AddMinutes(1), Info = "system resolver" };
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                if (_bit_debug.GetBool(false))
                    Log.WriteInfo("[roondns] {0} failed: {1}", hostname, e.Message);
                return DnsResult.Failure;
            }
        }
    }
}
