using PlatformTools.Platform.Shared;

namespace PlatformTools.Platform.Windows
{
    /// <summary>
    /// This platform has no launch services; every call throws, as the shared base does.
    /// </summary>
    public sealed class UnsupportedLaunchServices : UnsupportedLaunchServicesBase
    {
    }

    /// <summary>
    /// No update lock probe backs this platform; Available throws, as the shared base does.
    /// </summary>
    public sealed class UnsupportedUpdateLockProbe : UnsupportedUpdateLockProbeBase
    {
    }

    /// <summary>
    /// Support requests to run a process are answered NotSupported by the shared base.
    /// </summary>
    public sealed class ProcessExecute : UnsupportedExecuteBase
    {
    }
}
