using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.ServiceProxies.DiscoveryService;

namespace Zalsabex
{
    /// <summary>
    /// The process's link to the discovery service. Registration holds the devices and services
    /// this process advertises and keeps them registered through the discovery service proxy.
    /// </summary>
    public static class ServiceManager
    {
        static readonly Lazy<ServiceRegistration> _registration = new Lazy<ServiceRegistration>(() => new ServiceRegistration(new Proxy()));
        static readonly Lazy<ServiceDiscoveryClient> _client = new Lazy<ServiceDiscoveryClient>(() => new ServiceDiscoveryClient(new Proxy()));

        public static ServiceRegistration Registration => _registration.Value;
        public static ServiceDiscoveryClient Client => _client.Value;
    }

    /// <summary>
    /// Finds devices other processes registered with the discovery service. A query asks once when
    /// it is made and again on each Refresh, until it is stopped.
    /// </summary>
    public class ServiceDiscoveryClient
    {
        readonly Proxy _proxy;
        readonly List<ServiceInternetDiscoveryQuery> _queries = new List<ServiceInternetDiscoveryQuery>();

        public ServiceDiscoveryClient(Proxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Devices in any of the domains that offer any of the services; each one found is
        /// reported through the query's DeviceFound.
        /// </summary>
        public ServiceInternetDiscoveryQuery Query(IEnumerable<string> serviceids, IEnumerable<string> domains)
        {
            var query = new ServiceInternetDiscoveryQuery(this, serviceids, domains);
            lock (_queries) _queries.Add(query);
            query.Run(_proxy);
            return query;
        }

        public void Refresh()
        {
            List<ServiceInternetDiscoveryQuery> queries;
            lock (_queries) queries = _queries.ToList();
            foreach (var query in queries)
                query.Run(_proxy);
        }

        internal void Remove(ServiceInternetDiscoveryQuery query)
        {
            lock (_queries) _queries.Remove(query);
        }
    }

    public class ServiceInternetDiscoveryQuery
    {
        readonly ServiceDiscoveryClient _client;
        readonly List<string> _serviceids;
        readonly List<string> _domains;
        readonly CancellationTokenSource _stop = new CancellationTokenSource();
        int _running;

        internal ServiceInternetDiscoveryQuery(ServiceDiscoveryClient client, IEnumerable<string> serviceids, IEnumerable<string> domains)
        {
            _client = client;
            _serviceids = serviceids.ToList();
            _domains = domains.ToList();
        }

        public event Action<ServiceInternetDiscoveryQuery, ServiceInternetDiscoveryDevice> DeviceFound;

        /// <summary>
        /// True while an ask is on its way; it turns false when the answer is in, or at Stop.
        /// </summary>
        public bool IsRunning => !_stop.IsCancellationRequested && Volatile.Read(ref _running) > 0;

        /// <summary>
        /// No more asks and no more devices reported, an ask under way included.
        /// </summary>
        public void Stop()
        {
            _client.Remove(this);
            _stop.Cancel();
        }

        internal async void Run(Proxy proxy)
        {
            if (_stop.IsCancellationRequested)
                return;
            Interlocked.Increment(ref _running);
            try
            {
                var request = new QueryRequest { domains = _domains.ToList(), serviceIds = _serviceids.ToList() };
                var result = await proxy.Query(request, _stop.Token).ConfigureAwait(false);
                if (!result.IsSuccess)
                {
                    if (!_stop.IsCancellationRequested)
                        Eldelin.Debug.WriteWarning("[discovery] query failed: {0}", result);
                    return;
                }
                foreach (var device in result.Value.devices)
                {
                    if (_stop.IsCancellationRequested)
                        return;
                    DeviceFound?.Invoke(this, new ServiceInternetDiscoveryDevice(device));
                }
            }
            catch (Exception e)
            {
                if (!_stop.IsCancellationRequested)
                    Eldelin.Debug.WriteException("[discovery] query failed", e);
            }
            finally
            {
                Interlocked.Decrement(ref _running);
            }
        }
    }

    /// <summary>
    /// A device as the discovery service reported it.
    /// </summary>
    public class ServiceInternetDiscoveryDevice
    {
        internal ServiceInternetDiscoveryDevice(Device device)
        {
            DeviceId = device.deviceId;
            Properties = device.properties;
            Services = device.services.Select(x => new ServiceInternetDiscoveryService(x)).ToList();
        }

        public string DeviceId { get; }
        public JDictionary Properties { get; }
        public IList<ServiceInternetDiscoveryService> Services { get; }

        // The first local endpoint of the device's services: where it answers on the LAN.
        Uri Endpoint => Services.SelectMany(x => x.LocalEndpoints).Select(x => new Uri(x)).First();

        public System.Net.IPAddress Address => System.Net.IPAddress.Parse(Endpoint.Host);
        public int HttpPort => Endpoint.Port;

