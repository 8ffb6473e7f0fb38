/*
 * Summarizes a playback signal path: overall quality, its elements, optional processing speed,
 * clipping, and dropout count and duration.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface SignalPath
  {
    SignalPathQuality Quality {get;}
    DataList<SignalPathElement> Elements {get;}
    double? ProcessingSpeed {get;}
    bool IsClipping {get;}
    int DropoutCount {get;}
    double DropoutSeconds {get;}
    event Action<SignalPath> Changed;
  }
}
