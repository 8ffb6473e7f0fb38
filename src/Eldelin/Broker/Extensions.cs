using System;
using Eldelin.Msg.Common;
using Msgc = Eldelin.Msg.Common;
using Guid = System.Guid;
using Zalsabex.Broker;

namespace Eldelin.Broker {
    /// <summary>
    /// Byte-sized enum; the values depend on the order of the members, so new ones must be added
    /// only at the end.
    /// </summary>
    public enum UpdateStatus : byte {
        None,
        Success,
        NotFound,
        UnexpectedError,
        NetworkError
    }

    /// <summary>
    /// Specifies the type of the requested image: Album Cover Image or Performer (Artist) Image
    /// </summary>
    public enum MetadataImageType : int {
        AlbumCover = 0,
        PerformerImage = 1
    }
}
