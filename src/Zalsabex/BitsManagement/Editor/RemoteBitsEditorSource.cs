using Base;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>
/// Presents the bits editor with remote bits. The extension owns validation, persistence,
/// translation, and attribution.
/// </summary>
public sealed class RemoteBitsEditorSource : IBitsEditorSource, System.IDisposable
{
    private static readonly BitsScopeSnapshot Empty = new(
        System.Array.Empty<BitsManifestEntry>(), System.Array.Empty<BitState>(), System.Array.Empty<string>());
    private static readonly System.TimeSpan MaxRetryDelay = System.TimeSpan.FromSeconds(60);

    private readonly IBitsRemoteTransport _transport;
    // A per-source key, so this source's subscription can be addressed on its own.
    private readonly string _subscriptionKey;
    private readonly System.TimeSpan _retryDelay;
    private readonly object _lock = new();
    private System.Action[] _listeners = System.Array.Empty<System.Action>();
    private volatile BitsScopeSnapshot _snapshot = Empty;
    private IReadOnlyList<BitsManifestEntry> _manifest = System.Array.Empty<BitsManifestEntry>();
    private readonly Dictionary<string, BitState> _state = new(System.StringComparer.Ordinal);
    // Patched while connected; a disconnect clears it and the fresh baseline re-seeds.
    private readonly HashSet<string> _reported = new(System.StringComparer.Ordinal);
    private readonly HashSet<string> _acknowledged = new(System.StringComparer.Ordinal);
    private bool _hasState;
    private bool _manifestPending;
    private bool _started;
    private bool _disposed;
    // Guards delayed work across start/reconnect/dispose.
    private int _generation;

    private System.TimeSpan _nextRetry;
    private System.Threading.Timer _retry;
    private System.Threading.Timer _manifestRetry;
    // Reported by writes, so the UI can explain a missing persistence layer.
    private bool _storesOverrides = true;

    public RemoteBitsEditorSource(IBitsRemoteTransport transport, string subscriptionKey = null, System.TimeSpan? retryDelay = null)
    {
        System.ArgumentNullException.ThrowIfNull(transport);
        _transport = transport;
        // A null or empty key gets a random one, so two unkeyed sources never share a
        // subscription.
        _subscriptionKey = string.IsNullOrEmpty(subscriptionKey) ? System.Guid.NewGuid().ToString("N") : subscriptionKey;
        _retryDelay = retryDelay ?? System.TimeSpan.FromSeconds(5);
        _nextRetry = _retryDelay;
    }

    /// <summary>
    /// Begins the protocol: request the manifest, then subscribe, with delayed retries on failure.
    /// </summary>
    public void Start()
    {
        lock (_lock)
        {
            // Start runs at most once; later connections come only from the reconnect timer
            // through Open.
            if (_disposed || _started)
            {
                return;
            }

            _started = true;
        }

        Open();
    }

    /// <summary>Starts a new transport generation. Start and reconnects must both use it.</summary>
    private void Open()
    {
        int generation;
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }

