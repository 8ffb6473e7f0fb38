/*
 * Reports a single gain value, in decibels, for one signal path stage.
 */
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface HeadroomGainSignalPathElement
    {
        double      GainDb        {      get; }
    }
}
