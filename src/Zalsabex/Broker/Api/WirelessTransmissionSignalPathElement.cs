/*
 * Wireless signal path step: sample rate, bit depth and an MQA flag.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WirelessTransmissionSignalPathElement {
    int SampleRate { get; }
    int BitsPerSample { get; }
    bool IsMqa { get; }
}

}
