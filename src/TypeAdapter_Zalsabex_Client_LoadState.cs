/*
 * Adapts Zalsabex.Client.LoadState for the Zendazo runtime. Getters read its status enum and its
 * boolean flags, and a setter writes the status enum. subscribe and unsubscribe attach the
 * binding's Handler1 to its Changed event in the same way as the other adapters.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_LoadState {
    public static Zendazo.Runtime.Value property_get_status_enum(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.LoadState)obj).LoadStatusEnum);
    }
    public static Zendazo.Runtime.Value property_get_is_network_error(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.LoadState)obj).IsNetworkError);
    }
    public static Zendazo.Runtime.Value property_get_is_loading(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.LoadState)obj).IsLoading);
    }
    public static Zendazo.Runtime.Value property_get_is_loaded(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.LoadState)obj).IsLoaded);
    }
    public static Zendazo.Runtime.Value property_get_is_error(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.LoadState)obj).IsError);
    }
    /// <summary>
    /// This is the only setter among these adapters. binding.CoerceValue first converts the
    /// incoming runtime Value toward LoadState.StatusEnum, and the result is then cast to that enum
    /// before assignment. Whether IsLoading, IsLoaded, IsError and IsNetworkError follow the new
    /// status depends on LoadState itself.
    /// </summary>
    public static void property_set_status_enum(global::Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.LoadState)obj).LoadStatusEnum = (Zalsabex.Client.LoadState.StatusEnum)binding.CoerceValue(value, typeof(Zalsabex.Client.LoadState.StatusEnum));
    }

    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) {
        ((Zalsabex.Client.LoadState)obj).Changed += (Action<Zalsabex.Client.LoadState>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.LoadState>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Detaches the Handler1 delegate that subscribe added. Both calls must use the same binding,
    /// or no equal delegate is found to remove.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) {
        ((Zalsabex.Client.LoadState)obj).Changed -= (Action<Zalsabex.Client.LoadState>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.LoadState>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

}
