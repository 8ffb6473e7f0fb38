using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Mints short-lived download tokens for CSV exports and serves their bytes
/// when the broker's HTTP listener receives a matching path. Entries expire
/// after <see cref="Lifetime"/> and are capped at <see cref="MaxEntries"/> so
/// a runaway caller cannot exhaust memory.
/// </summary>
public static class ExportRegistry
{
    public const string PathPrefix = "/api/export/";
    /// <summary>
    /// A token stays fetchable for five minutes after it is registered.
    /// </summary>
    internal static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(5);
    /// <summary>
    /// At most two exports are held at once. Registering a third evicts the entry that expires
    /// soonest.
    /// </summary>
    internal const int MaxEntries = 2;

    /// <summary>Whether the request path targets the export namespace.</summary>
    public static bool CanHandle(string path) =>
        path.StartsWith(PathPrefix, System.StringComparison.Ordinal);

    internal class Entry
    {
        public byte[] Data;
        public string ContentType;
        public System.DateTime ExpiresAtUtc;
    }

    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Entry> _entries = new();

    internal static string _Register(byte[] data, string contentType, System.DateTime nowUtc)
    {
        // Dropping expired entries first means live entries are evicted only when the cap is still
        // reached afterwards.
        _CleanupExpired(nowUtc);

        // The loop runs until there is room. The null-key check stops it if another thread empties
        // the dictionary mid-scan.
        while (_entries.Count >= MaxEntries)
        {
            var oldest = _entries
                .OrderBy(kv => kv.Value.ExpiresAtUtc)
                .FirstOrDefault();
            if (oldest.Key == null) break;
            _entries.TryRemove(oldest.Key, out _);
        }

        // The token is a random Guid in "N" form (32 hex characters), and it forms the path
        // segment after PathPrefix.
        var token = Guid.NewGuid().ToString("N");
        _entries[token] = new Entry
        {
            Data = data,
            ContentType = contentType,
            ExpiresAtUtc = nowUtc + Lifetime,
        };
        return token;
    }

    internal static bool _TryFetch(string token, System.DateTime nowUtc, out Entry entry)
    {
        _CleanupExpired(nowUtc);
        if (!_entries.TryGetValue(token, out entry)) return false;
        // This expiry check is repeated because the entry could be read at the same moment cleanup
        // removes it.
        if (entry.ExpiresAtUtc < nowUtc)
        {
            entry = null;
            return false;
        }
        return true;
    }

    internal static int _Count => _entries.Count;

    internal static void _Reset() => _entries.Clear();

    private static void _CleanupExpired(System.DateTime nowUtc)
    {
        // Removing entries while enumerating is allowed on a ConcurrentDictionary and does not
        // throw.
        foreach (var kv in _entries)
        {
            if (kv.Value.ExpiresAtUtc < nowUtc)
                _entries.TryRemove(kv.Key, out _);
        }
    }

    /// <summary>
    /// Stashes <paramref name="data"/> and returns a path + length the caller
    /// can embed in an API response. The bytes are served by
    /// <see cref="HandleHttpRequest"/> when the browser fetches the path.
    /// </summary>
    public static Zalsabex.Broker.Api.CsvExportHandle Register(byte[] data, string contentType)
    {
        var token = _Register(data, contentType, System.DateTime.UtcNow);
        return new Zalsabex.Broker.Api.CsvExportHandle
        {
            RelativePath = PathPrefix + token,
            ByteLength = data.LongLength,
        };
    }

    /// <summary>
    /// HTTP listener entry: serves bytes for a registered token, or 404 if the
    /// token is unknown or has expired.
    /// </summary>
    public static void HandleHttpRequest(Zalsabex.Http.HttpTransaction tx)
    {
        // Everything after the prefix is used as the token. An empty or unknown token leads to
        // 404.
        var token = tx.Request.Path.Substring(PathPrefix.Length);
        if (!_TryFetch(token, System.DateTime.UtcNow, out var entry))
        {
            tx.Response.Respond(Zalsabex.Http.HttpStatusCode.NotFound);
            return;
        }
        tx.Response.Headers.ContentType = entry.ContentType;
        tx.Response.Respond(Zalsabex.Http.HttpStatusCode.OK, entry.Data);
    }
}
