using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    /// <summary>
    /// Selects which relation of albums to a performer is listed.
    /// </summary>
    public enum GetAlbumsMode {
        MainAlbums      = 0,
        OtherAlbums     = 1,
        AppearsOn       = 2,
        /// <summary>
        /// As a disc producer
        /// </summary>
        Production      = 3,
        /// <summary>
        /// Albums suggested for the performer rather than linked to them.
        /// </summary>
        Recommended     = 4,
        /// <summary>
        /// The subject id is a contributor, a performance or a work rather than a performer.
        /// </summary>
        AlbumsForContributor = 5,
        AlbumsForPerformance = 6,
        AlbumsContainingWork = 7,
    }
}
