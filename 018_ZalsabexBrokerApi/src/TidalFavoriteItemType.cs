using Zalsabex.Broker.Remoting;
using DalriVik;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Favourite kinds that a favourites limit can apply to.
    /// </summary>
    public enum TidalFavoriteItemType
    {
        /// <summary>
        /// Album favourites.
        /// </summary>
        Album,
        /// <summary>
        /// Track favourites.
        /// </summary>
        Track,
    }
}
