using Base;
using System.IO;

namespace Eldelin.Media
{
    /// <summary>
    /// Reads and writes tags and cover art. A missing file or an unsupported format is reported
    /// through Status, not by an exception.
    /// </summary>
    public interface ITagExtractionService
    {
        /// <summary>
        /// Reads tags (metadata) from the media file at the specified path.
        /// </summary>
        /// <param name="media_file_path">Path to the media file</param>
        /// <param name="tags">Tags tat reflect the medi file's metada</param>
        /// <returns>Status.Success if reading the tags succeeds, otherwise an error status</returns>
        Status GetTags(string media_file_path, out Tags tags);

        /// <summary>
        /// This overload also takes a MediaFile along with the path.
        /// </summary>
        Status GetTags(string media_file_path, MediaFile mediafile, out Tags tags);

        /// <summary>
        /// Reads the cover image (cover of the album) from the media file at the specified path.
        /// </summary>
        /// <param name="media_file_path">Path to the media file</param>
        /// <param name="cover">Cover image bytes</param>
        /// <returns>Status.Success if reading the cover image succeed, otherwise an error status</returns>
        Status GetCover(string media_file_path, out ByteBuffer cover);

        /// <summary>
        /// This overload also takes a MediaFile along with the path.
        /// </summary>
        Status GetCover(string media_file_path, MediaFile mediafile, out ByteBuffer cover);

        /// <summary>
        /// Updates the tags in the media file.
        /// </summary>
        /// <param name="media_file_path">Path to the media file</param>
		/// <param name="tags">Tags tat reflect the medi file's metada. If the hash has a null value, the tag will be removed from the file.</param>
        /// <param name="cover">Cover image bytes, or an empty ByteBuffer if cover should be removed; otherwise current cover image is left untouched</param>
		/// <param name="atomic">Set to true to write the new Tags to a temporary location, verify success, and then move the new file into place</param>
		/// <param name="tempDir"> Set to a value when you want to specify a temporary directory. If atomic is false, this value is ignored.
		///    If this value is null or atomic is false, the existing file folder is used.</param>
        /// <returns>Status.Success if updating succeed, otherwise an error status</returns>
        Status UpdateTags(string media_file_path, Tags tags, ByteBuffer cover, bool atomic = true, string tempDir = null);
    }

    public enum Status
    {
        /// <summary>
        /// Success is 0, so a default Status value means success.
        /// </summary>
        Success = 0,
        IoFailure = 1,
        UnsupportedFormat = 2,
        CorruptFile = 3,
        FileNotFound = 4,
        UnknownFailure = 5,
        NotSupported = 6,
        Canceled = 7,
        ExternalProcFailed = 8,
        ExternalProcMissing = 9
    };
}
