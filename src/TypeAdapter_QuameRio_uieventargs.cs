/*
 * Lets scripts read the event and self values of a QuameRio.uieventargs, each wrapped by
 * binding.MakeDynamic; nothing here is writable.
 */
using Zendazo.Runtime;
public static class TypeAdapter_QuameRio_uieventargs
{
    public static Value property_get_event(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.uieventargs)boxedThis).property_event);
    }
    public static Value property_get_self(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.uieventargs)boxedThis).property_self);
    }
}
