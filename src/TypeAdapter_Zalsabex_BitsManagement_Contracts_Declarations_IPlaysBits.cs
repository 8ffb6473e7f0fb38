/*
 * Returns TestingThresholdSeconds from an IPlaysBits receiver as a Value, read afresh on each
 * call.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IPlaysBits
{
    public static Value property_get_TestingThresholdSeconds(Binding lbinding, object @this) => lbinding.MakeDynamic(((IPlaysBits)@this).TestingThresholdSeconds);
}
