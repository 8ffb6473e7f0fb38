/*
 * Gives macOS an ARP table type built entirely on the Darwin base class.
 */
using Zalsabex.Network.Platform.Apple;

namespace Zalsabex.Network.Platform.MacOS;

public sealed class MacArpTable : DarwinArpTableBase
{
    public MacArpTable()
    {
    }
}
