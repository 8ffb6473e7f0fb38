/*
 * Declares the zalsabex.app bit group with one integer: the throttle window, in seconds, for
 * internet service-discovery queries, with a default of 30.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.app")]
public interface IAppBits : ITypedBitGroup
{
    /// <summary>
    /// The Clamp floor of 0 rules out negative windows, and the ceiling is int.MaxValue seconds.
    /// The window is fixed per query object, so a running query keeps the value it started with.
    /// </summary>
    [Bit("[INFERRED] The minimum time between internet service-discovery queries from one query object. A query inside the window is not dropped: it runs once at the end of the window, and further requests during the wait are absorbed into that one call. This limits the load when every network reachability change re-runs all open queries. The value is captured when the query object is created, so a change affects only queries created later.")]
    [Unit("s")]
    [Clamp(0, int.MaxValue)]
    public int InternetDiscoveryQueryThrottleSeconds => 30;
}
