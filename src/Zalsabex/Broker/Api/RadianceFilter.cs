/*
 * Describes a measured filter: its id, when it was measured, and the endpoint and broker it
 * belongs to, with display names for both.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RadianceFilter
  {
    string FilterId {get;}
    DateTime MeasureTimestamp {get;}
    string EndpointDisplayName {get;}
    string BrokerDisplayName {get;}
    Sooid EndpointId {get;}
    Guid BrokerId {get;}
    event Action<RadianceFilter> Changed;
  }
}
