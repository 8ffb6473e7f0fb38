/*
 * One stream entry of a Channel: its identifier, format, URL, an availability flag and a default
 * flag.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface ChannelStream
    {
        Sooid StreamId { get; }
        string Format { get; }
        string Url { get; }
        bool IsAvailable { get; }
        bool IsDefault { get; }
        event Action<ChannelStream> Changed;
    }
}
