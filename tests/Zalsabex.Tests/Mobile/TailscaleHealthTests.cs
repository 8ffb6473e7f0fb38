using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Xunit;

namespace Zalsabex.Tests.Mobile
{
    public class TailscaleHealthTests
    {
        /// <summary>
        /// The client's status output is read into the status the mobile module shows: a running
        /// client is Ok, one with a warning that needs action is Unhealthy, a stopped one is Down,
        /// and output that is not the status JSON counts as Down too.
        /// </summary>
        [Fact]
        public void StatusOutput_IsClassifiedByBackendStateAndHealth()
        {
            Assert.Equal(TailscaleStatus.Ok, TailscaleHealth.Classify("Running", null, true));
            Assert.Equal(TailscaleStatus.Down, TailscaleHealth.Classify("Stopped", null, true));
            Assert.Equal(TailscaleStatus.NeedsLogin, TailscaleHealth.Classify("NeedsLogin", null, true));
            Assert.Equal(TailscaleStatus.Unknown, TailscaleHealth.Classify("NeedsLogin", null, false));
            Assert.Equal(TailscaleStatus.Unhealthy, TailscaleHealth.Classify("Running", new List<string> { "not connected to home DERP region 1" }, true));
            Assert.Equal(TailscaleStatus.Ok, TailscaleHealth.Classify("Running", new List<string> { "adding connmark rule: operation not supported" }, true));
            Assert.Equal(TailscaleStatus.Down, TailscaleHealth.ClassifyExec(false, "tailscaled is not running"));
            Assert.Equal(TailscaleStatus.Unknown, TailscaleHealth.ClassifyExec(true, null));
        }

        /// <summary>
        /// One abnormal reading is held back; it surfaces when it repeats, and a healthy reading
        /// surfaces at once and resets the streak.
        /// </summary>
        [Fact]
        public void AbnormalReading_SurfacesOnlyWhenRepeated()
        {
            var first = TailscaleHealth.Debounce(TailscaleStatus.Down, 0);
            Assert.Null(first.Surface);
            var second = TailscaleHealth.Debounce(TailscaleStatus.Down, first.Streak);
            Assert.Equal(TailscaleStatus.Down, second.Surface);

            var healthy = TailscaleHealth.Debounce(TailscaleStatus.Ok, second.Streak);
            Assert.Equal(TailscaleStatus.Ok, healthy.Surface);
            Assert.Equal(0, healthy.Streak);

            Assert.Equal(TailscaleStatus.Unhealthy, TailscaleHealth.Debounce(TailscaleStatus.Unhealthy, 0, immediate: true).Surface);
        }

        /// <summary>
        /// The other way to a reachable port: a NAT-PMP gateway's answer to a TCP mapping of the
        /// port (both ports and the lifetime in network order) completes the mapping with its
        /// lifetime.
        /// </summary>
        [Fact]
        public async Task NatPmpMappingAnswer_CompletesTheMappingWithItsLifetime()
        {
            var gateway = new Zalsabex.Broker.NAT_PMP.Device(null, IPAddress.Loopback);
            var mapping = gateway.MapPort(9330);
            byte[] answer = { 0, 128 + 2, 0, 0, 0, 0, 0, 100, 0x24, 0x72, 0x24, 0x72, 0, 0, 0x1C, 0x20 };

            gateway.OnData(null, answer, answer.Length);

            Assert.Same(mapping, await Task.WhenAny(mapping, Task.Delay(5000)));
            Assert.Equal(7200, (await mapping).Value);
        }
    }
}
