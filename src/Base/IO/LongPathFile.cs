/*
 * Static pass-throughs from common file operations to Pri.LongPath.File. Each method returns or
 * throws whatever the library call does, with no checks of its own, and the FileStreams returned
 * by the Open methods must be disposed by the caller.
 */
using System.IO;

namespace Base.IO {
    public static class LongPathFile {
        public static bool Exists(string path) {
            return Pri.LongPath.File.Exists(path);
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) {
            return Pri.LongPath.File.Open(path, mode, access, share);
        }

        public static FileStream OpenRead(string path) {
            return Pri.LongPath.File.OpenRead(path);
        }

        public static FileStream OpenWrite(string path) {
            return Pri.LongPath.File.OpenWrite(path);
        }

        public static void Delete(string path) {
            Pri.LongPath.File.Delete(path);
        }

        public static void Move(string srcpath, string dstpath) {
            Pri.LongPath.File.Move(srcpath, dstpath);
        }

        public static void Copy(string srcpath, string dstpath) {
            Pri.LongPath.File.Copy(srcpath, dstpath);
        }
    }
}
