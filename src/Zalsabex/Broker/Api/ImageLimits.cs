namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Constraints for user supplied image data (file upload).
    /// </summary>
    public static class ImageLimits
    {
        /// <summary>Maximum size for image bytes after Broker decode and re-encode (16 MB).</summary>
        public const int MaxCoverBytes = 16 * 1024 * 1024;

        /// <summary>
        /// Maximum raw upload size before decode (15 MB). Keeps artwork bodies under typical
        /// nginx/proxy body limits while remaining under MaxCoverBytes after re-encode in most cases.
        /// </summary>
        public const int MaxAddImageBytes = 15 * 1024 * 1024;
    }
}
