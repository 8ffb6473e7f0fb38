using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Radio picking settings.
/// </summary>
[BitGroup("zalsabex.broker.radio_v2")]
public interface IRadioV2Bits : ITypedBitGroup
{
    /// <summary>
    /// Null means the embedded genre rules CSV is used.
    /// </summary>
    [Bit("URL for loading genre rules CSV from a URL instead of using the embedded one. The below URL allow Dana/Lee to work on the spreadsheet in google docs + iterate by restarting broker. For most people, this should be unset/null, but Dana/Lee use it for working on the genre list.")]
    [DefaultJson("null")]
    object? GenreRulesCsvUrl { get; }

    // Controls the randomness of the picking algorithm.
    // Range is 0.0 to 1.0.
    // 1.0 can pick anything under the sun
    // 0.0 only picks the very closest stuff.
    // Actual meaning is ""the proportion of total similarity weight that is
    // taken into account"". Currently we think best values
    // are in the 0.2-0.5 range.
    [Bit("Controls the randomness of the picking algorithm. Range is 0.0 to 1.0. 1.0 can pick anything under the sun 0.0 only picks the very closest stuff. Actual meaning is \"the proportion of total similarity weight that is taken into account\". Currently we think best values are in the 0.2-0.5 range.")]
    public double Randomness => 0.5;
}
