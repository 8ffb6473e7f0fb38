/*
 * Returns NetworkDropPercent from an IMetadataProxyBits receiver as a Value, passed on as read
 * with no range check or conversion of its own.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMetadataProxyBits
{
    public static Value property_get_NetworkDropPercent(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMetadataProxyBits)@this).NetworkDropPercent);
}
