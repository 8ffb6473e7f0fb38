/*
 * Wraps the Debug property of an IMusicSearchLogBits receiver as a Value via the supplied binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMusicSearchLogBits
{
    public static Value property_get_Debug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMusicSearchLogBits)@this).Debug);
}
