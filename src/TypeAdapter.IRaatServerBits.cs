/*
 * Exposes the RaatmanagerJsonBits property of an IRaatServerBits receiver to the Zendazo runtime
 * by casting the receiver and returning binding.MakeDynamic of the value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for IRaatServerBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IRaatServerBits
{
    public static Value property_get_RaatmanagerJsonBits(Binding binding, object receiver)
    {
        var typed = (IRaatServerBits)receiver;
        return binding.MakeDynamic(typed.RaatmanagerJsonBits);
    }
}
