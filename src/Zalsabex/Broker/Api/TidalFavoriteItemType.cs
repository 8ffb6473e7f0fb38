/*
 * Item kinds used by FavoritesLimitItemType: Album or Track.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    public enum TidalFavoriteItemType
    {
        Album,
        Track,
    }
}
