/*
 * Default for platforms without launch services: reading IsMainThread or calling OpenOnce throws
 * PlatformNotSupportedException, so callers cannot probe either one there.
 */
using System;
using Zalsabex;
using static Zalsabex.LaunchRetry;

namespace PlatformTools.Platform.Shared;

public abstract class UnsupportedLaunchServicesBase : ILaunchServices
{
    public virtual bool IsMainThread => throw new PlatformNotSupportedException();

    public virtual Outcome OpenOnce(string bundlePath, string[] arguments, bool activate, int attempt)
    {
        throw new PlatformNotSupportedException();
    }
}
