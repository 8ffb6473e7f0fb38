/*
 * Builds in-memory records for auxiliary files from MusicDb LocalAuxFile rows and round-trips them
 * through a versioned binary layout. AuxFileLiteData copies the row, derives a clumping directory
 * and a hash key from it, and attaches image or document properties according to Type. Its
 * ByteBuffer constructor and ToByteBuffer read and write the same fields in the same order. The
 * two property structs each have a database constructor, a binary reader that advances a shared
 * position, and a WriteTo writer, and their bytes are nested inside the parent record's bytes.
 * AuxFileMunge classifies an image by keywords in its lower-cased file name and takes the first
 * run of digits as an index.
 */
using Eldelin.Broker.Music;
namespace Zalsabex.Broker.Music
{
    #region

    using System;
    using System.Linq;
    using System.Text;

    using Base;
    using Base.IO;
    using MusicDb;

    #endregion

    /// <summary>
    /// Image metadata for an aux file. The binary constructor and WriteTo handle the seven fields
    /// in the same order, and that order is part of the parent record's binary format.
    /// </summary>
    public struct AuxFileImageProperties
    {
        public Api.ImageFormat Format;
        public int Width;
        public int Height;
        public int Bpp;
        public long? ImageId;
        public AuxFileImageType Type;
        public int? FolderIndex;

        public AuxFileImageProperties(
            MusicDb.AuxFileImageProperties dbprops,
            string clumping_path)
        {
            Format = Base.Utils.Parse<Api.ImageFormat>(dbprops.Format);
            Width = dbprops.Width;
            Height = dbprops.Height;
            Bpp = dbprops.Bpp;
            ImageId = dbprops.ImageId;
            // Type and FolderIndex are not read from the database row. They come from the file
            // name through MungeImageFileType, which overwrites these presets through its out
            // parameters.
            Type = AuxFileImageType.Unknown;
            FolderIndex = null;
            AuxFileMunge.MungeImageFileType(
                clumping_path, out Type, out FolderIndex);
        }

        /// <summary>
        /// Reads the fields starting at pos and leaves pos just after the last one, so the caller
        /// can keep reading the rest of the same buffer.
        /// </summary>
        public AuxFileImageProperties(byte[] r, ref int pos)
        {
            Format = (Api.ImageFormat)BinaryHelper.ReadInteger(r, ref pos);
            Width = BinaryHelper.ReadInteger(r, ref pos);
            Height = BinaryHelper.ReadInteger(r, ref pos);
            Bpp = BinaryHelper.ReadInteger(r, ref pos);
            ImageId = BinaryHelper.ReadOptionalLong(r, ref pos);
            Type = (AuxFileImageType)BinaryHelper.ReadInteger(r, ref pos);
            FolderIndex = BinaryHelper.ReadOptionalInteger(r, ref pos);
        }

        /// <summary>
        /// Must write exactly what the byte[] constructor reads, in the same order. ImageId and
        /// FolderIndex go through the optional writers because either may be null.
        /// </summary>
        public void WriteTo(System.IO.Stream s)
        {
            BinaryHelper.WriteInteger((int)Format, s);
            BinaryHelper.WriteInteger(Width, s);
            BinaryHelper.WriteInteger(Height, s);
            BinaryHelper.WriteInteger(Bpp, s);
            BinaryHelper.WriteOptionalLong(ImageId, s);
            BinaryHelper.WriteInteger((int)Type, s);
            BinaryHelper.WriteOptionalInteger(FolderIndex, s);
        }
    }

    public struct AuxFileDocumentProperties
    {
        public Api.DocumentFormat Format;

        public AuxFileDocumentProperties(MusicDb.AuxFileDocumentProperties dbprops)
        {
            Format = Base.Utils.Parse<Api.DocumentFormat>(dbprops.Format);
        }

        /// <summary>
        /// Reads one integer at pos and advances pos, mirroring WriteTo.
        /// </summary>
        public AuxFileDocumentProperties(byte[] r, ref int pos)
        {
            Format = (Api.DocumentFormat)BinaryHelper.ReadInteger(r, ref pos);
        }

        public void WriteTo(System.IO.Stream s)
        {
            BinaryHelper.WriteInteger((int)Format, s);
        }
    }

    public static class AuxFileMunge
    {
        /// <summary>
        /// Returns the first run of ASCII digits in the name as an int. It returns null when there
        /// are no digits or the run does not parse. Only the first run counts: "disc2_cover10.jpg"
        /// gives 2, and "cover.jpg" gives null.
        /// </summary>
        static int? FindIndex(string normalized_fn)
        {
            var sb = new StringBuilder();
            var atdigit = false;
            for (var i = 0; i < normalized_fn.Length; i++)
            {
                var c = normalized_fn[i];
                if (c >= '0' && c <= '9')
                {
                    atdigit = true;
                }
                else if (atdigit)
                {
                    // Once a digit run has started, the first non-digit ends the scan, so later
                    // digit runs are ignored.
                    break;
                }
                if (atdigit)
                {
                    sb.Append(c);
                }
            }
            int index;
            if (sb.Length > 0 &&
                Utils.TryParseInt(sb.ToString(), out index))
            {
                return index;
            }
            return null;
        }


