/*
 * Generic DSP signal path step. Value, TruePeak and both sample rates are nullable, so check them
 * for null before use.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface DspSignalPathElement
    {
        string SubType { get; }
        string PresetKey { get; }
        string PresetName { get; }
        string ModeName { get; }
        string Model { get; }
        string StringValue { get; }
        double? Value { get; }
        double? TruePeak { get; }
        int? FromSampleRate { get; }
        int? ToSampleRate { get; }
    }
}
