/*
 * Gives directory operations one static entry point, mostly forwarding to Pri.LongPath.Directory,
 * with Exists asking LongPathCommon instead.
 */
using System.IO;

namespace Base.IO {
    public static class LongPathDirectory {
        public static bool Exists(string path) {
            // A path that exists but is a file yields false.
            return LongPathCommon.Exists(path, out var isDirectory) && isDirectory;
        }

        public static string[] GetDirectories(string path) {
            return Pri.LongPath.Directory.GetDirectories(path);
        }

        public static string[] GetFiles(string path) {
            return Pri.LongPath.Directory.GetFiles(path);
        }

        public static void CreateDirectory(string path) {
            Pri.LongPath.Directory.CreateDirectory(path);
        }

        public static void Move(string srcpath, string dstpath) {
            Pri.LongPath.Directory.Move(srcpath, dstpath);
        }

        public static void Delete(string path, bool recursive) {
            Pri.LongPath.Directory.Delete(path, recursive);
        }

        public static void Delete(string path) {
            Pri.LongPath.Directory.Delete(path);
        }

        /// <summary>
        /// Masks out the Directory flag, so other attribute bits like ReadOnly do not change the
        /// answer.
        /// </summary>
        internal static bool IsDirectory(FileAttributes attributes) {
            return (attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }
    }
}
