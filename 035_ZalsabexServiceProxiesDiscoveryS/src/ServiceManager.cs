using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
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

        public static ServiceRegistration Registration => _registration.Value;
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
