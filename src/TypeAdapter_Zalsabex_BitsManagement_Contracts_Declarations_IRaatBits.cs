/*
 * Wraps FrontpanelTest of an IRaatBits receiver as a Value through the supplied binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IRaatBits
{
    public static Value property_get_FrontpanelTest(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRaatBits)@this).FrontpanelTest);
}
