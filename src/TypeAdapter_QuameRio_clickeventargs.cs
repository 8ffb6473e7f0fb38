/*
 * Gives scripts a read-only view of click event arguments: shifted, y and x are each read from the
 * matching property_ member of a cast QuameRio.clickeventargs and wrapped by binding.MakeDynamic.
 */
using Zendazo.Runtime;
public static class TypeAdapter_QuameRio_clickeventargs
{
    public static Value property_get_shifted(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.clickeventargs)boxedThis).property_shifted);
    }
    public static Value property_get_y(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.clickeventargs)boxedThis).property_y);
    }
    public static Value property_get_x(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.clickeventargs)boxedThis).property_x);
    }
}
