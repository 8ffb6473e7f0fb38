/*
 * Exposes an AudezeSpatializerItem to the client in the same way as the presets item. Attributes
 * list the HRTF, preset and numeric settings under snake_case names next to the item's property
 * names. Each method_set_* forwards one value to the matching setter on the item. It then relays
 * the result's Status, cast to string, through the caller's callback. The class is stateless, so
 * calls can come in any order, and each one is independent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using QuameRio;

namespace Zalsabex.Client.Models
{
    // Six numeric settings each appear as a group of supports_, default_, min_, max_ and value
    // names. Only the value name of each group, plus hrtf and preset, gets a method_set_* wrapper
    // below; supported_hrtfs and supported_presets are read-only here.
    [Zendazo.ExposeProperty("supports_hrtf", "SupportsHRTF")]
    [Zendazo.ExposeProperty("supported_hrtfs", "SupportedHRTFs")]
    [Zendazo.ExposeProperty("hrtf", "HRTF")]
    [Zendazo.ExposeProperty("supports_preset", "SupportsPreset")]
    [Zendazo.ExposeProperty("supported_presets", "SupportedPresets")]
    [Zendazo.ExposeProperty("preset", "Preset")]
    [Zendazo.ExposeProperty("supports_bass_gain_db", "SupportsBassGainDb")]
    [Zendazo.ExposeProperty("default_bass_gain_db", "DefaultBassGainDb")]
    [Zendazo.ExposeProperty("min_bass_gain_db", "MinBassGainDb")]
    [Zendazo.ExposeProperty("max_bass_gain_db", "MaxBassGainDb")]
    [Zendazo.ExposeProperty("bass_gain_db", "BassGainDb")]
    [Zendazo.ExposeProperty("supports_resonance_frequency", "SupportsResonanceFrequency")]
    [Zendazo.ExposeProperty("default_resonance_frequency", "DefaultResonanceFrequency")]
    [Zendazo.ExposeProperty("min_resonance_frequency", "MinResonanceFrequency")]
    [Zendazo.ExposeProperty("max_resonance_frequency", "MaxResonanceFrequency")]
    [Zendazo.ExposeProperty("resonance_frequency", "ResonanceFrequency")]
    [Zendazo.ExposeProperty("supports_resonance_gain_db", "SupportsResonanceGainDb")]
    [Zendazo.ExposeProperty("default_resonance_gain_db", "DefaultResonanceGainDb")]
    [Zendazo.ExposeProperty("min_resonance_gain_db", "MinResonanceGainDb")]
    [Zendazo.ExposeProperty("max_resonance_gain_db", "MaxResonanceGainDb")]
    [Zendazo.ExposeProperty("resonance_gain_db", "ResonanceGainDb")]
    [Zendazo.ExposeProperty("supports_crossfeed_gain_db", "SupportsCrossfeedGainDb")]
    [Zendazo.ExposeProperty("default_crossfeed_gain_db", "DefaultCrossfeedGainDb")]
    [Zendazo.ExposeProperty("min_crossfeed_gain_db", "MinCrossfeedGainDb")]
    [Zendazo.ExposeProperty("max_crossfeed_gain_db", "MaxCrossfeedGainDb")]
    [Zendazo.ExposeProperty("crossfeed_gain_db", "CrossfeedGainDb")]
    [Zendazo.ExposeProperty("supports_intertemporal_distance", "SupportsIntertemporalDistance")]
    [Zendazo.ExposeProperty("default_intertemporal_distance", "DefaultIntertemporalDistance")]
    [Zendazo.ExposeProperty("min_intertemporal_distance", "MinIntertemporalDistance")]
    [Zendazo.ExposeProperty("max_intertemporal_distance", "MaxIntertemporalDistance")]
    [Zendazo.ExposeProperty("intertemporal_distance", "IntertemporalDistance")]
    [Zendazo.ExposeProperty("supports_depth", "SupportsDepth")]
    [Zendazo.ExposeProperty("default_depth", "DefaultDepth")]
    [Zendazo.ExposeProperty("min_depth", "MinDepth")]
    [Zendazo.ExposeProperty("max_depth", "MaxDepth")]
    [Zendazo.ExposeProperty("depth", "Depth")]
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.AudezeSpatializerItem))]
    public static class brooexposure_BROKERAudezeSpatializerItem
    {
        // HRTF takes an AudezePreset, the same parameter type as method_set_preset, and is passed
        // to SetHRTF unchanged.
        public static void method_set_hrtf(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Broker.Api.AudezePreset value, Action<string> cb)
        {
            // The lambda adapts the item's result object to the string-only callback used by the
            // exposed method signature.
            self.SetHRTF(value, result => cb((string)result.Status));
        }

        public static void method_set_preset(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Broker.Api.AudezePreset value, Action<string> cb)
        {
            self.SetPreset(value, result => cb((string)result.Status));
        }

        // The value is not clamped to MinBassGainDb..MaxBassGainDb here; it goes to SetBassGainDb
        // as given. The same holds for every Double setter below.
        public static void method_set_bass_gain_db(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Double value, Action<string> cb)
        {
            self.SetBassGainDb(value, result => cb((string)result.Status));
        }

        // Resonance frequency is a Double here, unlike the Int32 cut frequency of the BS2B item.
        public static void method_set_resonance_frequency(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Double value, Action<string> cb)
        {
            self.SetResonanceFrequency(value, result => cb((string)result.Status));
        }

        public static void method_set_resonance_gain_db(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Double value, Action<string> cb)
        {
            self.SetResonanceGainDb(value, result => cb((string)result.Status));
        }

        public static void method_set_crossfeed_gain_db(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Double value, Action<string> cb)
        {
            self.SetCrossfeedGainDb(value, result => cb((string)result.Status));
        }

        public static void method_set_intertemporal_distance(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Double value, Action<string> cb)
        {
            self.SetIntertemporalDistance(value, result => cb((string)result.Status));
        }

        public static void method_set_depth(global::Zalsabex.Broker.Api.AudezeSpatializerItem self, Double value, Action<string> cb)
        {
            self.SetDepth(value, result => cb((string)result.Status));
        }

    }
}
