/*
 * Extends a playable item with an optional length in seconds.
 */
using LevelDb;

using M=Eldelin.Broker.Music;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;

namespace Eldelin.Broker {
public interface IPlayableTrack : Eldelin.Broker.IPlayable
{
    int? LengthSeconds { get; }
}

}
