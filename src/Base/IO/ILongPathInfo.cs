/*
 * Interfaces for checking directory and file existence, attributes and length, and for deleting a
 * directory. Two adapters implement them by forwarding every member to a Pri.LongPath
 * DirectoryInfo or FileInfo supplied at construction.
 */
using System.IO;

namespace Base.IO {
    public interface ILongPathDirectoryInfo {
        bool Exists { get; }
        FileAttributes Attributes { get; }
        void Delete(bool recursive);
    }

    public interface ILongPathFileInfo {
        bool Exists { get; }
        long Length { get; }
    }

    /// <summary>
    /// A directory seen through the long-path library.
    /// </summary>
    public class WindowsDirectoryInfo : ILongPathDirectoryInfo {
        /// <summary>
        /// Every member reads from or calls this wrapped instance. The adapter keeps no state of
        /// its own.
        /// </summary>
        readonly Pri.LongPath.DirectoryInfo _info;

        public WindowsDirectoryInfo(Pri.LongPath.DirectoryInfo info) {
            _info = info;
        }

        public bool Exists => _info.Exists;
        public FileAttributes Attributes => _info.Attributes;
        public void Delete(bool recursive) => _info.Delete(recursive);
    }

    /// <summary>
    /// A file seen through the long-path library.
    /// </summary>
    public class WindowsFileInfo : ILongPathFileInfo {
        /// <summary>
        /// The wrapped file object supplies both Exists and Length.
        /// </summary>
        readonly Pri.LongPath.FileInfo _info;

        public WindowsFileInfo(Pri.LongPath.FileInfo info) {
            _info = info;
        }

        public bool Exists => _info.Exists;
        public long Length => _info.Length;
    }
}
