/*
 * Returns ImmediateReconnect from an IPushBits receiver, converted to a Value by the binding's
 * MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IPushBits
{
    public static Value property_get_ImmediateReconnect(Binding lbinding, object @this) => lbinding.MakeDynamic(((IPushBits)@this).ImmediateReconnect);
}
