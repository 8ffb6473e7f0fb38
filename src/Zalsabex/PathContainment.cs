using System;
using System.IO;

namespace Zalsabex;

/// <summary>
/// Resolves a relative name under a base directory and refuses any result that leaves it (an
/// absolute name, or ".." segments that climb above the base).
/// </summary>
public static class PathContainment
{
    public static bool TryResolveContained(string basedir, string relative, out string path)
    {
        path = null;
        if (basedir == null || relative == null || Path.IsPathRooted(relative))
            return false;

        string root = Path.GetFullPath(basedir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(Path.Combine(root, relative));
        if (!full.StartsWith(root, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            return false;

        path = full;
        return true;
    }
}
