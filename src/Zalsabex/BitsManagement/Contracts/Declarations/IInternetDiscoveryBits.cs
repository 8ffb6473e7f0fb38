/*
 * Declares the zalsabex.internet_discovery group with an on switch and two minute values. The
 * refresh runs every 120 minutes (2 hours), and data expires after 480 minutes (8 hours), so by
 * default data outlives four refresh intervals.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.internet_discovery")]
public interface IInternetDiscoveryBits : ITypedBitGroup
{
    [Bit("enables/disables internet assisted device discovery")]
    public bool Enabled => true;

    [Bit("refresh interval for internet discovery service")]
    [Unit("minutes")]
    public int RefreshIntervalMinutes => 120;

    [Bit("expiration time for internet discovery data on the discoveryservice side")]
    [Unit("minutes")]
    public int ExpirationTimeMinutes => 480;
}
