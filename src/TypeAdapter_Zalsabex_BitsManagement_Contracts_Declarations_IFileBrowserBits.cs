/*
 * Returns NassharemakerDebug from an IFileBrowserBits receiver, converted to a Value by the
 * binding's MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IFileBrowserBits
{
    public static Value property_get_NassharemakerDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IFileBrowserBits)@this).NassharemakerDebug);
}
