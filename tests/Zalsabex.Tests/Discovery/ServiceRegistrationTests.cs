/*
 * Points the discovery service proxy at a LoopbackService that answers every request with a fixed
 * status, content type and body. The service records the last request's path and body.
 * Registration and query clients are built on that proxy, so each test can assert the exact JSON a
 * call sends and how a reply is read back. The proxy's base URL is a static override, set before
 * the clients are made and cleared in finally.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Base;
using Xunit;
using Zalsabex.Tests.Proxies;

namespace Zalsabex.Tests.Discovery
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so no two tests can set the static
    /// OverrideBaseUrl at once.
    /// </summary>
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
            // Requests go to this base, which is why the recorded paths read /v1/register,
            // /v1/unregister and /v1/query.
            ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var registration = new ServiceRegistration(new ServiceProxies.DiscoveryService.Proxy());
                // The domain and endpoint strings reach the body exactly as given; the Contains
                // checks below find them verbatim.
                registration.AddOrUpdateDevice("raatserver/u1", new[] { "addr:__ADDR__" }, new JDictionary { { "vendor", "V" } });
                registration.AddOrUpdateService("raatserver/u1", "com.example.tcp", new[] { "tcp://__LOCALADDR__:9200" }, null, new JDictionary { { "protocolVersion", 5 } });
                // The assertions read the recorded request right after this call, so
                // ForceUpdate(true) has sent it by the time it returns.
                registration.ForceUpdate(true);

                Assert.Equal("/v1/register", service.PathAndQuery);
                // Spaces are stripped so the checks do not depend on how the serializer spaces its
                // JSON.
                var body = Encoding.UTF8.GetString(service.Body).Replace(" ", "");
                Assert.Contains("\"deviceId\":\"raatserver/u1\"", body);
                Assert.Contains("\"domains\":[\"addr:__ADDR__\"]", body);
                Assert.Contains("\"vendor\":\"V\"", body);
                Assert.Contains("\"serviceId\":\"com.example.tcp\"", body);
                Assert.Contains("\"localEndpoints\":[\"tcp://__LOCALADDR__:9200\"]", body);

                // After the removal, the next update sends only an unregister listing the device
                // id, with no properties or services.
                registration.RemoveDevice("raatserver/u1");
                registration.ForceUpdate(true);

                Assert.Equal("/v1/unregister", service.PathAndQuery);
                Assert.Equal("{\"deviceIds\":[\"raatserver/u1\"]}", Encoding.UTF8.GetString(service.Body).Replace(" ", ""));
            }
            finally
            {
                // Cleared even on failure, so later tests in the collection talk to their own
                // service.
                ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = null;
            }
        }

        /// <summary>
        /// A query reports each device the service answers with, through DeviceFound, and ends.
        /// </summary>
        [Fact]
        public void Query_ReportsFoundDevices()
        {
            // One device holding one service with one local endpoint and no public ones.
            var reply = Encoding.UTF8.GetBytes(
                "{\"devices\":[{\"deviceId\":\"raatserver/u1\",\"expiration\":\"2030-01-02T03:04:05Z\",\"domains\":[\"addr:1\"]," +
                "\"properties\":{\"vendor\":\"V\"},\"services\":[{\"serviceId\":\"com.example.tcp\",\"localEndpoints\":[\"tcp://127.0.0.1:9200\"],\"publicEndpoints\":[]}]}]}");
            using var service = new LoopbackService(200, "application/json", reply);
            ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var client = new ServiceDiscoveryClient(new ServiceProxies.DiscoveryService.Proxy());
                var found = new List<ServiceInternetDiscoveryDevice>();
                using var done = new ManualResetEventSlim();
                var query = client.Query(new[] { "com.example.tcp" }, new[] { "addr:__ADDR__" });
                // The list is locked because DeviceFound can run on another thread; done wakes the
                // waiting test.
                query.DeviceFound += (q, device) => { lock (found) found.Add(device); done.Set(); };

                // Bounded wait: a query that never reports fails after ten seconds instead of
                // hanging.
                Assert.True(done.Wait(10000));
                var d = Assert.Single(found);
                Assert.Equal("raatserver/u1", d.DeviceId);
                Assert.Equal("V", d.Properties["vendor"]);
                Assert.Equal("tcp://127.0.0.1:9200", Assert.Single(Assert.Single(d.Services).LocalEndpoints));
                Assert.Equal("/v1/query", service.PathAndQuery);
                // The query body carries the requested domains and service ids.
                Assert.Equal("{\"domains\":[\"addr:__ADDR__\"],\"serviceIds\":[\"com.example.tcp\"]}", Encoding.UTF8.GetString(service.Body).Replace(" ", ""));
                // After Stop the query reports that it is no longer running.
                query.Stop();
                Assert.False(query.IsRunning);
            }
            finally
            {
                ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = null;
            }
        }
    }
}
