using System.Diagnostics.CodeAnalysis;

namespace Zalsabex.Client.Models;

/// <summary>
/// One strip fetch's result: the snapshot for disk, the shell-built cards and
/// For You tile, and when the kept urls lapse.
/// </summary>
public sealed class DropsStripFetch<TCard, TForYou>
    where TCard : class
    where TForYou : class
{
    public DropsStripSnapshot Snapshot { get; init; } = new();

    public IReadOnlyList<TCard> Cards { get; init; } = Array.Empty<TCard>();

    public TForYou? ForYou { get; init; }

    public DateTime? UrlsExpireUtc { get; init; }
}

/// <summary>What a strip surface is shown: its cards, tile, and refresh wait.</summary>
public readonly record struct DropsStripView<TCard, TForYou>(
    IReadOnlyList<TCard> Cards,
    TForYou? ForYou,
    int? RefreshInMs,
    DateTime? UrlsExpireUtc = null,
    bool Live = false,
    bool Landed = false)
    where TCard : class
    where TForYou : class;

/// <summary>
/// A strip surface's claim on its per-key state. Opening it shows the held
/// snapshot and announces the visit; closing it unwatches. Updates after the
/// close are dropped, so a page rebuild can neither resurrect nor revalue it.
/// </summary>
public sealed class DropsStripWatch<TCard, TForYou> : IDisposable
    where TCard : class
    where TForYou : class
{
    private readonly Action<DropsStripWatch<TCard, TForYou>> _unsubscribe;

    private Action<DropsStripView<TCard, TForYou>>? _show;

    internal DropsStripWatch(string key, Action<DropsStripView<TCard, TForYou>> show, Action<DropsStripWatch<TCard, TForYou>> unsubscribe)
    {
        Key = key;
        _show = show;
        _unsubscribe = unsubscribe;
    }

    public string Key { get; }

    public bool IsOpen => _show != null;

    internal void Show(DropsStripView<TCard, TForYou> view) => _show?.Invoke(view);

    public void Dispose()
    {
        // Dispose runs once; a repeat call does not unsubscribe again.
        if (_show == null)
            return;

        // Clearing _show first makes later Show calls no-ops even while unsubscribe runs.
        _show = null;
        _unsubscribe(this);
    }
}

