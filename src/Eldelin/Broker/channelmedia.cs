/*
 * Makes channel media playable with extra bytes; channel media data adds profile and channel ids.
 */
using Zalsabex.Broker.Api;
using Eldelin.Broker.Mobile;

namespace Eldelin.Broker {
public interface ChannelMedia : Zalsabex.Broker.Api.ChannelMedia, IPlayableChannel
{
    byte[] ExtraData { get; }

}

public interface ChannelMediaData
{
    Sooid ProfileId { get; }
    long ChannelId { get; }
    byte[] ExtraData { get; }
}

}
