/*
 * Splits and checks path strings by hand, finding the last separator instead of using the
 * framework's path helpers, and opens directories and files through the Pri.LongPath types behind
 * the ILongPath interfaces. GetFileName, GetDirectoryName and GetFileNameWithoutExtension all rest
 * on LastSeparator, so they split paths the same way.
 */
using System;
using System.IO;

namespace Base.IO {
    public static class LongPath {
        /// <summary>
        /// The file name part is checked against the stricter file-name set, and the whole path
        /// against the path set.
        /// </summary>
        public static bool IsValid(string path) {
            var invalidPathChars = System.IO.Path.GetInvalidPathChars();
            var invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            var filename = GetFileName(path);

            foreach (var c in filename)
                if (Array.Exists(invalidFileNameChars, i => i == c)) return false;

            foreach (var c in path)
                if (Array.Exists(invalidPathChars, i => i == c)) return false;

            return true;
        }

        static readonly char[] _separators = {System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar};

        /// <summary>
        /// If neither platform separator is found, a backslash still counts, so Windows-style paths
        /// split even where the backslash is not a separator.
        /// </summary>
        static int LastSeparator(string fn) {
            var i = fn.LastIndexOfAny(_separators);
            return i >= 0 ? i : fn.LastIndexOf('\\');
        }

        public static string GetFileName(string fn) {
            var i = LastSeparator(fn);
            return i >= 0 ? fn.Substring(i + 1) : fn;
        }

        /// <summary>
        /// With no separator the whole input is returned, not an empty string, so "a.txt" gives
        /// "a.txt".
        /// </summary>
        public static string GetDirectoryName(string fn) {
            var i = LastSeparator(fn);
            return i >= 0 ? fn.Substring(0, i) : fn;
        }

        /// <summary>
        /// Only the last dot is cut, so "dir/a.b.c" gives "a.b".
        /// </summary>
        public static string GetFileNameWithoutExtension(string fn) {
            fn = GetFileName(fn);
            var i = fn.LastIndexOf('.');
            return i >= 0 ? fn.Substring(0, i) : fn;
        }

        /// <summary>
        /// The dot is kept, and a trailing dot gives an empty string, so "a.tar.gz" gives ".gz" and
        /// "a." gives "".
        /// </summary>
        public static string GetExtension(string fn) {
            if (fn == null) return null;
            var i = fn.LastIndexOf('.');
            return i >= 0 && i < fn.Length - 1 ? fn.Substring(i) : string.Empty;
        }

        public static string NormalizeLongPath(string path) {
            return Pri.LongPath.Path.NormalizeLongPath(path);
        }

        public static ILongPathDirectoryInfo GetDirectoryInfo(string path) {
            return new WindowsDirectoryInfo(new Pri.LongPath.DirectoryInfo(path));
        }

        public static ILongPathFileInfo GetFileInfo(string path) {
            return new WindowsFileInfo(new Pri.LongPath.FileInfo(path));
        }
    }
}
