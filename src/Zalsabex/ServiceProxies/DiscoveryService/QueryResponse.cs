/*
 * Parses the query reply: the devices array is turned into Device objects through Device.FromJson,
 * and ToJson writes them back under the same key.
 */
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class QueryResponse
    {
        /// <summary>
        /// Only reachable through FromJson, which Proxy.Query calls on a successful reply.
        /// </summary>
        private QueryResponse(
            object json
        )
        {
            this.devices = json.GetList<Device>("devices", x => Device.FromJson(x));
        }

        public JDictionary ToJson()
        {
            var result = new JDictionary();
            result.Add("devices", new JList(devices.Select(x => x.ToJson())));
            return result;
        }

        public static QueryResponse FromJson(object json)
        {
            return new QueryResponse(json);
        }

        public System.Collections.Generic.IList<Device> devices;
    }
}
