/*
 * Signal path step whose upmixing mode is given as a plain string.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface UpmixingSignalPathElement {
    string Mode { get; }
}

}
