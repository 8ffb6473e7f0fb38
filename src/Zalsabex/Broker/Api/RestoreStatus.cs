/*
 * Reports restore progress and outcome as text plus an optional percentage, and lets callers
 * cancel or break the delay.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RestoreStatus
  {
    string ProgressState {get;}
    string ResultStatus {get;}
    int? ProgressPercent {get;}
    void Cancel ();
    void BreakDelay ();
    event Action<RestoreStatus> Changed;
  }
}
