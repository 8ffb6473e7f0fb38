namespace Zalsabex.Audio.Mdns;

using System;
using System.Collections.Generic;

/// <summary>
/// Per-key backoff plus a global rate cap for SRV address-refresh
/// queries. A key that keeps being queried grows its own interval toward
/// the maximum, and the burst window caps total send volume when many
/// keys are due at once.
///
/// <para>
/// Parameterized on the clock so the backoff arithmetic is unit testable.
/// </para>
/// </summary>
public sealed class MdnsQueryPacer
{
    private readonly Object _lock = new Object();
    private readonly Dictionary<String, Entry> _keys = new();
    private readonly Int64 _minIntervalMs;
    private readonly Int64 _maxIntervalMs;
    private readonly Int32 _maxQueriesPerWindow;
    private readonly Int64 _burstWindowMs;
    private readonly Func<Int64> _nowMs;
    private Int64 _windowStartMs;
    private Int32 _sentInWindow;

    /// <summary>Default floor between queries for one key.</summary>
    public const Int64 KDefaultMinIntervalMs = 10000;

    /// <summary>Default ceiling the per-key interval backs off to.</summary>
    public const Int64 KDefaultMaxIntervalMs = 3600000;

    /// <summary>Default global cap per burst window.</summary>
    public const Int32 KDefaultMaxQueriesPerWindow = 25;

    /// <summary>Default burst window.</summary>
    public const Int64 KDefaultBurstWindowMs = 10000;

    public MdnsQueryPacer(
        Int64 minIntervalMs,
        Func<Int64> nowMs,
        Int64 maxIntervalMs = KDefaultMaxIntervalMs,
        Int32 maxQueriesPerWindow = KDefaultMaxQueriesPerWindow,
        Int64 burstWindowMs = KDefaultBurstWindowMs)
    {
        if (minIntervalMs < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(minIntervalMs));
        }
        if (maxIntervalMs < minIntervalMs)
        {
            throw new ArgumentOutOfRangeException(nameof(maxIntervalMs));
        }
        if (maxQueriesPerWindow < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(maxQueriesPerWindow));
        }
        if (burstWindowMs < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(burstWindowMs));
        }
        _minIntervalMs = minIntervalMs;
        _maxIntervalMs = maxIntervalMs;
        _maxQueriesPerWindow = maxQueriesPerWindow;
        _burstWindowMs = burstWindowMs;
        _nowMs = nowMs ?? throw new ArgumentNullException(nameof(nowMs));
    }

    /// <summary>
    /// Whether this key's query is due. A permitted query doubles the
    /// key's interval, capped at the maximum.
    /// </summary>
    public Boolean ShouldQuery(String key)
    {
        if (key == null)
        {
            return false;
        }
        Int64 now = _nowMs();
        lock (_lock)
        {
            _keys.TryGetValue(key, out Entry? entry);
            // The per-key interval is checked before the global window, so a key that is not yet
            // due never uses up window capacity.
            if (entry != null && now - entry.LastQueryMs < entry.IntervalMs)
            {
                return false;
            }
            // This is a fixed window reset by the first query after it lapses, not a sliding
            // window. At most maxQueriesPerWindow go out per window, for example 25 per 10000 ms
            // by default.
            if (now - _windowStartMs >= _burstWindowMs)
            {
                _windowStartMs = now;
                _sentInWindow = 0;
            }
            // A query refused here does not touch the key's entry, so it is due again on the very
            // next call.
            if (_sentInWindow >= _maxQueriesPerWindow)
            {
                return false;
            }
            _sentInWindow++;
            if (entry == null)
            {
                // Pruning runs only when a new key is added, so the table grows only with keys
                // queried within the last max interval.
                _PruneStale(now);
                // The first query for a key sets the interval at the floor. For example, with the
                // defaults the next query is allowed 10000 ms later.
                _keys[key] = entry = new Entry { IntervalMs = _minIntervalMs };
            }
            else
            {
                // The interval doubles on each permitted query: 10000, 20000, 40000 ms and so on,
                // capped at 3600000. No path here shrinks it again.
                entry.IntervalMs = Math.Min(entry.IntervalMs * 2, _maxIntervalMs);
            }
            entry.LastQueryMs = now;
            return true;
        }
    }

    private void _PruneStale(Int64 now)
    {
        // A key untouched for longer than the maximum interval could not
        // block a query even were it retained, so the table stays bounded.
        List<String>? stale = null;
        foreach (KeyValuePair<String, Entry> kvp in _keys)
        {
            // The comparison is strict, so an entry exactly max interval old is kept.
            if (now - kvp.Value.LastQueryMs > _maxIntervalMs)
            {
                (stale ?? (stale = new List<String>())).Add(kvp.Key);
            }
        }
        if (stale != null)
        {
            foreach (String key in stale)
            {
                _keys.Remove(key);
            }
        }
    }

    private sealed class Entry
    {
        public Int64 LastQueryMs;
        public Int64 IntervalMs;
    }

    internal Int32 TrackedKeyCount
    {
        get
        {
            lock (_lock)
            {
                return _keys.Count;
            }
        }
    }
}
