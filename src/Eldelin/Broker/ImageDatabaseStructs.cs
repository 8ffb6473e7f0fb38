/*
 * Defines the MessagePack records the image database stores and the reader for the older binary
 * records they replace. An MPImage holds an id, a source URI, and optional local details (original
 * size, format, scaled square sizes) and remote details (original size, face features, fetched
 * sizes with etag, expiry and last fetch). DatabaseImageOld decodes an old record field by field,
 * reading later fields only when its version byte allows, and ImageFeaturesOld decodes face
 * rectangles from that binary data or from a JSON dictionary.
 */
using System;
using System.Collections.Generic;
using Base;
using Meltelio;
using Eldelin.Broker.Api;
using Eldelin.JSONExtensions;
using Zalsabex.JSONExtensions;
using MessagePack;

namespace Eldelin.Broker
{
    /// <summary>
    /// Field names serve as MessagePack map keys here and below, so renaming a field changes the
    /// stored format and old records stop filling it.
    /// </summary>
    [MessagePackObject(true)]
    public class MPImageFeatures
    {
        public IList<MPRect> faces;
    }

    [MessagePackObject(true)]
    public class MPRect
    {
        public int x, y, width, height;
    }

    [MessagePackObject(true)]
    public class MPImage
    {
        /// <summary>
        /// Also encoded into the database key and stored as the URI index value.
        /// </summary>
        public long imageId;
        public string uri; // or a temp key

        public MPLocalImage localImage;
        public MPRemoteImage remoteImage;
    }

    [MessagePackObject(true)]
    public class MPLocalImage
    {
        public int originalWidth;    // might be bogus...
        public int originalHeight;   // might be bogus...
        public string originalFormat;// might be bogus

        public IList<MPLocalImageSize> sizes;
    }

    [MessagePackObject(true)]
    public class MPLocalImageSize
    {
        public string size;         // "64sq"
        public int? scaleVersion;   // for detecting scaling changes
    }

    [MessagePackObject(true)]
    public class MPRemoteImage
    {
        public int? originalWidth;
        public int? originalHeight;
        public object features;     // faces and such from the art-server
        public string defaultAspect; // new to collab

        /// <summary>
        /// The daily sweep removes entries whose lastFetch is over 30 days old.
        /// </summary>
        public IList<MPRemoteImageSize> sizes;
    }

    [MessagePackObject(true)]
    public class MPRemoteImageSize
    {
        public string size;  // "1span3"
        public string etag;  // from art-director

        public DateTime cacheExpiration; // when to expire the cached image
        public DateTime lastFetch; // allows periodic cleanup
    }

    // Pre 2.29

    class DatabaseImageOld
    {
        /// <summary>
        /// Highest version this reader accepts; a larger version byte throws rather than misreading
        /// fields.
        /// </summary>
        private const int Version = 4;
        /// <summary>
        /// Decoding replaces this prefix in source URLs with ImageCache.ImageServerRoot.
        /// </summary>
        private const string OldImageServerRoot = "http://images.example/im/1/";

