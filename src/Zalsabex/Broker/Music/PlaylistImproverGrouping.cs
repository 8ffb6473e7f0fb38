/*
 * Groups items or candidates by key in cooperative slices, using
 * PlaylistImproverChunking.ForEachAsync so long lists yield between slices. CreateAsync gives each
 * valid item's key a dense group index in first-seen order and records that index per item.
 * ExpandAsync then maps each item through its group index to a candidate dictionary, returning
 * (item index, candidate) pairs in source order. GroupByAsync collects a candidate list into
 * groups, keeping first-seen key order and source order within each group. Each method returns
 * null when cancellation stops the loop, and discards the partial result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Indexes an item-aligned candidate list by key. ExpandAsync materializes
    /// the source-ordered list of items whose key has a candidate.
    /// </summary>
    internal static class PlaylistCandidateGroups
    {
        public static async Task<PlaylistCandidateGroups<TKey>> CreateAsync<TItem, TKey>(
            IList<TItem> items,
            Func<TItem, bool> isValid,
            Func<TItem, TKey> getKey,
            CancellationToken ctok,
            int itemsPerSlice = 256,
            Action<double> observeStretch = null)
            where TKey : notnull
        {
            var keys = new List<TKey>();
            var keyIndices = new Dictionary<TKey, int>();
            // Aligned with items by position; each slot ends up holding a group index or -1.
            var itemGroups = new int[items.Count];
            var completed = await PlaylistImproverChunking.ForEachAsync(items.Count, i =>
            {
                // Written before the validity check, so skipped items are marked -1 rather than
                // left at the array default of 0, which would point them at the first group.
                itemGroups[i] = -1;
                if (!isValid(items[i])) return;
                var key = getKey(items[i]);
                // A new key gets the next index. For keys A, B, A the item indices become 0, 1, 0
                // and Keys becomes [A, B].
                if (!keyIndices.TryGetValue(key, out var groupIndex))
                {
                    groupIndex = keys.Count;
                    keyIndices.Add(key, groupIndex);
                    keys.Add(key);
                }
                itemGroups[i] = groupIndex;
            }, ctok, itemsPerSlice, observeStretch);
            // A cancelled build yields null, not a partly filled index.
            return completed ? new PlaylistCandidateGroups<TKey>(keys, itemGroups) : null;
        }
    }

    internal sealed class PlaylistCandidateGroups<TKey>
    {
        /// <summary>
        /// One entry per source item: an index into Keys, or -1 for an item that failed isValid.
        /// </summary>
        private readonly int[] _itemGroups;

        public IReadOnlyList<TKey> Keys { get; }

        internal PlaylistCandidateGroups(IReadOnlyList<TKey> keys, int[] itemGroups)
        {
            Keys = keys;
            _itemGroups = itemGroups;
        }

        public async Task<IList<(int originalItemIndex, TCandidate candidate)>> ExpandAsync<TCandidate>(
            IReadOnlyDictionary<TKey, TCandidate> candidates,
            CancellationToken ctok,
            int itemsPerSlice = 256,
            Action<double> observeStretch = null)
        {
            var expanded = new List<(int originalItemIndex, TCandidate candidate)>();
            var completed = await PlaylistImproverChunking.ForEachAsync(_itemGroups.Length, i =>
            {
                var groupIndex = _itemGroups[i];
                // Items marked -1 and keys with no candidate are skipped. With groups [0, -1, 0]
                // and a candidate only for Keys[0], the result is (0, c) and (2, c).
                if (groupIndex >= 0 && candidates.TryGetValue(Keys[groupIndex], out var candidate))
                {
                    expanded.Add((i, candidate));
                }
            }, ctok, itemsPerSlice, observeStretch);
            return completed ? expanded : null;
        }
    }

    /// <summary>A key together with the candidates grouped under it, in source order.</summary>
    internal sealed class PlaylistCandidateGroup<TKey, TCandidate>
    {
        public TKey Key { get; }
        public List<TCandidate> Candidates { get; } = new List<TCandidate>();

        public PlaylistCandidateGroup(TKey key)
        {
            Key = key;
        }
    }

    internal static class PlaylistCandidateGrouping
    {
        public static async Task<IList<PlaylistCandidateGroup<TKey, TCandidate>>> GroupByAsync<TKey, TCandidate>(
            IList<TCandidate> candidates,
            Func<TCandidate, TKey> getKey,
            CancellationToken ctok,
            int itemsPerSlice = 256,
            Action<double> observeStretch = null)
            where TKey : notnull
        {
            var groups = new List<PlaylistCandidateGroup<TKey, TCandidate>>();
            var groupIndices = new Dictionary<TKey, int>();
            var completed = await PlaylistImproverChunking.ForEachAsync(candidates.Count, i =>
            {
                var candidate = candidates[i];
                var key = getKey(candidate);
                // Same first-seen indexing as CreateAsync, but the candidate itself is stored, so
                // every candidate lands in exactly one group.
                if (!groupIndices.TryGetValue(key, out var groupIndex))
                {
                    groupIndex = groups.Count;
                    groupIndices.Add(key, groupIndex);
                    groups.Add(new PlaylistCandidateGroup<TKey, TCandidate>(key));
                }
                groups[groupIndex].Candidates.Add(candidate);
            }, ctok, itemsPerSlice, observeStretch);
            return completed ? groups : null;
        }
    }
}