        /// <summary>
        /// Sets out_type from keywords in the file name part of the path and out_index from
        /// FindIndex; both outs are assigned on every path. Null, empty or whitespace input gives
        /// Unknown and null.
        /// </summary>
        public static void MungeImageFileType(
            string normalized_path,
            out AuxFileImageType out_type,
            out int? out_index)
        {
            if (String.IsNullOrWhiteSpace(normalized_path))
            {
                out_type = AuxFileImageType.Unknown;
                out_index = null;
                return;
            }
            // Lower-casing makes the keyword tests case-insensitive, so "Front.JPG" matches
            // "front".
            var fn =
                normalized_path.ToLowerInvariant();
            // Only '/' counts as a separator. Everything after the last '/' is the file name, and
            // a path without '/' is used whole.
            int li = fn.LastIndexOf('/');
            if (li != -1)
            {
                fn = fn.Substring(
                         li + 1);
            }
            // The index is taken for every non-blank name, whichever type is chosen below.
            out_index = FindIndex(fn);
            // The tests run in a fixed priority and the first match wins, so "backcover.jpg" is
            // BackCover, not FrontCover. Likewise "cdscan.png" is Liner because the liner test
            // runs before the disc test. Matches are plain substrings, not whole words.
            if (fn.Contains("back") || fn.Contains("rear"))
            {
                out_type = AuxFileImageType.BackCover;
            }
            else if (fn.Contains("cover") || fn.Contains("front") ||
                     fn.Contains("folder") || fn.Contains("albumart"))
            {
                out_type = AuxFileImageType.FrontCover;
            }
            else if (fn.Contains("liner") || fn.Contains("booklet") ||
                     fn.Contains("scan"))
            {
                out_type = AuxFileImageType.Liner;
            }
            else if (fn.Contains("cd") || fn.Contains("disc") ||
                     fn.Contains("matrix"))
            {
                out_type = AuxFileImageType.Disc;
            }
            else if (fn.Contains("inlay") || fn.Contains("tray") ||
                     fn.Contains("insert") || fn.Contains("inside"))
            {
                out_type = AuxFileImageType.Inlay;
            }
            else if (fn.Contains("photo"))
            {
                out_type = AuxFileImageType.Photo;
            }
            else
            {
                out_type = AuxFileImageType.Unknown;
            }
        }
    }

    /// <summary>
    /// Only forwards its constructor to AuxFileLiteData.
    /// </summary>
    public class AuxFileData : AuxFileLiteData
    {
        public AuxFileData(LocalAuxFile local) : base(local)
        {
        }
    }

    /// <summary>
    /// All properties have private setters and are assigned only in the two constructors.
    /// </summary>
    public class AuxFileLiteData
    {
        /// <summary>
        /// Written as the first byte by ToByteBuffer, and a read fails unless the byte matches
        /// exactly. This byte is the only way the reader can tell layouts apart, so buffers written
        /// with a different field order would otherwise be misread.
        /// </summary>
        public const byte BinaryFormatVersion = 7;

        public AuxFileLiteData(LocalAuxFile local)
        {
            AuxFileId = TinySooid.Get(local.AuxFileId);
            InternalCreateTimestamp = local.InternalCreateTimestamp;
            StorageBackendId = local.StorageBackendId;
            FileKey = TinySooid.Get(local.FileKey);
            // A null IsDeleted in the row counts as not deleted.
            IsDeleted = local.IsDeleted ?? false;
            Signature = local.Signature != null
                            ? new SHA1Hash(local.Signature)
                            : (SHA1Hash?)null;
            ModificationTime = local.ModificationTime;
            CreationTime = local.CreationTime;
            ClumpingPath = local.ClumpingPath;
            // The directory is derived here and stored, so the binary form carries it instead of
            // recomputing it.
            ClumpingDirectory =
                ClumpingUtils.GetClumpingDirectory(local.ClumpingPath, true);
            FileSize = local.FileSize;
            Type = local.Type;
            ImageProperties = local.ImageProperties == null
                                  ? null
                                  : new AuxFileImageProperties(
                                      local.ImageProperties, ClumpingPath);
            DocumentProperties = local.DocumentProperties == null
                                     ? null
                                     : new AuxFileDocumentProperties(
                                         local.DocumentProperties);
            // Holds a single key: the SHA-1 of the UTF-8 bytes of ClumpingDirectory. It therefore
            // relies on ClumpingDirectory having been set above.
            ClumpingInvalidationKeys = new[]
            {
                SHA1Hash.Compute(
                    Encoding.UTF8.GetBytes(ClumpingDirectory)),
            };
            ClumpingVersion = local.ClumpingVersion;
            // Checked after all fields are set. An Image row without image properties, or a
            // Document row without document properties, is rejected with ArgumentException.
            if (Type == AuxFileType.Image && ImageProperties == null)
            {
                throw new ArgumentException(
                    "invalid MusicDb.LocalAuxFile");
            }
            if (Type == AuxFileType.Document && DocumentProperties == null)
            {
                throw new ArgumentException(
                    "invalid MusicDb.LocalAuxFile");
            }
        }

