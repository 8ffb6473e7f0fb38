/*
 * Holds a single mode, Default, which is zero and so the default value.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum GetBestTracksMode {
        Default                = 0,
    }
}
