/*
 * Lets the Zendazo runtime read and write CountryFocus.TextFilter through a Binding, and finds its
 * parameterless instance method_clone by reflection. The runtime-side name text_filter maps here
 * to the model member TextFilter, not to a property_-prefixed field.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_CountryFocus {
    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.CountryFocus)instance).TextFilter);
    }

    /// <summary>
    /// A null result from CoerceValue is stored as null, since the target is a string.
    /// </summary>
    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.CountryFocus)instance).TextFilter = (string)binding.CoerceValue(value, typeof(string));
    }

    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.CountryFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }
}
