using System;
using Zalsabex.Audio;
using Base;
using Zalsabex.Audio;

namespace Zalsabex.Media;

/// <summary>
/// The numeric values are fixed explicitly, so keep them stable if they are stored or passed across
/// a boundary.
/// </summary>
public enum ImageFormat: int
{
    /// The goddamn png
    Png = 0,
    /// A photographic format, raising the ire of open-source zealots
    Jpeg = 1,
    /// Animations and transparent regions
    Gif = 2,
    /// A non-compressed bitmap format
    Bmp = 3,
    /// TIFF
    Tiff = 4,
    /// WebP
    Webp = 5
}

/// <summary>
/// A non-seekable media file.
/// </summary>
public interface IStreamingMediaFile : IDisposable
{
    /// <summary>
    /// The length of the file, in bytes.
    /// </summary>
    public long Length { get; }

    /// <summary>
    /// file_off is an absolute byte position in the file, so callers pass the offset on every read
    /// rather than relying on a cursor.
    /// </summary>
    public int Read(long file_off, byte[] buf, int off, int count);
}

/// <summary>
/// A cache for streaming network objects.
/// </summary>
public interface IStreamingMediaCache : IDisposable
{
    /// <summary>
    /// Open a url.
    /// </summary>
    public IStreamingMediaFile Open(Uri uri, CacheHints? cachehints = null);

    /// <summary>
    /// Open a url.
    /// </summary>
    public IStreamingMediaFile Open(string url, CacheHints? cachehints = null);

    /// <summary>
    /// Move the streaming cache contents of the old URL to the new url.
    /// Obsolete - this definition is only temporary.
    /// </summary>
    public void RedirectUrl(string old_url, string new_url);

    /// <summary>
    /// Takes a string URL, unlike Open; the implementation here returns false for a malformed URL
    /// instead of throwing.
    /// </summary>
    public bool IsFullyCached(string url);
}
