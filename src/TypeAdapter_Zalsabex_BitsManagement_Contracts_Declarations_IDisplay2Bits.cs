/*
 * Wraps the Enabled property of an IDisplay2Bits receiver as a Value via the supplied binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDisplay2Bits
{
    public static Value property_get_Enabled(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDisplay2Bits)@this).Enabled);
}
