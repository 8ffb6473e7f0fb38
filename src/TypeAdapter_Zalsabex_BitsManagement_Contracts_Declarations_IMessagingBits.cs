/*
 * Exposes RefreshIntervalMinutes and Enable from an IMessagingBits receiver. Each getter casts the
 * object argument and wraps the property through MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMessagingBits
{
    public static Value property_get_RefreshIntervalMinutes(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMessagingBits)@this).RefreshIntervalMinutes);
    public static Value property_get_Enable(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMessagingBits)@this).Enable);
}
