/*
 * Lists the IPv4 addresses in the kernel's ARP cache by reading the routing table through sysctl
 * and walking the returned messages by hand. GetArpIPs first fetches a buffer, retrying when the
 * table grows between the size query and the read. It then steps from message to message using
 * each one's length prefix and keeps only entries on Ethernet, VLAN or bridge interfaces whose
 * six-byte hardware address is not broadcast, all-zero or IPv4 multicast. Duplicates collapse in a
 * set, and any sysctl failure yields an empty array.
 */
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace Zalsabex.Network.Platform.Apple;

public abstract class DarwinArpTableBase : IArpTable
{
    private const int CTL_NET = 4;
    private const int PF_ROUTE = 17;
    private const int AF_INET = 2;
    private const int NET_RT_FLAGS = 2;
    private const int RTF_LLINFO = 1024;

    private const int ENOMEM = 12;

    private const int IFT_ETHER     = 0x6;
    private const int IFT_L2VLAN    = 0x87;
    private const int IFT_BRIDGE    = 0xd1;
    private const int ETHER_ADDR_LEN = 6;

    private const int RT_MSGHDR_SIZE = 92;
    private const int SOCKADDR_DL_DATA = 8;

    private const int ARP_READ_ATTEMPTS = 8;

    [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "sysctl", SetLastError = true)]
    private static extern int sysctl_native(int[] name, uint namelen, byte[] oldp, ref nuint oldlenp, nint newp, nuint newlen);

    /// <summary>
    /// Overridable so a derived class can replace the native call; GetArpIPs goes only through this
    /// method.
    /// </summary>
    private protected virtual int sysctl(int[] name, uint namelen, byte[] oldp, ref nuint oldlenp, nint newp, nuint newlen)
        => sysctl_native(name, namelen, oldp, ref oldlenp, newp, newlen);

    /// <summary>
    /// Rounds a sockaddr length up to a multiple of four, with zero treated as four: 16 stays 16,
    /// and 5 becomes 1 + (4 | 3) = 8.
    /// </summary>
    private static int SA_SIZE(int sa_len) => sa_len == 0 ? 4 : 1 + ((sa_len - 1) | 3);

    public IPAddress[] GetArpIPs()
    {
        var ips = new HashSet<IPAddress>();
        // Asks for AF_INET routes that carry link-layer info, which are the ARP entries.
        int[] mib = [ CTL_NET, PF_ROUTE, 0, AF_INET, NET_RT_FLAGS, RTF_LLINFO ];

        nuint buflen = 0;
        byte[]? buffer = null;
        int err = -1;

        for (int i = 0; i < ARP_READ_ATTEMPTS; i++)
        {
            err = -1;
            // A size query that fails or reports zero bytes ends the loop with err still -1, so an
            // empty result is returned.
            if (sysctl(mib, (uint)mib.Length, null, ref buflen, nint.Zero, 0) < 0 || buflen == 0)
                break;

            // Adds an eighth of slack so entries added before the read still fit; for example, 800
            // bytes becomes 900.
            buflen += buflen / 8;
            buffer = new byte[(int)buflen];

            err = sysctl(mib, (uint)mib.Length, buffer, ref buflen, nint.Zero, 0);
            if (err == 0)
                break;

            // Only ENOMEM, meaning the buffer was still too small, is worth another size query and
            // read; any other error stops the loop.
            if (Marshal.GetLastPInvokeError() != ENOMEM)
                break;
        }

        if (err != 0)
            return [.. ips];

        // After a successful read, buflen holds the bytes actually written, not the allocated
        // size.
        int total = (int)buflen;
        int p = 0;

        while (p < total)
        {
            // The first two bytes of each message are its little-endian total length; a zero
            // length stops the walk so p cannot stall.
            int msgLen = buffer![p] | (buffer[p + 1] << 8);
            if (msgLen == 0) break;

            int dstSaOff = p + RT_MSGHDR_SIZE;
            // The link-layer sockaddr follows the destination sockaddr, padded to four bytes.
            int eaOff    = dstSaOff + SA_SIZE(buffer[dstSaOff]);

            if (buffer[dstSaOff + 1] == AF_INET)
            {
                // Reads the interface type, name length and address length from the link-layer
                // sockaddr at offsets 4, 5 and 6.
                int dlType = buffer[eaOff + 4];
                int dlNlen = buffer[eaOff + 5];
                int dlAlen = buffer[eaOff + 6];

                switch (dlType)
                {
                    case IFT_ETHER: break;
                    case IFT_L2VLAN: break;
                    case IFT_BRIDGE: break;
                    default: p += msgLen; continue;
                }

                if (dlAlen == ETHER_ADDR_LEN)
                {
                    // The hardware address follows the interface name within the link-layer
                    // sockaddr's data.
                    int macOff = eaOff + SOCKADDR_DL_DATA + dlNlen;
                    bool broadcast = buffer[macOff] == 0xff && buffer[macOff + 1] == 0xff && buffer[macOff + 2] == 0xff &&
                                     buffer[macOff + 3] == 0xff && buffer[macOff + 4] == 0xff && buffer[macOff + 5] == 0xff;
                    bool empty = buffer[macOff] == 0 && buffer[macOff + 1] == 0 && buffer[macOff + 2] == 0 && buffer[macOff + 3] == 0 && buffer[macOff + 4] == 0 && buffer[macOff + 5] == 0;

                    // multicast ethernet address mapping https://standards.ieee.org/wp-content/uploads/import/documents/tutorials/multicast.pdf
                    bool multicast = buffer[macOff] == 0x01 && buffer[macOff + 1] == 0x00 && buffer[macOff + 2] == 0x5e;

                    if (!broadcast && !empty && !multicast)
                    {
                        // The IPv4 address sits at offset 4 of the destination sockaddr_in. Its
                        // bytes are packed lowest first, which is the layout IPAddress(long)
                        // expects.
                        int ipOff = dstSaOff + 4;
                        long addr = 0;
                        addr |= buffer[ipOff++];
                        addr |= (long)buffer[ipOff++] << 8;
                        addr |= (long)buffer[ipOff++] << 16;
                        addr |= (long)buffer[ipOff++] << 24;
                        ips.Add(new IPAddress(addr));
                    }
                }
            }

            p += msgLen;
        }

        return [.. ips];
    }
}
