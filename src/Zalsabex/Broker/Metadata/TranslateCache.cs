using System.Diagnostics;
using Base;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Metadata;

/// <summary>
/// In-memory cache of request identifier to track identifier translations,
/// kept per translate scope and bounded by count with least-recently-used
/// eviction. Entries belong to a single generation: when a response reports
/// another generation, every entry is dropped. Known misses expire after the
/// probe window, known tracks after the entry lifetime. Once the generation
/// has gone unconfirmed for the probe window, a conditional translate of one
/// identifier confirms or replaces it before the cache answers again.
/// The class is not thread-safe.
/// </summary>
internal sealed class TranslateCache
{
    /// <summary>
    /// Sends a batch of requests to the translation endpoint, optionally
    /// conditionally. A 304 carries the cached etag and no tracks.
    /// </summary>
    public delegate Task<(Result<TracksContainer> Response, string? ETag)> TranslateFn(
        IList<string> requestIds, string? ifNoneMatch);

    /// <summary>
    /// Fetches and stores the given batches; each delivered batch is reported
    /// with its index in <paramref name="parts"/>, its container and the etag
    /// it was answered under.
    /// </summary>
    public delegate Task<Result> FetchFn(
        IReadOnlyList<List<string>> parts,
        Action<int, TracksContainer, string?> onBatch);

    // How long the cache walks the request list before it yields.
    private static readonly TimeSpan YieldAfter = TimeSpan.FromMilliseconds(10);

    private int _capacity;
    private readonly int _initialCapacity;
    private readonly int _maxCapacity;
    private readonly TimeSpan _entryTtl;
    private readonly TimeSpan _probeWindow;
    private readonly Func<TimeSpan> _now;
    private readonly Func<TimeSpan> _slice;
    private readonly Func<double> _random;
    private TimeSpan _confirmedAt;

    private readonly Dictionary<Key, Entry> _entries = new();
    private readonly LinkedList<Entry> _lru = new();

    // Canonical instances of the scopes in use, so entries share one scope object.
    private readonly Dictionary<TranslateScope, TranslateScope> _scopes = new();

    public TranslateCache(int capacity, TimeSpan entryTtl, TimeSpan probeWindow, Func<TimeSpan>? now = null, Func<double>? random = null, int? maxCapacity = null)
    {
        if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
        // A null maximum compares as false here, so it passes this check and defaults to capacity.
        if (maxCapacity < capacity) throw new ArgumentOutOfRangeException(nameof(maxCapacity));
        _capacity = capacity;
        _initialCapacity = capacity;
        _maxCapacity = maxCapacity ?? capacity;
        _entryTtl = entryTtl;
        _probeWindow = probeWindow;
        // Entry ages use the wall clock. Expired treats a backward step as expiry rather than
        // trusting a negative age.
        _now = now ?? (() => DateTime.UtcNow - DateTime.UnixEpoch);
        _slice = now ?? (() => Stopwatch.GetElapsedTime(0));
        _random = random ?? Random.Shared.NextDouble;
    }

    /// <summary>The generation the cache knows everything by, or null until a response establishes one.</summary>
    public string? Generation { get; private set; }

    public int Count => _entries.Count;

    public int Capacity => _capacity;

    /// <summary>
    /// Grows capacity to hold <paramref name="count"/> entries, up to the
    /// maximum capacity; it never shrinks.
    /// </summary>
    public void Reserve(int count)
    {
        // Reserve(800) with capacity 100 and a maximum of 500 gives 500. Reserve(50) leaves 100
        // unchanged.
        _capacity = Math.Max(_capacity, Math.Min(count, _maxCapacity));
    }

    /// <summary>
    /// True when no generation is known or it has not been confirmed within
    /// the probe window.
    /// </summary>
    public bool NeedsProbe => Generation == null || Expired(_now() - _confirmedAt, _probeWindow);

    // A negative age - the clock stepped backwards - counts as expired.
    private static bool Expired(TimeSpan age, TimeSpan limit) => age < TimeSpan.Zero || age >= limit;

