/*
 * Extends HistoryPlayBase with the details of one play: the track, the seconds played, the time,
 * the IsFromSwim and IsFromMix flags, and a Changed event.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface HistoryPlay : HistoryPlayBase
    {
        TrackLite            Track             { get; }
        int                  SecondsPlayed     { get; }
        DateTime             Time              { get; }

        bool                 IsFromSwim        { get; }

        bool                 IsFromMix         { get; }

        event                Action<HistoryPlay>       Changed;
    }
}
