/*
 * Default for platforms without app locks: both getting a lock and showing a lock failure throw
 * PlatformNotSupportedException.
 */
using System;
using Base;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class UnsupportedAppLockBase : IAppLock
{
    public virtual Result<AppLock.MultiProcessLock> GetAppLock(AppLock.AppLockType locktype)
    {
        throw new PlatformNotSupportedException();
    }

    public virtual void ShowLockFailure()
    {
        throw new PlatformNotSupportedException();
    }
}
