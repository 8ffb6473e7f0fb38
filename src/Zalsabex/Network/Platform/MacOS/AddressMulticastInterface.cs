/*
 * Gives macOS a multicast interface type that takes all its behavior from the shared base class.
 */
using Zalsabex.Network.Platform.Shared;

namespace Zalsabex.Network.Platform.MacOS;

public sealed class AddressMulticastInterface : AddressMulticastInterfaceBase
{
    public AddressMulticastInterface()
    {
    }
}
