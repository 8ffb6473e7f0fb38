/*
 * Declares the Qobuz login retry throttle in zalsabex.broker.qobuz. By default it allows at least
 * 5 s between retries and a long-run average of 900 s, which is 15 minutes, and each value is
 * clamped to at most a day (86400 s).
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.qobuz")]
public interface IQobuzBits : ITypedBitGroup
{
    [Bit("Minimum time between Qobuz login retry attempts. ONLY CHANGE IF ACTIVELY TESTING QOBUZ NETWORK REACHABILITY ISSUES.")]
    [Unit("s")]
    [Clamp<double>(0.0, 86400.0)]
    public double ThrottleMinInterval => 5.0;

    [Bit("Max average rate of qobuz login retry attempts. ONLY CHANGE IF ACTIVELY TESTING QOBUZ NETWORK REACHABILITY ISSUES")]
    [Unit("s")]
    [Clamp<double>(0.001, 86400.0)]
    public double ThrottleRateInterval => 900.0;
}
