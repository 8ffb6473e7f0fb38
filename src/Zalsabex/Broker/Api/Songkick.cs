/*
 * Fetches events for an artist by numeric id, returned through a result callback.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Songkick
    {
        void GetArtistEvents(long artistId, ResultCallback<SongkickArtistEvents> cb_result);
    }
}
