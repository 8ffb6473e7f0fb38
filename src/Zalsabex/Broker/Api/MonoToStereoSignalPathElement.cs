/*
 * Declares four empty marker interfaces for signal path elements, each carrying the Remoting.ByRef
 * attribute.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface MonoToStereoSignalPathElement {
}

[Remoting.ByRef]
public interface MQBPreserveSignalPathElement {
}

[Remoting.ByRef]
public interface InvertPhaseSignalPathElement {
}

[Remoting.ByRef]
public interface DownmixToMonoSignalPathElement {
}

}
