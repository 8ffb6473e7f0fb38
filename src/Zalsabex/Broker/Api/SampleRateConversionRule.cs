/*
 * One rule mapping an input sample rate to an optional output rate taken from
 * SupportedOutputSampleRates. The setter accepts null and reports completion through a callback.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface SampleRateConversionRule
    {
        int                 InputSampleRate         { get; }
        DataList<int>       SupportedOutputSampleRates    { get; }
        int?                OutputSampleRate        { get; }
        void                SetOutputSampleRate     ( int? rate, Base.ResultCallback cb_result );
        event Action<SampleRateConversionRule> Changed;
    }
}
