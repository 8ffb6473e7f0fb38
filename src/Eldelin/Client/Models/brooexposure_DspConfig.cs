/*
 * Extends DspConfig with named properties and methods that forward to DspConfig's asynchronous
 * calls. Saving, reverting, loading a preset and resetting to default pass an empty callback and
 * discard the result. The bypass, restore, auto-apply, reorder, remove and enable calls pass the
 * status string to cb. method_add_item passes the new item or null. method_apply calls Apply with
 * no callback at all.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;

namespace Eldelin.Client.Models
{
    [Extension(typeof(DspConfig))]
    [ExposeProperty("before_items", "BeforeItems")]
    [ExposeProperty("items", "Items")]
    [ExposeProperty("after_items", "AfterItems")]
    [ExposeProperty("add_item_types", "AddItemTypes")]
    [ExposeProperty("auto_apply", "AutoApply")]
    [ExposeProperty("is_apply_pending", "IsApplyPending")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("dsp_presets", "DspPresets")]
    [ExposeProperty("parametric_equalizer_presets", "ParametricEqualizerPresets")]
    [ExposeProperty("supports_active_preset", "SupportsActivePreset")]
    [ExposeProperty("supports_open_headphones", "SupportsOpenHeadphones")]
    [ExposeProperty("active_preset", "ActivePreset")]
    [ExposeProperty("active_preset_is_modified", "ActivePresetIsModified")]
    [ExposeProperty("can_restore_filters", "CanRestoreFilters")]
    [ExposeProperty("can_bypass_filters", "CanBypassFilters")]
    [ExposeProperty("is_bypass_filters", "IsBypassFilters")]
    public static class brooexposure_DspConfig
    {
        public static void method_save_to_active_preset(DspConfig config)
        {
            // The empty callback discards the result, so callers get no status from this call,
            // from revert, or from load_preset.
            config.SaveToActivePreset(new ResultCallback(result => { }));
        }

        public static void method_revert_to_active_preset(DspConfig config)
        {
            config.RevertToActivePreset(new ResultCallback(result => { }));
        }

        public static void method_load_preset(DspConfig config, DspPreset preset)
        {
            config.LoadPreset(preset, new ResultCallback(result => { }));
        }

        public static void method_bypass_filters(DspConfig config, Action<string> cb)
        {
            // cb receives the status string, the same as for restore_filters below.
            config.BypassFilters(new ResultCallback(r => { cb(r.Status); }));
        }

        public static void method_restore_filters(DspConfig config, Action<string> cb)
        {
            config.RestoreFilters(new ResultCallback(r => { cb(r.Status); }));
        }

        public static void method_set_auto_apply(DspConfig config, bool enabled, Action<string> cb)
        {
            config.SetAutoApply(enabled, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_reorder_items(DspConfig config, IList<DspConfigItem> items, Action<string> cb)
        {
            config.ReorderItems(items, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_remove_items(DspConfig config, IList<DspConfigItem> items, Action<string> cb)
        {
            config.RemoveItems(items, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_add_item(DspConfig config, string itemtype, Action<DspConfigItem> cb)
        {
            // cb gets the created DspConfigItem on success and null on failure, with no status
            // string.
            config.AddItem(itemtype, new ResultCallback<DspConfigItem>(result =>
            {
                if (result.IsSuccess)
                {
                    cb(result.Value);
                }
                else
                {
                    cb(null);
                }
            }));
        }

        public static void method_set_enabled(DspConfig item, bool enabled, Action<string> cb)
        {
            // Despite the parameter name, this enables or disables the whole DspConfig.
            item.SetEnabled(enabled, new ResultCallback(result => { cb(result.Status); }));
        }

        public static void method_reset_to_default(DspConfig config)
        {
            config.ResetToDefault(new ResultCallback(_ => { }));
        }

        public static void method_apply(DspConfig config)
        {
            // Nothing is reported back to the caller, because Apply is called without a
            // ResultCallback.
            config.Apply();
        }
    }
}
