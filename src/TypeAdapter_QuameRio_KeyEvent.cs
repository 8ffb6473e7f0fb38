/*
 * Lets scripts use a QuameRio.KeyEvent through a Binding. Five getters read its Key and flag
 * properties and wrap each result with binding.MakeDynamic. Each method first casts boxedThis to
 * KeyEvent, so an object of any other type fails at the cast.
 */
using System;
using Zendazo.Runtime;
public static class TypeAdapter_QuameRio_KeyEvent
{
    public static Value property_get_key(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.KeyEvent)boxedThis).Key);
    }
    public static Value property_get_is_shifted(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.KeyEvent)boxedThis).IsShifted);
    }
    public static Value property_get_is_repeat(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.KeyEvent)boxedThis).IsRepeat);
    }
    public static Value property_get_is_printable(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.KeyEvent)boxedThis).IsPrintable);
    }
    public static Value property_get_is_modified(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.KeyEvent)boxedThis).IsModified);
    }
    /// <summary>
    /// IsShifted is the only member scripts can write here; the script value is coerced to Boolean
    /// before it is assigned.
    /// </summary>
    public static void property_set_is_shifted(Binding binding, object boxedThis, Value value)
    {
        ((QuameRio.KeyEvent)boxedThis).IsShifted = (Boolean)binding.CoerceValue(value, typeof(Boolean));
    }
}
