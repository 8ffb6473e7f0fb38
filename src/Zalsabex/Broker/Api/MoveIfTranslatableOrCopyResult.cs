using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Result object for MoveIfTranslatableOrCopy()
    /// </summary>
    [ByVal]
    public sealed class MoveIfTranslatableOrCopyResult
    {
        /// <summary>
        /// Playlist (original or copy) containing playlist items for the affected profile
        /// </summary>
        public Playlist Playlist { get; set; }

        /// <summary>
        /// Number of tracks that could not be mapped to the identified library/profile
        /// </summary>
        public int UntranslatedTracksCount { get; set; }
    }

}
