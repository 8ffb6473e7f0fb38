/*
 * Wraps the Debug property of an IExportLogBits receiver as a Value using the given binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IExportLogBits
{
    public static Value property_get_Debug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IExportLogBits)@this).Debug);
}
