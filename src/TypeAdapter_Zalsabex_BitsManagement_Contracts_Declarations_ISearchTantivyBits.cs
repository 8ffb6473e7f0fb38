/*
 * Returns CompactDeadRatio from an ISearchTantivyBits receiver as a Value, passed on exactly as
 * the property returns it.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ISearchTantivyBits
{
    public static Value property_get_CompactDeadRatio(Binding lbinding, object @this) => lbinding.MakeDynamic(((ISearchTantivyBits)@this).CompactDeadRatio);
}
