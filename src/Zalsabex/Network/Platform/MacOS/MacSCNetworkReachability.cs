/*
 * Forwards each ISCNetworkReachability operation directly to the matching SystemConfiguration
 * framework function through P/Invoke. The methods are implemented explicitly, so callers reach
 * them only through the interface.
 */
using System;
using System.Runtime.InteropServices;
using Zalsabex.Network.Platform.Apple;

namespace Zalsabex.Network.Platform.MacOS;

internal sealed class MacSCNetworkReachability : ISCNetworkReachability
{
    /// <summary>
    /// Passes the IPv4 socket address by reference, so it is marshaled as a pointer to the struct.
    /// </summary>
    IntPtr ISCNetworkReachability.CreateWithAddress(IntPtr alloc, ref sockaddr_in addr)
        => Interop.SCNetworkReachabilityCreateWithAddress(alloc, ref addr);

    bool ISCNetworkReachability.SetCallback(IntPtr target, SCNetworkReachabilityCallBack cb, IntPtr context)
        => Interop.SCNetworkReachabilitySetCallback(target, cb, context);

    bool ISCNetworkReachability.ScheduleWithRunLoop(IntPtr target, IntPtr runloop, IntPtr runloopmode)
        => Interop.SCNetworkReachabilityScheduleWithRunLoop(target, runloop, runloopmode);

    bool ISCNetworkReachability.GetFlags(IntPtr target, ref SCNetworkReachabilityFlags flags)
        => Interop.SCNetworkReachabilityGetFlags(target, ref flags);

    /// <summary>
    /// Holds the extern declarations, and each one binds by name to the exported C function of the
    /// same name.
    /// </summary>
    private static class Interop
    {
        /// <summary>
        /// This is an absolute path into the framework bundle, and the library is loaded when one
        /// of these functions is first called.
        /// </summary>
        private const string LibraryPath = "/System/Library/Frameworks/SystemConfiguration.framework/Versions/Current/SystemConfiguration";

        [DllImport(LibraryPath)]
        internal static extern IntPtr SCNetworkReachabilityCreateWithAddress(
            IntPtr alloc,
            ref sockaddr_in addr);

        [DllImport(LibraryPath)]
        internal static extern bool SCNetworkReachabilitySetCallback(
            IntPtr target,
            SCNetworkReachabilityCallBack cb,
            IntPtr context);

        [DllImport(LibraryPath)]
        internal static extern bool SCNetworkReachabilityScheduleWithRunLoop(
            IntPtr target,
            IntPtr runloop,
            IntPtr runloopmode);

        [DllImport(LibraryPath)]
        internal static extern bool SCNetworkReachabilityGetFlags(
            IntPtr target,
            ref SCNetworkReachabilityFlags flags);
    }
}
