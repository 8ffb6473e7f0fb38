/*
 * Wraps SlurpDebug of an IMusicLogBits receiver as a Value via the supplied binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMusicLogBits
{
    public static Value property_get_SlurpDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMusicLogBits)@this).SlurpDebug);
}
