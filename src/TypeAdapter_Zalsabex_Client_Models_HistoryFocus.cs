/*
 * Adapts HistoryFocus for the Zendazo runtime. Eight getters wrap model fields with
 * binding.MakeDynamic, but only direction, order and text_filter have setters. That leaves
 * jump_type, performers, albums, tracks and play_datetime read-only from this side. method_clone
 * and method_save_for_bookmark return reflected methods in one-element arrays for the caller to
 * invoke against an instance.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_HistoryFocus {
    public static Value property_get_jump_type(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_jump_type);
    }

    public static Value property_get_direction(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_direction);
    }

    public static Value property_get_order(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_order);
    }

    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_text_filter);
    }

    /// <summary>
    /// Nothing here guards against a null field. Whatever property_performers holds, null included,
    /// goes straight to MakeDynamic.
    /// </summary>
    public static Value property_get_performers(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_performers);
    }

    public static Value property_get_albums(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_albums);
    }

    public static Value property_get_tracks(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_tracks);
    }

    /// <summary>
    /// play_datetime has a getter but no setter in this adapter, so the runtime cannot assign it
    /// through this class.
    /// </summary>
    public static Value property_get_play_datetime(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryFocus)instance).property_play_datetime);
    }

    public static void property_set_direction(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.HistoryFocus)instance).property_direction = (global::Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// Coerces to HistoryOrdering, the ordering enum for this model. OrderingDirection is coerced
    /// by its own setter, so order and direction change through two separate calls.
    /// </summary>
    public static void property_set_order(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.HistoryFocus)instance).property_order = (global::Zalsabex.Broker.Api.HistoryOrdering)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.HistoryOrdering));
    }

    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.HistoryFocus)instance).property_text_filter = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// The empty Type[] selects only the parameterless overload of method_clone.
    /// </summary>
    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.HistoryFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }

    /// <summary>
    /// The lookup requires exactly one Action&lt;ZendazoMap&gt; parameter. Otherwise the slot is
    /// null.
    /// </summary>
    public static MethodBase[] method_save_for_bookmark() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.HistoryFocus).GetMethod("method_save_for_bookmark", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<global::Zendazo.Runtime.ZendazoMap>) }, null);
        return methods;
    }
}
