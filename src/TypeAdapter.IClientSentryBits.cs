/*
 * Exposes the Dsn property of an IClientSentryBits receiver to the Zendazo runtime by casting the
 * object receiver and returning binding.MakeDynamic of the value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for IClientSentryBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IClientSentryBits
{
    public static Value property_get_Dsn(Binding binding, object receiver)
    {
        var typed = (IClientSentryBits)receiver;
        return binding.MakeDynamic(typed.Dsn);
    }
}
