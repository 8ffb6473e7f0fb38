/*
 * Provides a token refresh interval view per service: three fixed classes for tidal, kkbox and
 * zenvenex, and a runtime class that builds its key from any other name.
 * ServiceTokenBitsFamily.Get maps a name to a static instance or a cached runtime one, so a given
 * name yields the same object on every call. Each view reads an untyped value under its path plus
 * ".token_refresh_interval", defaulting to BitsRuntime.JsonDefault("null").
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class ServiceTokenBitsTidal : IServiceTokenBits, ITypedBitGroup
{
    /// <summary>
    /// Same Path as CoreTidalBits; this view reads only the token refresh interval key.
    /// </summary>
    public string Path => "zalsabex.broker.core.tidal";

    public object? TokenRefreshInterval => BitsRuntime.GetObject("zalsabex.broker.core.tidal.token_refresh_interval", BitsRuntime.JsonDefault("null"));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.token_refresh_interval", context, onAnyChanged)
        });
    }
}

internal sealed class ServiceTokenBitsKkbox : IServiceTokenBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.core.kkbox";

    public object? TokenRefreshInterval => BitsRuntime.GetObject("zalsabex.broker.core.kkbox.token_refresh_interval", BitsRuntime.JsonDefault("null"));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.kkbox.token_refresh_interval", context, onAnyChanged)
        });
    }
}

internal sealed class ServiceTokenBitsZenvenex : IServiceTokenBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.core.zenvenex";

    public object? TokenRefreshInterval => BitsRuntime.GetObject("zalsabex.broker.core.zenvenex.token_refresh_interval", BitsRuntime.JsonDefault("null"));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.zenvenex.token_refresh_interval", context, onAnyChanged)
        });
    }
}

/// <summary>
/// Built for services without a fixed view; the key is appended to the shared prefix, so "x" reads
/// "zalsabex.broker.core.x.token_refresh_interval".
/// </summary>
internal sealed class ServiceTokenBitsRuntime : IServiceTokenBits, ITypedBitGroup
{
    private readonly string _path;
    /// <summary>
    /// An empty key gives the path "zalsabex.broker.core." with a trailing dot.
    /// </summary>
    internal ServiceTokenBitsRuntime(string key) { _path = "zalsabex.broker.core." + key; }

    public string Path => _path;

    /// <summary>
    /// The key is concatenated on each access; Get(null) passes an empty key, so this reads
    /// "zalsabex.broker.core..token_refresh_interval" with two dots.
    /// </summary>
    public object? TokenRefreshInterval => BitsRuntime.GetObject(_path + ".token_refresh_interval", BitsRuntime.JsonDefault("null"));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw(_path + ".token_refresh_interval", context, onAnyChanged)
        });
    }
}

internal static class ServiceTokenBitsFamily
{
    /// <summary>
    /// Created once at class initialisation; Get returns these same instances for the matching
    /// names.
    /// </summary>
    internal static readonly IServiceTokenBits Tidal = new ServiceTokenBitsTidal();
    internal static readonly IServiceTokenBits Kkbox = new ServiceTokenBitsKkbox();
    internal static readonly IServiceTokenBits Zenvenex = new ServiceTokenBitsZenvenex();

    /// <summary>
    /// Uses the ordinal comparer, so "Tidal" and "tidal" are separate entries. Nothing here removes
    /// an entry, so every distinct name passed to Get stays cached.
    /// </summary>
    private static readonly ConcurrentDictionary<string, IServiceTokenBits> _other =
        new ConcurrentDictionary<string, IServiceTokenBits>(StringComparer.Ordinal);

    internal static IServiceTokenBits Get(string service)
    {
        // The match is case-sensitive, so "Tidal" misses the fixed cases and falls to the default
        // branch, giving path "zalsabex.broker.core.Tidal".
        switch (service)
        {
            case "tidal": return Tidal;
            case "kkbox": return Kkbox;
            case "zenvenex": return Zenvenex;
            default:
                // A null service matches no case and is stored under the empty string. When
                // threads race on a new name, GetOrAdd may run the factory more than once, but
                // only one instance is kept and returned.
                return _other.GetOrAdd(service ?? string.Empty, key => new ServiceTokenBitsRuntime(key));
        }
    }
}
