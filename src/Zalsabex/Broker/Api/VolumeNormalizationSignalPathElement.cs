/*
 * Signal path step reporting the applied normalization gain in decibels.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface VolumeNormalizationSignalPathElement {
    double GainDb { get; }
}

}
