/*
 * Reports the platform as "windows" and maps the running OS version numbers to a display name,
 * with "Windows (Unknown)" for versions not listed.
 */
namespace Zalsabex.AppEnvironmentPlatform.Windows
{
    using System;
    using Zalsabex.AppEnvironmentPlatform.Shared;

    public sealed class WindowsSystemInfo : NonNasSystemInfoBase
    {
        public override string OSVersion => WindowsVersionName;
        public override string Platform => "windows";

        private static string WindowsVersionName
        {
            get
            {
                System.Version ver = System.Environment.OSVersion.Version;
                // Windows 11 still reports major version 10, so the build number separates them:
                // build 22000 or later gives "Windows 11", an earlier one "Windows 10".
                if (ver.Major == 10 && ver.Build >= 22000) return "Windows 11";
                if (ver.Major == 10) return "Windows 10";
                if (ver.Major == 6 && ver.Minor == 3) return "Windows 8.1";
                if (ver.Major == 6 && ver.Minor == 2) return "Windows 8";
                if (ver.Major == 6 && ver.Minor == 1) return "Windows 7";
                return "Windows (Unknown)";
            }
        }
    }
}
