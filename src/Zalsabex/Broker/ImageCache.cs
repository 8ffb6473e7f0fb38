/*
 * Describes and resolves image-cache requests. ImageScaleSpec turns a size request such as
 * "4by3_512sq" into size, mode and aspect ratio, and back again. ImageCache works out the image
 * server root URL once and keeps it until OverrideBaseUrl changes. ImageCacheResponseHeaders reads
 * the original dimensions, features, ETag and an expiry time from a response's headers. The root
 * URL lookup tries the command line first, then the override, then a built-in default, so
 * Environment only has an effect before the first read.
 */
using System;
using Zalsabex;
using Base;
using System.Text;
using System.Net;
using System.Collections.Generic;
using MessagePack;

namespace Zalsabex.Broker
{
    public class ImageScaleSpec
    {
        /// <summary>
        /// Shared request for 1024 in the Default (fit) mode with no aspect ratio; its ToString
        /// gives "1024".
        /// </summary>
        public static readonly ImageScaleSpec Default = new ImageScaleSpec { Size = 1024, ScaleMode = Mode.Default };
        public int Size { get; set; }
        public Mode ScaleMode { get; set; }
        /// <summary>
        /// Optional prefix such as "4by3". ToString leaves it out when it is null, and Parse only
        /// sets it from the digits-by-digits form followed by an underscore.
        /// </summary>
        public string AspectRatio { get; set; }

        public enum Mode
        {
            Default = 0, // Fit
            Height = 1,
            Width = 2,
            Square = 3,
        }

        /// <summary>
        /// Builds the text form that Parse reads back: an optional aspect ratio plus an underscore,
        /// then the size, then a mode suffix, with Default writing no suffix. For example,
        /// AspectRatio "16by9", Size 300 and Square give "16by9_300sq".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (AspectRatio != null) sb.Append($"{AspectRatio}_");
            sb.Append(Size);
            switch (ScaleMode)
            {
                case Mode.Height: sb.Append('h'); break;
                case Mode.Width: sb.Append('w'); break;
                case Mode.Square: sb.Append("sq"); break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps the suffix after the size to a mode. An empty suffix means Default, and any other
        /// unknown text throws FormatException instead of falling back.
        /// </summary>
        private static Mode ParseMode(string s)
        {
            switch (s)
            {
                case "": return Mode.Default;
                case "w": return Mode.Width;
                case "h": return Mode.Height;
                case "sq": return Mode.Square;
                default: throw new FormatException("invalid scale mode: '" + s + "'");
            }
        }

        /// <summary>
        /// Returns null for null, empty or "original", meaning no scaling. Otherwise it tries the
        /// aspect form first, then a bare size with an optional suffix. Neither regex is anchored,
        /// and \w* also takes digits and underscores, so only the suffixes "", "w", "h" and "sq"
        /// get past ParseMode. For example, "512h" gives Size 512, Height and no aspect ratio.
        /// </summary>
        public static ImageScaleSpec Parse(string s)
        {
            ImageScaleSpec Finish(string aspect, string size_s, string mode_s)
            {
                return new ImageScaleSpec
                {
                    Size = Utils.ParseInt(size_s),
                    ScaleMode = ParseMode(mode_s),
                    AspectRatio = aspect,
                };
            }

            if (s == null || s == "" || s == "original") return null;

            // This pattern must be tried first. For "4by3_512sq" the simple pattern would match
            // "4" with the suffix "by3_512sq", and ParseMode would throw.
            var with_aspect = new System.Text.RegularExpressions.Regex(@"(\d+by\d+)_(\d+)(\w*)");
            var as_match = with_aspect.Match(s);
            if (as_match.Success)
            {
                var aspect = as_match.Groups[1].ToString();
                var size_s = as_match.Groups[2].ToString();
                var mode_s = as_match.Groups[3].ToString();
                return Finish(aspect, size_s, mode_s);
            }

            var simple_regex = new System.Text.RegularExpressions.Regex(@"(\d+)(\w*)");
            var s_match = simple_regex.Match(s);
            if (s_match.Success)
            {
                var size_s = s_match.Groups[1].ToString();
                var mode_s = s_match.Groups[2].ToString();
                return Finish(null, size_s, mode_s);
            }

            // Reached only when the string contains no digit at all, since the simple pattern
            // matches any run of digits.
            throw new FormatException("Bad ImageScaleSpec: '" + s + "'");
        }
    }

    // manages transaction to the image cache service

    public static class ImageCache
    {
        /// <summary>
        /// When it is not blank, "-alpha" is inserted into the default host name. It is read only
        /// when neither the command line nor OverrideBaseUrl supplies a URL.
        /// </summary>
        public static string Environment;
        private static string _override_base_url;
        public static string OverrideBaseUrl
        {
            get { return _override_base_url; }
            set {
                 // Clearing the cached root makes ImageServerRoot rebuild the URL from the new
                 // value on its next read.
                 _override_base_url = value;
                 _imageserverroot = null;
            }
        }

