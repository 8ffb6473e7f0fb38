/*
 * A file-info adapter built from a path on Pri.LongPath.FileInfo, exposing existence, length and
 * last-write time. It also has a static helper that returns the creation and last-write times as
 * UTC tick counts.
 */
using System;

namespace Base.IO {
    public class LongPathFileInfo : ILongPathFileInfo {
        readonly Pri.LongPath.FileInfo _info;

        public LongPathFileInfo(string path) {
            _info = new Pri.LongPath.FileInfo(path);
        }

        public bool Exists => _info.Exists;

        public long Length => _info.Length;

        public DateTime LastWriteTimeUtc => _info.LastWriteTimeUtc;

        /// <summary>
        /// Creation and last-write times of the file, as UTC ticks.
        /// </summary>
        public static void GetStatTicks(string path, out long creationticks, out long modificationticks) {
            // Builds a fresh FileInfo on every call, so both tick values come from a single lookup
            // of the path.
            var info = new Pri.LongPath.FileInfo(path);
            creationticks = info.CreationTimeUtc.Ticks;
            modificationticks = info.LastWriteTimeUtc.Ticks;
        }
    }
}
