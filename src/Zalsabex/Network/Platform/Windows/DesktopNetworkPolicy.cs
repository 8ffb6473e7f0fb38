using Zalsabex.Network.Platform.Shared;

namespace Zalsabex.Network.Platform.Windows;

/// <summary>
/// Only the parameterless constructor is defined here, so the policy's rules and behaviour come
/// from the shared base.
/// </summary>
public sealed class DesktopNetworkPolicy : DesktopNetworkPolicyBase
{
    public DesktopNetworkPolicy()
    {
    }
}
