/*
 * Declares the contract for a disposable remote broker and for a server-side connection. The
 * broker reports whether it is connected, is refreshed or matched by discovery data, and raises
 * events for stale data or a forced loss.
 */
using System;
using System.Net;
using Zalsabex.Broker.Distributed;

namespace Eldelin.Broker.Distributed {

public interface IRemoteBroker : Zalsabex.Broker.Api.RemoteBroker, IDisposable
{
    bool IsConnected { get; }

    void Update(BrokerDiscoveryData data);
    bool Matches(BrokerDiscoveryData data);

    event Action<Zalsabex.Broker.Api.RemoteBroker> StaleDiscoveryData;
    event Action<Zalsabex.Broker.Api.RemoteBroker> ForceBrokerLost;
}

public interface IServerConnection : Zalsabex.Broker.Remoting.IRemotingContext, IDisposable
{
    IPEndPoint RemoteEndPoint { get; }
    Guid? SessionId { get; }

    void Start();
}

}
