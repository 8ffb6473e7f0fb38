/*
 * Pairs an old and a new PlaylistItem for one playlist item id at a given Index.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface ImprovedItem
    {
        long        PlaylistItemId             { get; }
        int         Index                      { get; }
        PlaylistItem        OldItem                    { get; }
        PlaylistItem        NewItem                    { get; }
    }
}
