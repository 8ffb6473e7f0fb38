/*
 * Exposes ThrottleRateInterval and ThrottleMinInterval of an IQobuzBits receiver. They mirror the
 * getters of the same names for INetworkReachabilityBits but read a different interface.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IQobuzBits
{
    public static Value property_get_ThrottleRateInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((IQobuzBits)@this).ThrottleRateInterval);
    public static Value property_get_ThrottleMinInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((IQobuzBits)@this).ThrottleMinInterval);
}
