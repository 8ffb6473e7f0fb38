/*
 * Lists the hardware addresses of Ethernet, Gigabit Ethernet and Wi-Fi interfaces for machine
 * identity, leaving the OS identifier and the stored identifier to subclasses.
 */
using System.Net.NetworkInformation;

namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class DesktopMachineIdentityBase : IMachineIdentity
{
    protected DesktopMachineIdentityBase() { }

    public abstract Guid? GetOSIdentifier();

    /// <summary>
    /// The iterator is lazy, so interfaces are enumerated only when the caller iterates. Each
    /// address is rendered by BitConverter as hyphen-separated hex pairs, so the bytes 0x00, 0x1A
    /// and 0x2B become "00-1A-2B".
    /// </summary>
    public IEnumerable<string> GetPhysicalAddresses()
    {
        foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                ni.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
            {
                yield return BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes());
            }
        }
    }

    public abstract string? ReadStoredIdentifier();
    public abstract void WriteStoredIdentifier(string addressOrGuid);
}
