/*
 * Exposes a ListDataSource of ExternalSourceControl items to the Zendazo runtime through static
 * entry points that each take a Binding and the target as an untyped object. The count and
 * subscript getters cast the target and hand the result to binding.MakeDynamic, which turns it
 * into a runtime Value. The index_of entries return reflected MethodBase arrays rather than
 * calling anything. subscribe and unsubscribe attach and detach the binding's Handler1 on the
 * list's Changed event. Each entry casts obj directly, so a target of any other type throws
 * InvalidCastException.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_ExternalSourceControl_l
{
    /// <summary>
    /// Reads property_count at call time and wraps it; nothing is cached, so every call reflects
    /// the list as it is now.
    /// </summary>
    public static Value property_get_count(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.ExternalSourceControl>)obj).property_count);
    }

    /// <summary>
    /// Resolves the same member as constmethod_index_of below: the name searched is
    /// "constmethod_index_of" with one ExternalSourceControl parameter. If no such instance member
    /// exists, GetMethod returns null and the array holds one null entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.ExternalSourceControl>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ExternalSourceControl) }, null)
        };
    }

    /// <summary>
    /// Public and non-public instance members both qualify; static members are excluded by the
    /// flags.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_index_of()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.ExternalSourceControl>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ExternalSourceControl) }, null)
        };
    }

    /// <summary>
    /// The index Value is coerced to Int32 by the binding and cast before subscript_get is called,
    /// so any range check happens inside the list.
    /// </summary>
    public static Value subscript_get(Binding binding, object obj, Value index)
    {
        return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.ExternalSourceControl>)obj).subscript_get((int)binding.CoerceValue(index, typeof(System.Int32))));
    }

    /// <summary>
    /// Builds a delegate bound to this binding over Binding.Handler1(object), found by reflection,
    /// and adds it to Changed; subscribing twice adds two handlers.
    /// </summary>
    public static void subscribe(Binding binding, object obj)
    {
        ((global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.ExternalSourceControl>)obj).Changed +=
            (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// Creates a delegate with the same target and method as subscribe did, which makes it equal to
    /// the one added, so -= removes it; a different binding removes nothing.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj)
    {
        ((global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.ExternalSourceControl>)obj).Changed -=
            (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
