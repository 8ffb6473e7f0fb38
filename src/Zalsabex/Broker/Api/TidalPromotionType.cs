/*
 * Kinds of promoted entry: album, performer, playlist or external URL.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    public enum TidalPromotionType
    {
        Album,
        Performer,
        Playlist,
        ExternalUrl
    }
}
