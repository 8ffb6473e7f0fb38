/*
 * Exposes one sample rate conversion rule and forwards a change of its output rate to the broker,
 * passing back only the Status string.
 */
using System;
using Zendazo;
using Zalsabex.Broker.Api;
using Property = Zendazo.ExposePropertyAttribute;

namespace Zalsabex.Client.Models
{
    [Extension(typeof(SampleRateConversionRule))]
    [Property("input_sample_rate", "InputSampleRate")]
    [Property("supported_output_sample_rates", "SupportedOutputSampleRates")]
    [Property("output_sample_rate", "OutputSampleRate")]
    public static class brooexposure_BROKERSampleRateConversionRule
    {
        /// <summary>
        /// The rate is nullable and passed on unchanged, so a null value reaches the broker as
        /// null.
        /// </summary>
        public static void method_set_output_sample_rate(SampleRateConversionRule self, int? value, Action<string> cb)
        {
            self.SetOutputSampleRate(value, result => { cb(result.Status); });
        }
    }
}
