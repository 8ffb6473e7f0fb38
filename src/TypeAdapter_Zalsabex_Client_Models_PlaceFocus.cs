/*
 * Exposes PlaceFocus.TextFilter to the Zendazo runtime under the name text_filter, through a
 * MakeDynamic getter and a CoerceValue setter. It also finds the parameterless instance
 * method_clone by reflection for the caller to invoke.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_PlaceFocus {
    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.PlaceFocus)instance).TextFilter);
    }

    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.PlaceFocus)instance).TextFilter = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// Each call returns a new one-element array. The slot holds null when no parameterless
    /// instance method_clone fits.
    /// </summary>
    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.PlaceFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }
}
