/*
 * Decides, on Linux only, whether the process runs inside a container. It checks for /.dockerenv
 * and for container markers in PID 1's cgroup file, and the two-argument overload makes that
 * decision without touching the filesystem.
 */
using System;
using System.IO;

namespace Sqlite.Canary
{
    public static class CanaryEnvironment
    {
        // Only Linux is checked; elsewhere the answer is always false.
        public static bool InContainer()
        {
            if (!OperatingSystem.IsLinux())
                return false;

            string cgroup = null;
            // If the cgroup file cannot be read, cgroup stays null, which the overload treats as
            // having no marker.
            try { cgroup = File.ReadAllText("/proc/1/cgroup"); }
            catch { }
            return InContainer(File.Exists("/.dockerenv"), cgroup);
        }

        public static bool InContainer(bool dockerenv, string pid1cgroup)
            => dockerenv
                || (pid1cgroup != null
                    && (pid1cgroup.Contains("/docker")
                        || pid1cgroup.Contains("containerd")
                        || pid1cgroup.Contains("kubepods")));
    }
}
