/*
 * Digital volume step with a gain in dB plus subtype, value and display mode strings.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface DigitalVolumeSignalPathElement
    {
        double GainDb { get; }
        string SubType { get; }
        string Value { get; }
        string DisplayMode { get; }
    }
}
