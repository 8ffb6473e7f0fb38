/*
 * Sends a device map as JSON to a registration endpoint; the constructor sets up the base proxy
 * and SendDeviceMap posts through it.
 */
using System;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.ServiceProxies.DeviceMapService {
    public class Proxy : BaseProxy {
        public static string OverrideBaseUrl;
        public static string Environment;

        /// <summary>
        /// The static fields are passed as lambdas, so the base reads their values whenever it
        /// calls them rather than copying them here.
        /// </summary>
        public Proxy(string baseurl = null)
            : base("https://device-map.service.example/", 1, "devicemapserver", () => OverrideBaseUrl, () => Environment, baseurl, null, null) {
        }

        public async Task<Result<JDictionary>> SendDeviceMap(JDictionary post_data) {
			return await this.PostJSON(@"register", post_data, System.Threading.CancellationToken.None);
		}
    }
}
