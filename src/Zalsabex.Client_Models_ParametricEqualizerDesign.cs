/*
 * Adapts ParametricEqualizerDesign for the Zendazo runtime. Getters cast the target and pass a
 * property_ member through binding.MakeDynamic. Setters coerce the incoming Value to Double
 * through the binding before assigning. Only y_axis_max_db, y_axis_min_db and gain_db can be
 * written; the gain limits, bands and seq are read-only here. Saving, adding and removing bands,
 * and plotting are exposed as reflected MethodBase arrays for the runtime to invoke. subscribe and
 * unsubscribe attach and detach the binding's Handler1 on the model's Changed event.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_ParametricEqualizerDesign
{
    /// <summary>
    /// The gain limits are read-only from the runtime; any clamping of gain_db against them is the
    /// model's own concern.
    /// </summary>
    public static Value property_get_max_gain_db(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_max_gain_db);
    }

    public static Value property_get_min_gain_db(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_min_gain_db);
    }

    /// <summary>
    /// The y-axis bounds are readable and writable; nothing in this adapter checks that the maximum
    /// stays above the minimum.
    /// </summary>
    public static Value property_get_y_axis_max_db(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_y_axis_max_db);
    }

    public static Value property_get_y_axis_min_db(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_y_axis_min_db);
    }

    public static Value property_get_gain_db(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_gain_db);
    }

    /// <summary>
    /// The bands collection is wrapped as returned; its membership changes through method_add_band
    /// and method_remove_band.
    /// </summary>
    public static Value property_get_bands(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_bands);
    }

    /// <summary>
    /// seq has no setter here, so it changes only through the model itself.
    /// </summary>
    public static Value property_get_seq(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_seq);
    }

    /// <summary>
    /// The Value is coerced to Double by the binding and cast; a Value the coercion cannot convert
    /// fails here, before the property is set.
    /// </summary>
    public static void property_set_y_axis_max_db(Binding binding, object obj, Value value)
    {
        ((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_y_axis_max_db = (System.Double)binding.CoerceValue(value, typeof(System.Double));
    }

    /// <summary>
    /// Same coercion as the maximum; assigning a minimum above the current maximum is not rejected
    /// here.
    /// </summary>
    public static void property_set_y_axis_min_db(Binding binding, object obj, Value value)
    {
        ((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_y_axis_min_db = (System.Double)binding.CoerceValue(value, typeof(System.Double));
    }

    /// <summary>
    /// Writes gain_db after coercing to Double; the min and max gain getters are not consulted by
    /// this adapter.
    /// </summary>
    public static void property_set_gain_db(Binding binding, object obj, Value value)
    {
        ((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).property_gain_db = (System.Double)binding.CoerceValue(value, typeof(System.Double));
    }

    /// <summary>
    /// Returns two overloads, the parameterless one first and then one taking a Boolean, leaving
    /// the runtime to choose between them; either entry is null if its overload is absent.
    /// </summary>
    public static System.Reflection.MethodBase[] method_save()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.ParametricEqualizerDesign).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null), typeof(global::Zalsabex.Client.Models.ParametricEqualizerDesign).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Boolean) }, null)
        };
    }

    /// <summary>
    /// Selects the parameterless overload of method_add_band.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_band()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.ParametricEqualizerDesign).GetMethod("method_add_band", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null)
        };
    }

    /// <summary>
    /// Selects the overload taking a DrooSurface followed by four Doubles.
    /// </summary>
    public static System.Reflection.MethodBase[] method_plot_fr()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.ParametricEqualizerDesign).GetMethod("method_plot_fr", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::QuameRio.DrooSurface), typeof(System.Double), typeof(System.Double), typeof(System.Double), typeof(System.Double) }, null)
        };
    }

    /// <summary>
    /// Takes the ParametricEqualizerBand to remove, such as an item obtained through the bands
    /// collection.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_band()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.ParametricEqualizerDesign).GetMethod("method_remove_band", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Client.Models.ParametricEqualizerBand) }, null)
        };
    }

    /// <summary>
    /// Adds an Action&lt;ParametricEqualizerDesign&gt; bound to this binding over Handler1(object)
    /// to Changed; each call adds one more handler.
    /// </summary>
    public static void subscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).Changed +=
            (Action<global::Zalsabex.Client.Models.ParametricEqualizerDesign>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.ParametricEqualizerDesign>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// The recreated delegate equals the one subscribe added for this binding, so -= removes it;
    /// called without a prior subscribe it removes nothing.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Client.Models.ParametricEqualizerDesign)obj).Changed -=
            (Action<global::Zalsabex.Client.Models.ParametricEqualizerDesign>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.ParametricEqualizerDesign>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
