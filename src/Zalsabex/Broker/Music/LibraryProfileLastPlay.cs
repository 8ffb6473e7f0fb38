/*
 * Per-profile play totals and last play time, exposed as PlayInfo's LastPlayedTime and PlayCount.
 */
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Music
{
    public struct LibraryProfileLastPlay: PlayInfo
    {
        public Guid ProfileId;
        public int PlayCount, SecondsPlayed;
        public DateTime LastPlay;

        DateTime? PlayInfo.LastPlayedTime => LastPlay;
        int PlayInfo.PlayCount => PlayCount;
    }
}
