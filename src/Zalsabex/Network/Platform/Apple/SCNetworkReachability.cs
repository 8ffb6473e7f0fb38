/*
 * Declares the SystemConfiguration reachability calls as an injectable interface, along with the
 * callback signature, the IPv4 socket address layout they take, and the reachability flag bits.
 * SystemConfigurationReachabilityBase uses all of these.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalsabex.Network.Platform.Apple;

public interface ISCNetworkReachability
{
    /// <summary>
    /// Takes the address by reference so the native call receives a pointer to the sequential
    /// struct.
    /// </summary>
    nint CreateWithAddress(nint alloc, ref sockaddr_in addr);
    bool SetCallback(nint target, SCNetworkReachabilityCallBack cb, nint context);
    bool ScheduleWithRunLoop(nint target, nint runloop, nint runloopmode);
    bool GetFlags(nint target, ref SCNetworkReachabilityFlags flags);
}

public delegate void SCNetworkReachabilityCallBack(nint target, SCNetworkReachabilityFlags flags, nint info);

[StructLayout(LayoutKind.Sequential)]
public struct sockaddr_in
{
    /// <summary>
    /// The fields add up to 16 bytes, with the 8-byte sin_zero.
    /// </summary>
    public byte sin_len;
    public byte sin_family;
    public ushort sin_port;
    public uint sin_addr;
    /// <summary>
    /// Stays private and unset; only its marshaled size of 8 bytes matters.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    byte[] sin_zero;
}

[Flags]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1707:Identifiers should not contain underscores", Justification = "Binding to native API; naming required.")]
public enum SCNetworkReachabilityFlags : uint
{
    kSCNetworkReachabilityFlagsTransientConnection = 1 << 0,
    kSCNetworkReachabilityFlagsReachable = 1 << 1,
    kSCNetworkReachabilityFlagsConnectionRequired = 1 << 2,
    kSCNetworkReachabilityFlagsConnectionOnTraffic = 1 << 3,
    kSCNetworkReachabilityFlagsInterventionRequired = 1 << 4,
    kSCNetworkReachabilityFlagsConnectionOnDemand = 1 << 5,
    kSCNetworkReachabilityFlagsIsLocalAddress = 1 << 16,
    kSCNetworkReachabilityFlagsIsDirect = 1 << 17,
    kSCNetworkReachabilityFlagsIsWWAN = 1 << 18,
    /// <summary>
    /// Alias with the same value, 8, as ConnectionOnTraffic.
    /// </summary>
    kSCNetworkReachabilityFlagsConnectionAutomatic = kSCNetworkReachabilityFlagsConnectionOnTraffic,
}
