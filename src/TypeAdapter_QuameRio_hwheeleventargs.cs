/*
 * Gives scripts a read-only view of QuameRio.hwheeleventargs: phased, ending, pixels, amount and
 * self are each read from the matching property_ member and converted with binding.MakeDynamic. No
 * setters exist, so scripts can inspect these values but not change them.
 */
using Zendazo.Runtime;
public static class TypeAdapter_QuameRio_hwheeleventargs
{
    public static Value property_get_phased(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hwheeleventargs)boxedThis).property_phased);
    }
    public static Value property_get_ending(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hwheeleventargs)boxedThis).property_ending);
    }
    public static Value property_get_pixels(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hwheeleventargs)boxedThis).property_pixels);
    }
    public static Value property_get_amount(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hwheeleventargs)boxedThis).property_amount);
    }
    /// <summary>
    /// self is read here through the same MakeDynamic path used by the hover and uieventargs
    /// adapters.
    /// </summary>
    public static Value property_get_self(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.hwheeleventargs)boxedThis).property_self);
    }
}
