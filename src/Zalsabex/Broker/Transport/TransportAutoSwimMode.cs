/*
 * Eight grouping modes for transport auto swim; Album is 0, the default value.
 */
namespace Zalsabex.Broker.Transport
{
    public enum TransportAutoSwimMode
    {
        Album,
        Track,
        Performer,
        Genre,
        Composer,
        Work,
        Playlist,
        Mix
    }
}
