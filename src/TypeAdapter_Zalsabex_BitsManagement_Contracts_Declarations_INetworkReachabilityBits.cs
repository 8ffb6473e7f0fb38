/*
 * Exposes four INetworkReachabilityBits properties as Value results. Each getter casts the object
 * receiver, reads one property and passes it to the binding's MakeDynamic, keeping no state.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_INetworkReachabilityBits
{
    public static Value property_get_AvailabilityPollInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((INetworkReachabilityBits)@this).AvailabilityPollInterval);
    /// <summary>
    /// ThrottleRateInterval and ThrottleMinInterval are read by separate calls, so no relation
    /// between them is checked here.
    /// </summary>
    public static Value property_get_ThrottleRateInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((INetworkReachabilityBits)@this).ThrottleRateInterval);
    public static Value property_get_ThrottleMinInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((INetworkReachabilityBits)@this).ThrottleMinInterval);
    public static Value property_get_SimulateNetworkReachability(Binding lbinding, object @this) => lbinding.MakeDynamic(((INetworkReachabilityBits)@this).SimulateNetworkReachability);
}
