/*
 * Stands for a successful register reply; its constructor ignores the JSON, so no reply content is
 * kept.
 */
using Zalsabex.JSONExtensions;

namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class RegisterResponse
    {
        private RegisterResponse(
            object json
        )
        {
        }

        public static RegisterResponse FromJson(object json)
        {
            return new RegisterResponse(json);
        }
    }
}
