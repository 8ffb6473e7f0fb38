/*
 * Offers one ordering, DatePlayed, which is zero and the default.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum HistoryOrdering {
        DatePlayed                  = 0,
    }
}
