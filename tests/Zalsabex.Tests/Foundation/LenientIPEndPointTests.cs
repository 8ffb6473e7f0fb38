/*
 * Checks that LenientIPEndPoint.Create reads a serialized address of either family and returns its
 * address and port. A plain IPEndPoint rejects an address whose family differs from its own.
 */
using System.Net;
using Xunit;

namespace Zalsabex.Tests.Foundation
{
    public class LenientIPEndPointTests
    {
        [Fact]
        public void Create_ReadsAnAddressOfTheOtherFamily()
        {
            var v6 = new global::Base.LenientIPEndPoint(IPAddress.IPv6Any, 0);
            var v4 = new global::Base.LenientIPEndPoint(IPAddress.Any, 0);

            var fromV4 = (IPEndPoint)v6.Create(new IPEndPoint(IPAddress.Loopback, 5).Serialize());
            var fromV6 = (IPEndPoint)v4.Create(new IPEndPoint(IPAddress.IPv6Loopback, 6).Serialize());

            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5), fromV4);
            Assert.Equal(new IPEndPoint(IPAddress.IPv6Loopback, 6), fromV6);
            // The created endpoint is itself a LenientIPEndPoint, not a plain IPEndPoint.
            Assert.IsType<global::Base.LenientIPEndPoint>(fromV4);
        }
    }
}
