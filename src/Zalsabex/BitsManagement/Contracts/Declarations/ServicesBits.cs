/*
 * Holds the broker's service endpoint settings: a run of object-typed entries, one environment
 * entry and one integer minimum version, all read through BitsRuntime on each access. The object
 * properties share one pattern, a key plus a JsonDefault built from the JSON literal null. A
 * consumer therefore receives whatever BitsRuntime hands back and must check the value's runtime
 * type before treating it as a string. Subscribe joins nineteen per-key subscriptions, one for
 * each property, into a single CompositeSubscription returned as one IDisposable.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class ServicesBits : IServicesBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.services";

        /// <summary>
        /// Typed as object like the URL entries, so it is not limited to a string, and the fallback
        /// is the JSON null produced by BitsRuntime.JsonDefault.
        /// </summary>
        public object MetadataEnv
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.metadata_env", BitsRuntime.JsonDefault("null")); }
        }

        /// <summary>
        /// Every getter from here to DropsindalriVikUrl repeats the same pattern. A new endpoint
        /// added here needs both a getter and a SubscribeRaw entry with the identical key string,
        /// or its changes will not reach subscribers.
        /// </summary>
        public object DottraceuploadproxyBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.dottraceuploadproxy_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object MetadataBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.metadata_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object IdentifierBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.identifier_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object ImagecacheBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.imagecache_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object SwimBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.swim_base_url", BitsRuntime.JsonDefault("null")); }
        }

        /// <summary>
        /// Has its own key, separate from metadata_base_url. The two are read and watched
        /// independently, so updating one leaves the other as it was.
        /// </summary>
        public object Metadataservice2BaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.metadataservice2_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object MetadatatextserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.metadatatextservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object QobuzserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.qobuzservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object TidalserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.tidalservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object KkboxserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.kkboxservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object SearchserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.searchservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object DiscoverserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.discoverservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object BrowseserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.browseservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object InternetradioserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.internetradioservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object OauthcbBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.oauthcb_base_url", BitsRuntime.JsonDefault("null")); }
        }

        public object DiscoveryserviceBaseUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.discoveryservice_base_url", BitsRuntime.JsonDefault("null")); }
        }

        /// <summary>
        /// The property name does not follow the key's spelling. Lookups go by the key string,
        /// which Subscribe repeats exactly, so renaming the property changes nothing, but editing
        /// the key string must be done in both places.
        /// </summary>
        public object DropsindalriVikUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.services.dropsinroon_base_url", BitsRuntime.JsonDefault("null")); }
        }

        /// <summary>
        /// The only non-object entry in this group: an int with fallback 6, read through GetInt
        /// rather than GetObject.
        /// </summary>
        public int AudioAnalysisMinversion
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.services.audio_analysis_minversion", 6); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            // Thrown before the list is built, so no subscriptions are opened when the callback is
            // missing.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            // Follows the order of the getters above, and each entry registers the same callback.
            // One handler therefore serves all nineteen keys and cannot tell from its call which
            // key changed.
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.metadata_env", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.dottraceuploadproxy_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.metadata_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.identifier_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.imagecache_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.swim_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.metadataservice2_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.metadatatextservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.qobuzservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.tidalservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.kkboxservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.searchservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.discoverservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.browseservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.internetradioservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.oauthcb_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.discoveryservice_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.dropsinroon_base_url", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.services.audio_analysis_minversion", context, onAnyChanged),
            });
        }
    }
}
