/*
 * Read-only record of one conversion step in a signal path: its source and target rates, filter
 * type and algorithm.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface SampleRateConversionSignalPathElement
  {
    int FromSampleRate {get;}
    int ToSampleRate {get;}
    string SRCFilterType {get;}
    SampleRateConversionAlgorithm Algorithm {get;}
  }
}
