using System.Collections.Generic;
using System.Linq;

namespace Eldelin
{
    /// <summary>
    /// The TCP port ranges the broker's listeners try in order, taking the first free port. The
    /// extension API and the app's own servers keep to fixed blocks so that firewalls can name
    /// them; short-lived servers (cast, HQPlayer streams) take whatever port the system gives.
    /// </summary>
    public static class ZalsabexPorts
    {
        public static IEnumerable<int> ApiPortRange => Enumerable.Range(9200, 10);

        public static IEnumerable<int> AppSpecificPortRange => Enumerable.Range(9210, 40);

        /// <summary>Port 0: the system picks a free ephemeral port.</summary>
        public static IEnumerable<int> EphemeralPortRange => new[] { 0 };
    }
}
