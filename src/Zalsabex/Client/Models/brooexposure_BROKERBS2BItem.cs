/*
 * Exposes a BS2BItem to the client. Attributes pair snake_case names with its preset,
 * cut-frequency and feed-level properties. Three setters forward a value to the item and report
 * the result's Status as a string through the callback. Nothing is cached or validated, so range
 * limits such as MinCutFrequency are left to the item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using QuameRio;

namespace Zalsabex.Client.Models
{
    [Zendazo.ExposeProperty("supports_preset", "SupportsPreset")]
    [Zendazo.ExposeProperty("supported_presets", "SupportedPresets")]
    [Zendazo.ExposeProperty("preset", "Preset")]
    [Zendazo.ExposeProperty("supports_cut_frequency", "SupportsCutFrequency")]
    [Zendazo.ExposeProperty("min_cut_frequency", "MinCutFrequency")]
    [Zendazo.ExposeProperty("max_cut_frequency", "MaxCutFrequency")]
    [Zendazo.ExposeProperty("cut_frequency", "CutFrequency")]
    [Zendazo.ExposeProperty("supports_feed_level_db", "SupportsFeedLevelDb")]
    [Zendazo.ExposeProperty("min_feed_level_db", "MinFeedLevelDb")]
    [Zendazo.ExposeProperty("max_feed_level_db", "MaxFeedLevelDb")]
    [Zendazo.ExposeProperty("feed_level_db", "FeedLevelDb")]
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.BS2BItem))]
    public static class brooexposure_BROKERBS2BItem
    {
        /// <summary>
        /// Preset is a plain String here, whereas the Audeze items take an AudezePreset value.
        /// </summary>
        public static void method_set_preset(global::Zalsabex.Broker.Api.BS2BItem self, String value, Action<string> cb)
        {
            self.SetPreset(value, result => cb((string)result.Status));
        }

        /// <summary>
        /// The Int32 cut frequency is forwarded as is; MinCutFrequency and MaxCutFrequency are not
        /// applied before the call.
        /// </summary>
        public static void method_set_cut_frequency(global::Zalsabex.Broker.Api.BS2BItem self, Int32 value, Action<string> cb)
        {
            self.SetCutFrequency(value, result => cb((string)result.Status));
        }

        public static void method_set_feed_level_db(global::Zalsabex.Broker.Api.BS2BItem self, Double value, Action<string> cb)
        {
            self.SetFeedLevelDb(value, result => cb((string)result.Status));
        }

    }
}
