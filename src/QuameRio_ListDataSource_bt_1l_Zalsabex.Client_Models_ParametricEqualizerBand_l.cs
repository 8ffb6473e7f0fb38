/*
 * Gives the Zendazo runtime access to a ListDataSource of ParametricEqualizerBand items, mirroring
 * the adapter for other element types. Every entry receives the Binding plus the target as object
 * and casts it to the concrete list type, so a wrong target throws InvalidCastException. Read
 * access goes through binding.MakeDynamic, which turns a result into a runtime Value. The index_of
 * lookups return reflected members for the runtime to invoke. Change notification is wired by
 * adding and later removing a delegate over the binding's Handler1.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_ParametricEqualizerBand_l
{
    /// <summary>
    /// Returns the list's current property_count as a Value, read fresh on every call.
    /// </summary>
    public static Value property_get_count(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.ParametricEqualizerBand>)obj).property_count);
    }

    /// <summary>
    /// Looks up "constmethod_index_of", not a member named method_index_of, so both index_of
    /// entries here yield the same single-element array.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.ParametricEqualizerBand>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Client.Models.ParametricEqualizerBand) }, null)
        };
    }

    /// <summary>
    /// Searches public and non-public instance members for an overload whose parameter list is one
    /// ParametricEqualizerBand; with no match the array holds null.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_index_of()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.ParametricEqualizerBand>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Client.Models.ParametricEqualizerBand) }, null)
        };
    }

    /// <summary>
    /// Coerces the incoming Value to Int32 through the binding, casts it to int and forwards it to
    /// the list's own subscript_get, which decides what an out-of-range index does.
    /// </summary>
    public static Value subscript_get(Binding binding, object obj, Value index)
    {
        return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.ParametricEqualizerBand>)obj).subscript_get((int)binding.CoerceValue(index, typeof(System.Int32))));
    }

    /// <summary>
    /// The delegate targets this binding instance and Handler1(object) on Binding; each call adds
    /// one more handler to Changed.
    /// </summary>
    public static void subscribe(Binding binding, object obj)
    {
        ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.ParametricEqualizerBand>)obj).Changed +=
            (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// Detaching works because a freshly created delegate with the same binding and the same
    /// Handler1 method compares equal to the one subscribe added.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj)
    {
        ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.ParametricEqualizerBand>)obj).Changed -=
            (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
