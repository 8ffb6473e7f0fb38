/*
 * Extends RemoteBroker with connection state, disposal, updating from or matching discovery data,
 * and events for stale discovery data or a forced loss.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Distributed
{
	public interface IRemoteBroker : RemoteBroker, IDisposable
    {
        bool IsConnected { get; }
        void Update(BrokerDiscoveryData data);
        bool Matches(BrokerDiscoveryData data);

        event Action<RemoteBroker> StaleDiscoveryData;
        event Action<RemoteBroker> ForceBrokerLost;
    }
}
