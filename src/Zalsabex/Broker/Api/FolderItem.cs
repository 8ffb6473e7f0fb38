using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public interface FolderItem {
        /// <summary>
        /// Name of the file
        /// </summary>
        string     PathName { get; }
        
        /// <summary>
        ///     size of the media file, if available; otherwise null
        /// </summary>
        long?      FileSize { get; }
        /// <summary>
        /// number of specified tracks in this item, if available; otherwise null
        /// </summary>
        int?       TrackCount { get; }
        /// <summary>
        /// https://en.wikipedia.org/wiki/File_system#Metadata, if available; otherwise null
        /// </summary>
        DateTime?  ModificationTime { get; }

        /// <summary>
        /// When this item was first imported into Zalsabex as a file or; otherwise null
        /// </summary>
        DateTime?  AddedTime { get; }

        /// <summary>
        /// Where the item's content lives; a plain value, as FolderItem is not marked ByRef.
        /// </summary>
        ContentLocation   ContentLocation { get; }
    }

    /// <summary>
    /// Sort keys for folder items; the numbers cross the remote interface, so existing values must
    /// not be renumbered.
    /// </summary>
    public enum FolderItemOrdering
    {
        /// <summary>
        /// Zero is the default when no ordering is given.
        /// </summary>
        TrackNumber         = 0,
        Name                = 1,
        TrackLength         = 2,
        AlbumPerformedBy    = 3,
        TrackMainPerformer  = 4,
        TrackComposer       = 5,
        AlbumTitle          = 6,
        Format              = 7,
        Date                = 8,
        DateAdded           = 9,
        DateModified        = 10,
        Size                = 11,
        PlayCount           = 12,
        LastPlayed          = 13,
    }

}
