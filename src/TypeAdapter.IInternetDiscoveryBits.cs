/*
 * Exposes the ExpirationTimeMinutes, RefreshIntervalMinutes and Enabled properties of an
 * IInternetDiscoveryBits receiver to the Zendazo runtime. Each one goes through a cast of the
 * object receiver and then binding.MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for IInternetDiscoveryBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IInternetDiscoveryBits
{
    public static Value property_get_ExpirationTimeMinutes(Binding binding, object receiver)
    {
        // The property is read anew on every call, and nothing is cached in this adapter.
        var typed = (IInternetDiscoveryBits)receiver;
        return binding.MakeDynamic(typed.ExpirationTimeMinutes);
    }

    public static Value property_get_RefreshIntervalMinutes(Binding binding, object receiver)
    {
        var typed = (IInternetDiscoveryBits)receiver;
        return binding.MakeDynamic(typed.RefreshIntervalMinutes);
    }

    public static Value property_get_Enabled(Binding binding, object receiver)
    {
        var typed = (IInternetDiscoveryBits)receiver;
        return binding.MakeDynamic(typed.Enabled);
    }
}
