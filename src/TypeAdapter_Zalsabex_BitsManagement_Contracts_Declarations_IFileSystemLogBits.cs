/*
 * Returns CifsDebug from an IFileSystemLogBits receiver, converted to a Value by the supplied
 * binding's MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IFileSystemLogBits
{
    public static Value property_get_CifsDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IFileSystemLogBits)@this).CifsDebug);
}
