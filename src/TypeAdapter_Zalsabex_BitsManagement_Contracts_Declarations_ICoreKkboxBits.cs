/*
 * Wraps the single ICoreKkboxBits property as a Value by casting the receiver and passing the
 * property to MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICoreKkboxBits
{
    public static Value property_get_AlwaysLogoutOnTokenRefreshFailure(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreKkboxBits)@this).AlwaysLogoutOnTokenRefreshFailure);
}
