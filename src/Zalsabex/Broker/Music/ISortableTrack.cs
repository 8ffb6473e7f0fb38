/*
 * Declares sort inputs for a track. These are its album, disc and track numbers, keys, id, import
 * date, length in milliseconds, loudness range and popularity. Play data, path, composer and
 * main-performer keys are resolved through a SortEnv.
 */
using System;
using LevelDb;

using M=Eldelin.Broker.Music;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music {
    public interface ISortableTrack
    {
        ISortableAlbum Album { get; }

        int TrackNumber { get; }
        int MediaNumber { get; }
        string FilterKey { get; }
        string SortKey { get; }
        long TrackId { get; }
        DateTime? ImportDate { get; }
        long LengthMs { get; }
        double? LoudnessRange { get; }
        double? Popularity { get; }

        int GetPlayCount(SortEnv env);
        DateTime? GetLastPlay(SortEnv env);
        string GetPathSortKey(SortEnv env);
        /// <summary>
        /// Quality is returned as an unsigned 64-bit value, and both flags default to false.
        /// </summary>
        UInt64 GetQuality(bool ignoreContentSource = false, bool verbose = false);

        string GetPartialComposersSortKey(SortEnv env);
        string GetComposersSortKey(SortEnv env);
        string GetComposersFilterKey(SortEnv env);
        string GetPartialMainPerformersSortKey(SortEnv env);
        string GetMainPerformersSortKey(SortEnv env);
        string GetMainPerformersFilterKey(SortEnv env);
    }
}
