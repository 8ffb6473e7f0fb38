/*
 * Adapts ParametricEqualizerPresets for the Zendazo runtime. Its Presets value is wrapped by the
 * binding's MakeDynamic. The save, rename and delete operations are resolved by reflection as
 * static methods of brooexposer_BROKERParametricEqualizerPresets whose first parameter is the
 * collection itself.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ParametricEqualizerPresets {
        /// <summary>
        /// A wrong instance type throws InvalidCastException; a null _this passes the cast and
        /// fails on the Presets read.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_presets(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ParametricEqualizerPresets)_this).Presets);
        }
        /// <summary>
        /// Matching uses the exact types ParametricEqualizerPresets, ParametricEqualizerConfig and
        /// String. A change to the target signature leaves null in the returned array instead of
        /// throwing here, and the lookup is repeated on every call.
        /// </summary>
        public static System.Reflection.MethodBase[] method_save()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposer_BROKERParametricEqualizerPresets).GetMethod("method_save", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ParametricEqualizerPresets), typeof(global::Zalsabex.Broker.Api.ParametricEqualizerConfig), typeof(System.String) }, new ParameterModifier[] {}),
            };
        }
        public static System.Reflection.MethodBase[] method_rename()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposer_BROKERParametricEqualizerPresets).GetMethod("method_rename", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ParametricEqualizerPresets), typeof(global::Zalsabex.Broker.Api.ParametricEqualizerPreset), typeof(System.String) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Delete's parameter list is the collection and one ParametricEqualizerPreset, with no
        /// name string.
        /// </summary>
        public static System.Reflection.MethodBase[] method_delete()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposer_BROKERParametricEqualizerPresets).GetMethod("method_delete", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ParametricEqualizerPresets), typeof(global::Zalsabex.Broker.Api.ParametricEqualizerPreset) }, new ParameterModifier[] {}),
            };
        }
}
