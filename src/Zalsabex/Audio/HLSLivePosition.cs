/*
 * Works out which playlist segments to queue next and which sequence number to expect after them,
 * using the playlist's media sequence and segment count. It also picks a reload action based on
 * whether a media-sequence tag was seen. The caller passes the NextSeq from one PlanEnqueue result
 * back into the next call. Neither planner holds any state between calls.
 */
using System;

namespace Zalsabex.Audio
{
    internal readonly struct HLSEnqueuePlan
    {
        public readonly int StartIndex;
        public readonly long NextSeq;
        public readonly HLSPositionOutcome Outcome;

        public HLSEnqueuePlan(int startIndex, long nextSeq, HLSPositionOutcome outcome)
        {
            StartIndex = startIndex;
            NextSeq = nextSeq;
            Outcome = outcome;
        }
    }

    internal static class HLSLivePosition
    {
        internal const int LiveEdgeBackoff = 3;
        internal const int DedupCacheHeadroom = 200;

        /// <summary>
        /// The capacity grows but never shrinks: a window of 50 with capacity 300 stays at 300,
        /// while a window of 150 gives 350.
        /// </summary>
        internal static int DedupCacheCapacity(int windowSize, int currentCapacity)
        {
            int needed = windowSize + DedupCacheHeadroom;
            return needed > currentCapacity ? needed : currentCapacity;
        }

        internal static HLSEnqueuePlan PlanEnqueue(long nextSeq, long mediaSequence, int segmentCount, bool isLive)
        {
            if (segmentCount <= 0)
            {
                return new HLSEnqueuePlan(0, nextSeq, HLSPositionOutcome.NothingNew);
            }

            long playlistStart = mediaSequence;
            long playlistEnd = mediaSequence + segmentCount - 1;

            // A live playlist starts at most LiveEdgeBackoff segments from its end: sequence 100
            // with 10 segments gives an end of 109, an anchor of 107 and a start index of 7.
            long anchoredStart = isLive ? Math.Max(playlistStart, playlistEnd - (LiveEdgeBackoff - 1)) : playlistStart;

            if (nextSeq < 0)
            {
                return new HLSEnqueuePlan((int)(anchoredStart - playlistStart), playlistEnd + 1, HLSPositionOutcome.Initial);
            }

            // The segment at nextSeq has already left the playlist, so the position resets to the
            // anchor, just as on a first load.
            if (nextSeq < playlistStart)
            {
                return new HLSEnqueuePlan((int)(anchoredStart - playlistStart), playlistEnd + 1, HLSPositionOutcome.FellBehind);
            }

            if (nextSeq > playlistEnd)
            {
                // A StartIndex equal to segmentCount selects no segments, and NextSeq stays
                // unchanged.
                return new HLSEnqueuePlan(segmentCount, nextSeq, HLSPositionOutcome.NothingNew);
            }

            return new HLSEnqueuePlan((int)(nextSeq - playlistStart), playlistEnd + 1, HLSPositionOutcome.Continued);
        }
        internal static HLSReloadAction PlanReload(
            bool sawMediaSequence,
            bool trackingBySequence,
            int consecutiveTaglessReloads,
            int taglessReloadsBeforeReanchor)
        {
            if (sawMediaSequence)
            {
                return trackingBySequence ? HLSReloadAction.EnqueueBySequence : HLSReloadAction.LatchAndEnqueue;
            }

            if (!trackingBySequence)
            {
                return HLSReloadAction.LegacyPush;
            }

            // With no tag present, sequence tracking holds until taglessReloadsBeforeReanchor
            // tagless reloads in a row have passed, and only then reanchors.
            return consecutiveTaglessReloads < taglessReloadsBeforeReanchor
                ? HLSReloadAction.Hold
                : HLSReloadAction.ReanchorByUri;
        }
    }
}
