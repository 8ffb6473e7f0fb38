/*
 * Wired signal path step: sample rate, bit depth and an MQA flag.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WiredTransmissionSignalPathElement {
    int SampleRate { get; }
    int BitsPerSample { get; }
    bool IsMqa { get; }
}

}
