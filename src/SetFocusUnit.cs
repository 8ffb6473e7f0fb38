/*
 * Exposes three closed forms of SetFocusUnit, over PerformerLite, AlbumLite and TrackLite, to the
 * Zendazo runtime through one static adapter class each. The getters take a Binding and an untyped
 * instance, cast the instance to the closed generic type, read property_list or property_count,
 * and pass the result to binding.MakeDynamic to get a Value. The method_ functions invoke nothing.
 * Each returns a one-element MethodBase array, found by reflection from a name and one parameter
 * of the element type, for the caller to invoke later. The three classes share no state and can be
 * called in any order.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

/// <summary>
/// The casts below name SetFocusUnit&lt;PerformerLite&gt; exactly. Generic classes are invariant,
/// so an instance of SetFocusUnit&lt;AlbumLite&gt; passed here throws InvalidCastException instead
/// of being read.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_PerformerLite_l {
    /// <summary>
    /// A null instance gets through the cast and then throws NullReferenceException on the member
    /// access, because nothing checks for null before MakeDynamic.
    /// </summary>
    public static Value property_get_list(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.PerformerLite>)instance).property_list);
    }

    public static Value property_get_count(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.PerformerLite>)instance).property_count);
    }

    /// <summary>
    /// Builds a new array on each call. The flags include NonPublic and Instance, so a private
    /// instance method_add is found and a static one is not. The Type[] names PerformerLite, so an
    /// overload taking another type is not chosen. If nothing fits, GetMethod returns null and the
    /// array holds that null.
    /// </summary>
    public static MethodBase[] method_add() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.PerformerLite>).GetMethod("method_add", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PerformerLite) }, null);
        return methods;
    }

    /// <summary>
    /// Built the same way as method_add, with only the looked-up name changed. The caller always
    /// gets one slot, whether or not the lookup found a match.
    /// </summary>
    public static MethodBase[] method_toggle() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.PerformerLite>).GetMethod("method_toggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PerformerLite) }, null);
        return methods;
    }

    public static MethodBase[] method_remove() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.PerformerLite>).GetMethod("method_remove", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PerformerLite) }, null);
        return methods;
    }
}

/// <summary>
/// Same shape as the PerformerLite adapter. AlbumLite is both the type argument of the cast and the
/// only parameter type in each lookup.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_AlbumLite_l {
    public static Value property_get_list(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.AlbumLite>)instance).property_list);
    }

    /// <summary>
    /// property_count goes through MakeDynamic the same way as property_list, so whatever type it
    /// has is handed on without any conversion here.
    /// </summary>
    public static Value property_get_count(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.AlbumLite>)instance).property_count);
    }

    public static MethodBase[] method_add() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.AlbumLite>).GetMethod("method_add", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite) }, null);
        return methods;
    }

    public static MethodBase[] method_toggle() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.AlbumLite>).GetMethod("method_toggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite) }, null);
        return methods;
    }

    public static MethodBase[] method_remove() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.AlbumLite>).GetMethod("method_remove", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite) }, null);
        return methods;
    }
}

/// <summary>
/// Third closed form, over TrackLite. Its members mirror the other two one for one, so a member
/// added to one adapter has no counterpart in the others until it is added there too.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_TrackLite_l {
    public static Value property_get_list(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.TrackLite>)instance).property_list);
    }

    public static Value property_get_count(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.TrackLite>)instance).property_count);
    }

    public static MethodBase[] method_add() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.TrackLite>).GetMethod("method_add", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.TrackLite) }, null);
        return methods;
    }

    public static MethodBase[] method_toggle() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.TrackLite>).GetMethod("method_toggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.TrackLite) }, null);
        return methods;
    }

    /// <summary>
    /// The MethodBase found here is tied to no instance. Whoever invokes it must supply the
    /// SetFocusUnit&lt;TrackLite&gt; target and a TrackLite argument.
    /// </summary>
    public static MethodBase[] method_remove() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.SetFocusUnit<global::Zalsabex.Broker.Api.TrackLite>).GetMethod("method_remove", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.TrackLite) }, null);
        return methods;
    }
}
