/*
 * Watches reachability of the IPv4 any-address through the injected interface, reports the initial
 * flags once, then forwards every change from a static callback. Derived classes decide how to act
 * on flags and how to schedule the native target.
 */
using System.Runtime.InteropServices;
using Zalsabex.Network.Platform.Shared;

namespace Zalsabex.Network.Platform.Apple;

public abstract class SystemConfigurationReachabilityBase
    (ISCNetworkReachability scNetworkReachability)
  : NetworkReachabilityBase
{
    protected ISCNetworkReachability SCNetworkReachability => scNetworkReachability;
    /// <summary>
    /// Only the most recently started instance receives callbacks, because starting another one
    /// replaces this field.
    /// </summary>
    static SystemConfigurationReachabilityBase? __watching;
    /// <summary>
    /// The delegate is kept in a static field so it stays reachable while native code may call it.
    /// </summary>
    static SCNetworkReachabilityCallBack? __cb;
    nint _ref;

    protected override void Start()
    {
        __watching = this;
        __cb = __Callback;

        var sai = new sockaddr_in
        {
            sin_len = (byte)Marshal.SizeOf<sockaddr_in>(),
            sin_family = 2,
            sin_port = 0,
            sin_addr = 0,
        };
        _ref = SCNetworkReachability.CreateWithAddress(0, ref sai);
        // If reading the flags fails, flags stays 0 and is still passed to Answer.
        TryGetFlags(out var flags);
        Answer(flags, false);
        // Registers the callback only after the initial Answer, so that call is reported with
        // changed false.
        SCNetworkReachability.SetCallback(_ref, __cb, 0);
        Schedule(_ref);
    }

    protected abstract void Answer(SCNetworkReachabilityFlags flags, bool changed);
    protected abstract void Schedule(nint target);

    protected bool TryGetFlags(out SCNetworkReachabilityFlags flags)
    {
        flags = 0;
        return SCNetworkReachability.GetFlags(_ref, ref flags);
    }

    static void __Callback(nint target, SCNetworkReachabilityFlags flags, nint info)
    {
        __watching!.Answer(flags, true);
    }
}
