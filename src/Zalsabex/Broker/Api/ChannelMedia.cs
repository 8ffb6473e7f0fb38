/*
 * Pairs a Channel with its now-playing information and a Changed event.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface ChannelMedia
    {
        Channel Channel { get; }
        ChannelNowPlaying NowPlaying { get; }
        event Action<ChannelMedia> Changed;
    }
}