    /// <summary>
    /// Records this generation as proven right now. A different generation
    /// drops every entry first.
    /// </summary>
    public void Observe(string? generation)
    {
        // A response without an etag neither confirms nor replaces the known generation.
        if (generation == null) return;
        if (generation != Generation)
        {
            _entries.Clear();
            _lru.Clear();
            // Canonical scopes are cleared along with the entries that shared them.
            _scopes.Clear();
            Generation = generation;
        }
        _confirmedAt = _now();
    }

    public void Clear()
    {
        _entries.Clear();
        _entries.TrimExcess();
        _lru.Clear();
        _scopes.Clear();
        _scopes.TrimExcess();
        // Clear also gives up any capacity grown by Reserve and forgets the generation, so the
        // next call must establish a new one.
        _capacity = _initialCapacity;
        Generation = null;
    }

    /// <summary>
    /// Looks up a live entry. A hit with a null track identifier is a known
    /// miss. Nothing is returned while the generation needs a probe.
    /// </summary>
    public bool TryGet(TranslateScope scope, string requestId, out string? trackId, out string? collection)
    {
        trackId = null;
        collection = null;
        if (NeedsProbe) return false;
        if (!_entries.TryGetValue(new Key(scope, requestId), out var entry)) return false;
        // Known misses expire after the shorter probe window, because a track may appear for them.
        // Found tracks last the full entry lifetime.
        if (Expired(_now() - entry.FilledAt, entry.TrackId == null ? _probeWindow : _entryTtl))
        {
            Remove(entry);
            return false;
        }
        // Moving the node to the front marks it most recently used, so eviction from the tail
        // removes the least recently used entry.
        _lru.Remove(entry.Node!);
        _lru.AddFirst(entry.Node!);
        trackId = entry.TrackId;
        collection = entry.Collection;
        return true;
    }

    /// <summary>
    /// Stores a translation answered under <paramref name="generation"/>;
    /// answers from any other generation are ignored.
    /// </summary>
    public void Put(TranslateScope scope, string requestId, string? trackId, string? generation, string? collection = null)
    {
        if (generation == null || generation != Generation) return;
        var key = new Key(scope, requestId);
        // Replacing an entry removes the old node first, so the list and the dictionary always
        // hold the same entries.
        if (_entries.TryGetValue(key, out var existing)) Remove(existing);
        var entry = new Entry
        {
            Key = key,
            TrackId = trackId,
            Collection = collection == null ? null : string.Intern(collection),
            FilledAt = _now(),
        };
        entry.Node = _lru.AddFirst(entry);
        _entries[key] = entry;
        // Each Put adds at most one entry, so evicting one tail entry keeps the count within
        // capacity. Capacity only shrinks in Clear, which also empties the cache.
        if (_entries.Count > _capacity) Remove(_lru.Last!.Value);
    }

