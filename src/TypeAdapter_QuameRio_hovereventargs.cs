/*
 * Gives scripts a read-only view of hover event arguments: x, y and self are read from a cast
 * QuameRio.hovereventargs and returned through binding.MakeDynamic, with no setters.
 */
using Zendazo.Runtime;
public static class TypeAdapter_QuameRio_hovereventargs
{
    public static Value property_get_y(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hovereventargs)boxedThis).property_y);
    }
    public static Value property_get_x(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hovereventargs)boxedThis).property_x);
    }
    public static Value property_get_self(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hovereventargs)boxedThis).property_self);
    }
}
