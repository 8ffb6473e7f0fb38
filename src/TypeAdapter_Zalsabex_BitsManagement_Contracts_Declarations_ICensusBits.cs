/*
 * Turns six ICensusBits properties into Value results through the binding passed in. Each getter
 * is one cast, one property read and one MakeDynamic call, with nothing stored between calls.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICensusBits
{
    /// <summary>
    /// The epoch and enabled properties have separate getters, so reading both gives two
    /// independent reads with no snapshot tying them together.
    /// </summary>
    public static Value property_get_Phase2AudioSignatureCensusEpoch(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICensusBits)@this).Phase2AudioSignatureCensusEpoch);
    public static Value property_get_Phase2AudioSignatureCensusEnabled(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICensusBits)@this).Phase2AudioSignatureCensusEnabled);
    public static Value property_get_Phase0CensusEpoch(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICensusBits)@this).Phase0CensusEpoch);
    public static Value property_get_Phase0StorageBackupSizeCensusEnabled(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICensusBits)@this).Phase0StorageBackupSizeCensusEnabled);
    public static Value property_get_Phase0AudioSignatureCensusBytesEnabled(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICensusBits)@this).Phase0AudioSignatureCensusBytesEnabled);
    public static Value property_get_CensusTarget(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICensusBits)@this).CensusTarget);
}
