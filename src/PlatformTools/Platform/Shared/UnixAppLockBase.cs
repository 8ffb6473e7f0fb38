/*
 * Maps each of the three supported lock types to a fixed lock name and passes it to the subclass's
 * GetLock, which creates the actual multi-process lock. Showing a lock failure is also left to
 * subclasses.
 */
using System;
using Base;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class UnixAppLockBase : IAppLock
{
    public Result<AppLock.MultiProcessLock> GetAppLock(AppLock.AppLockType locktype)
    {
        string? lockname = null;
        switch (locktype)
        {
            case AppLock.AppLockType.Zalsabex:
                lockname = ".rnsem";
                break;
            case AppLock.AppLockType.TeldeVel:
                lockname = ".rnsems";
                break;
            case AppLock.AppLockType.VelneNia:
                lockname = ".rnsgem";
                break;
            // Any other lock type throws rather than returning a failed Result, so callers must
            // pass only the three listed types.
            default:
                throw new NotImplementedException("GetAppLock only supports Zalsabex, TeldeVel, and VelneNia");
        }

        return GetLock(lockname);
    }

    protected abstract Result<AppLock.MultiProcessLock> GetLock(string lockname);
    public abstract void ShowLockFailure();
}
