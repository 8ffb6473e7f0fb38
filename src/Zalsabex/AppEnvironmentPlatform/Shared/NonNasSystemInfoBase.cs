/*
 * Fixes the NAS flag to false for host-name-based system info.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class NonNasSystemInfoBase : HostNameSystemInfoBase
{
    protected NonNasSystemInfoBase() { }

    public override bool IsNas => false;
}
