/*
 * Background status that adds a nullable last sync time.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface ServiceLibrarySyncStatus : Api.BackgroundStatus
  {
    DateTime? LastSyncTime {get;}
  }
}
