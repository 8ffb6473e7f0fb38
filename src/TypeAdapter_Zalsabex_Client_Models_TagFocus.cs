/*
 * Adapts TagFocus for the Zendazo runtime. Five fields each get a MakeDynamic getter and a
 * CoerceValue setter. Two functions return the reflected method_save_for_bookmark and method_clone
 * in one-element arrays. profile_id is the only nullable value field, so it alone can take a null
 * coercion result; the bool and enum setters would throw on one.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_TagFocus {
    public static Value property_get_direction(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.TagFocus)instance).property_direction);
    }

    public static Value property_get_order(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.TagFocus)instance).property_order);
    }

    public static Value property_get_profile_id(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.TagFocus)instance).property_profile_id);
    }

    public static Value property_get_include_global(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.TagFocus)instance).property_include_global);
    }

    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.TagFocus)instance).property_text_filter);
    }

    public static void property_set_direction(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.TagFocus)instance).property_direction = (global::Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.OrderingDirection));
    }

    public static void property_set_order(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.TagFocus)instance).property_order = (global::Zalsabex.Broker.Api.TagOrdering)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.TagOrdering));
    }

    /// <summary>
    /// The target is a nullable type, so a null result from CoerceValue unboxes to a profile_id
    /// with no value, instead of throwing as the bool and enum setters would.
    /// </summary>
    public static void property_set_profile_id(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.TagFocus)instance).property_profile_id = (global::System.Sooid?)binding.CoerceValue(value, typeof(global::System.Sooid?));
    }

    /// <summary>
    /// include_global is set independently of profile_id, and nothing here ties the two together.
    /// </summary>
    public static void property_set_include_global(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.TagFocus)instance).property_include_global = (bool)binding.CoerceValue(value, typeof(bool));
    }

    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.TagFocus)instance).property_text_filter = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// Looks for a method taking one Action&lt;ZendazoMap&gt;. If the model has none that fits,
    /// GetMethod returns null and the array carries that null.
    /// </summary>
    public static MethodBase[] method_save_for_bookmark() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.TagFocus).GetMethod("method_save_for_bookmark", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<global::Zendazo.Runtime.ZendazoMap>) }, null);
        return methods;
    }

    /// <summary>
    /// Builds a fresh array on each call, so no result is cached or shared between callers.
    /// </summary>
    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.TagFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }
}
