using System;

namespace Zalsabex
{
    /// <summary>
    /// Maps a platform name as AppEnvironment.Platform reports it ("windows", "macosx", ...) to
    /// the name analytics events carry as device_platform or core_platform. A core that runs
    /// ZalsabexOS reports that whatever its platform. Anything of another shape (a full user
    /// agent, an empty value) maps to null, so the property is left out.
    /// </summary>
    public static class AnalyticsPlatform
    {
        public static string Map(string platform, bool coreIsZalsabexOS)
        {
            if (string.IsNullOrEmpty(platform))
                return null;

            if (coreIsZalsabexOS)
                return "zalsabexos";

            if (platform.StartsWith("macosx", StringComparison.Ordinal))
                return "mac";

            switch (platform)
            {
                case "windows":
                case "linux":
                case "android":
                case "ios":
                    return platform;
            }
            return null;
        }
    }
}
