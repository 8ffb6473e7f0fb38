// Stand-in for the Pri.LongPath library (Windows paths longer than MAX_PATH), which no registry
// here serves. Modern .NET handles long paths itself, so each member hands on to System.IO.
// Only the members that the project calls are here.
using System.IO;

namespace Pri.LongPath
{
    public static class Path
    {
        /// <summary>
        /// The full, normalized form of path.
        /// </summary>
        public static string NormalizeLongPath(string path) => System.IO.Path.GetFullPath(path);
    }

    public static class Directory
    {
        public static string[] GetDirectories(string path) => System.IO.Directory.GetDirectories(path);
        public static string[] GetFiles(string path) => System.IO.Directory.GetFiles(path);
        public static void CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);
        public static void Move(string sourceDirName, string destDirName) => System.IO.Directory.Move(sourceDirName, destDirName);
        public static void Delete(string path) => System.IO.Directory.Delete(path);
        public static void Delete(string path, bool recursive) => System.IO.Directory.Delete(path, recursive);
    }

    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => System.IO.File.Open(path, mode, access, share);
        public static FileStream OpenRead(string path) => System.IO.File.OpenRead(path);
        public static FileStream OpenWrite(string path) => System.IO.File.OpenWrite(path);
        public static void Delete(string path) => System.IO.File.Delete(path);
        public static void Move(string sourceFileName, string destFileName) => System.IO.File.Move(sourceFileName, destFileName);
        public static void Copy(string sourceFileName, string destFileName) => System.IO.File.Copy(sourceFileName, destFileName);
    }

    public class DirectoryInfo
    {
        readonly System.IO.DirectoryInfo _info;

        public DirectoryInfo(string path) { _info = new System.IO.DirectoryInfo(path); }

        public bool Exists => _info.Exists;
        public FileAttributes Attributes => _info.Attributes;
        public void Delete(bool recursive) => _info.Delete(recursive);
    }

    public class FileInfo
    {
        readonly System.IO.FileInfo _info;

        public FileInfo(string path) { _info = new System.IO.FileInfo(path); }

        public bool Exists => _info.Exists;
        public long Length => _info.Length;
        public System.DateTime CreationTimeUtc => _info.CreationTimeUtc;
        public System.DateTime LastWriteTimeUtc => _info.LastWriteTimeUtc;
    }
}