        // The same fields a box sends over SOOD (serial_number, device_vendor, ...), in the
        // camel case of the device properties (displayVersion).
        public string SerialNumber => Properties.GetOptString("serialNumber");
        public string DeviceVendor => Properties.GetOptString("deviceVendor");
        public string DeviceModel => Properties.GetOptString("deviceModel");
        public string DisplayVersion => Properties.GetOptString("displayVersion");
    }

    public class ServiceInternetDiscoveryService
    {
        internal ServiceInternetDiscoveryService(Service service)
        {
            ServiceId = service.serviceId;
            LocalEndpoints = service.localEndpoints;
            Properties = service.properties;
        }

        public string ServiceId { get; }
        public IList<string> LocalEndpoints { get; }
        public JDictionary Properties { get; }
    }

    /// <summary>
    /// The devices this process advertises, each with its services. Every change is sent to the
    /// discovery service in the background; a registration lasts Lifetime and is sent again at
    /// half of that, so it stays current while the process runs. Removed devices are unregistered
    /// with the next update.
    /// </summary>
    public class ServiceRegistration
    {
        static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        readonly Proxy _proxy;
        readonly object _lock = new object();
        readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        readonly HashSet<string> _removed = new HashSet<string>();
        readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);
        readonly Timer _timer;

        public ServiceRegistration(Proxy proxy)
        {
            _proxy = proxy;
            _timer = new Timer(_ => ForceUpdate(false), null, Timeout.Infinite, Timeout.Infinite);
        }

        Device _GetDevice(string deviceid)
        {
            if (!_devices.TryGetValue(deviceid, out var device))
            {
                device = new Device { deviceId = deviceid };
                _devices[deviceid] = device;
            }
            _removed.Remove(deviceid);
            return device;
        }

        /// <summary>
        /// Sets the device's domains (addresses) and properties, keeping its services.
        /// </summary>
        public void AddOrUpdateDevice(string deviceid, string[] domains, JDictionary properties)
        {
            lock (_lock)
            {
                var device = _GetDevice(deviceid);
                device.domains = (domains ?? new string[0]).ToList();
                device.properties = properties ?? new JDictionary();
            }
            ForceUpdate(false);
        }

        /// <summary>
        /// Adds the service to the device, or replaces the one with the same id; a device not yet
        /// added is made with no domains.
        /// </summary>
        public void AddOrUpdateService(string deviceid, string serviceid, string[] localendpoints, string[] publicendpoints, JDictionary properties)
        {
            lock (_lock)
            {
                var device = _GetDevice(deviceid);
                var service = device.services.FirstOrDefault(x => x.serviceId == serviceid);
                if (service == null)
                {
                    service = new Service { serviceId = serviceid };
                    device.services.Add(service);
                }
                service.localEndpoints = (localendpoints ?? new string[0]).ToList();
                service.publicEndpoints = (publicendpoints ?? new string[0]).ToList();
                service.properties = properties ?? new JDictionary();
            }
            ForceUpdate(false);
        }

        public void RemoveDevice(string deviceid)
        {
            lock (_lock)
            {
                if (_devices.Remove(deviceid))
                    _removed.Add(deviceid);
            }
        }

        /// <summary>
        /// Sends the current registrations now: with wait, returns once they are sent (or failed);
        /// without, sends in the background.
        /// </summary>
        public void ForceUpdate(bool wait)
        {
            var task = _Send();
            if (wait)
                task.Wait();
        }

        async Task _Send()
        {
            await _sending.WaitAsync().ConfigureAwait(false);
            try
            {
                RegisterRequest register = null;
                UnregisterRequest unregister = null;
                lock (_lock)
                {
                    if (_removed.Count > 0)
                    {
                        unregister = new UnregisterRequest { deviceIds = _removed.ToList() };
                        _removed.Clear();
                    }
                    if (_devices.Count > 0)
                    {
                        // Copies, so a change made while the request is sent does not reach it.
                        var expiration = DateTime.UtcNow + Lifetime;
                        register = new RegisterRequest { devices = _devices.Values.Select(x => new Device {
                            deviceId = x.deviceId,
                            expiration = expiration,
                            domains = x.domains,
                            properties = x.properties,
                            services = x.services.ToList(),
                        }).ToList() };
                    }
                }
                if (unregister != null)
                {
                    var result = await _proxy.Unregister(unregister).ConfigureAwait(false);
                    if (!result.IsSuccess)
                        Eldelin.Debug.WriteWarning("[discovery] unregister failed: {0}", result);
                }
                if (register != null)
                {
                    var result = await _proxy.Register(register).ConfigureAwait(false);
                    if (!result.IsSuccess)
                        Eldelin.Debug.WriteWarning("[discovery] register failed: {0}", result);
                    // Registered again at half the lifetime, whether or not this one went through.
                    _timer.Change(TimeSpan.FromTicks(Lifetime.Ticks / 2), Timeout.InfiniteTimeSpan);
                }
            }
            catch (Exception e)
            {
                Eldelin.Debug.WriteException("[discovery] update failed", e);
            }
            finally
            {
                _sending.Release();
            }
        }
    }
}
