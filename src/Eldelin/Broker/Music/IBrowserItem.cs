/*
 * Declares a browser item identified by Sooid that loads in two steps: BeginLoad starts the load,
 * and EndLoad hands over the loaded value.
 */
using LevelDb;
using Eldelin.Broker.Api;
using Eldelin.Storage;
using Zalsabex.Broker.Api;
using Zalsabex.Storage;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    public interface IBrowserItem<TValue>
    {
        Sooid ItemId { get; }
        bool IsLoaded { get; }
        bool IsLoading { get; }

        void BeginLoad();
        void EndLoad(TValue item);
    }
}
