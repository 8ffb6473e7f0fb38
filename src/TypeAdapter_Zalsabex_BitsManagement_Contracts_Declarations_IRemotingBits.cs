/*
 * Exposes seven IRemotingBits properties as Value results. Each getter casts the object receiver
 * to IRemotingBits, reads one property and converts it with the binding's MakeDynamic. There are
 * no fields, so every call sees the receiver's current value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IRemotingBits
{
    public static Value property_get_OccupancySampleInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).OccupancySampleInterval);
    public static Value property_get_PendingCallsSampleInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).PendingCallsSampleInterval);
    public static Value property_get_ReapWarnThreshold(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).ReapWarnThreshold);
    /// <summary>
    /// No unit conversion happens here: each value, seconds or milliseconds alike, is passed to
    /// MakeDynamic exactly as the property returns it.
    /// </summary>
    public static Value property_get_CallTimeoutSecs(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).CallTimeoutSecs);
    public static Value property_get_UseInefficientHistoryBuffer(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).UseInefficientHistoryBuffer);
    public static Value property_get_ServerDeadPeerTimeoutMs(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).ServerDeadPeerTimeoutMs);
    public static Value property_get_LatencyAnalyticsEnabled(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRemotingBits)@this).LatencyAnalyticsEnabled);
}
