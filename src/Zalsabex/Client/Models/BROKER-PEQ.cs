/*
 * Exposes the parametric EQ model types by name and wraps their broker calls so callers receive
 * plain values. Most wrappers pass back only the result's Status string, while adding a filter
 * passes back the new filter or null. Filter-list edits go through PEQItem, and per-filter,
 * per-channel and per-rule changes go to the object itself. Each parametric equalizer config gets
 * a design object through an attached property. That design is reloaded once a preset load or a
 * reset to default completes.
 */
using Zendazo;
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Property = Zendazo.ExposePropertyAttribute;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Exposes the filter list, the filter types that can be added and the show-all-channels flag;
    /// the methods below edit the list in batches.
    /// </summary>
    [Extension(typeof(PEQItem))]
    [Property("filters", "Filters")]
    [Property("add_filter_types", "AddFilterTypes")]
    [Property("show_all_channels", "ShowAllChannels")]
    public static class brooexposure_BROKERPEQItem
    {
        /// <summary>
        /// The whole requested order is passed in one call, and cb gets a single Status for the
        /// reorder.
        /// </summary>
        public static void method_reorder_filters(PEQItem item, IList<PEQFilter> filters, Action<string> cb)
        {
            item.ReorderFilters(filters, result => { cb(result.Status); });
        }

        /// <summary>
        /// Removes several filters in one request; cb gets one Status for the batch.
        /// </summary>
        public static void method_remove_filters(PEQItem item, IList<PEQFilter> filters, Action<string> cb)
        {
            item.RemoveFilters(filters, result => { cb(result.Status); });
        }

        /// <summary>
        /// Unlike the other wrappers, cb receives an object rather than a Status. It gets the
        /// created filter on success and null on any failure, so callers must check for null and
        /// cannot see why the add failed.
        /// </summary>
        public static void method_add_filter(PEQItem item, string filter_type, Action<PEQFilter> cb)
        {
            item.AddFilter(filter_type, result =>
            {
                if (result.IsSuccess)
                {
                    cb(result.Value);
                }
                else
                {
                    cb(null);
                }
            });
        }

        public static void method_set_show_all_channels(PEQItem item, bool show_all_channels, Action<string> cb)
        {
            item.SetShowAllChannels(show_all_channels, result => { cb(result.Status); });
        }
    }

    /// <summary>
    /// Lists a property for each processing block a filter can carry, next to is_enabled.
    /// </summary>
    [Extension(typeof(PEQFilter))]
    [Property("is_enabled", "IsEnabled")]
    [Property("parametric_equalizer", "ParametricEqualizer")]
    [Property("sos", "SOS")]
    [Property("remix", "Remix")]
    [Property("delay", "Delay")]
    [Property("invert_phase", "InvertPhase")]
    [Property("mute", "Mute")]
    [Property("gain", "Gain")]
    public static class brooexposure_BROKERPEQFilter
    {
        /// <summary>
        /// Enabling is the only change this class offers; the other listed properties have no
        /// setter here.
        /// </summary>
        public static void method_set_enabled(PEQFilter filter, bool enabled, Action<string> cb)
        {
            filter.SetEnabled(enabled, result => { cb(result.Status); });
        }
    }

    [Extension(typeof(PEQChannel))]
    [Property("is_enabled", "IsEnabled")]
    [Property("is_hidden", "IsHidden")]
    [Property("channel", "Channel")]
    public static class brooexposure_BROKERPEQChannel
    {
        public static void method_set_enabled(PEQChannel channel, bool enabled, Action<string> cb)
        {
            channel.SetEnabled(enabled, result => { cb(result.Status); });
        }
    }

    /// <summary>
    /// Each of the five coefficients has its own setter below, and each sends one value per
    /// request, so changing all five takes five separate broker calls.
    /// </summary>
    [Extension(typeof(PEQSOS))]
    [Property("channels", "Channels")]
    [Property("a1", "A1")]
    [Property("a2", "A2")]
    [Property("b0", "B0")]
    [Property("b1", "B1")]
    [Property("b2", "B2")]
    public static class brooexposure_BROKERPEQSOS
    {
        public static void method_set_a1(PEQSOS filter, double value, Action<string> cb)
        {
            filter.SetA1(value, result => { cb(result.Status); });
        }

        public static void method_set_a2(PEQSOS filter, double value, Action<string> cb)
        {
            filter.SetA2(value, result => { cb(result.Status); });
        }

        public static void method_set_b0(PEQSOS filter, double value, Action<string> cb)
        {
            filter.SetB0(value, result => { cb(result.Status); });
        }

        public static void method_set_b1(PEQSOS filter, double value, Action<string> cb)
        {
            filter.SetB1(value, result => { cb(result.Status); });
        }

        public static void method_set_b2(PEQSOS filter, double value, Action<string> cb)
        {
            filter.SetB2(value, result => { cb(result.Status); });
        }
    }

    [Extension(typeof(PEQRemix))]
    [Property("rules", "Rules")]
    [Property("channels", "Channels")]
    public static class brooexposure_BROKERPEQRemix
    {
        /// <summary>
        /// Removes a batch of remix rules in one request with a single Status.
        /// </summary>
        public static void method_remove_rules(PEQRemix item, IList<PEQRemixRule> rules, Action<string> cb)
        {
            item.RemoveRules(rules, result => { cb(result.Status); });
        }

        /// <summary>
        /// Builds a PEQRemixRuleCreate from the arguments. Unlike method_add_filter, cb receives
        /// only the Status and not the created rule.
        /// </summary>
        public static void method_create_rule(PEQRemix item, DspChannel input_channel, DspChannel output_channel, double gain_db, Action<string> cb)
        {
            item.CreateRule(
                new PEQRemixRuleCreate
                {
                    InputChannel = input_channel,
                    OutputChannel = output_channel,
                    GainDb = gain_db
                },
                result => { cb(result.Status); });
        }
    }

    [Extension(typeof(PEQRemixRule))]
    [Property("input_channel", "InputChannel")]
    [Property("output_channel", "OutputChannel")]
    [Property("gain_db", "GainDb")]
    [Property("invert_phase", "InvertPhase")]
    public static class brooexposure_BROKERPEQRemixRule
    {
        public static void method_set_gain_db(PEQRemixRule filter, double value, Action<string> cb)
        {
            filter.SetGainDb(value, result => { cb(result.Status); });
        }

        /// <summary>
        /// Input and output channel are changed by separate requests, each reporting its own
        /// Status.
        /// </summary>
        public static void method_set_input_channel(PEQRemixRule filter, DspChannel channel, Action<string> cb)
        {
            filter.SetInputChannel(channel, result => { cb(result.Status); });
        }

        public static void method_set_output_channel(PEQRemixRule filter, DspChannel channel, Action<string> cb)
        {
            filter.SetOutputChannel(channel, result => { cb(result.Status); });
        }

        public static void method_set_invert_phase(PEQRemixRule filter, bool value, Action<string> cb)
        {
            filter.SetInvertPhase(value, result => { cb(result.Status); });
        }
    }

    [Extension(typeof(PEQDelayRule))]
    [Property("channel", "Channel")]
    [Property("delay_ms", "DelayMs")]
    [Property("is_hidden", "IsHidden")]
    public static class brooexposure_BROKERPEQDelayRule
    {
        public static void method_set_delay_ms(PEQDelayRule rule, double value, Action<string> cb)
        {
            rule.SetDelayMs(value, result => { cb(result.Status); });
        }
    }

    [Extension(typeof(PEQGain))]
    [Property("gain_db", "GainDb")]
    [Property("channels", "Channels")]
    public static class brooexposure_BROKERPEQGain
    {
        public static void method_set_gain_db(PEQGain filter, double value, Action<string> cb)
        {
            filter.SetGainDb(value, result => { cb(result.Status); });
        }
    }

    /// <summary>
    /// Only the channel list is a Property attribute; the design is read through
    /// property_get_design.
    /// </summary>
    [Extension(typeof(PEQParametricEqualizer))]
    [Property("channels", "Channels")]
    public static class brooexposure_BROKERPEQParametricEqualizer
    {
        /// <summary>
        /// Per-config design whose default is built by the factory from the config itself; load and
        /// reset reload the design that Get returns.
        /// </summary>
        public static AttachedProperty<PEQParametricEqualizer, ParametricEqualizerDesign> DesignProperty = new AttachedProperty<PEQParametricEqualizer, ParametricEqualizerDesign>(s => new ParametricEqualizerDesign(s));
        public static ParametricEqualizerDesign property_get_design(PEQParametricEqualizer item)
        {
            return DesignProperty.Get(item);
        }

        /// <summary>
        /// The item is cast to ParametricEqualizerConfig to reach LoadPreset. No callback goes back
        /// to the caller, and the result is not inspected, so Reload runs after both successful and
        /// failed loads.
        /// </summary>
        public static void method_load_preset(PEQParametricEqualizer item, ParametricEqualizerPreset preset)
        {
            ((ParametricEqualizerConfig)item).LoadPreset(preset, result => {
                DesignProperty.Get(item).Reload();
            });
        }

        public static void method_reset_to_default(PEQParametricEqualizer item)
        {
            ((ParametricEqualizerConfig)item).ResetToDefault(result => {
                DesignProperty.Get(item).Reload();
            });
        }
    }

    /// <summary>
    /// Handles the design the same way as PEQParametricEqualizer above, but through a separate
    /// attached property.
    /// </summary>
    [Extension(typeof(ParametricEqualizerItem))]
    public static class brooexposure_BROKERParametricEqualizerItem
    {
        public static AttachedProperty<ParametricEqualizerItem, ParametricEqualizerDesign> DesignProperty = new AttachedProperty<ParametricEqualizerItem, ParametricEqualizerDesign>(s => new ParametricEqualizerDesign(s));
        public static ParametricEqualizerDesign property_get_design(ParametricEqualizerItem item)
        {
            return DesignProperty.Get(item);
        }

        public static void method_load_preset(ParametricEqualizerItem item, ParametricEqualizerPreset preset)
        {
            ((ParametricEqualizerConfig)item).LoadPreset(preset, result => {
                DesignProperty.Get(item).Reload();
            });
        }

        /// <summary>
        /// As with preset loading, the reload runs once the reset request completes, whatever its
        /// outcome.
        /// </summary>
        public static void method_reset_to_default(ParametricEqualizerItem item)
        {
            ((ParametricEqualizerConfig)item).ResetToDefault(result => {
                DesignProperty.Get(item).Reload();
            });
        }
    }
}
