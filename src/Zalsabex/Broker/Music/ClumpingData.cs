/*
 * Holds the track fields used for clumping, built either from a LocalTrack row with an optional
 * overlay and metadata or from a byte array. WriteTo and the byte[] constructor handle the same
 * fields in the same order. ClumpingPath is not in the bytes and is passed in alongside them.
 * Derived strings such as the clumping directory, file names and merge keys are computed on first
 * read and kept in private caches. InsufficientTags flags tracks that lack both album tags and any
 * track number.
 */
namespace Zalsabex.Broker.Music
{
    #region

    using System;
    using System.IO;
    using System.Linq;

    using Base;
    using Base.IO;

    using MusicDb;

    using Eldelin.Msg.Metadata;

    #endregion

    public class ClumpingData
    {
        public ClumpingData(
            LocalTrack local, TrackOverlay overlay, Track metadata)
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
            // When the row has no ClumpingPath, the user-visible path is used instead.
            ClumpingPath = local.ClumpingPath ?? local.UserVisiblePath;
            // overlay and metadata may be null, and the matching fields are then null.
            ClumpIdOverride = overlay?.ClumpIdOverride;
            MetadataAlbumSooid = metadata?.AlbumId;
        }

        /// <summary>
        /// Reads from offset 0 in the field order of WriteTo. ClumpingPath comes from the argument
        /// because WriteTo does not write it.
        /// </summary>
        public ClumpingData(string clumpingpath, byte[] r)
        {
            var pos = 0;
            ClumpingPath = clumpingpath;
            AlbumMainPerformer = BinaryHelper.ReadOptionalString(r, ref pos);
            TrackMainPerformer = BinaryHelper.ReadOptionalString(r, ref pos);
            AlbumTitle = BinaryHelper.ReadOptionalString(r, ref pos);
            Title = BinaryHelper.ReadOptionalString(r, ref pos);
            TrackNumber = BinaryHelper.ReadOptionalPositiveInteger(r, ref pos);
            MediaNumber = BinaryHelper.ReadOptionalPositiveInteger(
                r, ref pos);
            TrackNumberFromFilename = BinaryHelper.ReadOptionalPositiveInteger(
                r, ref pos);
            MediaNumberFromFilename = BinaryHelper.ReadOptionalPositiveInteger(
                r, ref pos);
            ServiceAlbumId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ClumpIdOverride = BinaryHelper.ReadOptionalGuid(r, ref pos);
            TrackSooid = BinaryHelper.ReadSooid(r, ref pos);
            AlbumSooid = BinaryHelper.ReadSooid(r, ref pos);
            MetadataAlbumSooid = BinaryHelper.ReadOptionalSooid(r, ref pos);
        }

        /// <summary>
        /// Takes ToArray of the written buffer before the using block disposes the stream.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var s = new ByteBufferStream())
            {
                WriteTo(s);
                return s.Buffer.ToArray();
            }
        }

        /// <summary>
        /// The field order here is the serialized layout, and the byte[] constructor reads in this
        /// same order.
        /// </summary>
        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteOptionalString(AlbumMainPerformer, s);
            BinaryHelper.WriteOptionalString(TrackMainPerformer, s);
            BinaryHelper.WriteOptionalString(AlbumTitle, s);
            BinaryHelper.WriteOptionalString(Title, s);
            BinaryHelper.WriteOptionalPositiveInteger(TrackNumber, s);
            BinaryHelper.WriteOptionalPositiveInteger(MediaNumber, s);
            BinaryHelper.WriteOptionalPositiveInteger(
                TrackNumberFromFilename, s);
            BinaryHelper.WriteOptionalPositiveInteger(
                MediaNumberFromFilename, s);
            BinaryHelper.WriteOptionalSooid(
                ServiceAlbumId, s);
            BinaryHelper.WriteOptionalGuid(ClumpIdOverride, s);
            BinaryHelper.WriteSooid(TrackSooid, s);
            BinaryHelper.WriteSooid(AlbumSooid, s);
            BinaryHelper.WriteOptionalSooid(MetadataAlbumSooid, s);
        }

        /// <summary>
        /// Filled on first read from ClumpingPath and then kept, so it reflects ClumpingPath as it
        /// was at that read. While ClumpingPath is null, nothing is cached and null is returned.
        /// </summary>
        string _clumpingdirectorycache;
        public string ClumpingDirectory
        {
            get
            {
                if (_clumpingdirectorycache != null)
                {
                    return _clumpingdirectorycache;
                }
                if (ClumpingPath != null)
                {
                    _clumpingdirectorycache =
                        ClumpingUtils.GetClumpingDirectory(ClumpingPath, false);
                }
                return _clumpingdirectorycache;
            }
        }

        /// <summary>
        /// The merge key of AlbumTitle is computed once and kept. A null AlbumTitle returns null
        /// without caching, so a title set later is still picked up.
        /// </summary>
        string _albummergekey;
        public string AlbumMergeKey
        {
            get
            {
                if (_albummergekey != null)
                {
                    return _albummergekey;
                }
                if (AlbumTitle == null)
                {
                    return null;
                }
                return _albummergekey =
                           KeyNameHelper.DefaultMergeKey(AlbumTitle);
            }
        }

        /// <summary>
        /// Same caching rule as AlbumMergeKey, applied to AlbumMainPerformer.
        /// </summary>
        string _performermergekey;
        public string PerformerMergeKey
        {
            get
            {
                if (_performermergekey != null)
                {
                    return _performermergekey;
                }
                if (AlbumMainPerformer == null)
                {
                    return null;
                }
                return _performermergekey =
                           KeyNameHelper.DefaultMergeKey(AlbumMainPerformer);
            }
        }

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

        /// <summary>
        /// ClumpingPath is checked for null before the cache, so a path set to null makes this
        /// return null even after a name was cached.
        /// </summary>
        string _clumpingfilenamecache;
        public string ClumpingFileName
        {
            get
            {
                if (ClumpingPath == null)
                {
                    return null;
                }
                if (_clumpingfilenamecache != null)
                {
                    return _clumpingfilenamecache;
                }
                return _clumpingfilenamecache =
                           LongPath.GetFileName(ClumpingPath);
            }
        }

        /// <summary>
        /// Same order of checks as ClumpingFileName: a null ClumpingPath returns null before the
        /// cache is consulted.
        /// </summary>
        string _clumpingfilenamewithoutextensioncache;
        public string ClumpingFileNameWithoutExtension
        {
            get
            {
                if (ClumpingPath == null)
                {
                    return null;
                }
                if (_clumpingfilenamewithoutextensioncache != null)
                {
                    return _clumpingfilenamewithoutextensioncache;
                }
                return _clumpingfilenamewithoutextensioncache =
                           LongPath.GetFileNameWithoutExtension(ClumpingPath);
            }
        }

        /// <summary>
        /// True only when both album title and album main performer are missing and neither the
        /// tags nor the file name gave a track number. For example, with no album tags but
        /// TrackNumberFromFilename 5, the result is false.
        /// </summary>
        public bool InsufficientTags
        {
            get
            {
                if (AlbumTitle == null && AlbumMainPerformer == null)
                {
                    if (TrackNumber != null)
                    {
                        return false;
                    }
                    if (TrackNumberFromFilename != null)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
    }
}
