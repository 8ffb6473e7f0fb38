/*
 * Holds one mode, Works, which is zero and so the default value.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum GetWorksMode {
        Works                = 0,
    }
}
