/*
 * Lets scripts read and write a BrooImage's Url and Caption. Both setters coerce the incoming
 * value to String with binding.CoerceValue before assigning it, and both getters wrap the current
 * string with binding.MakeDynamic.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_MarkdownConverter_p_BrooImage
{
    public static Value property_get_url(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.MarkdownConverter.BrooImage)boxedThis).Url);
    }
    public static Value property_get_caption(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.MarkdownConverter.BrooImage)boxedThis).Caption);
    }
    /// <summary>
    /// No URL format check is made here; whatever string the coercion yields is stored.
    /// </summary>
    public static void property_set_url(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.MarkdownConverter.BrooImage)boxedThis).Url = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_caption(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.MarkdownConverter.BrooImage)boxedThis).Caption = (String)binding.CoerceValue(value, typeof(String));
    }
}