        private static string  _imageserverroot;
        /// <summary>
        /// Resolved on first read and cached in _imageserverroot. The "imageserver" command-line
        /// value wins, then OverrideBaseUrl with "1" appended, then the built-in default. An
        /// override ending in "/im/" therefore yields a root ending in "/im/1/".
        /// </summary>
        public static string ImageServerRoot
        {
            get
            {
                if (_imageserverroot != null) return _imageserverroot;

                var url = CommandLine.Get("imageserver");
                if (url == null && OverrideBaseUrl != null)
                    url = OverrideBaseUrl + "1";

                // if still unknown, use the default
                if (url == null)
                {
                    url = "https://imagecache.media-host.example/im/1/";

                    // if an ImageCache environment is set, use the alpha host (used for testing other versions of ImageCache)
                    if (!string.IsNullOrWhiteSpace(Environment))
                    {
                        // If the domain text is absent, IndexOf returns -1 and Insert throws
                        // ArgumentOutOfRangeException. The warning is then logged and the
                        // unchanged default is kept.
                        try { url = url.Insert(url.IndexOf(".media-host.example", StringComparison.Ordinal), "-alpha"); }
                        catch (ArgumentOutOfRangeException) { Log.WriteWarning("[images_imagecache] Failed to create url for Environment " + Environment + ": '.media-host.example' not found in base url"); }
                    }
                }

                // Guarantees a trailing slash so a relative path can be appended directly.
                if (!url.EndsWith('/')) url += '/';

                return _imageserverroot = url;
            }
        }

        /// <summary>
        /// These three build zalsabex-scheme URLs, not image server URLs. Each carries the literal
        /// __ZALSABEX_IMAGE_SIZE__ token in place of a size.
        /// </summary>
        public static string GetMetadataPerformerAvatarUrl(Sooid performerid)
        {
            return $"zalsabex://artists/{performerid.Encode()}/avatar/__ZALSABEX_IMAGE_SIZE__.jpg";
        }

        public static string GetMetadataPerformerPhotoUrl(Sooid performerid)
        {
            return $"zalsabex://artists/{performerid.Encode()}/photo/__ZALSABEX_IMAGE_SIZE__.jpg";
        }

        public static string GetMetadataAlbumCoverUrl(Sooid albumid)
        {
            return $"zalsabex://albums/{albumid.Encode()}/cover/__ZALSABEX_IMAGE_SIZE__.jpg";
        }
    }

    public class ImageCacheResponseHeaders
    {
        /// <summary>
        /// Original-Size is required and must be two integers joined by 'x', such as "640x480";
        /// otherwise FormatException is thrown. Original-Features, ETag and Cache-Control are
        /// optional and leave their fields null when absent.
        /// </summary>
        public static ImageCacheResponseHeaders Parse(WebHeaderCollection headers)
        {
            var original_size = headers["Original-Size"];
            if (original_size == null) throw new FormatException("metadata image missing original size");

            // The value is trimmed first, so " 640x480 " parses, while "640x480x2" splits into
            // three parts and is rejected.
            var parts = original_size.Trim().Split('x');
            if (parts.Length != 2) throw new FormatException("metadata image invalid original size: '" + original_size + "'");

            int original_width, original_height;
            if (!Utils.TryParseInt(parts[0], out original_width) ||
                !Utils.TryParseInt(parts[1], out original_height)) throw new FormatException("metadata image invalid original size: '" + original_size + "'");

            Dictionary <string, object> features  = null;
            var original_features = headers["Original-Features"];
            if (original_features != null)
                features = MessagePackSerializer.Deserialize<Dictionary<string, object>>(MessagePackSerializer.ConvertFromJson(original_features));

            DateTime? cache_expiration = null;
            var cache_control = headers["Cache-Control"];
            if (cache_control != null)
            {
                // Every max-age directive is checked and the last nonzero one wins. For example,
                // "public, max-age=3600" sets the expiry to now plus one hour.
                foreach (var part in cache_control.Split(','))
                {
                    var s = part.Trim();
                    int max_age;
                    if (s.StartsWith("max-age=", StringComparison.Ordinal) &&
                        Utils.TryParseInt(s.Substring("max-age=".Length), out max_age))
                    {
                        // note: "max-age=0" is only used to abort caches - ignore it
                        if (max_age != 0)
                            cache_expiration = Zalsabex.RealTime.UtcNow + TimeSpan.FromSeconds(max_age);
                    }
                }
            }

            var etag = headers["ETag"];

            return new ImageCacheResponseHeaders
            {
                OriginalWidth = original_width,
                OriginalHeight = original_height,
                Features = features,
                ETag = etag,
                CacheExpiration = cache_expiration,
            };
        }

        /// <summary>
        /// Private, so instances come only from Parse.
        /// </summary>
        private ImageCacheResponseHeaders() { }

        /// <summary>
        /// Nullable, yet Parse always sets both dimensions.
        /// </summary>
        public int?   OriginalWidth  { get; private set; }

        public int?   OriginalHeight { get; private set; }
        public Dictionary<string, object> Features { get; private set; }

        public string ETag { get; private set; }
        public DateTime? CacheExpiration { get; private set; }

        public override string ToString()
        {
            return $"ImageCacheResponseHeaders[OriginalWidth={OriginalWidth}, OriginalHeight={OriginalHeight}, ETag={ETag}, CacheExpiration={CacheExpiration}, HasFeatures={Features != null}]";
        }
    }
}
