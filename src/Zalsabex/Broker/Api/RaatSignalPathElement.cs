using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  /// <summary>
  /// Typed element that is reached through SignalPathElement.Raat.
  /// </summary>
  [ByRef]
  /// <summary>
  /// observers need another remoting roundtrip to these values because 
  /// they are wired up when Raat element is created, and not when Raat
  /// element changed
  /// </summary>
  public interface RaatSignalPathElement
  {
    RaatAudioDevice Device {get;}
    RaatServerAudioDevice RaatServerDevice {get;}
  }
}
