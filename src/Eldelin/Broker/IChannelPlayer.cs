/*
 * Declares playback contracts. A channel player is started in a zone and told when media starts,
 * seeks and finishes. It can skip through a callback, and it raises Ended. Playable items carry a
 * location id and a media id, and a playable channel hands out a player for each profile id.
 */
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Broker;

namespace Eldelin.Broker {
public interface IChannelPlayer
{
    event Callback<IChannelPlayer> Ended;

    void Play(Zalsabex.Broker.Transport.Zone z);
    void NotifyStartedPlayingMedia();
    void NotifySeek(int seconds, int accountingseconds, int accountingmaxpos, IPlayable current);
    void NotifyFinishedPlayingMedia(Zalsabex.Broker.Transport.Zone zone, bool error, int seconds, IPlayable current);

    bool CanSkip { get; }
    /// <summary>
    /// True while the player is recovering its stream; the zone neither suspends nor stops for it.
    /// </summary>
    bool IsRecovering { get; }
    void Skip(Callback<bool> cb_didskip);

    void ProcessInfo(string name, string value);
    void Stop();
}

public interface IPlayable
{
    System.Guid LocationId { get; }
    long MediaId { get; }
}

public interface IPlayableChannel : IPlayable
{
    IChannelPlayer GetChannelPlayer(Sooid profileid);
}

}
