/*
 * Exposes a BrooModule's component, its load and unload handlers and its dispose method to the
 * Zendazo binding, with the target object passed in as _this. Getters hand the stored value to
 * _proxy.MakeDynamic. Setters convert the incoming Value with _proxy.CoerceValue and cast the
 * result to the field's type. The handlers have setters only here, so they are write-only through
 * this class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_BrooModule
{
    public static Value property_get_component(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.BrooModule)(_this)).property_component);
    }
      
    /// <summary>
    /// The cast throws InvalidCastException if CoerceValue returns a non-null object that is not a
    /// Component.
    /// </summary>
    public static void property_set_component(Binding _proxy, object _this, Value value)
    {
        ((QuameRio.BrooModule)(_this)).property_component = (QuameRio.Component)_proxy.CoerceValue(value,typeof(QuameRio.Component));
    }
      

    public static void property_set_unload_handler(Binding _proxy, object _this, Value value)
    {
        ((QuameRio.BrooModule)(_this)).property_unload_handler = (System.Action)_proxy.CoerceValue(value,typeof(System.Action));
    }
      

    public static void property_set_load_handler(Binding _proxy, object _this, Value value)
    {
        ((QuameRio.BrooModule)(_this)).property_load_handler = (System.Action)_proxy.CoerceValue(value,typeof(System.Action));
    }
      

    /// <summary>
    /// Looks up the parameterless instance method_dispose. If no such method exists, GetMethod
    /// returns null and that null becomes the array's only entry.
    /// </summary>
    public static MethodBase[] method_dispose()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.BrooModule).GetMethod("method_dispose", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
}
