/*
 * Describes an authorization record: the extension's identity and publisher details, the services
 * it covers, and its last connection address and time. It links back to the extension and offers
 * Deauthorize with a callback.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface ZalsabexApiAuthorization
  {
    string ExtensionId {get;}
    string DisplayName {get;}
    string DisplayVersion {get;}
    string Publisher {get;}
    string Email {get;}
    string Website {get;}
    DataList<string> Services {get;}
    string LastIPAddress {get;}
    DateTime LastConnected {get;}
    ZalsabexApiExtension Extension {get;}
    void Deauthorize (Base.ResultCallback cb_result);
    event Action<ZalsabexApiAuthorization> Changed;
  }
}
