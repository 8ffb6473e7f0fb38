/*
 * DSP chain configuration. Its items sit in three ordered lists, BeforeItems, Items and
 * AfterItems, and presets can be loaded, reverted, saved and tracked as modified. IsApplyPending
 * and Apply cover changes that are not applied yet, and SetAutoApply switches the auto-apply mode.
 * Bypass and restore are gated by CanBypassFilters and CanRestoreFilters.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface DspConfig
    {
        DspPresets DspPresets { get; }
        ParametricEqualizerPresets ParametricEqualizerPresets { get; }
        DataList<DspConfigItem> BeforeItems { get; }
        DataList<DspConfigItem> Items { get; }
        DataList<DspConfigItem> AfterItems { get; }
        void LoadPreset(DspPreset preset, ResultCallback cb_result);
        bool SupportsActivePreset { get; }
        bool SupportsOpenHeadphones { get; }
        DspPreset ActivePreset { get; }
        bool ActivePresetIsModified { get; }
        void RevertToActivePreset(ResultCallback cb_result);
        void SaveToActivePreset(ResultCallback cb_result);
        bool IsEnabled { get; }
        void SetEnabled(bool enabled, ResultCallback cb_result);
        void ResetToDefault(ResultCallback cb_result);
        void ReorderItems(System.Collections.Generic.IList<DspConfigItem> items, ResultCallback cb_result);
        void RemoveItems(System.Collections.Generic.IList<DspConfigItem> items, ResultCallback cb_result);
        DataList<string> AddItemTypes { get; }
        /// <summary>
        /// item_type is one of the strings in AddItemTypes, and the created item comes back through
        /// the callback.
        /// </summary>
        void AddItem(string item_type, ResultCallback<DspConfigItem> cb_result);
        void Apply();
        bool IsApplyPending { get; }
        bool AutoApply { get; }
        void SetAutoApply(bool autoapply, ResultCallback cb_result);
        bool IsBypassFilters { get; }
        bool CanBypassFilters { get; }
        /// <summary>
        /// Check CanBypassFilters first, and CanRestoreFilters before RestoreFilters.
        /// </summary>
        void BypassFilters(ResultCallback cb_result);
        bool CanRestoreFilters { get; }
        void RestoreFilters(ResultCallback cb_result);
        event Action<DspConfig> Changed;
    }
}
