using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Used to create or edit a playlist
    /// </summary>
    [ByVal]
    public sealed class PlaylistParameters
    {
        /// <summary>
        /// The playlist to edit, if null the action is create
        /// </summary>
        public Sooid? PlaylistId { get; set; }

        /// <summary>
        /// The profile to operate on
        /// Redundant with TransportProfile, and should not be used.
        /// </summary>
        public Profile Profile { get; set; }

        /// <summary>
        /// The playlist name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The playlist description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// This is a path, starting at profile playlist folder level, to show where to find the playlist.
        /// Foldername1/Foldername2, null (should be specified if you don't want a playlist folder)
        /// </summary>
        public Sooid? PlaylistFolderId { get; set; }

        /// <summary>
        /// Album selection criteria
        /// </summary>
        public AlbumQueryCriteria AlbumCriteria { get; set; }

        /// <summary>
        /// Track selection criteria
        /// </summary>
        public TrackQueryCriteria TrackCriteria { get; set; }

        /// <summary>
        /// If supplied and non-null, sets the playlist's cover image.
        /// </summary>
        public long? CoverImageId { get; set; }

        /// <summary>
        /// If true, clears the existing cover image.
        /// </summary>
        public bool ClearCoverImage { get; set; }

        /// <summary>
        /// With MediaFileKey: the storage location and the playlist file on it to import the
        /// playlist from.
        /// </summary>
        public Guid? StorageBackendId { get; set; }

        public Sooid? MediaFileKey { get; set; }

        /// <summary>
        /// For a manual playlist: the stream to connect it to (null ends its stream), the
        /// transfer id, and the kind of transfer, which a token needs.
        /// </summary>
        public Sooid? StreamToken { get; set; }

        public Guid? StreamTransferId { get; set; }

        public PlaylistType? StreamingTransferType { get; set; }

    }
}
