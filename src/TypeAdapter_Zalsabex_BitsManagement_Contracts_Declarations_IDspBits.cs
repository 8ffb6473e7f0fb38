/*
 * Exposes the Sonarworks and RadianceDev properties of an IDspBits receiver as Value results, each
 * by a cast, a property read and a MakeDynamic call.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDspBits
{
    public static Value property_get_Sonarworks(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDspBits)@this).Sonarworks);
    public static Value property_get_RadianceDev(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDspBits)@this).RadianceDev);
}
