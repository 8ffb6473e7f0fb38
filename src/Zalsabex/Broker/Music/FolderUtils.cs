using System;

namespace Zalsabex.Broker.Music
{
    public static class FolderUtils
    {
        /// <summary>
        /// Returns the part after the last separator. Forward slashes are checked first, so a
        /// backslash is treated as a separator only when the path holds no forward slash.
        /// </summary>
        public static String GetFileName(String relpath)
        {
            if (relpath == null)
                return null;
            Int32 i;
            if ((i = relpath.LastIndexOf('/')) >= 0)
                return relpath.Substring(i + 1);
            if ((i = relpath.LastIndexOf('\\')) >= 0)
                return relpath.Substring(i + 1);
            return relpath;
        }

        /// <summary>
        /// Returns everything before the last separator, or an empty string when there is no
        /// separator; null stays null.
        /// </summary>
        public static String GetDirectoryName(String relpath)
        {
            if (relpath == null)
                return null;
            Int32 i;
            if ((i = relpath.LastIndexOf('/')) >= 0)
                return relpath.Substring(0, i);
            if ((i = relpath.LastIndexOf('\\')) >= 0)
                return relpath.Substring(0, i);
            return "";
        }

        public static Sooid GenerateFolderSooid(Guid locationid, String relpath)
        {
            // The folder identity is derived only from the location and the relative path, so the
            // same path in the same location always yields the same id.
            return new Sooid((Byte)SooidType.BrokerFolder, $"{locationid}::{relpath}");
        }
    }

    public struct FolderKey : IEquatable<FolderKey>
    {
        public Guid LocationId { get; set; }
        public String RelativePath { get; set; }

        public bool Equals(FolderKey other)
        {
            return other.LocationId == LocationId && other.RelativePath == RelativePath;
        }

        public override bool Equals(object o)
        {
            if (o is FolderKey)
            {
                FolderKey v = (FolderKey)o;
                return Equals(v);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // A null RelativePath throws here, although Equals accepts it.
            return LocationId.GetHashCode() ^ RelativePath.GetHashCode();
        }

        public override string ToString()
        {
            return $"FolderKey[LocationId={LocationId}, RelativePath={RelativePath}]";
        }
    }
    public struct SkippedFileKey : IEquatable<SkippedFileKey>
    {
        public Guid LocationId { get; set; }
        public Sooid FileKey { get; set; }

        public bool Equals(SkippedFileKey other)
        {
            return other.LocationId == LocationId && other.FileKey == FileKey;
        }

        public override bool Equals(object o)
        {
            if (o is SkippedFileKey)
            {
                SkippedFileKey v = (SkippedFileKey)o;
                return Equals(v);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return LocationId.GetHashCode() ^ FileKey.GetHashCode();
        }

        /// <summary>
        /// The location comes from the backend's UniqueId, so equal file keys from different
        /// backends stay distinct.
        /// </summary>
        internal SkippedFileKey(MusicStorageBackend backend, Sooid filekey)
        {
            LocationId = backend.UniqueId;
            FileKey = filekey;
        }

        public override string ToString()
        {
            return $"SkippedFileKey[LocationId={LocationId}, FileKey={FileKey}]";
        }
    }
}
