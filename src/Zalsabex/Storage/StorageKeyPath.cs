using System.IO;

namespace Zalsabex.Storage
{
    /// <summary>
    /// Turns the path a directory file key holds back into a path under the storage root. File
    /// keys hold it relative to the root with '/' separators; embedded-image keys hold it as it was
    /// cut from the full path. A key that would resolve outside the root gives false.
    /// </summary>
    internal static class StorageKeyPath
    {
        public static bool TryResolve(string basedir, string keypath, out string path)
        {
            return TryResolveRelative(basedir, keypath?.Replace('/', Path.DirectorySeparatorChar), out path);
        }

        public static bool TryResolveRelative(string basedir, string relpath, out string path)
        {
            return PathContainment.TryResolveContained(basedir, relpath, out path);
        }
    }
}
