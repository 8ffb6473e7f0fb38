/*
 * Exposes an AudezePresetsItem to the client as static extension methods. The attributes pair
 * snake_case names with the item's properties. Each method_set_* passes its value to the matching
 * setter on the item and hands the result's Status, cast to string, to the caller's callback. No
 * state is kept.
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
    [Zendazo.ExposeProperty("supports_mix", "SupportsMix")]
    [Zendazo.ExposeProperty("mix", "Mix")]
    [Zendazo.ExposeProperty("supports_filter_type", "SupportsFilterType")]
    [Zendazo.ExposeProperty("filter_type", "FilterType")]
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.AudezePresetsItem))]
    public static class brooexposure_BROKERAudezePresetsItem
    {
        public static void method_set_preset(global::Zalsabex.Broker.Api.AudezePresetsItem self, Broker.Api.AudezePreset value, Action<string> cb)
        {
            // The callback runs only when the item's SetPreset invokes its own result callback;
            // nothing is returned synchronously.
            self.SetPreset(value, result => cb((string)result.Status));
        }

        public static void method_set_mix(global::Zalsabex.Broker.Api.AudezePresetsItem self, Double value, Action<string> cb)
        {
            // Mix goes to the item as given, with no range check here.
            self.SetMix(value, result => cb((string)result.Status));
        }

        public static void method_set_filter_type(global::Zalsabex.Broker.Api.AudezePresetsItem self, String value, Action<string> cb)
        {
            self.SetFilterType(value, result => cb((string)result.Status));
        }

    }
}
