/*
 * Exposes LabelFocus.TextFilter to the Zendazo runtime as text_filter. It reads through
 * binding.MakeDynamic, writes a string coerced by binding.CoerceValue, and looks up the
 * parameterless method_clone for later invocation.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_LabelFocus {
    public static Value property_get_text_filter(Binding binding, object instance) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.LabelFocus)instance).TextFilter);
    }

    /// <summary>
    /// A null coercion result is stored as null, since the cast is to a reference type.
    /// </summary>
    public static void property_set_text_filter(Binding binding, object instance, Value value) {
        ((global::Zalsabex.Client.Models.LabelFocus)instance).TextFilter = (string)binding.CoerceValue(value, typeof(string));
    }

    public static MethodBase[] method_clone() {
        var methods = new MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.LabelFocus).GetMethod("method_clone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
        return methods;
    }
}
