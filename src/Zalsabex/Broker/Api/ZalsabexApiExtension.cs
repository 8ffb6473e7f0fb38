/*
 * Describes an API extension: its identity and publisher details, status flags, and pairing and
 * authorization steps. Its services are split into required, optional, provided, missing and
 * unauthorized lists. NeedsPairing and NeedsAuthorization sit next to Pair and Authorize, and
 * SupportsSettings sits beside GetSettings.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface ZalsabexApiExtension
  {
    DataList<string> UnauthorizedServices {get;}
    bool IsEnabled {get;}
    bool IsIncompatible {get;}
    DataList<string> MissingServices {get;}
    DataList<string> RequiredServices {get;}
    DataList<string> OptionalServices {get;}
    DataList<string> ProvidedServices {get;}
    string ExtensionId {get;}
    string DisplayName {get;}
    string DisplayVersion {get;}
    string Publisher {get;}
    string Email {get;}
    string Website {get;}
    string IPAddress {get;}
    string Token {get;}
    bool SupportsSettings {get;}
    void GetSettings(Base.ResultCallback<ZalsabexApiSettings> cb_result);
    string StatusMessage {get;}
    bool StatusIsError {get;}
    bool NeedsPairing {get;}
    void Pair(Base.ResultCallback cb_result);
    bool NeedsAuthorization {get;}
    void Authorize(Base.ResultCallback cb_result);
    void Deauthorize(Base.ResultCallback cb_result);
    event Action<ZalsabexApiExtension> Changed;
  }
}
