/*
 * Holds the small set of track fields that clumping needs: performer and title text, track and
 * media numbers, service and database ids, and an optional clump override. It is built either from
 * a LocalTrack with an optional overlay and metadata, or from bytes produced by ToByteArray. The
 * clumping path is not part of those bytes and must be supplied again when they are read back.
 * Derived strings are computed on first use and then cached in private fields: the clumping
 * directory, the merge keys and the file names.
 */
using System;
using System.IO;

using Base;
using Base.IO;
using MusicDb;
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Packed representation of the minimal metadata required to perform
    /// clumping.
    /// </summary>
    public class ClumpingData
    {
        /// <summary>
        /// overlay and metadata may each be null, and then ClumpIdOverride or MetadataAlbumSooid
        /// stays null.
        /// </summary>
        public ClumpingData( LocalTrack local, TrackOverlay overlay, Track metadata )
        {
            AlbumMainPerformer = local.AlbumMainPerformer;
            TrackMainPerformer = local.TrackMainPerformer;
            AlbumTitle = local.AlbumTitle;
            Title = local.Title;
            TrackNumber = local.TrackNumber;
            MediaNumber = local.MediaNumber;
            TrackNumberFromFilename = local.TrackNumberFromFilename;
            MediaNumberFromFilename = local.MediaNumberFromFilename;
            ServiceAlbumId = local.AlbumServiceId;
            TrackSooid = local.TrackId;
            AlbumSooid = local.AlbumId;
            // Tracks without a clumping path fall back to the user-visible path, so ClumpingPath
            // is null only if both are null.
            ClumpingPath = local.ClumpingPath ?? local.UserVisiblePath;
            ClumpIdOverride = overlay?.ClumpIdOverride;
            MetadataAlbumSooid = metadata?.AlbumId;
        }

        /// <summary>
        /// Constructs <see cref="ClumpingData"/> from the specified clumping
        /// path and metadata in <paramref name="r"/>.
        /// </summary>
        /// <param name="clumpingpath">The clumping path of a selected track.</param>
        /// <param name="r">A byte array resulting from calling <see cref="ToByteArray"/>
        /// on a <see cref="ClumpingData"/>.</param>
        public ClumpingData( string clumpingpath, byte[] r )
        {
            // Fields are read positionally in the order WriteTo writes them. Adding or reordering
            // a field on one side breaks every stored array.
            var pos = 0;

            ClumpingPath = clumpingpath;
            AlbumMainPerformer = BinaryHelper.ReadOptionalString( r, ref pos );
            TrackMainPerformer = BinaryHelper.ReadOptionalString( r, ref pos );
            AlbumTitle = BinaryHelper.ReadOptionalString( r, ref pos );
            Title = BinaryHelper.ReadOptionalString( r, ref pos );
            TrackNumber = BinaryHelper.ReadOptionalPositiveInteger( r, ref pos );
            MediaNumber = BinaryHelper.ReadOptionalPositiveInteger( r, ref pos );
            TrackNumberFromFilename = BinaryHelper.ReadOptionalPositiveInteger( r, ref pos );
            MediaNumberFromFilename = BinaryHelper.ReadOptionalPositiveInteger( r, ref pos );
            ServiceAlbumId = BinaryHelper.ReadOptionalSooid( r, ref pos );
            ClumpIdOverride = BinaryHelper.ReadOptionalGuid( r, ref pos );
            // Unlike the optional fields before it, TrackSooid and AlbumSooid carry no presence
            // marker and are always read.
            TrackSooid = BinaryHelper.ReadSooid( r, ref pos );
            AlbumSooid = BinaryHelper.ReadSooid( r, ref pos );
            MetadataAlbumSooid = BinaryHelper.ReadOptionalSooid( r, ref pos );
        }

        /// <summary>
        /// Serializes the instance into a byte array.
        /// </summary>
        /// <returns>A byte array, useful for persisting <see cref="ClumpingData"/>.</returns>
        public byte[] ToByteArray()
        {
            // Uses WriteTo for the body, so the result has no version byte and no clumping path.
            using ( var m = new ByteBufferStream() )
            {
                WriteTo( m );
                return m.Buffer.ToArray();
            }
        }

        /// <summary>
        /// Writes this instance to the given stream.
        /// </summary>
        /// <param name="s">A stream.</param>
        public void WriteTo( Stream s )
        {
            // ClumpingPath is deliberately absent from this sequence; the reading constructor
            // takes it as a separate argument.
            BinaryHelper.WriteOptionalString( AlbumMainPerformer, s );
            BinaryHelper.WriteOptionalString( TrackMainPerformer, s );
            BinaryHelper.WriteOptionalString( AlbumTitle, s );
            BinaryHelper.WriteOptionalString( Title, s );
            BinaryHelper.WriteOptionalPositiveInteger( TrackNumber, s );
            BinaryHelper.WriteOptionalPositiveInteger( MediaNumber, s );
            BinaryHelper.WriteOptionalPositiveInteger( TrackNumberFromFilename, s );
            BinaryHelper.WriteOptionalPositiveInteger( MediaNumberFromFilename, s );
            BinaryHelper.WriteOptionalSooid( ServiceAlbumId, s );
            BinaryHelper.WriteOptionalGuid( ClumpIdOverride, s );
            BinaryHelper.WriteSooid( TrackSooid, s );
            BinaryHelper.WriteSooid( AlbumSooid, s );
            BinaryHelper.WriteOptionalSooid( MetadataAlbumSooid, s );
        }

        public string ClumpingDirectory
        {
            get
            {
                // The first computed value is kept for the lifetime of the object, so a later
                // assignment to ClumpingPath does not change what this returns.
                if ( _clumpingdirectorycache != null )
                    return _clumpingdirectorycache;

                // With a null path nothing is cached and null is returned, and the check is
                // repeated on every call.
                if ( ClumpingPath != null )
                    _clumpingdirectorycache = ClumpingUtils.GetClumpingDirectory( ClumpingPath, false );

                return _clumpingdirectorycache;
            }
        }

        private string _clumpingdirectorycache;

        public string AlbumMergeKey
        {
            get
            {
                if ( _albummergekey != null )
                    return _albummergekey;

                // A null title yields a null key and is not cached; otherwise the key from
                // KeyNameHelper.DefaultMergeKey is stored.
                if ( AlbumTitle == null )
                    return null;

                return _albummergekey = KeyNameHelper.DefaultMergeKey( AlbumTitle );
            }
        }

        private string _albummergekey;

        public string PerformerMergeKey
        {
            get
            {
                if ( _performermergekey != null )
                    return _performermergekey;

                // Same rule as AlbumMergeKey, but based on AlbumMainPerformer rather than
                // TrackMainPerformer.
                if ( AlbumMainPerformer == null )
                    return null;

                return _performermergekey = KeyNameHelper.DefaultMergeKey( AlbumMainPerformer );
            }
        }

        private string _performermergekey;

        public string AlbumMainPerformer { get; set; }
        public string TrackMainPerformer { get; set; }
        public string AlbumTitle { get; set; }
        public string Title { get; set; }
        public string ClumpingPath { get; set; }
        public int? TrackNumber { get; set; }
        public int? MediaNumber { get; set; }
        public int? TrackNumberFromFilename { get; set; }
        public int? MediaNumberFromFilename { get; set; }
        public Sooid? ServiceAlbumId { get; set; }
        public Guid? ClumpIdOverride { get; set; }
        public Sooid TrackSooid { get; set; }
        public Sooid AlbumSooid { get; set; }
        public Sooid? MetadataAlbumSooid { get; set; }

        public string ClumpingFileName
        {
            get
            {
                // The null check comes before the cache, so a null ClumpingPath returns null even
                // after a name was cached.
                if ( ClumpingPath == null )
                    return null;

                if ( _clumpingfilenamecache != null )
                    return _clumpingfilenamecache;

                return _clumpingfilenamecache = LongPath.GetFileName( ClumpingPath );
            }
        }

        private string _clumpingfilenamecache;

        public string ClumpingFileNameWithoutExtension
        {
            get
            {
                if ( ClumpingPath == null )
                    return null;

                if ( _clumpingfilenamewithoutextensioncache != null )
                    return _clumpingfilenamewithoutextensioncache;

                return _clumpingfilenamewithoutextensioncache = LongPath.GetFileNameWithoutExtension( ClumpingPath );
            }
        }

        private string _clumpingfilenamewithoutextensioncache;

        public bool InsufficientTags
        {
            get
            {
                // True only when all four values are missing. A track whose only data is a number
                // taken from the file name still counts as tagged.
                return AlbumTitle == null && AlbumMainPerformer == null && TrackNumber == null && TrackNumberFromFilename == null;
            }
        }
    }
}
