/*
 * Builds and caches image specs for scripts: solid-colour bitmaps from a size and colour string,
 * and file images from the Images resource folder at a given pixel size. Colours are parsed by the
 * LoadContext when one was supplied. Otherwise, or if that parse throws, a local hex parser is
 * used, and unreadable colours become opaque black. Solid-colour specs are cached with no limit,
 * while file specs use a separate cache that is emptied once it holds FileSpecCacheLimit entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex;
using Zalsabex.Client;

namespace Zalsabex.Client
{
	public class ImageHelperScriptObject 
	{
	    private const int FileSpecCacheLimit = 16;

	    /// <summary>
	    /// Null when built with the parameterless constructor. In that case only the hex parser is
	    /// used.
	    /// </summary>
	    private readonly LoadContext _loadContext;
        private Dictionary<string, QuameRio.ImageSpec> _cache = new Dictionary<string, QuameRio.ImageSpec>();
        private readonly Dictionary<string, QuameRio.ImageSpec> _fileSpecCache =
            new Dictionary<string, QuameRio.ImageSpec>();

        public ImageHelperScriptObject()
        {
        }

        public ImageHelperScriptObject(LoadContext loadContext)
        {
            _loadContext = loadContext;
        }

        /// <summary>
        /// Accepts 6 hex digits (RRGGBB) or 8 (AARRGGBB), with an optional leading '#'. Example:
        /// "#FF8000" has offset 1 and length 6, giving r=255, g=128, b=0, a=255. Any other length
        /// or a bad digit returns false, and the outputs keep the black, opaque defaults.
        /// </summary>
        private static bool TryParseHexColor(string color, out byte r, out byte g, out byte b, out byte a,
            out bool withAlpha)
        {
            r = g = b = 0; // Default to black
            a = 255; // Default alpha
            withAlpha = false;

            if (string.IsNullOrEmpty(color))
                return false;

            int offset = color[0] == '#' ? 1 : 0;
            int hexLength = color.Length - offset;

            try
            {
                if (hexLength == 6) // RRGGBB
                {
                    withAlpha = false;
                    r = byte.Parse(color.Substring(offset + 0, 2), NumberStyles.HexNumber);
                    g = byte.Parse(color.Substring(offset + 2, 2), NumberStyles.HexNumber);
                    b = byte.Parse(color.Substring(offset + 4, 2), NumberStyles.HexNumber);
                    a = 255; // Set to fully opaque
                    return true;
                }
                else if (hexLength == 8) // AARRGGBB
                {
                    withAlpha = true;
                    a = byte.Parse(color.Substring(offset + 0, 2), NumberStyles.HexNumber);
                    r = byte.Parse(color.Substring(offset + 2, 2), NumberStyles.HexNumber);
                    g = byte.Parse(color.Substring(offset + 4, 2), NumberStyles.HexNumber);
                    b = byte.Parse(color.Substring(offset + 6, 2), NumberStyles.HexNumber);
                    return true;
                }
            }
            catch
            {
                // Invalid format, fall through
            }

            return false;
        }

        public QuameRio.ImageSpec constmethod_get_default_imagespec(int width, int height, string color)
        {
            // The key is built from the raw colour text, so "#ff0000" and "#FF0000" get separate
            // entries. A string that falls back to black is cached under its own text as well.
            string cacheKey = $"{width}x{height}_{color}";
            QuameRio.ImageSpec spec;

            if (_cache.TryGetValue(cacheKey, out spec))
                return spec;
            
            byte r = 0, g = 0, b = 0, a = 255;
            bool hasAlpha = false;
            bool parsed = false;

            try
            {
                if (_loadContext != null)
                {
                    var parsedColor = _loadContext.ParseColor(color, true);
                    r = parsedColor.R;
                    g = parsedColor.G;
                    b = parsedColor.B;
                    a = parsedColor.A;
                    // The alpha channel is kept only when the colour is not fully opaque, so an
                    // opaque colour gets a 3-channel bitmap.
                    hasAlpha = (a != 255);
                    parsed = true;
                }
            }
            catch
            {
                // Fall through to legacy hex parser if shared parser fails in non-UI contexts.
            }

            if (!parsed && !TryParseHexColor(color, out r, out g, out b, out a, out hasAlpha))
            {
                // Fall back to opaque black for unsupported strings.
                hasAlpha = false;
                r = g = b = 0;
                a = 255;
            }

            int channels = hasAlpha ? 4 : 3;
            Meltelio.Bitmap bitmap = new Meltelio.Bitmap(width, height, channels);

            unsafe
            {
                // Each row starts Stride bytes after the previous one, and pixels within a row are
                // channels bytes apart. Example: width 4 with 3 channels writes 12 bytes, then row
                // jumps to the next row start.
                byte* row = bitmap.Buffer.Data;

                for (int y = 0; y < height; y++)
                {
                    byte* p = row;

                    for (int x = 0; x < width; x++)
                    {
                        *(p + 0) = r;  // Red
                        *(p + 1) = g;  // Green
                        *(p + 2) = b;  // Blue
                        if (channels == 4)
                            *(p + 3) = a;  // Alpha (if needed)
                        
                        p += channels;
                    }
                    row += bitmap.Stride;
                }
            }
            
            // The finally disposes the bitmap after the spec is built and cached, on both the
            // success and the exception path.
            try
            {
                var imageSpec = new QuameRio.BitmapImageSpec(bitmap);
                imageSpec.HasAlpha = hasAlpha;
                _cache[cacheKey] = imageSpec;
                return imageSpec;
            }
            finally
            {
                bitmap.Dispose();
            }
        }

	    public QuameRio.ImageSpec constmethod_get_file_imagespec(string filename, float width, float height, float scaleFactor)
	    {
	        // The requested size is the larger side times scaleFactor, truncated and clamped at
	        // zero. Example: 100x64 at scale 2 gives 200. A result of 0 falls back to 512.
	        int file_size = Math.Max((int)(Math.Max(width, height) * scaleFactor), 0);

	        if (file_size <= 0)
	            file_size = 512;

	        // The key pairs the file name with the pixel size, so one file at two sizes gets two
	        // entries, such as "icon.png@200".
	        string cacheKey = filename + "@" + file_size;
	        {
	            QuameRio.ImageSpec cached;
	            if (_fileSpecCache.TryGetValue(cacheKey, out cached))
	                return cached;
	        }

	        var realpath = AppEnvironment.PathForResource("Images", true);

	        // Returns null without caching when the Images folder cannot be resolved.
	        if (realpath == null)
	            return null;

	        var spec = new QuameRio.FileImageSpec(Path.Combine(realpath, filename), file_size);

	        // Cache of file specs, in case we end up with the same file spec called
	        // from many locations. It is cleared when full, which bounds its size.
	        if (_fileSpecCache.Count >= FileSpecCacheLimit)
	            _fileSpecCache.Clear();

	        _fileSpecCache[cacheKey] = spec;
	        return spec;
	    }
	}
}
