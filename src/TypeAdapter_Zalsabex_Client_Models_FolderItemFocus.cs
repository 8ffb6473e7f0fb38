/*
 * Adapts FolderItemFocus for the Zendazo runtime with eight getter and setter pairs and two
 * reflective method lookups. Each getter casts the untyped instance and wraps one field with
 * binding.MakeDynamic. Each setter runs the incoming Value through binding.CoerceValue for that
 * field's type and assigns the cast result. The bool flags, the two strings and the three enums
 * are written one at a time, and the setters here don't check them against one another.
 * method_save_for_bookmark and method_clone return one-element MethodBase arrays for the caller to
 * invoke against an instance.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_FolderItemFocus {
    /// <summary>
    /// Each getter name matches the model member it reads, minus that member's property_ prefix.
    /// </summary>
    public static Value property_get_date_order_mode(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_date_order_mode);
    }

    public static Value property_get_order_composers_by_last_name(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_order_composers_by_last_name);
    }

    public static Value property_get_order_by_last_name(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_order_by_last_name);
    }

    public static Value property_get_direction(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_direction);
    }

    public static Value property_get_order(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_order);
    }

    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_text_filter);
    }

    public static Value property_get_sort_various_artists_by_album_title(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_sort_various_artists_by_album_title);
    }

    public static Value property_get_sort_various_artists_by(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_sort_various_artists_by);
    }

    /// <summary>
    /// The result is unboxed to AlbumDatePreference. A coerced object that is neither that enum nor
    /// its underlying type, boxed, throws InvalidCastException and leaves the field unchanged.
    /// </summary>
    public static void property_set_date_order_mode(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_date_order_mode = (global::Zalsabex.Broker.Api.AlbumDatePreference)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.AlbumDatePreference));
    }

    /// <summary>
    /// order_composers_by_last_name and order_by_last_name are separate fields, and setting one
    /// leaves the other as it was.
    /// </summary>
    public static void property_set_order_composers_by_last_name(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_order_composers_by_last_name = (bool)binding.CoerceValue(value, typeof(bool));
    }

    public static void property_set_order_by_last_name(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_order_by_last_name = (bool)binding.CoerceValue(value, typeof(bool));
    }

    public static void property_set_direction(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_direction = (global::Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// Uses FolderItemOrdering, not the ChannelOrdering that ChannelFocus uses. Each focus model
    /// coerces to its own ordering enum while sharing OrderingDirection.
    /// </summary>
    public static void property_set_order(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_order = (global::Zalsabex.Broker.Api.FolderItemOrdering)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.FolderItemOrdering));
    }

    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_text_filter = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// sort_various_artists_by_album_title is a bool and sort_various_artists_by is a string. They
    /// go through different coercions and are not linked here.
    /// </summary>
    public static void property_set_sort_various_artists_by_album_title(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_sort_various_artists_by_album_title = (bool)binding.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// A null from CoerceValue is stored as null, since the target is a string.
    /// </summary>
    public static void property_set_sort_various_artists_by(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.FolderItemFocus)instance).property_sort_various_artists_by = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// The signature must be exactly one Action&lt;ZendazoMap&gt; parameter. The slot is null when
    /// there is no match.
    /// </summary>
    public static MethodBase[] method_save_for_bookmark() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.FolderItemFocus).GetMethod("method_save_for_bookmark", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<global::Zendazo.Runtime.ZendazoMap>) }, null);
        return methods;
    }

    /// <summary>
    /// Parameterless lookup. The flags leave out static members, so only an instance method_clone
    /// can fill the slot.
    /// </summary>
    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.FolderItemFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }
}