/// <summary>
/// The per-performer drops strip state: a memory LRU (on-disk snapshots warm
/// it), in-flight dedup for on/off visit toggles, and fan-out of background
/// completions to the watchers of a key. Each result caches locally
/// regardless of who is watching.
/// </summary>
public sealed class DropsStripStore<TCard, TForYou>
    where TCard : class
    where TForYou : class
{
    private readonly IDropsStripDisk _disk;

    private readonly Func<DateTime> _utcNow;

    private readonly Func<DropsStripCard, TCard> _toCard;

    private readonly int _capacity;

    private readonly Dictionary<string, Entry> _entries = new();

    private readonly LinkedList<string> _order = new();

    private readonly Dictionary<string, List<DropsStripWatch<TCard, TForYou>>> _watches = new();

    public DropsStripStore(IDropsStripDisk disk, Func<DateTime> utcNow, Func<DropsStripCard, TCard> toCard, int capacity = 128)
    {
        _disk = disk;
        _utcNow = utcNow;
        _toCard = toCard;
        _capacity = Math.Max(1, capacity);
    }

    /// <summary>Subscribes a surface to key's updates; close the watch to unsubscribe.</summary>
    public DropsStripWatch<TCard, TForYou> Watch(string key, Action<DropsStripView<TCard, TForYou>> show)
    {
        var watch = new DropsStripWatch<TCard, TForYou>(key, show, Unwatch);
        if (!_watches.TryGetValue(key, out var list))
            _watches[key] = list = new List<DropsStripWatch<TCard, TForYou>>();

        list.Add(watch);
        return watch;
    }

    /// <summary>
    /// A surface's visit: answer from the held snapshot at once, then start the
    /// loader when nothing is kept or the kept one is stale -- at most one
    /// fetch per key, and visits riding a fetch started meanwhile finish on
    /// its result.
    /// </summary>
    public void Visit(DropsStripWatch<TCard, TForYou> watch, IReadOnlyList<string> services, bool force, Action<Action<DropsStripFetch<TCard, TForYou>?>> fetch)
    {
        // A closed watch never starts a fetch or joins a waiter list.
        if (!watch.IsOpen)
            return;

        var key = watch.Key;
        var entry = Find(key);
        var held = entry is { HasSnapshot: true };
        // A snapshot read from disk holds no For You tile, so one that had it fetches again.
        var fetchNeeded = !held ||
                          force ||
                          DropsStripCache.IsStale(entry!.Snapshot, _utcNow(), services) ||
                          (!entry.Live && entry.Snapshot.HadForYou);

        if (held)
        {
            // A disk hit is touched so whatever ages out disk entries sees this key as recently
            // used.
            _disk.Touch(key);
            watch.Show(View(entry!, refresh: !fetchNeeded));
        }

        if (!fetchNeeded)
            return;

        entry ??= Add(key);
        // With nothing held, a failed fetch still shows once, with no countdown unless a snapshot
        // arrived meanwhile.
        if (!held)
            entry.StripWaiters.Add(applied =>
            {
                // An applied result was already shown with its countdown.
                if (!applied)
                    watch.Show(View(entry, refresh: entry.HasSnapshot));
            });
        else
            entry.StripWaiters.Add(applied =>
            {
                if (!applied)
                {
                    var showing = View(entry, refresh: false);
                    // A failed refresh of a held strip re-shows the old cards with the shorter
                    // RetryAfterFailure wait, so the surface retries sooner than RefreshAfter.
                    watch.Show(showing with { RefreshInMs = (int)DropsStripCache.RetryAfterFailure.TotalMilliseconds });
                }
            });

        // A forced visit during an in-flight fetch cannot trust that fetch's start time, so its
        // loader is parked and runs once the current one settles.
        if (force && entry.Fetching)
            entry.ForceAgain = fetch;

        Fetch(key, entry, fetch);
    }

    /// <summary>A drops tile's refresh: reload through the machinery, then signal.</summary>
    public void Refresh(string key, Action<Action<DropsStripFetch<TCard, TForYou>?>> fetch, Action<bool> done)
    {
        var entry = Find(key) ?? Add(key);
        entry.StripWaiters.Add(done);
        Fetch(key, entry, fetch);
    }

    /// <summary>What the held snapshot shows, for a path that rebuilds outside a visit.</summary>
    public DropsStripView<TCard, TForYou>? Kept(string key)
    {
        var entry = Find(key);
        return entry is { HasSnapshot: true } ? View(entry, refresh: false) : null;
    }

    private DropsStripView<TCard, TForYou> View(Entry e, bool refresh, bool landed = false) => new(
        e.Cards,
        e.ForYou,
        // A refresh a fetch already underway will cover states no countdown.
        refresh ? DropsStripCache.RefreshInMs(e.Snapshot, _utcNow()) : null,
        e.UrlsExpireUtc,
        e.Live,
        landed);

    private void Fetch(string key, Entry entry, Action<Action<DropsStripFetch<TCard, TForYou>?>> fetch)
    {
        // One fetch per key: later callers only add waiters and receive this fetch's outcome.
        if (entry.Fetching)
            return;

        entry.Fetching = true;
        fetch(result =>
        {
            entry.Fetching = false;
            if (result != null)
            {
                Apply(key, entry, result);
                // Every open watcher of the key gets the landed view, not only those that visited.
                Notify(key, View(entry, refresh: true, landed: true));
            }

            // A forced fetch that joined an in-flight one gets its own once it settles.
            var again = entry.ForceAgain;
            entry.ForceAgain = null;
            if (again != null)
            {
                Fetch(key, entry, again);
                return;
            }

            FlushStrip(entry, applied: result != null);
        });
    }

    private void Notify(string key, DropsStripView<TCard, TForYou> view)
    {
        if (!_watches.TryGetValue(key, out var list))
            return;

        // Iterates a copy because a Show callback may dispose its watch and edit the list.
        foreach (var watch in list.ToArray())
            watch.Show(view);
    }

    private void Unwatch(DropsStripWatch<TCard, TForYou> watch)
    {
        if (!_watches.TryGetValue(watch.Key, out var list))
            return;

        list.Remove(watch);
        // The key's list is dropped once empty so _watches does not keep keys no surface watches.
        if (list.Count == 0)
            _watches.Remove(watch.Key);
    }

    private static void FlushStrip(Entry entry, bool applied)
    {
        var waiters = entry.StripWaiters;
        // A fresh list is swapped in before calling waiters, so a waiter that starts another visit
        // joins the next flush.
        entry.StripWaiters = new List<Action<bool>>();
        foreach (var waiter in waiters)
            waiter(applied);
    }

    private void Apply(string key, Entry entry, DropsStripFetch<TCard, TForYou> result)
    {
        entry.Snapshot = result.Snapshot;
        entry.Cards = result.Cards;
        entry.ForYou = result.ForYou;
        entry.Live = true;
        entry.UrlsExpireUtc = result.UrlsExpireUtc;
        // Each applied result is written to disk whether or not anyone is watching.
        _disk.Put(key, DropsStripCache.Encode(result.Snapshot));
    }

    private Entry? Find(string key)
    {
        if (_entries.TryGetValue(key, out var entry))
        {
            MoveToFront(entry);
            return entry;
        }

        // A miss in memory falls back to the disk; a missing or undecodable blob reports nothing
        // held and adds no entry.
        var blob = _disk.Get(key);
        var snapshot = blob == null ? null : DropsStripCache.Decode(blob);
        if (snapshot == null)
            return null;

        // Entries read from disk stay not Live and hold no For You tile until a fetch lands.
        entry = Add(key);
        entry.Snapshot = snapshot;
        var cards = new List<TCard>(snapshot.Cards.Count);
        foreach (var card in snapshot.Cards)
            cards.Add(_toCard(card));
        entry.Cards = cards;
        return entry;
    }

    private Entry Add(string key)
    {
        var entry = new Entry
        {
            Order = _order.AddFirst(key),
        };

        _entries[key] = entry;
        // Eviction walks from the least recent end and skips entries with a fetch in flight, so a
        // landing result always finds its entry; the count can stay above capacity when every
        // older entry is fetching.
        for (var node = _order.Last; _entries.Count > _capacity && node != null && node != entry.Order;)
        {
            var previous = node.Previous;
            if (!_entries[node.Value].Fetching)
            {
                _order.Remove(node);
                _entries.Remove(node.Value);
            }

            node = previous;
        }

        return entry;
    }

    private void MoveToFront(Entry entry)
    {
        // An entry already at the front, or not yet linked, stays where it is.
        if (entry.Order == null || entry.Order == _order.First)
            return;

        _order.Remove(entry.Order);
        _order.AddFirst(entry.Order);
    }

    private sealed class Entry
    {
        /// <summary>
        /// A snapshot counts as held only once FetchedUtc is set; a fresh Entry's default snapshot
        /// reads as empty.
        /// </summary>
        public bool HasSnapshot => Snapshot.FetchedUtc != default;

        public DropsStripSnapshot Snapshot = new();

        public IReadOnlyList<TCard> Cards = Array.Empty<TCard>();

        public TForYou? ForYou;

        public bool Live;

        public DateTime? UrlsExpireUtc;

        public List<Action<bool>> StripWaiters = new();

        public bool Fetching;

        public Action<Action<DropsStripFetch<TCard, TForYou>?>>? ForceAgain;

        public LinkedListNode<string>? Order;
    }
}
