/*
 * Signal path step carrying a source and a target bits per sample.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface TruncateSignalPathElement {
    int FromBitsPerSample { get; }
    int ToBitsPerSample { get; }
}

}
