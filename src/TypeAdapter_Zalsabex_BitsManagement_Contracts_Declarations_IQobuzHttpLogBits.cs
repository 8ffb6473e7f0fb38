/*
 * Returns QobuzDebug from an IQobuzHttpLogBits receiver, converted to a Value by the supplied
 * binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IQobuzHttpLogBits
{
    public static Value property_get_QobuzDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IQobuzHttpLogBits)@this).QobuzDebug);
}
