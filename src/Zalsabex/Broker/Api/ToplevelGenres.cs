/*
 * Exposes a DataList of BrowserGenre and an explicit Destroy call.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface ToplevelGenres
    {
        DataList<BrowserGenre> Genres { get; }

        void Destroy();
    }
}
