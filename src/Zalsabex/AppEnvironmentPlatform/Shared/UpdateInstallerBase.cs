/*
 * Gives the default update installer behaviour. Downloads go to an overridable temp folder, the
 * platform name passes through unchanged, old versions are not swept, and the update lock is never
 * held, always succeeds and releases nothing. Install installs nothing: it returns -1 and sets no
 * refusal. Subclasses override whichever of these steps their platform supports.
 */
using Base;
using Eldelin;

namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class UpdateInstallerBase : IUpdateInstaller
{
    protected UpdateInstallerBase() { }

    public virtual string? DownloadDirectory
    {
        get
        {
            // ZALSABEX_INSTALL_TMPDIR overrides the download folder; when it is unset or empty, the
            // system temp path is used.
            var dir = Environment.GetEnvironmentVariable("ZALSABEX_INSTALL_TMPDIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.GetTempPath();
            return dir;
        }
    }

    public virtual string QueryPlatform(string platform) => platform;
    public virtual bool SweepsOldVersions => false;

    public virtual bool IsUpdateLockHeld => false;
    public virtual Result AcquireUpdateLock() => (Result)Status.Success;
    public virtual void ReleaseUpdateLock() {}

    public virtual int Install(UpdateType type, string pathOnDisk, string product, out Exception? refusal)
    {
        refusal = null;
        return -1;
    }
}
