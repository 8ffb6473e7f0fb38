/*
 * Builds the register body: each Device in devices is serialized with Device.ToJson into a single
 * devices array.
 */
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class RegisterRequest
    {
        public RegisterRequest()
        {
            // Empty by default, so a request that is never filled sends an empty array.
            devices = new  System.Collections.Generic.List<Device>();
        }

        public JDictionary ToJson()
        {
            var result = new JDictionary();
            result.Add("devices", new JList(devices.Select(x => x.ToJson())));
            return result;
        }

        public System.Collections.Generic.IList<Device> devices;
    }
}
