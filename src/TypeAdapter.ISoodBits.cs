/*
 * Exposes the ExtraScanAddresses property of an ISoodBits receiver to the Zendazo runtime by
 * casting the receiver and returning binding.MakeDynamic of the value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for ISoodBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ISoodBits
{
    public static Value property_get_ExtraScanAddresses(Binding binding, object receiver)
    {
        var typed = (ISoodBits)receiver;
        return binding.MakeDynamic(typed.ExtraScanAddresses);
    }
}
