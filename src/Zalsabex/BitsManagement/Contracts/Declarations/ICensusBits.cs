/*
 * Declares the census switches and epochs in the zalsabex.broker.music group. Two Phase 0 passes
 * share one epoch, a Phase 2 audio signature pass has its own epoch, and one target value picks
 * the dataset for both phases. Every member carries a prod generation, so each one is read at its
 * .prod path and not at the original key. The enable bits default to on, and both epochs default
 * to 10.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Shares the zalsabex.broker.music group with MusicLogBits, so key names across the two interfaces
/// must stay distinct.
/// </summary>
[BitGroup("zalsabex.broker.music")]
public interface ICensusBits : ITypedBitGroup
{
    [Bit("Run the Phase 0 audio signature bytes census pass. The two Phase 0 passes share one epoch, and each enable bit selects if its pass runs.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool Phase0AudioSignatureCensusBytesEnabled => true;

    [Bit("Run the Phase 0 storage backup size census pass. The two Phase 0 passes share one epoch, and each enable bit selects if its pass runs.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool Phase0StorageBackupSizeCensusEnabled => true;

    // Both Phase 0 passes submit on one row with one census_epoch, so a new epoch opens both
    // passes again. Set a different value here to report into the test dataset.
    [Bit("The epoch of the Phase 0 census. Both Phase 0 passes submit on one row with one census_epoch, so a new epoch opens both passes again. Staff change it to report into the test dataset.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public int Phase0CensusEpoch => 10;

    [Bit("Run the Phase 2 audio signature census pass. The pass reads the bit one time when it starts, and a pass that has started finishes.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public bool Phase2AudioSignatureCensusEnabled => true;

    /// <summary>
    /// Raising this epoch reopens only the Phase 2 pass. The Phase 0 passes stay on
    /// Phase0CensusEpoch.
    /// </summary>
    [Bit("The epoch of the Phase 2 audio signature census. It is independent of the Phase 0 epoch, so the two epochs can have different values.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public int Phase2AudioSignatureCensusEpoch => 10;

    /// <summary>
    /// This property has no body, so its default is the JSON null from DefaultJson. The values the
    /// description names are the strings stable and test.
    /// </summary>
    [Bit("[INFERRED] The dataset that the Phase 0 and Phase 2 census passes report into: \"stable\" or \"test\". Staff set it to report into the test dataset. The core logs an unknown value and uses the stable dataset.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    [DefaultJson("null")]
    object? CensusTarget { get; }
}
