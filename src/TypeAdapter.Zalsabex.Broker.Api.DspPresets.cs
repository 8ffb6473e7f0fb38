/*
 * Adapts DspPresets for the Zendazo runtime. A getter hands the Presets value to the binding's
 * MakeDynamic. Three functions look up, by exact parameter list, the static save, rename and
 * delete methods on brooexposer_BROKERDspPresets, which take the collection as their first
 * argument.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_DspPresets {
        /// <summary>
        /// The cast throws InvalidCastException when _this is another type; a null _this passes the
        /// cast and then fails on the property read.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_presets(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspPresets)_this).Presets);
        }
        /// <summary>
        /// Each lookup returns a one-element array. GetMethod leaves null in that slot when no
        /// public or non-public static method matches the exact types, here DspPresets, DspConfig
        /// and String.
        /// </summary>
        public static System.Reflection.MethodBase[] method_save()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposer_BROKERDspPresets).GetMethod("method_save", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspPresets), typeof(global::Zalsabex.Broker.Api.DspConfig), typeof(System.String) }, new ParameterModifier[] {}),
            };
        }
        public static System.Reflection.MethodBase[] method_rename()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposer_BROKERDspPresets).GetMethod("method_rename", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspPresets), typeof(global::Zalsabex.Broker.Api.DspPreset), typeof(System.String) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Unlike save and rename, delete matches only the collection and one DspPreset, with no
        /// trailing string.
        /// </summary>
        public static System.Reflection.MethodBase[] method_delete()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposer_BROKERDspPresets).GetMethod("method_delete", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.DspPresets), typeof(global::Zalsabex.Broker.Api.DspPreset) }, new ParameterModifier[] {}),
            };
        }
}
