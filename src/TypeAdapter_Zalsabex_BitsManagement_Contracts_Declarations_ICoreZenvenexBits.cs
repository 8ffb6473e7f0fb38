using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Adapter for ICoreZenvenexBits; the three platform ids are distinct settings that scripts choose
/// between.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICoreZenvenexBits
{
    public static Value property_get_LossyPlatformid(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreZenvenexBits)@this).LossyPlatformid);
    public static Value property_get_LosslessMenulowPlatformid(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreZenvenexBits)@this).LosslessMenulowPlatformid);
    public static Value property_get_LosslessMenuhighPlatformid(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreZenvenexBits)@this).LosslessMenuhighPlatformid);
}
