namespace Eldelin.Media
{
    /// <summary>
    /// A single cache is shared by all streaming opens. Disposing it disposes every cached file.
    /// </summary>
    public interface IStreamingMediaCache : System.IDisposable
    {
        /// <summary>
        /// Opening a Uri that is already cached reuses its download. Each call returns its own
        /// handle, which must be disposed.
        /// </summary>
        IStreamingMediaFile Open(System.Uri uri, CacheHints cachehints = null);
        IStreamingMediaFile Open(string url, CacheHints cachehints = null);

        /// It is possible that files are redirected by the http request. For example subscription server access
        /// sometimes reply with 302 (found) code with the map for temporary streaming server. In such case, the uri
        /// is redirected. To avoid having multiple corrent downloads for the same location, the Redirect interface
        /// adds an alias for the original first requested file.
        void RedirectUrl(string old_url, string new_url);
    }

    /// <summary> <c>IStreamingMediaFile</c> souce file interface. </summary>
    public interface IStreamingMediaFile : System.IDisposable
    {
        /// <summary> <c>Length</c> property. Read-only. </summary>
        /// <value> The length of the file (no cache info)</value>
        long Length { get; }

        /// Read <param name="count"> bytes from <param name="file_off"> byte position (file_off + off is the idx in buf the first byte is being placed)
        /// of this file to offset <param name="off"> in the buffer <param name="buf">.
        /// If (file_off + count) is larger than the file size, the method truncates reading to the end of the file
        /// and provides the partial result.
        int Read(long file_off, byte[] buf, int off, int count);
    }
};
