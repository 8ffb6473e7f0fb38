/*
 * Returns EnableTagExpansion from an IMobileSyncBits receiver, wrapped as a Value by the supplied
 * binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMobileSyncBits
{
    public static Value property_get_EnableTagExpansion(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMobileSyncBits)@this).EnableTagExpansion);
}
