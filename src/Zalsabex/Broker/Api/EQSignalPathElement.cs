/*
 * Signal path step for an equalizer, with a subtype and an optional gain in dB.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface EQSignalPathElement
    {
        string Subtype { get; }
        double? GainDb { get; }
    }
}
