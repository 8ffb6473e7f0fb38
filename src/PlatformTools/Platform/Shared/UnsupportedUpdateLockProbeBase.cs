/*
 * Available throws PlatformNotSupportedException instead of returning false when the platform has
 * no update lock probe.
 */
using System;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class UnsupportedUpdateLockProbeBase : IUpdateLockProbe
{
    public virtual bool Available()
    {
        throw new PlatformNotSupportedException();
    }
}
