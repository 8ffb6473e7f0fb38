/*
 * Declares two modes with fixed values, and Full, at zero, is the default.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum GetPerformerMode {
        Full                = 0,
        Basic               = 1,
    }
}
