using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Wraps the single setting of IZalsabexApiRegistryBits; the receiver must implement that interface
/// or the cast throws.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IZalsabexApiRegistryBits
{
    public static Value property_get_DisplayKeepaliveSeconds(Binding lbinding, object @this) => lbinding.MakeDynamic(((IZalsabexApiRegistryBits)@this).DisplayKeepaliveSeconds);
}
