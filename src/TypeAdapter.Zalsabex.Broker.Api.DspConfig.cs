/*
 * Exposes a DspConfig to the scripting runtime. Each property_get_* casts the untyped _this to
 * DspConfig, reads one property and wraps it with Binding.MakeDynamic. Each method_* looks up a
 * static method of its own name on brooexposure_DspConfig by reflection and returns it in a
 * one-element MethodBase array, and every one of these lookups puts DspConfig first in its
 * parameter list. The class holds no state, and it repeats every lookup on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Zendazo.Runtime;

/// <summary>
/// Adapter for DspConfig. All properties are read-only here; changes go through the method_*
/// entries, and change notice comes through subscribe/unsubscribe on Changed.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DspConfig {
        /// <summary>
        /// Every getter below follows this pattern: a _this that is not a DspConfig makes the cast
        /// throw InvalidCastException. A null _this passes the cast but throws
        /// NullReferenceException when the property is read.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_supports_open_headphones(Zendazo.Runtime.Binding src, object _this)
        {
            // The property is read at call time and nothing is cached, so each call reports the
            // current value.
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).SupportsOpenHeadphones);
        }
        /// <summary>
        /// SupportsActivePreset is read on its own. Neither ActivePreset nor the preset entries
        /// below consult it here.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_supports_active_preset(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).SupportsActivePreset);
        }
        /// <summary>
        /// The returned collection is handled by the ParametricEqualizerPresets adapter, whose save
        /// takes a ParametricEqualizerConfig and a name rather than this DspConfig.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_parametric_equalizer_presets(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).ParametricEqualizerPresets);
        }
        /// <summary>
        /// This adapter has no setter for Items. Among the method_* entries, remove_items and
        /// reorder_items take DspConfigItem lists, and add_item returns a DspConfigItem through its
        /// callback.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).Items);
        }
        /// <summary>
        /// The matching change entry is method_set_enabled, whose parameter list is the config, a
        /// bool and an Action&lt;string&gt; callback.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_is_enabled(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).IsEnabled);
        }
        /// <summary>
        /// This getter does not consult CanBypassFilters. The two flags and method_bypass_filters
        /// are read and resolved independently of each other.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_is_bypass_filters(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).IsBypassFilters);
        }
        /// <summary>
        /// IsApplyPending, AutoApply and the apply method together expose a configuration whose
        /// changes can wait for an explicit apply. The values are only read here.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_is_apply_pending(Zendazo.Runtime.Binding src, object _this)
        {
            // The value is read fresh on each call, so a script can poll it after an apply as well
            // as learn of changes through Changed.
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).IsApplyPending);
        }
        /// <summary>
        /// The returned DspPresets object is wrapped as is. It is driven through its own adapter
        /// for save, rename and delete.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_dsp_presets(Zendazo.Runtime.Binding src, object _this)
        {
            // The DspPresets save entry takes a DspConfig and a name, so this config can be passed
            // alongside the presets object read here.
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).DspPresets);
        }
        /// <summary>
        /// This pairs with method_restore_filters, which takes only the config and an
        /// Action&lt;string&gt; callback. Nothing here checks this flag before that entry is used.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_can_restore_filters(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).CanRestoreFilters);
        }
        /// <summary>
        /// This pairs with method_bypass_filters, whose parameter list matches restore_filters: the
        /// config and a callback only.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_can_bypass_filters(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).CanBypassFilters);
        }
        /// <summary>
        /// BeforeItems, Items and AfterItems are exposed as three separate values. No relation
        /// between them is enforced here.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_before_items(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).BeforeItems);
        }
        /// <summary>
        /// The matching change entry is method_set_auto_apply, which takes the config, a bool and
        /// an Action&lt;string&gt;, the same shape as set_enabled.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_auto_apply(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).AutoApply);
        }
        public static Zendazo.Runtime.Value property_get_after_items(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).AfterItems);
        }
        /// <summary>
        /// add_item takes a plain string, and this adapter does not check that string against
        /// AddItemTypes.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_add_item_types(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).AddItemTypes);
        }
        /// <summary>
        /// revert_to_active_preset and save_to_active_preset take only the config. Neither entry
        /// reads this flag here.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_active_preset_is_modified(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).ActivePresetIsModified);
        }
        /// <summary>
        /// load_preset takes a DspPreset object. This getter exposes ActivePreset without relating
        /// it to DspPresets.Presets.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_active_preset(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspConfig)_this).ActivePreset);
        }
        /// <summary>
        /// All DspConfig methods resolve on brooexposure_DspConfig. The parameter lists must match
        /// exactly, or GetMethod yields null for that entry.
        /// </summary>
        public static System.Reflection.MethodBase[] method_apply()
        {
            // Apply, reset_to_default, load_preset, revert_to_active_preset and
            // save_to_active_preset carry no callback parameter. The other methods end in a
            // callback.
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_apply", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// A method of that name with any extra parameter is not matched, so adding a callback to
        /// the exposure method also requires extending this Type list.
        /// </summary>
        public static System.Reflection.MethodBase[] method_reset_to_default()
        {
            // The BindingFlags include NonPublic and Static, so the target may be private but must
            // be static. An instance method of the same name is not matched.
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_reset_to_default", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// This takes the config, a bool and an Action&lt;string&gt;, and set_auto_apply uses the
        /// same three-type list.
        /// </summary>
        public static System.Reflection.MethodBase[] method_set_enabled()
        {
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_set_enabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(System.Boolean), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Add_item's callback receives the created DspConfigItem rather than a string. The string
        /// argument is passed through unchanged.
        /// </summary>
        public static System.Reflection.MethodBase[] method_add_item()
        {
            // The callback type differs from every other entry here, so this Type list must keep
            // Action<DspConfigItem> for the match to hold.
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_add_item", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(System.String), typeof(global::System.Action<global::Zalsabex.Broker.Api.DspConfigItem>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Remove and reorder both take an IList of DspConfigItem. For reorder, the order of the
        /// list is what carries the meaning.
        /// </summary>
        public static System.Reflection.MethodBase[] method_remove_items()
        {
            // If GetMethod returns null, the array still has one element, which is null. Its
            // Length alone therefore does not show that the lookup succeeded.
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_remove_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(System.Collections.Generic.IList<global::Zalsabex.Broker.Api.DspConfigItem>), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// This has the same parameter list as remove_items; the two lookups differ only in the
        /// method name.
        /// </summary>
        public static System.Reflection.MethodBase[] method_reorder_items()
        {
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_reorder_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(System.Collections.Generic.IList<global::Zalsabex.Broker.Api.DspConfigItem>), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// This shares set_enabled's Type list, and only the name being looked up differs.
        /// </summary>
        public static System.Reflection.MethodBase[] method_set_auto_apply()
        {
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_set_auto_apply", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(System.Boolean), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Restore_filters takes no argument besides the config and the callback.
        /// </summary>
        public static System.Reflection.MethodBase[] method_restore_filters()
        {
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_restore_filters", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// This uses the same two-type list as restore_filters, so the two entries are told apart
        /// only by name.
        /// </summary>
        public static System.Reflection.MethodBase[] method_bypass_filters()
        {
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_bypass_filters", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Load_preset takes a DspPreset, which can be the one held in DspPresets.Presets.
        /// </summary>
        public static System.Reflection.MethodBase[] method_load_preset()
        {
            // The DspPreset is the second and last parameter, with no callback after it.
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_load_preset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(global::Zalsabex.Broker.Api.DspPreset) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Its one-type list matches apply, reset_to_default and save_to_active_preset, so the name
        /// alone distinguishes these lookups.
        /// </summary>
        public static System.Reflection.MethodBase[] method_revert_to_active_preset()
        {
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_revert_to_active_preset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig) }, new ParameterModifier[] {}),
            };
        }
        public static System.Reflection.MethodBase[] method_save_to_active_preset()
        {
            // As with every entry here, the lookup runs on each call, and nothing caches the
            // MethodBase.
            return new MethodBase[] {
                            typeof(global::Eldelin.Client.Models.brooexposure_DspConfig).GetMethod("method_save_to_active_preset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspConfig) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Each call binds a new Handler1 delegate on src and adds it to Changed, so repeated
        /// subscribes stack up.
        /// </summary>
        public static void subscribe(Zendazo.Runtime.Binding src, object _this)
        {
            ((global::Zalsabex.Broker.Api.DspConfig)_this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.DspConfig>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.DspConfig>), src, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, System.Type.DefaultBinder, new System.Type[] { typeof(object) }, null));
        }
        /// <summary>
        /// Removal matches on target and method, so the fresh delegate removes one handler added by
        /// subscribe for the same src.
        /// </summary>
        public static void unsubscribe(Zendazo.Runtime.Binding src, object _this)
        {
            ((global::Zalsabex.Broker.Api.DspConfig)_this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.DspConfig>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.DspConfig>), src, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, System.Type.DefaultBinder, new System.Type[] { typeof(object) }, null));
        }
}
