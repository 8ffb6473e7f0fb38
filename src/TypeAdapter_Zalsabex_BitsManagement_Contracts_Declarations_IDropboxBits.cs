/*
 * Wraps TokenRefreshSeconds of an IDropboxBits receiver as a Value, reading the property anew on
 * every call.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDropboxBits
{
    public static Value property_get_TokenRefreshSeconds(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDropboxBits)@this).TokenRefreshSeconds);
}