        public long ImageId { get; set; }
        /// <summary>
        /// Bitmask of scaled sizes present, tested per size by migration.
        /// </summary>
        public int Sizes { get; set; }
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
        public ImageFeaturesOld ImageFeatures { get; set; }
        public string SourceUrl { get; set; }
        public DateTime? Expiration { get; set; }
        public string ETag { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public byte LastUpdateStatus { get; set; }
        public Meltelio.ImageFormat? OriginalFormat { get; set; }
        public int? ScaleVersion { get; set; }

        public DatabaseImageOld() { }

        /// <summary>
        /// Reads in exactly the written order, advancing pos: version, id, sizes mask, width,
        /// height, optional URL and expiration, optional format and scale version, then features
        /// from version 2, etag from 3, update time and status from 4. A version 1 record leaves
        /// those later fields unset.
        /// </summary>
        public DatabaseImageOld(byte[] r, ref int pos)
        {
            int version = BinaryHelper.ReadByte(r, ref pos);
            if (version > Version)
            {
                throw new InvalidOperationException($"Version {version} > {Version}");
            }

            ImageId = BinaryHelper.ReadLong(r, ref pos);
            Sizes = BinaryHelper.ReadInteger(r, ref pos);
            OriginalWidth = BinaryHelper.ReadInteger(r, ref pos);
            OriginalHeight = BinaryHelper.ReadInteger(r, ref pos);
            SourceUrl = BinaryHelper.ReadOptionalString(r, ref pos);
            Expiration = BinaryHelper.ReadOptionalDateTime(r, ref pos);

            if (SourceUrl != null)
            {
                SourceUrl = SourceUrl.Replace(OldImageServerRoot, ImageCache.ImageServerRoot);
            }

            var oOriginalFormat = BinaryHelper.ReadOptionalInteger(r, ref pos);
            // The stored integer is cast to the format enum; absence gives null, which migration
            // writes as "Unknown".
            OriginalFormat = oOriginalFormat != null ? (Meltelio.ImageFormat)oOriginalFormat.Value : (Meltelio.ImageFormat?)null;
            ScaleVersion = BinaryHelper.ReadOptionalInteger(r, ref pos);

            if (version >= 2)
            {
                // A flag says whether features follow, so records without features still consume
                // one boolean.
                if (BinaryHelper.ReadBoolean(r, ref pos))
                {
                    ImageFeatures = new ImageFeaturesOld(r, ref pos);
                }
            }

            if (version >= 3)
            {
                ETag = BinaryHelper.ReadOptionalString(r, ref pos);
            }

            if (version >= 4)
            {
                LastUpdateTime = BinaryHelper.ReadOptionalDateTime(r, ref pos);
                LastUpdateStatus = BinaryHelper.ReadByte(r, ref pos);
            }
        }
    }

    class ImageFeaturesOld
    {
        public ShortList4<Rect> Faces;

        /// <summary>
        /// A missing or empty "faces" list gives the default list; each entry supplies x, y, width
        /// and height.
        /// </summary>
        public ImageFeaturesOld(JDictionary jfeatures)
        {
            var jfaces = jfeatures.GetOptList("faces");
            if (jfaces != null && jfaces.Count > 0)
            {
                var faces = new List<Rect>(jfaces.Count);
                foreach (var jsquare in jfaces)
                {
                    faces.Add(new Rect
                    {
                        X = jsquare.GetInt("x"),
                        Y = jsquare.GetInt("y"),
                        Width = jsquare.GetInt("width"),
                        Height = jsquare.GetInt("height"),
                    });
                }

                Faces = new ShortList4<Rect>(faces.ToArray());
            }
            else
            {
                Faces = default(ShortList4<Rect>);
            }
        }

        /// <summary>
        /// A count then four values per face; count 0 gives the default list. Two optional blocks
        /// follow, a width and height and a further rectangle, read only to move pos past them so
        /// later fields line up.
        /// </summary>
        public ImageFeaturesOld(byte[] r, ref int pos)
        {
            int facecount = BinaryHelper.ReadFlexInt(r, ref pos);
            if (facecount == 0)
            {
                Faces = default(ShortList4<Rect>);
            }
            else
            {
                var faces = new Rect[facecount];
                for (int i = 0; i < facecount; ++i)
                {
                    int x = BinaryHelper.ReadFlexInt(r, ref pos);
                    int y = BinaryHelper.ReadFlexInt(r, ref pos);
                    int width = BinaryHelper.ReadFlexInt(r, ref pos);
                    int height = BinaryHelper.ReadFlexInt(r, ref pos);

                    faces[i] = new Rect
                    {
                        X = x,
                        Y = y,
                        Width = width,
                        Height = height,
                    };
                }
                Faces = new ShortList4<Rect>(faces);
            }

            if (BinaryHelper.ReadBoolean(r, ref pos))
            {
                int width = BinaryHelper.ReadFlexInt(r, ref pos);
                int height = BinaryHelper.ReadFlexInt(r, ref pos);
            }

            if (BinaryHelper.ReadBoolean(r, ref pos))
            {
                int x = BinaryHelper.ReadFlexInt(r, ref pos);
                int y = BinaryHelper.ReadFlexInt(r, ref pos);
                int width = BinaryHelper.ReadFlexInt(r, ref pos);
                int height = BinaryHelper.ReadFlexInt(r, ref pos);
            }
        }
    }
}
