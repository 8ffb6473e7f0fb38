// Host stand-in: the NAS appliance a build runs on. Which appliance it is comes from the
// platform tag (AppEnvironment.Platform, which ZALSABEX_PLATFORM overrides); serial and model are
// read from the host's DMI data and the version from the OS, each empty where it can't be read.
using System;
using System.IO;

namespace Eldelin
{
    public static class NasUtils
    {
        public static bool IsQnap => IsPlatform("qnap");

        public static bool IsSynology => IsPlatform("synology");

        public static bool IsAsustor => IsPlatform("asustor");

        static bool IsPlatform(string tag) => string.Equals(Zalsabex.AppEnvironment.Platform, tag, StringComparison.OrdinalIgnoreCase);
    }

    public static class QnapInfo
    {
        public static string Serial => NasHostInfo.Serial;
        public static string Model => NasHostInfo.Model;
        public static string Version => NasHostInfo.Version;
    }

    public static class SynologyInfo
    {
        public static string Serial => NasHostInfo.Serial;
        public static string Model => NasHostInfo.Model;
        public static string Version => NasHostInfo.Version;
    }

    public static class AsustorInfo
    {
        public static string Serial => NasHostInfo.Serial;
        public static string Model => NasHostInfo.Model;
        public static string Version => NasHostInfo.Version;
    }

    static class NasHostInfo
    {
        public static string Serial => Read("/sys/class/dmi/id/product_serial");

        public static string Model => Read("/sys/class/dmi/id/product_name");

        public static string Version => Environment.OSVersion.Version.ToString();

        static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
