/*
 * Extends Broker with the config, distributed broker and local library, plus access lifecycle
 * calls, a ping, local storage path lookup and a shutdown notice.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  public interface Root : Broker
  {
    BrokerConfig Config {get;}
    DistributedBroker DistributedBroker {get;}
    LocalLibrary LocalLibrary {get;}

    void InitAccess();
    void BeginAccess();
    void EndAccess();
    void ShutdownAccess();
    void Ping(Base.ResultCallback cb);
    string GetLocalStoragePath(Guid storagebackendid, long filekey);
    void TestRemoteCoreConnection(string cmd);
    string LocalBaseUrl {get;}
    void NotifyShutdown();
  }
}
