/*
 * None, at zero, is the default, and each of the other four reasons has its own fixed nonzero
 * value.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum InvalidVersionReason {
        None                    = 0,
        IncompatibleProtocol    = 1,
        IncompatibleBranch      = 2,
        VersionLocked           = 3,
        InvalidVersion          = 4,
    }
}
