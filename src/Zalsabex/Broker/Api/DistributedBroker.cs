/*
 * Tracks remote brokers at two levels. BrokerFound and BrokerLost pair with AllRemoteBrokers, and
 * BrokerConnected and BrokerDisconnected pair with ConnectedRemoteBrokers. Refresh signals
 * completion through a plain Action rather than a ResultCallback.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    public interface DistributedBroker
    {
        string ProtocolVersion { get; }
        string ProtocolHash { get; }
        bool StrictVersionChecking { get; }
        bool IsActivelyScanning { get; }
        event Action<DistributedBroker, RemoteBroker> BrokerFound;
        event Action<DistributedBroker, RemoteBroker> BrokerLost;
        DataList<RemoteBroker> AllRemoteBrokers { get; }
        event Action<DistributedBroker, RemoteBroker> BrokerConnected;
        event Action<DistributedBroker, RemoteBroker> BrokerDisconnected;
        DataList<RemoteBroker> ConnectedRemoteBrokers { get; }
        void Refresh(Action done_cb);
        event Action<DistributedBroker> Changed;
    }
}
