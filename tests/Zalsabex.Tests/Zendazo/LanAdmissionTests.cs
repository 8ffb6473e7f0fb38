using System.Net;
using Zendazo.Api;
using Xunit;

namespace Zalsabex.Tests.ZendazoApi
{
    /// <summary>
    /// Who may reach the UI's REST API: loopback always; another peer only with the LAN switch on
    /// and a private or IPv4 link-local source; an admitted LAN peer that looks like a browser is
    /// refused and gets no CORS headers.
    /// </summary>
    public class LanAdmissionTests
    {
        [Theory]
        [InlineData("127.0.0.1", false, true)]
        [InlineData("::ffff:127.0.0.1", false, true)]
        [InlineData("192.168.1.20", false, false)]
        [InlineData("192.168.1.20", true, true)]
        [InlineData("172.31.0.5", true, true)]
        [InlineData("172.32.0.5", true, false)]
        [InlineData("fd12::1", true, true)]
        [InlineData("169.254.3.4", true, true)]
        [InlineData("8.8.8.8", true, false)]
        public void SourceGate(string peer, bool lanEnabled, bool allowed)
        {
            Assert.Equal(allowed, LanAdmission.IsSourceAllowed(IPAddress.Parse(peer), lanEnabled));
        }

        [Fact]
        public void BrowserShapedLanPeer_IsRefused_AndGetsNoCorsHeaders()
        {
            var lan = IPAddress.Parse("10.0.0.7");
            Assert.Equal(BrowserRefusal.CrossOrigin, LanAdmission.RefuseBrowserShaped(lan, "http://evil", "10.0.0.2"));
            Assert.Equal(BrowserRefusal.NamedHost, LanAdmission.RefuseBrowserShaped(lan, null, "zalsabex.local"));
            Assert.Equal(BrowserRefusal.None, LanAdmission.RefuseBrowserShaped(lan, null, "10.0.0.2"));
            Assert.Equal(BrowserRefusal.None, LanAdmission.RefuseBrowserShaped(IPAddress.Loopback, "http://x", "localhost"));
            Assert.Empty(LanAdmission.CorsHeaders(lan));
            Assert.NotEmpty(LanAdmission.CorsHeaders(IPAddress.Loopback));
        }
    }
}
