/*
 * Exposes three IMqaBits properties as Value results. Each getter casts the receiver, reads its
 * property fresh and lets the binding's MakeDynamic produce the Value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMqaBits
{
    public static Value property_get_SettingForMqaUsbSupport(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMqaBits)@this).SettingForMqaUsbSupport);
    public static Value property_get_HidBlacklist(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMqaBits)@this).HidBlacklist);
    public static Value property_get_Decoder(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMqaBits)@this).Decoder);
}
