/*
 * Exposes a HeadroomAdjustmentItem to the client. Attributes pair snake_case names with its gain
 * and clipping-indicator properties. The two setters forward to the item and report the result's
 * Status as a string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using QuameRio;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// gain_db_step is exposed with no setter, and method_set_gain_db forwards any Double without
    /// rounding it to that step.
    /// </summary>
    [Zendazo.ExposeProperty("supports_gain_db", "SupportsGainDb")]
    [Zendazo.ExposeProperty("min_gain_db", "MinGainDb")]
    [Zendazo.ExposeProperty("max_gain_db", "MaxGainDb")]
    [Zendazo.ExposeProperty("gain_db_step", "GainDbStep")]
    [Zendazo.ExposeProperty("gain_db", "GainDb")]
    [Zendazo.ExposeProperty("supports_clipping_indicator", "SupportsClippingIndicator")]
    [Zendazo.ExposeProperty("clipping_indicator", "ClippingIndicator")]
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.HeadroomAdjustmentItem))]
    public static class brooexposure_BROKERHeadroomAdjustmentItem
    {
        public static void method_set_clipping_indicator(global::Zalsabex.Broker.Api.HeadroomAdjustmentItem self, Boolean value, Action<string> cb)
        {
            self.SetClippingIndicator(value, result => cb((string)result.Status));
        }

        public static void method_set_gain_db(global::Zalsabex.Broker.Api.HeadroomAdjustmentItem self, Double value, Action<string> cb)
        {
            self.SetGainDb(value, result => cb((string)result.Status));
        }

    }
}
