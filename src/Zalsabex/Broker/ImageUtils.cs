/*
 * Converts between image formats, file extensions, MIME types and size classes. The two
 * GetExtension overloads mirror each other for the unqualified ImageFormat and
 * Broker.Api.ImageFormat. ToApi converts between those two enums by a plain cast, so matching
 * members must share numeric values.
 */
using System;
using Meltelio;
using Base;
using Zalsabex;
using Messaging;
using System.Linq;
namespace Zalsabex.Broker
{
	internal static class ImageUtils
	{
		/// <summary>
		/// Throws InvalidOperationException for any format outside the five listed.
		/// IsSupportedFormat accepts exactly these five, so checking it first avoids the throw.
		/// </summary>
		public static string GetExtension(ImageFormat fmt)
		{
			switch (fmt)
			{
				case ImageFormat.Jpeg:
					return ".jpg";
				case ImageFormat.Png:
					return ".png";
				case ImageFormat.Gif:
					return ".gif";
				case ImageFormat.Bmp:
					return ".bmp";
			    case ImageFormat.Tiff:
			        return ".tif";
                default:
					throw new InvalidOperationException();
			}
		}

		public static string GetExtension(Broker.Api.ImageFormat fmt)
		{
			switch (fmt)
			{
				case Broker.Api.ImageFormat.Jpeg:
					return ".jpg";
				case Broker.Api.ImageFormat.Png:
					return ".png";
				case Broker.Api.ImageFormat.Gif:
					return ".gif";
				case Broker.Api.ImageFormat.Bmp:
					return ".bmp";
			    case Broker.Api.ImageFormat.Tiff:
			        return ".tif";
                default:
					throw new InvalidOperationException();
			}
		}

		public static bool IsSupportedFormat(ImageFormat fmt)
		{
			switch (fmt)
			{
				case ImageFormat.Jpeg:
					return true;
				case ImageFormat.Png:
					return true;
				case ImageFormat.Gif:
					return true;
				case ImageFormat.Bmp:
					return true;
                case ImageFormat.Tiff:
                    return true;
				default:
					return false;
			}
		}

	    public static Broker.Api.ImageFormat? ToApi(this ImageFormat? format)
	    {
	        if (format == null) return null;
	        return format.Value.ToApi();
	    }

		/// <summary>
		/// Casts by numeric value only, with no name matching, so an unmatched value passes through
		/// as an undefined API enum value.
		/// </summary>
		public static Broker.Api.ImageFormat ToApi(this ImageFormat format)
	    {
	        return (Broker.Api.ImageFormat) format;
	    }

	    /// <summary>
	    /// Classifies by the larger side, treating a missing side as 0, and returns null only when
	    /// both are missing. For example, 800 by 400 gives 800, which is Medium; exactly 500 is
	    /// already Medium and exactly 1000 is Large.
	    /// </summary>
	    public static Broker.Api.ImageSize? GetSize( int? width, int? height )
	    {
            if( width == null && height == null )
                return null;
            int size = Math.Max( width ?? 0, height ?? 0 );
            if( size < 500 ) return Api.ImageSize.Small;
            if( size < 1000 ) return Api.ImageSize.Medium;
            return Api.ImageSize.Large;
	    }

        /// <summary>
        /// Accepts only lowercase extensions with a leading dot, and anything else throws
        /// FormatException. It also takes ".dds", which neither GetExtension overload produces.
        /// </summary>
        public static string GetContentType(string ext)
        {
            switch (ext)
            {
                case ".jpg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".tif": return "image/tiff";
                case ".dds": return "image/dds";
                default: throw new FormatException("invalid image file extension: " + ext);
            }
        }
    }
}