        /// <summary>
        /// Reports AuxFileId and FileKey, the two values obtained through TinySooid.Get, to the
        /// vacuum operation.
        /// </summary>
        public void Vacuum(VacuumOperation op)
        {
            op.VisitTinySooid(AuxFileId);
            op.VisitTinySooid(FileKey);
        }

        public long AuxFileId { get; private set; }
        public Guid StorageBackendId { get; private set; }
        public long FileKey { get; private set; }
        public long InternalCreateTimestamp { get; private set; }
        public bool IsDeleted { get; private set; }
        public SHA1Hash? Signature { get; private set; }
        public long ModificationTime { get; private set; }
        public long CreationTime { get; private set; }
        public long FileSize { get; private set; }
        public string ClumpingPath { get; private set; }
        public string ClumpingDirectory { get; private set; }
        public SHA1Hash[] ClumpingInvalidationKeys { get; private set; }
        public int ClumpingVersion { get; private set; }
        public AuxFileType Type { get; private set; }
        public AuxFileImageProperties? ImageProperties { get; private set; }
        public AuxFileDocumentProperties? DocumentProperties { get; private set; }

        /// <summary>
        /// Reads the layout written by ToByteBuffer. A leading version byte other than
        /// BinaryFormatVersion throws InvalidVersionException before any field is read.
        /// </summary>
        public AuxFileLiteData(ByteBuffer bb)
        {
            var bytes = bb.Data;
            var pos = 0;
            var version = BinaryHelper.ReadByte(bytes, ref pos);
            if (version != BinaryFormatVersion)
            {
                throw new InvalidVersionException();
            }
            AuxFileId = BinaryHelper.ReadLong(bytes, ref pos);
            InternalCreateTimestamp = BinaryHelper.ReadLong(
                bytes, ref pos);
            StorageBackendId = BinaryHelper.ReadGuid(
                bytes, ref pos);
            IsDeleted = BinaryHelper.ReadBoolean(bytes, ref pos);
            Signature = MusicBinaryHelper.ReadOptionalSHA1Hash(
                bytes, ref pos);
            FileKey = BinaryHelper.ReadLong(bytes, ref pos);
            ModificationTime = BinaryHelper.ReadLong(bytes, ref pos);
            CreationTime = BinaryHelper.ReadLong(bytes, ref pos);
            ClumpingPath = BinaryHelper.ReadString(bytes, ref pos);
            ClumpingDirectory = BinaryHelper.ReadString(bytes, ref pos);
            ClumpingInvalidationKeys = MusicBinaryHelper.ReadSHA1HashList(
                bytes, ref pos);
            FileSize = BinaryHelper.ReadLong(bytes, ref pos);
            ClumpingVersion = BinaryHelper.ReadInteger(bytes, ref pos);
            Type = (AuxFileType)BinaryHelper.ReadInteger(bytes, ref pos);
            // A property block is read only for the matching Type. For any other type both stay
            // null and nothing more is read.
            if (Type == AuxFileType.Image)
            {
                ImageProperties = new AuxFileImageProperties(bytes, ref pos);
            }
            if (Type == AuxFileType.Document)
            {
                DocumentProperties = 
                    new AuxFileDocumentProperties(bytes, ref pos);
            }
        }

        /// <summary>
        /// Writes the version byte, then the fields in the exact order the ByteBuffer constructor
        /// reads them, with any property block after Type.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var s = new ByteBufferStream())
            {
                BinaryHelper.WriteByte(BinaryFormatVersion, s);
                BinaryHelper.WriteLong(AuxFileId, s);
                BinaryHelper.WriteLong(InternalCreateTimestamp, s);
                BinaryHelper.WriteGuid(StorageBackendId, s);
                BinaryHelper.WriteBoolean(IsDeleted, s);
                MusicBinaryHelper.WriteOptionalSHA1Hash(Signature, s);
                BinaryHelper.WriteLong(FileKey, s);
                BinaryHelper.WriteLong(ModificationTime, s);
                BinaryHelper.WriteLong(CreationTime, s);
                BinaryHelper.WriteString(ClumpingPath, s);
                BinaryHelper.WriteString(ClumpingDirectory, s);
                MusicBinaryHelper.WriteSHA1HashList(
                    ClumpingInvalidationKeys, s);
                BinaryHelper.WriteLong(FileSize, s);
                BinaryHelper.WriteInteger(ClumpingVersion, s);
                BinaryHelper.WriteInteger((int)Type, s);
                if (ImageProperties != null)
                {
                    ImageProperties.Value.WriteTo(s);
                }
                if (DocumentProperties != null)
                {
                    DocumentProperties.Value.WriteTo(s);
                }
                // Retain is called while the stream is still open, before the using block disposes
                // it.
                return s.Buffer.Retain();
            }
        }
    }
}
