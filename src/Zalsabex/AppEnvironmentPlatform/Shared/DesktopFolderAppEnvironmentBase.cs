/*
 * Fills in the desktop folder from the current user's Desktop special folder for environments
 * built on AppEnvironmentBase.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class DesktopFolderAppEnvironmentBase : AppEnvironmentBase
{
    public override string DesktopDirectory =>
        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
}