            generation = ++_generation;
            // Each new generation assumes overrides are stored until a write reply says otherwise.
            _storesOverrides = true;
        }

        // The manifest request is issued first and marks _manifestPending, so the first
        // subscription frame does not request it a second time.
        RequestManifest(generation);
        _transport.Request("subscribe_bits", body: new JDictionary { { "subscription_key", _subscriptionKey } },
            onFrame: frame => OnSubscriptionFrame(generation, frame));
    }

    /// <summary>
    /// Requests the full manifest. Failure keeps the existing contract and retries only while a
    /// baseline depends on it.
    /// </summary>
    private void RequestManifest(int generation)
    {
        lock (_lock)
        {
            if (_disposed || generation != _generation) return;
            _manifestPending = true;
        }

        _transport.Request("get_manifest", body: null, onFrame: frame => OnManifestFrame(generation, frame));
    }

    /// <summary>Returns the latest published snapshot without locking.</summary>
    public BitsScopeSnapshot Read() => _snapshot;

    /// <summary>
    /// Asks the extension to set an override; the extension persists, translates, and owns
    /// attribution. <paramref name="done"/> reports whether the request succeeded.
    /// </summary>
    public void SetOverride(string path, object value, System.Action<bool> done = null)
    {
        System.ArgumentException.ThrowIfNullOrEmpty(path);
        int generation;
        lock (_lock)
        {
            generation = _generation;
        }

        _transport.Request("set_override",
            body: new JDictionary { { "path", path }, { "value", value } },
            onFrame: frame =>
            {
                if (!frame.IsFinal)
                {
                    return;
                }

                if (!frame.Ok)
                {
                    done?.Invoke(false);
                    return;
                }

                var after = BitsWireDecode.StateList(List(frame.Body, "bits"));
                lock (_lock)
                {
                    // Only merge into a live baseline of the same generation.
                    if (!_disposed && generation == _generation && _hasState)
                    {
                        MergeLocked(after);
                    }
                    if (!_disposed && generation == _generation)
                    {
                        _storesOverrides = Stores(frame.Body);
                    }
                    // The path is recorded as overridden even from an older generation; a later
                    // baseline row that is neither overridden nor a desk request removes it.
                    _acknowledged.Add(path);
                    Publish();
                }
                Notify();
                done?.Invoke(true);
            });
    }

    // Fail-open: only an explicit false means overrides are not stored.
    private static bool Stores(Base.JDictionary body) =>
        body is null || !body.TryGetValue("stored", out var flag) || flag is not bool stored || stored;

    public bool StoresOverrides
    {
        get
        {
            lock (_lock)
            {
                return _storesOverrides;
            }
        }
    }

    /// <summary>
    /// Returns a best-effort local guess of what this reset will affect, then asks the owner to
    /// clear canonical state. <paramref name="done"/> reports whether anything was cleared.
    /// </summary>
    public IReadOnlyList<string> ClearOverride(string path, bool subtree, System.Action<bool> done = null)
    {
        System.ArgumentNullException.ThrowIfNull(path);
        var scope = new BitsResetPlan(path, subtree);
        List<string> affected;
        lock (_lock)
        {
            // Computed before the request from local sets, so it can differ from the paths the
            // extension reports as cleared.
            affected = OverriddenLocked().Where(scope.Covers).ToList();
        }
        var body = new JDictionary { { "path", path } };
        if (subtree) body["subtree"] = true;

        int generation;
        lock (_lock)
        {
            generation = _generation;
        }

        _transport.Request("clear_override", body, onFrame: frame =>
        {
            if (!frame.IsFinal)
            {
                return;
            }
            if (!frame.Ok)
            {
                done?.Invoke(false);
                return;
            }

            var cleared = Strings(frame.Body, "cleared");
            lock (_lock)
            {
                // Cleared paths are removed regardless of generation; removing a path that is not
                // present is harmless.
                foreach (var one in cleared)
                {
                    _reported.Remove(one);
                    _acknowledged.Remove(one);
                }
                if (!_disposed && generation == _generation)
                {
                    _storesOverrides = Stores(frame.Body);
                }
                Publish();
            }
            Notify();
            // Success with an empty cleared list reports false, meaning nothing was there to
            // clear.
            done?.Invoke(cleared.Count > 0);
        });

        return affected;
    }

    public System.IDisposable Subscribe(System.Action onChanged)
    {
        System.ArgumentNullException.ThrowIfNull(onChanged);
        lock (_lock)
        {
            // Listeners is copy-on-write, so Notify can iterate the array outside the lock while
            // Subscribe or unsubscribe replace it.
            var grown = new System.Action[_listeners.Length + 1];
            _listeners.AsSpan().CopyTo(grown);
            grown[^1] = onChanged;
            _listeners = grown;
        }

        return new OnceDisposable(() =>
        {
            lock (_lock)
            {
                // IndexOf removes the first matching delegate, so a handler subscribed twice needs
                // two disposals.
                var index = System.Array.IndexOf(_listeners, onChanged);
                // Disposing after Dispose emptied the list, or a second removal, finds no index
                // and does nothing.
                if (index < 0) return;
                var shrunk = new System.Action[_listeners.Length - 1];
                System.Array.Copy(_listeners, shrunk, index);
                System.Array.Copy(_listeners, index + 1, shrunk, index, _listeners.Length - index - 1);
                _listeners = shrunk;
            }
        });
    }

    public void Dispose()
    {
        bool started;
        lock (_lock)
        {
            if (_disposed) return;
            _disposed = true;
            started = _started;
            // Clearing listeners inside the lock means a Notify already past its read may still
            // call the old array once.
            _listeners = System.Array.Empty<System.Action>();
            _retry?.Dispose();
            _retry = null;
            _manifestRetry?.Dispose();
            _manifestRetry = null;
        }

        // Unsubscribe is sent only if Start ran, since otherwise no subscription exists to end.
        if (started)
        {
            _transport.Request("unsubscribe_bits",
                body: new JDictionary { { "subscription_key", _subscriptionKey } }, onFrame: _ => { });
        }
    }

    private void OnManifestFrame(int generation, BitsRemoteFrame frame)
    {
        if (!frame.Ok)
        {
            lock (_lock)
            {
                if (_disposed || generation != _generation) return;
                _manifestPending = false;
                // Only a retained live baseline needs this retry.
                if (!_hasState) return;
                _manifestRetry?.Dispose();
                _manifestRetry = new System.Threading.Timer(_ =>
                {
                    RequestManifest(generation);
                }, null, _retryDelay, System.Threading.Timeout.InfiniteTimeSpan);
            }
            return;
        }

        var manifest = BitsWireDecode.Manifest(List(frame.Body, "bits"));
        lock (_lock)
        {
            if (_disposed || generation != _generation) return;
            _manifestPending = false;
            _manifest = manifest;
            // Do not publish state after a clear; the next baseline will.
            if (!_hasState) return;
            Publish();
        }
        Notify();
    }

    private void OnSubscriptionFrame(int generation, BitsRemoteFrame frame)
    {
        if (!frame.Ok)
        {
            if (frame.IsFinal) OnSubscriptionEnded(generation);
            return;
        }

        var rows = BitsWireDecode.StateList(List(frame.Body, "bits"));
        bool requestManifest;
        lock (_lock)
        {
            if (_disposed || generation != _generation) return;
            // Any successful subscription frame resets the backoff, so the next drop starts again
            // at _retryDelay.
            _nextRetry = _retryDelay;
            var wasAbsent = !_hasState;
            _hasState = true;
            // Request the manifest only if none is held or pending.
            requestManifest = wasAbsent && _manifest.Count == 0 && !_manifestPending;
            // An empty frame on a live baseline is a liveness signal and must not be merged; the
            // first frame is merged even when empty so that an empty baseline still publishes.
            if (rows.Count == 0 && !wasAbsent) return; // Periodic liveness, leaving a replay baseline intact.

            MergeLocked(rows);
            Publish();
        }

        if (requestManifest) RequestManifest(generation);
        Notify();
    }

    private void MergeLocked(IReadOnlyList<BitsRemoteState> rows)
    {
        foreach (var remote in rows)
        {
            _state[remote.State.Path] = remote.State;
            // A desk-request source counts as overridden even without the overridden flag; any
            // other row clears both the reported and acknowledged marks for that path.
            if (remote.Overridden || remote.State.Source == BitProvenance.Override)
            {
                _reported.Add(remote.State.Path);
            }
            else
            {
                _reported.Remove(remote.State.Path);
                _acknowledged.Remove(remote.State.Path);
            }
        }
    }

    /// <summary>
    /// Drops the baseline and the manifest, then schedules a reconnect with a doubling delay.
    /// </summary>
    private void OnSubscriptionEnded(int generation)
    {
        System.TimeSpan delay;
        lock (_lock)
        {
            if (_disposed || generation != _generation) return;
            // Bumping the generation makes every callback and timer captured under the old one
            // return early, so stale frames cannot repopulate the cleared state.
            _generation++; // A scrape still in flight loses its right to publish.
            _manifest = System.Array.Empty<BitsManifestEntry>();
            _hasState = false;
            _state.Clear();
            _reported.Clear();
            _acknowledged.Clear();
            Publish();

            delay = _nextRetry;
            // Doubles the delay for the next drop, capped at MaxRetryDelay and never below
            // _retryDelay: with the 5 s default, successive drops wait 5, 10, 20, 40, 60, 60 s.
            _nextRetry = System.TimeSpan.FromTicks(System.Math.Max(_retryDelay.Ticks,
                System.Math.Min(delay.Ticks * 2, MaxRetryDelay.Ticks)));
            _retry?.Dispose();
            _retry = new System.Threading.Timer(_ => Open(), null, delay, System.Threading.Timeout.InfiniteTimeSpan);
        }
        Notify();
    }

    private IEnumerable<string> OverriddenLocked() =>
        _reported.Concat(_acknowledged).Distinct(System.StringComparer.Ordinal);

    private void Publish() =>
        _snapshot = _hasState ? new BitsScopeSnapshot(_manifest, _state.Values.ToList(), OverriddenLocked().ToList()) : Empty;

    private void Notify()
    {
        // Runs outside the lock so a listener may call back into this source without deadlocking.
        foreach (var listener in _listeners)
        {
            listener();
        }
    }

    private static JList List(JDictionary body, string key) =>
        body is not null && body.TryGetValue(key, out var value) ? value as JList : null;

    private static IReadOnlyList<string> Strings(JDictionary body, string key)
    {
        var list = List(body, key);
        if (list is null) return System.Array.Empty<string>();
        var strings = new List<string>(list.Count);
        foreach (var item in list)
        {
            // Non-string entries are skipped rather than failing the whole reply.
            if (item is string one) strings.Add(one);
        }
        return strings;
    }
}
