/*
 * WiSA signal path step naming its subtype and device.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WisaSignalPathElement {
    string SubType { get; }
    string WisaDeviceName { get; }
}

}
