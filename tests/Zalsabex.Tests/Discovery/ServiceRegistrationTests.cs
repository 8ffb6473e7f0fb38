using System.Text;
using Base;
using Xunit;
using Zalsabex.Tests.Proxies;

namespace Zalsabex.Tests.Discovery
{
    [Collection("ServiceProxies")]
    public class ServiceRegistrationTests
    {
        /// <summary>
        /// What RAATServer's Main advertises reaches the discovery service as one device holding
        /// its service, and a removed device is unregistered.
        /// </summary>
        [Fact]
        public void DeviceAndService_AreRegistered_ThenRemovedDeviceUnregistered()
        {
            using var service = new LoopbackService(200, "application/json", Encoding.UTF8.GetBytes("{}"));
            ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var registration = new ServiceRegistration(new ServiceProxies.DiscoveryService.Proxy());
                registration.AddOrUpdateDevice("raatserver/u1", new[] { "addr:__ADDR__" }, new JDictionary { { "vendor", "V" } });
                registration.AddOrUpdateService("raatserver/u1", "com.example.tcp", new[] { "tcp://__LOCALADDR__:9200" }, null, new JDictionary { { "protocolVersion", 5 } });
                registration.ForceUpdate(true);

                Assert.Equal("/v1/register", service.PathAndQuery);
                var body = Encoding.UTF8.GetString(service.Body).Replace(" ", "");
                Assert.Contains("\"deviceId\":\"raatserver/u1\"", body);
                Assert.Contains("\"domains\":[\"addr:__ADDR__\"]", body);
                Assert.Contains("\"vendor\":\"V\"", body);
                Assert.Contains("\"serviceId\":\"com.example.tcp\"", body);
                Assert.Contains("\"localEndpoints\":[\"tcp://__LOCALADDR__:9200\"]", body);

                registration.RemoveDevice("raatserver/u1");
                registration.ForceUpdate(true);

                Assert.Equal("/v1/unregister", service.PathAndQuery);
                Assert.Equal("{\"deviceIds\":[\"raatserver/u1\"]}", Encoding.UTF8.GetString(service.Body).Replace(" ", ""));
            }
            finally
            {
                ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = null;
            }
        }
    }
}
