/*
 * Exposes four ISearchBits properties as Value results. Each getter casts the object receiver,
 * reads one property and converts it with the binding's MakeDynamic, keeping nothing between
 * calls. A receiver of another type makes the cast throw.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ISearchBits
{
    public static Value property_get_SpellingRebuildReclaim(Binding lbinding, object @this) => lbinding.MakeDynamic(((ISearchBits)@this).SpellingRebuildReclaim);
    public static Value property_get_Engine(Binding lbinding, object @this) => lbinding.MakeDynamic(((ISearchBits)@this).Engine);
    public static Value property_get_Abtest(Binding lbinding, object @this) => lbinding.MakeDynamic(((ISearchBits)@this).Abtest);
    public static Value property_get_Requestlog(Binding lbinding, object @this) => lbinding.MakeDynamic(((ISearchBits)@this).Requestlog);
}
