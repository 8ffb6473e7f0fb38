/*
 * Four placement choices, and Beginning, at zero, is the default value.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum InsertionPoint {
        Beginning = 0,
        End = 1,
        After = 2,
        Before = 3,
    }
}
