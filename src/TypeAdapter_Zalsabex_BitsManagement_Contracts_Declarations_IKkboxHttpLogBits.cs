/*
 * Returns KkboxDebug from an IKkboxHttpLogBits receiver, converted to a Value by the binding's
 * MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IKkboxHttpLogBits
{
    public static Value property_get_KkboxDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IKkboxHttpLogBits)@this).KkboxDebug);
}
