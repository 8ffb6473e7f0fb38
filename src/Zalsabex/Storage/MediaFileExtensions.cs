namespace Zalsabex.Storage
{
    /// <summary>
    /// Tag names a media file can carry beside the tags read from the file itself.
    /// </summary>
    public static class MediaFileExtensions
    {
        /// <summary>
        /// A synced file's library track, held as a compact text message
        /// (MusicStorageUtils.CreateLocalTrack reads it back). No file names the tag, so the name
        /// is a plain one.
        /// </summary>
        public const string LocalTrackTag = "localtrack";
    }
}