    /// <summary>
    /// Translates request identifiers, answering from the cache where it can
    /// and fetching the rest in batches of <paramref name="batchSize"/>. A hit
    /// is read from storage and gets the caller's request id. With
    /// <paramref name="verifyFraction"/> above zero, that share of calls
    /// re-translates a sample of hits and reports any disagreement.
    /// </summary>
    public async Task<Result<IList<Track>>> TranslateAsync(
        TranslateScope scope,
        IReadOnlyList<string> requestIds,
        TranslateFn translate,
        FetchFn fetch,
        Func<string, Track?> readStored,
        Action<TracksContainer> store,
        int batchSize = 1000,
        double verifyFraction = 0d,
        Action<TranslateMismatch>? onMismatch = null)
    {
        Reserve(requestIds.Count);
        // The first instance seen for an equal scope is kept, and every entry created in this call
        // refers to it.
        if (!_scopes.TryGetValue(scope, out var canonical))
            _scopes[scope] = canonical = scope;
        scope = canonical;
        var resolved = new Dictionary<string, Track?>();
        int requests = 0;
        string probe = "none";

        // Stores a translate answer and caches each id under the generation it came with.
        void Apply(IList<string> ids, TracksContainer container, string? etag, string? sentAt)
        {
            store(container);
            // The generation is confirmed only if nothing changed it while the request was out. A
            // batch answered under an older etag is still stored, but Put drops its entries
            // because the etag no longer matches Generation.
            if (Generation == sentAt) Observe(etag);
            var byRequest = new Dictionary<string, Track>();
            foreach (var track in container.tracks)
                byRequest[track.requestId] = track;
            foreach (var id in ids)
            {
                byRequest.TryGetValue(id, out var track);
                resolved[id] = track;
                Put(scope, id, track?.trackId, etag, track?.collection);
            }
        }

        // Answers from the cache; a bound track that can no longer be read is forgotten.
        bool TryResolve(string requestId, out Track? track)
        {
            track = null;
            if (!TryGet(scope, requestId, out var trackId, out var collection)) return false;
            if (trackId == null) return true;
            track = readStored(trackId);
            // A stored track that now belongs to a different collection is treated as unreadable.
            // The binding is then dropped and the id is fetched again.
            if (track is not null && track.collection != collection) track = null;
            if (track is null)
            {
                Forget(scope, requestId);
                return false;
            }
            track.requestId = requestId;
            return true;
        }

        // Probing is only possible once a generation is known. Before that, the first fetch
        // establishes one: Generation and sentAt are both null, so Apply observes the returned
        // etag.
        if (requestIds.Count > 0 && NeedsProbe && Generation != null)
        {
            var first = new List<string> { requestIds[0] };
            var sentAt = Generation;
            requests++;
            // One id sent with If-None-Match is the cheapest way to learn whether the generation
            // still holds. A changed answer is applied like a normal fetch, so the id resolves
            // without being fetched again.
            var (response, etag) = await translate(first, sentAt);
            if (response.Status == Status.NotModified)
            {
                probe = "confirmed";
                // Another call may have moved Generation during the await. A 304 for the old value
                // must then not put it back.
                if (Generation == sentAt) Observe(etag);
            }
            else if (response.IsSuccess)
            {
                probe = "changed";
                Apply(first, response.Value, etag, sentAt);
            }
            else
            {
                probe = response.Status.ToString();
            }
        }

        // Each call decides once whether to verify. For example, a fraction of 0.05 samples hits
        // on about one call in twenty.
        bool verify = verifyFraction > 0d && _random() < verifyFraction;
        var verifying = new Dictionary<string, Track?>();
        var verifyIds = new List<string>();
        int hits = 0;
        var missing = new List<string>();
        // Seeding with the probed id keeps it from being looked up twice. The set also makes
        // duplicate request ids cost one lookup each, while InRequestOrder still emits one track
        // per copy.
        var seen = new HashSet<string>(resolved.Keys);
        // Verification compares hits against the generation they were read under, even if a later
        // response moves Generation on.
        var hitGeneration = Generation;
        var sliceStart = _slice();
        foreach (var requestId in requestIds)
        {
            // Long request lists give up the thread every 10 ms of walking. Other calls can run
            // during the yield and may change the generation.
            if (_slice() - sliceStart > YieldAfter)
            {
                await Task.Yield();
                sliceStart = _slice();
                // Hits from before the yield belong to another generation.
                if (Generation != hitGeneration)
                {
                    // Verification is abandoned for the rest of this call. Mixing hits from two
                    // generations would report disagreements that are only the generation change.
                    verify = false;
                    verifyIds.Clear();
                }
            }
            if (!seen.Add(requestId)) continue;
            if (TryResolve(requestId, out var track))
            {
                resolved[requestId] = track;
                hits++;
                if (verify)
                {
                    verifying[requestId] = track;
                    verifyIds.Add(requestId);
                }
            }
            else
            {
                missing.Add(requestId);
            }
        }

        if (missing.Count > 0)
        {
            var parts = missing
                .Partition(batchSize)
                .Select(part => part.ToList())
                .ToList();
            var sentAt = Generation;
            requests += parts.Count;
            var fetched = await fetch(parts, (index, container, etag) => Apply(parts[index], container, etag, sentAt));
            // A failed fetch fails the whole call and discards the hits. Batches delivered before
            // the failure remain stored and cached.
            if (!fetched.IsSuccess) return new Result<IList<Track>>(fetched);
        }

        int verified = 0;
        int mismatches = 0;
        var byKind = new Dictionary<TranslateMismatchKind, int>();
        int indexChanged = 0;
        var examples = new List<string>();
        if (verifyIds.Count > 0)
        {
            var sample = SampleOf(verifyIds, batchSize);
            requests++;
            // The verify request carries no If-None-Match, so the server always answers with full
            // tracks instead of a 304.
            var (verifyResponse, verifyEtag) = await translate(sample, null);
            if (!verifyResponse.IsSuccess)
            {
                Log.WriteDebug($"[metadata/translate-cache] verify request failed with status: {verifyResponse.Status}");
            }
            else
            {
                var fresh = new Dictionary<string, Track>();
                foreach (var track in verifyResponse.Value.tracks)
                    fresh[track.requestId] = track;
                foreach (var id in sample)
                {
                    verified++;
                    fresh.TryGetValue(id, out var freshTrack);
                    // The last argument tells the comparison that the fresh answer came from a
                    // different generation than the cached hits.
                    var mismatch = TranslateMismatch.Compare(id, verifying[id], freshTrack, verifyEtag != hitGeneration);
                    if (mismatch != null)
                    {
                        mismatches++;
                        byKind.TryGetValue(mismatch.Kind, out var kindCount);
                        byKind[mismatch.Kind] = kindCount + 1;
                        if (mismatch.IndexChanged) indexChanged++;
                        if (examples.Count < 5)
                            examples.Add($"{mismatch.Kind} {id} cached={mismatch.Cached} fresh={mismatch.Fresh}");
                        onMismatch?.Invoke(mismatch);
                    }
                }
                if (mismatches > 0)
                {
                    Log.WriteWarning(
                        $"[metadata/translate-cache] verify mismatches={mismatches} of {verified} {string.Join(" ", byKind.Select(kv => $"{kv.Key}={kv.Value}"))} " +
                        $"index-changed={indexChanged} mode={scope.Mode} generation={hitGeneration} response={verifyEtag} examples: {string.Join("; ", examples)}");
                }
            }
        }

        Log.WriteInfo(
            $"[metadata/translate-cache] ids={requestIds.Count} hits={hits} fetched={missing.Count} requests={requests} probe={probe} " +
            $"verified={verified} mismatches={mismatches} generation={Generation} entries={Count}");
        // Requests that resolved to no track hold null in resolved. InRequestOrder skips them, so
        // the null-forgiving cast is only for the type check.
        return new Result<IList<Track>>(InRequestOrder<Track>(requestIds, resolved!));
    }

