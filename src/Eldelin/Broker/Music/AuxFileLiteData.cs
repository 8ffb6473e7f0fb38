/*
 * Turns a LocalAuxFile database row, such as a cover scan or a booklet, into an immutable record
 * that is saved and loaded through a versioned binary layout. The LocalAuxFile constructor also
 * derives fields that the row does not hold. These are the clumping directory, a one-element list
 * of invalidation keys, and, for images, a kind and folder index guessed from the file name by
 * AuxFileMunge. The ByteBuffer constructor and ToByteBuffer must read and write the same fields in
 * the same order. The nested property structs follow the same rule inside that stream.
 */
using System;
using System.IO;
using System.Text;

using Base;
using MusicDb;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Adds nothing to AuxFileLiteData and can only be built from a LocalAuxFile, not from a
    /// serialized buffer.
    /// </summary>
    public class AuxFileData : AuxFileLiteData
    {
        public AuxFileData( LocalAuxFile local )
            : base( local )
        {
        }
    }

    /// <summary>
    /// Lightweight version of AuxFileData.
    /// </summary>
    public class AuxFileLiteData
    {
        /// <summary>
        /// First byte of every serialized buffer. The reader throws InvalidVersionException for any
        /// other value, so changing the layout together with this value makes old buffers fail
        /// instead of being misread.
        /// </summary>
        public const byte BinaryFormatVersion = 7;

        /// <summary>
        /// IsDeleted, Signature and the two property structs are nullable in the row and are
        /// normalized here. Later code relies on Type matching the property struct it carries.
        /// </summary>
        public AuxFileLiteData( LocalAuxFile local )
        {
            AuxFileId = TinySooid.Get( local.AuxFileId );
            InternalCreateTimestamp = local.InternalCreateTimestamp;
            StorageBackendId = local.StorageBackendId;
            FileKey = TinySooid.Get( local.FileKey );
            IsDeleted = local.IsDeleted ?? false;
            Signature = local.Signature != null ? new SHA1Hash( local.Signature ) : (SHA1Hash?) null;
            ModificationTime = local.ModificationTime;
            CreationTime = local.CreationTime;
            ClumpingPath = local.ClumpingPath;
            ClumpingDirectory = ClumpingUtils.GetClumpingDirectory( local.ClumpingPath, true );
            FileSize = local.FileSize;
            Type = local.Type;
            ImageProperties = local.ImageProperties != null ? new AuxFileImageProperties( local.ImageProperties, ClumpingPath ) : (AuxFileImageProperties?) null;
            DocumentProperties = local.DocumentProperties != null ? new AuxFileDocumentProperties( local.DocumentProperties ) : (AuxFileDocumentProperties?) null;
            // Exactly one key: the SHA-1 of the UTF-8 bytes of ClumpingDirectory, so files in the
            // same clumping directory share the key.
            ClumpingInvalidationKeys = new SHA1Hash[ ] {
                SHA1Hash.Compute( Encoding.UTF8.GetBytes( ClumpingDirectory ) ),
            };
            ClumpingVersion = local.ClumpingVersion;

            // sanity check to try to prevent bugs that write bogus data
            // into the local database from propagating through broker soup
            switch ( Type )
            {
                // Only Image and Document are checked; any other Type passes even when a property
                // struct is present or missing.
                case AuxFileType.Image:
                    if ( !ImageProperties.HasValue )
                        throw new ArgumentException( "invalid MusicDb.LocalAuxFile" );
                    break;
                case AuxFileType.Document:
                    if ( !DocumentProperties.HasValue )
                        throw new ArgumentException( "invalid MusicDb.LocalAuxFile" );
                    break;
            }
        }

        /// <summary>
        /// Passes both TinySooid-mapped ids to the vacuum operation so it can account for them.
        /// LyricsLiteData.Vacuum does the same for LyricsId.
        /// </summary>
        public void Vacuum( VacuumOperation op )
        {
            op.VisitTinySooid( AuxFileId );
            op.VisitTinySooid( FileKey );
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
        /// Reads fields positionally from offset 0 in exactly the order ToByteBuffer writes them;
        /// pos is advanced by each helper.
        /// </summary>
        public AuxFileLiteData( ByteBuffer bb )
        {
            var r = bb.Data;
            int pos = 0;

            var v = BinaryHelper.ReadByte( r, ref pos );

            if ( v != BinaryFormatVersion )
                throw new InvalidVersionException();

            AuxFileId = BinaryHelper.ReadLong( r, ref pos );
            InternalCreateTimestamp = BinaryHelper.ReadLong( r, ref pos );
            StorageBackendId = BinaryHelper.ReadGuid( r, ref pos );
            IsDeleted = BinaryHelper.ReadBoolean( r, ref pos );
            // The optional hash carries its own presence marker, so Signature may come back null.
            Signature = MusicBinaryHelper.ReadOptionalSHA1Hash( r, ref pos );
            FileKey = BinaryHelper.ReadLong( r, ref pos );
            ModificationTime = BinaryHelper.ReadLong( r, ref pos );
            CreationTime = BinaryHelper.ReadLong( r, ref pos );
            ClumpingPath = BinaryHelper.ReadString( r, ref pos );
            ClumpingDirectory = BinaryHelper.ReadString( r, ref pos );
            ClumpingInvalidationKeys = MusicBinaryHelper.ReadSHA1HashList( r, ref pos );
            FileSize = BinaryHelper.ReadLong( r, ref pos );
            ClumpingVersion = BinaryHelper.ReadInteger( r, ref pos );
            Type = ( AuxFileType ) BinaryHelper.ReadInteger( r, ref pos );

            // Nothing in the stream says whether a property block follows, so the reader decides
            // from Type alone. A buffer is only readable if the writer emitted a block exactly
            // when Type is Image or Document.
            if ( Type == AuxFileType.Image ) ImageProperties = new AuxFileImageProperties( r, ref pos );
            if ( Type == AuxFileType.Document ) DocumentProperties = new AuxFileDocumentProperties( r, ref pos );
        }

        /// <summary>
        /// Produces the layout read by the ByteBuffer constructor, beginning with
        /// BinaryFormatVersion. The buffer is returned through Retain before the using block
        /// disposes the stream.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using ( var s = new ByteBufferStream() )
            {

                BinaryHelper.WriteByte( BinaryFormatVersion, s );
                BinaryHelper.WriteLong( AuxFileId, s );
                BinaryHelper.WriteLong( InternalCreateTimestamp, s );
                BinaryHelper.WriteGuid( StorageBackendId, s );
                BinaryHelper.WriteBoolean( IsDeleted, s );
                MusicBinaryHelper.WriteOptionalSHA1Hash( Signature, s );
                BinaryHelper.WriteLong( FileKey, s );
                BinaryHelper.WriteLong( ModificationTime, s );
                BinaryHelper.WriteLong( CreationTime, s );
                BinaryHelper.WriteString( ClumpingPath, s );
                BinaryHelper.WriteString( ClumpingDirectory, s );
                MusicBinaryHelper.WriteSHA1HashList( ClumpingInvalidationKeys, s );
                BinaryHelper.WriteLong( FileSize, s );
                BinaryHelper.WriteInteger( ClumpingVersion, s );
                BinaryHelper.WriteInteger( ( int ) Type, s );
                // A property block is written whenever its struct is non-null, and each block is
                // written with that struct's WriteTo.
                if ( ImageProperties != null ) { ImageProperties.Value.WriteTo( s ); }
                if ( DocumentProperties != null ) { DocumentProperties.Value.WriteTo( s ); }

                return s.Buffer.Retain();
            }
        }
    }

    /// <summary>
    /// Image details for an auxiliary file. Format, size and ImageId come from the database. Type
    /// and FolderIndex are not stored in the database and are inferred from the clumping path.
    /// </summary>
    public struct AuxFileImageProperties
    {
        public ImageFormat Format;
        public int Width, Height, Bpp;
        public long? ImageId;
        public AuxFileImageType Type;
        public int? FolderIndex;

        /// <summary>
        /// Format is parsed from the database value by enum name using Utils.Parse. Type and
        /// FolderIndex are filled in by MungeImageFileType from the clumping path.
        /// </summary>
        public AuxFileImageProperties( MusicDb.AuxFileImageProperties dbprops, string clumping_path )
        {
            Format = Utils.Parse<ImageFormat>( dbprops.Format );
            Width = dbprops.Width;
            Height = dbprops.Height;
            Bpp = dbprops.Bpp;
            ImageId = dbprops.ImageId;

            // These defaults are then overwritten by the call below, which assigns both out
            // parameters on every path.
            Type = AuxFileImageType.Unknown;
            FolderIndex = null;
            AuxFileMunge.MungeImageFileType( clumping_path, out Type, out FolderIndex );
        }

        /// <summary>
        /// Reads seven values in the same order WriteTo writes them. ImageId and FolderIndex are
        /// optional encodings and may be null.
        /// </summary>
        public AuxFileImageProperties( byte[] r, ref int pos )
        {
            Format = ( ImageFormat ) BinaryHelper.ReadInteger( r, ref pos );
            Width = BinaryHelper.ReadInteger( r, ref pos );
            Height = BinaryHelper.ReadInteger( r, ref pos );
            Bpp = BinaryHelper.ReadInteger( r, ref pos );
            ImageId = BinaryHelper.ReadOptionalLong( r, ref pos );
            Type = ( AuxFileImageType ) BinaryHelper.ReadInteger( r, ref pos );
            FolderIndex = BinaryHelper.ReadOptionalInteger( r, ref pos );
        }

        /// <summary>
        /// Enums are written as their integer values, so renumbering ImageFormat or
        /// AuxFileImageType changes what older buffers decode to.
        /// </summary>
        public void WriteTo( Stream s )
        {
            BinaryHelper.WriteInteger( ( int ) Format, s );
            BinaryHelper.WriteInteger( Width, s );
            BinaryHelper.WriteInteger( Height, s );
            BinaryHelper.WriteInteger( Bpp, s );
            BinaryHelper.WriteOptionalLong( ImageId, s );
            BinaryHelper.WriteInteger( ( int ) Type, s );
            BinaryHelper.WriteOptionalInteger( FolderIndex, s );
        }
    }

    /// <summary>
    /// Document counterpart of AuxFileImageProperties; its binary block is a single integer holding
    /// the format.
    /// </summary>
    public struct AuxFileDocumentProperties
    {
        public DocumentFormat Format;

        public AuxFileDocumentProperties( MusicDb.AuxFileDocumentProperties dbprops )
        {
            Format = Utils.Parse<DocumentFormat>( dbprops.Format );
        }

        public AuxFileDocumentProperties( byte[] r, ref int pos )
        {
            Format = ( DocumentFormat ) BinaryHelper.ReadInteger( r, ref pos );
        }

        public void WriteTo( Stream s )
        {
            BinaryHelper.WriteInteger( ( int ) Format, s );
        }
    }

    /// <summary>
    /// Guesses an image's role and number from its file name by plain substring matching.
    /// </summary>
    public static class AuxFileMunge
    {
        /// <summary>
        /// Collects the first run of consecutive digits and stops at the first non-digit after it.
        /// For "cd1_back.jpg" it finds "1" and returns 1. It returns null when there are no digits
        /// or when Utils.TryParseInt does not accept the run.
        /// </summary>
        private static int? FindIndex( string normalized_fn )
        {
            var val = new StringBuilder();
            var found = false;
            for ( var i = 0; i < normalized_fn.Length; i++ )
            {
                var c = normalized_fn[ i ];
                if ( c >= '0' && c <= '9' )
                    found = true;
                else if ( found )
                    break;

                if ( found )
                    val.Append( c );
            }

            int index;
            if ( val.Length > 0 && Utils.TryParseInt( val.ToString(), out index ) )
                return index;

            return null;
        }

        /// <summary>
        /// Empty, null or whitespace paths give Unknown with no index. Otherwise only the last path
        /// segment, lower-cased, is examined.
        /// </summary>
        public static void MungeImageFileType( string normalized_path, out AuxFileImageType out_type, out int? out_index )
        {
            if ( String.IsNullOrWhiteSpace( normalized_path ) )
            {
                out_type = AuxFileImageType.Unknown;
                out_index = null;
                return;
            }

            var normalized_fn = normalized_path.ToLowerInvariant();
            // Only '/' is treated as a separator, so the path must already use forward slashes for
            // the directory part to be dropped.
            var s = normalized_fn.LastIndexOf( '/' );
            if ( s != -1 )
                normalized_fn = normalized_fn.Substring( s + 1 );

            // The index is taken from the whole file name, extension included, and is independent
            // of which type matches.
            out_index = FindIndex( normalized_fn );

            // The tests run in a fixed order and the first match wins. For example, "cd1_back.jpg"
            // contains both "cd" and "back" but is classified as BackCover because that test comes
            // first. Because matching is on substrings, short words such as "cd" can also hit
            // inside longer names.
            if ( normalized_fn.Contains( "back" ) || normalized_fn.Contains( "rear" ) )
            {
                out_type = AuxFileImageType.BackCover;
            }
            else if ( normalized_fn.Contains( "cover" ) || normalized_fn.Contains( "front" ) ||
                normalized_fn.Contains( "folder" ) || normalized_fn.Contains( "albumart" ) )
            {
                out_type = AuxFileImageType.FrontCover;
            }
            else if ( normalized_fn.Contains( "liner" ) || normalized_fn.Contains( "booklet" ) ||
                normalized_fn.Contains( "scan" ) )
            {
                out_type = AuxFileImageType.Liner;
            }
            else if ( normalized_fn.Contains( "cd" ) || normalized_fn.Contains( "disc" ) ||
                normalized_fn.Contains( "matrix" ) )
            {
                out_type = AuxFileImageType.Disc;
            }
            else if ( normalized_fn.Contains( "inlay" ) || normalized_fn.Contains( "tray" ) ||
                normalized_fn.Contains( "insert" ) || normalized_fn.Contains( "inside" ) )
            {
                out_type = AuxFileImageType.Inlay;
            }
            else if ( normalized_fn.Contains( "photo" ) )
            {
                out_type = AuxFileImageType.Photo;
            }
            else
            {
                // Reached when none of the listed words occur, for example "img_0042.png", which
                // still gets index 42.
                out_type = AuxFileImageType.Unknown;
            }
        }
    }
}
