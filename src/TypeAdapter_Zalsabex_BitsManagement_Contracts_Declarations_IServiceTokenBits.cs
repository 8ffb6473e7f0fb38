/*
 * Returns TokenRefreshInterval from an IServiceTokenBits receiver, converted to a Value by the
 * supplied binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IServiceTokenBits
{
    public static Value property_get_TokenRefreshInterval(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServiceTokenBits)@this).TokenRefreshInterval);
}