    // Picks count ids at random, reordering the list in place.
    private List<string> SampleOf(List<string> ids, int count)
    {
        // When the list is no larger than the sample, all ids are verified and the list is
        // returned as it is.
        if (ids.Count <= count) return ids;
        for (int i = 0; i < count; i++)
        {
            // This is a partial Fisher-Yates shuffle: position i swaps with a random position from
            // i to the end. For 5 ids and a count of 2, the first pick comes from positions 0 to 4
            // and the second from 1 to 4.
            int j = i + (int)(_random() * (ids.Count - i));
            (ids[i], ids[j]) = (ids[j], ids[i]);
        }
        return ids.GetRange(0, count);
    }

    /// <summary>
    /// Forgets a request's binding, so the request becomes one this process
    /// has not answered.
    /// </summary>
    public void Forget(TranslateScope scope, string requestId)
    {
        if (_entries.TryGetValue(new Key(scope, requestId), out var entry))
            Remove(entry);
    }

    /// <summary>
    /// Orders resolved tracks by the request list they answer, emitting
    /// only the requests that resolved. Duplicate ids keep one entry per
    /// copy, matching the request list.
    /// </summary>
    public static List<T> InRequestOrder<T>(
        IEnumerable<string> requestIds,
        IReadOnlyDictionary<string, T> resolved) where T : class
    {
        var tracks = new List<T>();
        foreach (var requestId in requestIds)
        {
            if (resolved.TryGetValue(requestId, out var track)
                && track is not null)
                tracks.Add(track);
        }
        return tracks;
    }

    private void Remove(Entry entry)
    {
        _entries.Remove(entry.Key);
        _lru.Remove(entry.Node!);
    }

    private readonly record struct Key(TranslateScope Scope, string RequestId);

    private sealed class Entry
    {
        public Key Key;
        public string? TrackId;
        public string? Collection;
        public TimeSpan FilledAt;
        public LinkedListNode<Entry>? Node;
    }
}
