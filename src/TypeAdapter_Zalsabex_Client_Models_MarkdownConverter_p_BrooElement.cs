/*
 * Gives scripts access to a MarkdownConverter BrooElement. type and text are read and written
 * directly, and each setter coerces the incoming value to String. images is not read as a member
 * of the element; it comes from the static
 * brooexposure_MarkdownConverterBrooElement.property_get_images helper, which is given the cast
 * element.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_MarkdownConverter_p_BrooElement
{
    public static Value property_get_images(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.MarkdownConverter.brooexposure_MarkdownConverterBrooElement.property_get_images((Zalsabex.Client.Models.MarkdownConverter.BrooElement)boxedThis));
    }
    public static Value property_get_type(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.MarkdownConverter.BrooElement)boxedThis).Type);
    }
    public static Value property_get_text(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.MarkdownConverter.BrooElement)boxedThis).Text);
    }
    /// <summary>
    /// Type is stored as a string, so any script value is converted to String before it is
    /// assigned.
    /// </summary>
    public static void property_set_type(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.MarkdownConverter.BrooElement)boxedThis).Type = (String)binding.CoerceValue(value, typeof(String));
    }
    /// <summary>
    /// Text follows the same rule: the value is coerced to String and assigned with no further
    /// checks.
    /// </summary>
    public static void property_set_text(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.MarkdownConverter.BrooElement)boxedThis).Text = (String)binding.CoerceValue(value, typeof(String));
    }
}
