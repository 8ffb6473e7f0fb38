/*
 * Default runner that finds no server paths, so it sets both outputs to null and returns false. It
 * reports no recent launch request, forgets nothing, and returns null rather than false from
 * TryStartProduction.
 */
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class VelneNiaRunnerBase : IVelneNiaRunner
{
    public virtual bool TryGetServerPaths(out string? prodVelneNiaPath, out string? applianceExecutable)
    {
        prodVelneNiaPath = null;
        applianceExecutable = null;
        return false;
    }

    public virtual bool LaunchRecentlyRequested => false;
    public virtual void ForgetPendingLaunch() { }
    public virtual bool? TryStartProduction(string path, bool isDev) => null;
}
