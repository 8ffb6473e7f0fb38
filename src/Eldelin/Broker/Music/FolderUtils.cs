/*
 * Splits relative paths on forward slashes or backslashes into file and directory parts, and
 * builds a folder identifier from a location Guid plus a relative path. It also defines two
 * value-type keys: one pairs a location with a relative path and the other a location with a file
 * identifier. Both override Equals and GetHashCode so they can be used as dictionary or set keys.
 */
using System;

namespace Eldelin.Broker.Music
{
    public static class FolderUtils
    {
        public static string GetFileName(string relpath)
        {
            if (relpath == null)
                return null;
            // A forward slash is searched for first, and a backslash counts only when there is no
            // forward slash at all. So "a\b/c" gives "c", but "a/b\c" gives "b\c".
            var i = relpath.LastIndexOf('/');
            if (i >= 0)
                return relpath.Substring(i + 1);
            i = relpath.LastIndexOf('\\');
            if (i >= 0)
                return relpath.Substring(i + 1);
            // With no separator, the whole path is the file name.
            return relpath;
        }

        public static string GetDirectoryName(string relpath)
        {
            if (relpath == null)
                return null;
            // Uses the same separator precedence as GetFileName, so "music/rock/x.flac" gives
            // "music/rock".
            var i = relpath.LastIndexOf('/');
            if (i >= 0)
                return relpath.Substring(0, i);
            i = relpath.LastIndexOf('\\');
            if (i >= 0)
                return relpath.Substring(0, i);
            // A path with no separator is top-level and yields the empty string, so null comes
            // back only for null input.
            return "";
        }

        public static Sooid GenerateFolderSooid(Guid locationid, string relpath)
        {
            // The input joins the Guid's default string form and the path with "::", so the same
            // location and path always feed Sooid identical values.
            return new Sooid((byte)Eldelin.Broker.Music.EntryType.Folder, $"{locationid}::{relpath}");
        }
    }

    /// <summary>
    /// Equality is an exact, case-sensitive ordinal comparison of the path, so "A/b" and "a/b", or
    /// "a/b" and "a\b", are different keys.
    /// </summary>
    public struct FolderKey
    {
        public Guid LocationId { get; set; }
        public string RelativePath { get; set; }

        public override Int32 GetHashCode()
        {
            // RelativePath must be non-null before hashing, because its GetHashCode is called
            // directly.
            return LocationId.GetHashCode() ^ RelativePath.GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (o is FolderKey)
            {
                var key = (FolderKey)o;
                return key.LocationId == LocationId && key.RelativePath == RelativePath;
            }
            else
            {
                return false;
            }
        }

        public override String ToString()
        {
            return $"FolderKey[LocationId={LocationId}, RelativePath={RelativePath}]";
        }
    }

    public struct SkippedFileKey
    {
        public Guid LocationId { get; set; }
        public Sooid FileKey { get; set; }

        public override Int32 GetHashCode()
        {
            return LocationId.GetHashCode() ^ FileKey.GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (o is SkippedFileKey)
            {
                var key = (SkippedFileKey)o;
                return key.LocationId == LocationId && key.FileKey == FileKey;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the location from the backend's UniqueId, so this key equals one set by hand with
        /// that Guid and the same file key.
        /// </summary>
        internal SkippedFileKey(MusicStorageBackend backend, Sooid filekey)
        {
            LocationId = backend.UniqueId;
            FileKey = filekey;
        }

        public override String ToString()
        {
            return $"SkippedFileKey[LocationId={LocationId}, FileKey={FileKey}]";
        }
    }
}
