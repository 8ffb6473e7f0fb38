/*
 * Returns the DeezerDebug property of an IDeezerHttpLogBits receiver, wrapped as a Value through
 * the given binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDeezerHttpLogBits
{
    public static Value property_get_DeezerDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDeezerHttpLogBits)@this).DeezerDebug);
}
