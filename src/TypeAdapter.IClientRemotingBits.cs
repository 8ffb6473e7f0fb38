/*
 * Exposes the single LatencyAnalyticsEnabled property of an IClientRemotingBits receiver to the
 * Zendazo runtime by casting the receiver and passing the value through binding.MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for IClientRemotingBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IClientRemotingBits
{
    public static Value property_get_LatencyAnalyticsEnabled(Binding binding, object receiver)
    {
        var typed = (IClientRemotingBits)receiver;
        return binding.MakeDynamic(typed.LatencyAnalyticsEnabled);
    }
}
