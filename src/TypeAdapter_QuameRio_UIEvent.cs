/*
 * Gives the binding read and write access to the block flag of a UIEvent.
 */
using System;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_UIEvent
{
    public static Value property_get_block(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.UIEvent)(_this)).property_block);
    }
      
    /// <summary>
    /// The unboxing cast to Boolean throws if CoerceValue yields null or a non-boolean object.
    /// </summary>
    public static void property_set_block(Binding _proxy, object _this, Value value)
    {
        ((QuameRio.UIEvent)(_this)).property_block = (System.Boolean)_proxy.CoerceValue(value,typeof(System.Boolean));
    }
}
