/*
 * Stands for a successful unregister reply; the constructor keeps nothing from the JSON it
 * receives.
 */
using Zalsabex.JSONExtensions;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class UnregisterResponse
    {
        private UnregisterResponse(
            object json
        )
        {
        }

        public static UnregisterResponse FromJson(object json)
        {
            return new UnregisterResponse(json);
        }
    }
}
