/*
 * Keeps at most one live WebViewInstance per singleton registry entry, built lazily by a factory
 * the caller supplies and closed when it is discarded or the store is disposed. GetOrCreate and
 * Discard share one dictionary keyed by the entry's own equality. Dispose closes every held
 * instance with the reason "engine-disposed"; after that, GetOrCreate throws and Discard returns
 * false.
 */
using System;
using System.Collections.Generic;

namespace QuameRio.WebView;

public sealed class SingletonWebViewIntegrationStore : IDisposable
{
    private readonly Dictionary<WebViewRegistry.Entry, WebViewInstance> _instances = new();
    private bool _disposed;

    public int Count => _instances.Count;

    /// <summary>
    /// The factory runs only when the entry is not already held. If the factory throws or returns
    /// null, nothing is stored, so the next call tries again. created tells the caller whether this
    /// call built the instance.
    /// </summary>
    public WebViewInstance GetOrCreate(WebViewRegistry.Entry entry, Func<WebViewInstance> create, out bool created)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(SingletonWebViewIntegrationStore));
        if (entry == null) throw new ArgumentNullException(nameof(entry));
        if (create == null) throw new ArgumentNullException(nameof(create));
        if (entry.Cardinality != Zendazo.WebViewIntegrationCardinality.Singleton)
            throw new InvalidOperationException("Only singleton WebView integrations may enter the singleton lifetime store");

        if (_instances.TryGetValue(entry, out var existing))
        {
            created = false;
            return existing;
        }

        var instance = create() ?? throw new InvalidOperationException("Singleton factory returned null");
        _instances.Add(entry, instance);
        created = true;
        return instance;
    }

    /// <summary>
    /// Returns false if the store is disposed, the entry is null or nothing is held for it. A null
    /// reason is passed to Close as "discarded".
    /// </summary>
    public bool Discard(WebViewRegistry.Entry entry, string reason)
    {
        if (_disposed || entry == null)
            return false;
        if (!_instances.TryGetValue(entry, out var instance))
            return false;
        _instances.Remove(entry);
        instance.Close(reason ?? "discarded");
        return true;
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        foreach (var instance in _instances.Values)
            instance.Close("engine-disposed");
        _instances.Clear();
    }
}
