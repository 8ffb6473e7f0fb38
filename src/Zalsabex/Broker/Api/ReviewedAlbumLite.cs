/*
 * Pairs an AlbumLite with a Review; both start null until assigned.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class ReviewedAlbumLite
    {
        public AlbumLite Album { get; set; }
        public Review Review { get; set; }
    }
}
