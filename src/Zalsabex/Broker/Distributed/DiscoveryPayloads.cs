/*
 * Keeps a discovery entry's connected and best payloads as an immutable pair; the With methods
 * return a new pair, and queries prefer connected for the connection but best for versions.
 */
namespace Zalsabex.Broker.Distributed
{
    // Read-only view over a discovery entry's connected + best payloads.
    internal readonly struct DiscoveryPayloads<TPayload, TConnection>
        where TPayload : class, TConnection, IAdvertisedVersions
        where TConnection : class
    {
        private readonly TPayload _connected;
        private readonly TPayload _best;

        private DiscoveryPayloads(TPayload connected, TPayload best)
        {
            _connected = connected;
            _best = best;
        }

        public DiscoveryPayloads<TPayload, TConnection> WithBest(TPayload best) => new(_connected, best);
        public DiscoveryPayloads<TPayload, TConnection> WithConnected(TPayload connected) => new(connected, _best);

        /// <summary>
        /// Compares by reference, so an equal but separate instance is not counted as best.
        /// </summary>
        public bool IsBest(TPayload payload) => object.ReferenceEquals(_best, payload);

        public TConnection Connected => _connected;
        public TConnection ConnectedFirst => _connected ?? _best;

        /// <summary>
        /// Null only when neither payload gives a value.
        /// </summary>
        public string DisplayVersion => _best?.DisplayVersion ?? _connected?.DisplayVersion;
        public string OSVersion => _best?.OSVersion ?? _connected?.OSVersion;
    }
}
