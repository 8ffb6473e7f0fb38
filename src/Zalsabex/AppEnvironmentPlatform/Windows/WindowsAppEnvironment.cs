/*
 * Supplies Windows paths to the shared desktop environment base: the startup folder is the
 * directory holding the startup executable, and per-user local data sits under the
 * LocalApplicationData folder joined with the given subfolder name.
 */
namespace Zalsabex.AppEnvironmentPlatform.Windows
{
    using System;
    using System.IO;
    using Zalsabex.AppEnvironmentPlatform.Shared;

    public sealed class WindowsAppEnvironment : DesktopFolderAppEnvironmentBase
	{
        public override string ApplicationStartupPath => Path.GetDirectoryName(this.ApplicationStartupExePath);

        public override string GetLocalApplicationDataDirectory(string appdir_dir)
        {
            return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    appdir_dir);
        }
	}

    public sealed class WindowsProcessExit : ManagedProcessExitBase
    {
    }
}
