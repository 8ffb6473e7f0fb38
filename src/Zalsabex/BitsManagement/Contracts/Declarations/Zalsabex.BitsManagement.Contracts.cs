using System;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// Bits for Internet Discovery settings.
    /// </summary>
    internal sealed class InternetDiscoveryBits : IInternetDiscoveryBits, ITypedBitGroup
    {
        /// <summary>
        /// Path is the prefix shared by every key below and matches the group name on
        /// IInternetDiscoveryBits, so keep all three in step when renaming.
        /// </summary>
        public string Path => "zalsabex.internet_discovery";

        /// <summary>
        /// Controls whether internet discovery is enabled.
        /// </summary>
        public bool Enabled => BitsRuntime.GetBool("zalsabex.internet_discovery.enabled", true);

        /// <summary>
        /// Controls how often internet discovery should be refreshed, in minutes.
        /// </summary>
        public int RefreshIntervalMinutes => BitsRuntime.GetInt("zalsabex.internet_discovery.refresh_interval_minutes", 120);

        /// <summary>
        /// Controls the expiration timeout for internet discovery, in minutes.
        /// </summary>
        public int ExpirationTimeMinutes => BitsRuntime.GetInt("zalsabex.internet_discovery.expiration_time_minutes", 480);

        /// <summary>
        /// One callback serves all three keys and is not told which one changed, so the handler
        /// should re-read every property it uses.
        /// </summary>
        public IDisposable Subscribe(System.Threading.SynchronizationContext context, Action onAnyChanged)
        {
            // Checking before any SubscribeRaw call means a null handler registers nothing, so
            // there is nothing to undo.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            // Disposing the returned object ends all three key subscriptions together. A key added
            // as a property also needs a line here, or its changes go unreported.
            return new CompositeSubscription(new System.Collections.Generic.List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.internet_discovery.enabled", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.internet_discovery.refresh_interval_minutes", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.internet_discovery.expiration_time_minutes", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Bits for RAAT server settings.
    /// </summary>
    internal sealed class RaatServerBits : IRaatServerBits, ITypedBitGroup
    {
        /// <summary>
        /// This must equal the BitGroup name on IRaatServerBits and the prefix of the key below.
        /// </summary>
        public string Path => "zalsabex.raatserver";

        /// <summary>
        /// Contains a JSON dictionary of key:value pairs that should be passed to RAATManager.
        /// </summary>
        public object RaatmanagerJsonBits => BitsRuntime.GetObject("zalsabex.raatserver.raatmanager_json_bits", BitsRuntime.JsonDefault("{}"));

        /// <summary>
        /// Disposing the result ends the only key subscription in this group.
        /// </summary>
        public IDisposable Subscribe(System.Threading.SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new System.Collections.Generic.List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.raatserver.raatmanager_json_bits", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Bits for SOOD discovery settings.
    /// </summary>
    internal sealed class SoodBits : ISoodBits, ITypedBitGroup
    {
        /// <summary>
        /// This must equal the BitGroup name on ISoodBits and the prefix of the key below.
        /// </summary>
        public string Path => "zalsabex.sood";

        /// <summary>
        /// Extra addresses that SOOD discovery sends its unicast query to, for a network where multicast and broadcast cannot reach the core. The value is a JSON list of strings, or one string of comma-separated entries. Use IPv4 addresses : IPv6 entries are refused, and a hostname needs a resolver that knows it. The entries add to the -soodextraaddresses entries and do not replace them.
        /// </summary>
        public object ExtraScanAddresses => BitsRuntime.GetObject("zalsabex.sood.extra_scan_addresses", BitsRuntime.JsonDefault("null"));

        /// <summary>
        /// The handler should re-read ExtraScanAddresses when called, because the value can be a
        /// JSON list or a single comma-separated string.
        /// </summary>
        public IDisposable Subscribe(System.Threading.SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new System.Collections.Generic.List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.sood.extra_scan_addresses", context, onAnyChanged),
            });
        }
    }
}

namespace Zalsabex.BitsManagement.Contracts
{
    /// <summary>
    /// Contract for a generated set of bits.
    /// </summary>
    public interface ITypedBitGroup
    {
        /// <summary>
        /// Path is the common key prefix for the group.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// The caller owns the returned handle and must dispose it to stop callbacks. The context
        /// is passed to each key subscription unchanged.
        /// </summary>
        IDisposable Subscribe(System.Threading.SynchronizationContext context, Action onAnyChanged);
    }
}

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// The property keys are formed from this group name.
    /// </summary>
    [BitGroup("zalsabex.broker.core.dropbox")]
    public interface IDropboxBits : ITypedBitGroup
    {
        [Bit("number of seconds to wait before attempting to refresh the dropbox access token.")]
        [DefaultJson("null")]
        object TokenRefreshSeconds { get; }
    }
    /// <summary>
    /// The blacklist key lives under the shared base group name.
    /// </summary>
    [BitGroup("zalsabex.base")]
    public interface IMachineIdBits : ITypedBitGroup
    {
        [Bit("Machine ID blacklist 2")]
        [RestartRequired]
        [DefaultJson("null")]
        object MachineIdBlacklist { get; }
    }
    [BitGroup("zalsabex.raatserver")]
    public interface IRaatServerBits : ITypedBitGroup
    {
        [Bit("set to a json dictionary of key:value pairs to pass bit like values to RAATManager")]
        [DefaultJson("{}")]
        object RaatmanagerJsonBits { get; }
    }
    /// <summary>
    /// The {service} placeholder takes each listed value, giving one group per service, such as
    /// zalsabex.broker.core.kkbox. The property declared below is shared by all three.
    /// </summary>
    [BitGroup("zalsabex.broker.core.{service}", Values = new[] { "tidal", "kkbox", "zenvenex" })]
    public interface IServiceTokenBits : ITypedBitGroup
    {
        [Bit("refresh interval for Tidal oauth access tokens.")]
        [DefaultJson("null")]
        object TokenRefreshInterval { get; }
    }
    /// <summary>
    /// The default of null gives no extra addresses beyond the -soodextraaddresses entries.
    /// </summary>
    [BitGroup("zalsabex.sood")]
    public interface ISoodBits : ITypedBitGroup
    {
        [Bit("Extra addresses that SOOD discovery sends its unicast query to, for a network where multicast and broadcast cannot reach the core. The value is a JSON list of strings, or one string of comma-separated entries. Use IPv4 addresses: IPv6 entries are refused, and a hostname needs a resolver that knows it. The entries add to the -soodextraaddresses entries and do not replace them.")]
        [DefaultJson("null")]
        object ExtraScanAddresses { get; }
    }
}
