/*
 * Describes another broker seen on the network: its identity, device kind, connection and version
 * state, and addresses, plus helpers that build image and auxiliary-file URLs against it.
 * ConnectionStatusChanged carries the broker and two statuses, and Changed covers the rest. Unlike
 * most interfaces here, it is not marked ByRef.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Net;
using Messaging;

namespace Zalsabex.Broker.Api
{
  public interface RemoteBroker
  {
    Guid BrokerId {get;}
    string Name {get;}
    string UserId {get;}
    DeviceType DeviceType {get;}
    DeviceClass DeviceClass {get;}
    ConnectionStatus ConnectionStatus {get;}
    InvalidVersionReason InvalidVersionReason {get;}
    IMessageClient Message {get;}
    Broker Broker {get;} // Cannot be RemoteDependency, because it is mostly used for event registration
    string IPAddress {get;}
    string IPAddressForUrl {get;}
    DateTime LastSeen {get;}
    string ProtocolVersion {get;}
    string ProtocolHash {get;}
    bool IsDev {get;}
    string BaseUrl {get;}
    string DisplayVersion {get;}
    string OSVersion {get;}
    string BranchName {get;}
    bool IsInternetDiscovery {get;}
    bool IsResumingConnection {get;}
    void DisableResumeOnNextDisconnect();
    Updates Updates {get;}
    string GetImageUrl(string imagekey, string ext);
    string GetTempImageUrl(string tempkey, string ext);
    /// <summary>
    /// imagescale defaults to null, so callers may omit it.
    /// </summary>
    string GetAuxFileUrl(AuxFile auxfile, int? imagescale=null);
    event Action<RemoteBroker, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;
    event Action<RemoteBroker> Changed;
  }
}
