namespace Zalsabex.Audio.Mdns;

using System;
using System.Collections.Generic;

/// <summary>
/// Grace window for TTL=0 goodbyes. A device that is rebooting sends its
/// goodbye and comes back up shortly afterwards, so each goodbye is held
/// for a short grace period and cancelled when the same device id is
/// heard alive again before the period ends.
///
/// <para>
/// Parameterized on the payload and the clock so the timing logic is unit
/// testable without constructing the full discovery data object graph.
/// </para>
/// </summary>
public sealed class MdnsGoodbyeGrace<T>
{
    /// <summary>Default grace window. A goodbye can be held this long
    /// before it is dispatched as a disappearance.</summary>
    public const Int64 KDefaultGraceMs = 1000;

    private readonly Object _lock = new Object();
    private readonly Dictionary<String, Pending> _pending = new(StringComparer.Ordinal);
    private readonly Int64 _graceMs;
    private readonly Func<Int64> _nowMs;

    public MdnsGoodbyeGrace(Int64 graceMs, Func<Int64> nowMs)
    {
        if (graceMs < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(graceMs));
        }
        _graceMs = graceMs;
        _nowMs = nowMs ?? throw new ArgumentNullException(nameof(nowMs));
    }

    /// <summary>
    /// Route a sighting through the grace window. A non-zero TTL cancels
    /// any held goodbye for the device and dispatches at once; a TTL of
    /// zero is held. Returns false when the goodbye is being held; the
    /// caller must not dispatch it then.
    /// </summary>
    public Boolean ShouldDispatchNow(String? deviceId, Int32 ttl, T sighting)
    {
        // Without an id there is nothing to match a later return against, so the sighting goes out
        // at once.
        if (deviceId == null)
        {
            return true;
        }
        lock (_lock)
        {
            // Any live TTL counts as the device being back, so it drops the held goodbye and is
            // never reported as gone.
            if (ttl > 0)
            {
                _pending.Remove(deviceId);
                return true;
            }
            // A repeated goodbye keeps the first sighting and its deadline, so a device that keeps
            // sending goodbyes is still dispatched one grace period after the first.
            if (!_pending.ContainsKey(deviceId))
            {
                _pending[deviceId] = new Pending
                {
                    Sighting = sighting,
                    DueAtMs = _nowMs() + _graceMs,
                };
            }
            return false;
        }
    }

    /// <summary>Pending goodbyes whose grace window has elapsed.</summary>
    public List<T> TakeDueGoodbyes()
    {
        List<T> due = new List<T>();
        // The clock is read before taking the lock. An entry added meanwhile gets a later
        // deadline, so it cannot wrongly count as due here.
        Int64 now = _nowMs();
        lock (_lock)
        {
            if (_pending.Count == 0)
            {
                return due;
            }
            List<String>? expired = null;
            // Keys are gathered first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            foreach (KeyValuePair<String, Pending> kvp in _pending)
            {
                // The comparison is inclusive, so a goodbye is released exactly at its deadline.
                if (kvp.Value.DueAtMs <= now)
                {
                    (expired ?? (expired = new List<String>())).Add(kvp.Key);
                    due.Add(kvp.Value.Sighting);
                }
            }
            if (expired != null)
            {
                foreach (String key in expired)
                {
                    _pending.Remove(key);
                }
            }
        }
        return due;
    }

    /// <summary>Pending-goodbye count, for logging.</summary>
    public Int32 PendingCount
    {
        get
        {
            lock (_lock)
            {
                return _pending.Count;
            }
        }
    }

    private sealed class Pending
    {
        /// <summary>
        /// Nullable only for the initializer; it always holds the sighting that was passed in.
        /// </summary>
        public T? Sighting;
        public Int64 DueAtMs;
    }
}
