/*
 * Supplies fixed path fragments used as ignore patterns for folders and files, plus the user's
 * default music folder. The fragments are built with the platform's directory separator, so the
 * same lists apply on each operating system. Each property returns a new array on every call, so
 * callers may change it without affecting later calls.
 */
using System;
using System.IO;

namespace Eldelin.Storage {
    public static class StorageConstants {
        public static string[] DefaultIgnorePatterns {
            get {
                return
                    new string[] {
                        Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar,
                        Path.DirectorySeparatorChar + "temp" + Path.DirectorySeparatorChar,
                        Path.DirectorySeparatorChar + ".",
                        ".pmbmf" + Path.DirectorySeparatorChar,
                        Path.DirectorySeparatorChar + "#snapshot" + Path.DirectorySeparatorChar
                    };
            }
        }

        public static string[] MandatoryIgnorePatterns {
            get {
                return
                    new string[] {
                        ".md5cache_",
                        "PribeNias",
                        Path.DirectorySeparatorChar + "system volume information" + Path.DirectorySeparatorChar,
                        Path.DirectorySeparatorChar + "@eaDir" + Path.DirectorySeparatorChar
                    };
            }
        }

        public static string PatternToIgnoreITunes {
            get { return Path.DirectorySeparatorChar + "iTunes" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Environment.GetFolderPath returns an empty string when the platform has no such folder.
        /// </summary>
        public static string DefaultMusicFolder {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            }
        }
    }
}
