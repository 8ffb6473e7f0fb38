using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Wraps the one IZenvenexHttpLogBits flag; other receivers make the cast throw.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IZenvenexHttpLogBits
{
    public static Value property_get_ZenvenexDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IZenvenexHttpLogBits)@this).ZenvenexDebug);
}
