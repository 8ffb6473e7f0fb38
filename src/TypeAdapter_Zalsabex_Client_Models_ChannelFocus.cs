/*
 * Adapts ChannelFocus for the Zendazo runtime. Five getters read the model's fields into Values
 * through binding.MakeDynamic. Five matching setters coerce an incoming Value to the field's type
 * and assign it. Two functions look up the clone and bookmark-save methods by reflection. The
 * Binding handles conversion in both directions, and this class holds no state of its own, so a
 * read shows whatever the model currently stores.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_ChannelFocus {
    public static Value property_get_require_in_library(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ChannelFocus)instance).property_require_in_library);
    }

    public static Value property_get_require_is_played(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ChannelFocus)instance).property_require_is_played);
    }

    public static Value property_get_direction(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ChannelFocus)instance).property_direction);
    }

    public static Value property_get_order(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ChannelFocus)instance).property_order);
    }

    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ChannelFocus)instance).property_text_filter);
    }

    /// <summary>
    /// CoerceValue returns object, so the (bool) cast unboxes it. If coercion yields null or a
    /// non-bool object, the cast throws instead of storing false, and the field is left unchanged.
    /// </summary>
    public static void property_set_require_in_library(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.ChannelFocus)instance).property_require_in_library = (bool)binding.CoerceValue(value, typeof(bool));
    }

    public static void property_set_require_is_played(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.ChannelFocus)instance).property_require_is_played = (bool)binding.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// The result is unboxed to OrderingDirection. A coerced value that cannot be unboxed to that
    /// enum throws InvalidCastException before the field is assigned.
    /// </summary>
    public static void property_set_direction(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.ChannelFocus)instance).property_direction = (global::Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// order uses ChannelOrdering, the ordering enum for this model, while direction uses
    /// OrderingDirection. The two are set by separate calls and not checked against each other
    /// here.
    /// </summary>
    public static void property_set_order(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.ChannelFocus)instance).property_order = (global::Zalsabex.Broker.Api.ChannelOrdering)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.ChannelOrdering));
    }

    /// <summary>
    /// string is a reference type, so a null result from CoerceValue is stored as null instead of
    /// throwing.
    /// </summary>
    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.ChannelFocus)instance).property_text_filter = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// An empty Type[] limits the match to a parameterless method_clone, so an overload that takes
    /// arguments is ignored.
    /// </summary>
    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.ChannelFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }

    /// <summary>
    /// The parameter list must match exactly: one Action&lt;ZendazoMap&gt;. If the model's
    /// signature changes, this lookup returns null without failing.
    /// </summary>
    public static MethodBase[] method_save_for_bookmark() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.ChannelFocus).GetMethod("method_save_for_bookmark", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<global::Zendazo.Runtime.ZendazoMap>) }, null);
        return methods;
    }
}
