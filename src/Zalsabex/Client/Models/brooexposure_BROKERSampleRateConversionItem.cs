/*
 * Exposes sample rate conversion settings and forwards each change to the broker. Most settings
 * come as a group of properties: a supports_ flag, a list of supported values for many of them,
 * and the current value. The set methods below pass the requested value through unchanged and hand
 * cb only the result's Status string. This class does no check of a value against the matching
 * supported list.
 */
using System;
using Zendazo;
using Zalsabex.Broker.Api;
using Property = Zendazo.ExposePropertyAttribute;

namespace Zalsabex.Client.Models
{
    // sample_rate_conversion_rules has no setter here; SampleRateConversionRule has its own
    // extension class with an output rate setter.
    [Extension(typeof(SampleRateConversionItem))]
    [Property("supports_src_filter_type", "SupportsSRCFilterType")]
    [Property("supported_src_filter_type", "SupportedSRCFilterType")]
    [Property("src_filter_type", "SRCFilterType")]
    [Property("supports_dsd_modulator", "SupportsDSDModulator")]
    [Property("supported_dsd_modulator", "SupportedDSDModulator")]
    [Property("dsd_modulator", "DSDModulator")]
    [Property("supports_parallel_dsd_modulator", "SupportsParallelDSDModulator")]
    [Property("parallel_dsd_modulator", "ParallelDSDModulator")]
    [Property("supports_allow_dsd_processing", "SupportsAllowDSDProcessing")]
    [Property("allow_dsd_processing", "AllowDSDProcessing")]
    [Property("supports_sample_rate_conversion_mode", "SupportsSampleRateConversionMode")]
    [Property("supported_sample_rate_conversion_modes", "SupportedSampleRateConversionModes")]
    [Property("sample_rate_conversion_mode", "SampleRateConversionMode")]
    [Property("supports_sample_rate_conversion_rules", "SupportsSampleRateConversionRules")]
    [Property("sample_rate_conversion_rules", "SampleRateConversionRules")]
    [Property("dsd_output_rate", "DsdOutputRate")]
    [Property("supports_dsd_output_rate", "SupportsDsdOutputRate")]
    [Property("supported_dsd_output_rates", "SupportedDsdOutputRates")]
    [Property("dsd_output_gain_adjustment_db", "DsdOutputGainAdjustmentDb")]
    [Property("supports_dsd_output_gain_adjustment_db", "SupportsDsdOutputGainAdjustmentDb")]
    [Property("supported_dsd_output_gain_adjustment_db", "SupportedDsdOutputGainAdjustmentDb")]
    [Property("supports_dsd_to_pcm_filter", "SupportsDsdToPcmFilter")]
    [Property("supports_dsd_to_pcm_gain", "SupportsDsdToPcmGain")]
    [Property("dsd_to_pcm_gain", "DsdToPcmGain")]
    [Property("supported_dsd_to_pcm_filter_values", "SupportedDsdToPcmFilterValues")]
    [Property("dsd_to_pcm_filter", "DsdToPcmFilter")]
    public static class brooexposure_BROKERSampleRateConversionItem
    {
        // Set methods following standard naming pattern
        public static void method_set_allow_dsd_processing(SampleRateConversionItem self, bool value, Action<string> cb)
        {
            // Boolean switches, this one and the parallel modulator flag, take true or false
            // directly.
            self.SetAllowDSDProcessing(value, result => { cb(result.Status); });
        }

        public static void method_set_parallel_dsd_modulator(SampleRateConversionItem self, bool value, Action<string> cb)
        {
            self.SetParallelDSDModulator(value, result => { cb(result.Status); });
        }

        // Modulator, SRC filter type, conversion mode and DSD-to-PCM filter are strings. Each is
        // sent as given, with no lookup in its supported_ list.
        public static void method_set_dsd_modulator(SampleRateConversionItem self, string value, Action<string> cb)
        {
            self.SetDSDModulator(value, result => { cb(result.Status); });
        }

        public static void method_set_src_filter_type(SampleRateConversionItem self, string value, Action<string> cb)
        {
            self.SetSRCFilterType(value, result => { cb(result.Status); });
        }
        
        public static void method_set_sample_rate_conversion_mode(SampleRateConversionItem self, string value, Action<string> cb)
        {
            self.SetSampleRateConversionMode(value, result => { cb(result.Status); });
        }

        // The DSD output rate is the only int setting; the gain adjustment and DSD-to-PCM gain
        // below are doubles.
        public static void method_set_dsd_output_rate(SampleRateConversionItem self, int value, Action<string> cb)
        {
            self.SetDsdOutputRate(value, result => { cb(result.Status); });
        }

        public static void method_set_dsd_output_gain_adjustment_db(SampleRateConversionItem self, double value, Action<string> cb)
        {
            self.SetDsdOutputGainAdjustmentDb(value, result => { cb(result.Status); });
        }

        public static void method_set_dsd_to_pcm_filter(SampleRateConversionItem self, string value, Action<string> cb)
        {
            self.SetDsdToPcmFilter(value, result => { cb(result.Status); });
        }

        // As with every setter here, the method returns nothing and cb receives only the Status.
        public static void method_set_dsd_to_pcm_gain(SampleRateConversionItem self, double value, Action<string> cb)
        {
            self.SetDsdToPcmGain(value, result => { cb(result.Status); });
        }

    }
}
