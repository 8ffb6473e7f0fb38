/*
 * Exposes a lyric line's millisecond time and its text to the script binding through getter and
 * setter pairs.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_LRCLine
{
    public static Value property_get_time_ms (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.LRCLine)(arg__)).TimeMs);
    }

    public static Value property_get_text (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.LRCLine)(arg__)).Text);
    }

    /// <summary>
    /// The coerced value is unboxed to a non-nullable int, so a null from CoerceValue throws
    /// NullReferenceException instead of assigning zero.
    /// </summary>
    public static void property_set_time_ms (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Client.LRCLine)(arg__)).TimeMs = (int)(binding.CoerceValue (arg_, typeof (int)));
    }

    public static void property_set_text (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Client.LRCLine)(arg__)).Text = (string)(binding.CoerceValue (arg_, typeof (string)));
    }
}
