using System.IO;

namespace Base.IO {
    internal static class LongPathCommon {
        /// <summary>
        /// True when something exists at path; isDirectory then tells whether it is a directory.
        /// </summary>
        internal static bool Exists(string path, out bool isDirectory) {
            var dir = new Pri.LongPath.DirectoryInfo(path);
            if (dir.Exists) {
                isDirectory = LongPathDirectory.IsDirectory(dir.Attributes);
                return true;
            }
            isDirectory = false;
            return Pri.LongPath.File.Exists(path);
        }
    }
}
