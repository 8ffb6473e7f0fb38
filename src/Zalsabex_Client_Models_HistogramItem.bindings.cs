/*
 * Lets the binding runtime read and write HistogramItem counters: getters wrap each property with
 * MakeDynamic, and setters coerce the incoming Value to int before assigning it. The name count
 * reads and writes FocusCount.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_HistogramItem
{
    public static Value property_get_value(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.HistogramItem)e).Value);
    }
    public static Value property_get_library_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.HistogramItem)e).LibraryCount);
    }
    public static Value property_get_index(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.HistogramItem)e).Index);
    }
    public static Value property_get_focus_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.HistogramItem)e).FocusCount);
    }
    /// <summary>
    /// Reads FocusCount, so count and focus_count always report the same number.
    /// </summary>
    public static Value property_get_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.HistogramItem)e).FocusCount);
    }
    /// <summary>
    /// CoerceValue is asked for an int and the result is unboxed with a direct cast, so the
    /// assignment throws unless a boxed int comes back; every setter here follows this pattern.
    /// </summary>
    public static void property_set_library_count(Binding state, object e, Value v)
    {
        ((Zalsabex.Client.Models.HistogramItem)e).LibraryCount = (int)(state.CoerceValue(v, typeof(int)));
    }
    public static void property_set_index(Binding state, object e, Value v)
    {
        ((Zalsabex.Client.Models.HistogramItem)e).Index = (int)(state.CoerceValue(v, typeof(int)));
    }
    public static void property_set_focus_count(Binding state, object e, Value v)
    {
        ((Zalsabex.Client.Models.HistogramItem)e).FocusCount = (int)(state.CoerceValue(v, typeof(int)));
    }
    /// <summary>
    /// Writes FocusCount, so setting count also changes what focus_count returns.
    /// </summary>
    public static void property_set_count(Binding state, object e, Value v)
    {
        ((Zalsabex.Client.Models.HistogramItem)e).FocusCount = (int)(state.CoerceValue(v, typeof(int)));
    }
}
