/*
 * Provides two read-only getters for ScalarEditUnit, is_valid and currently_from, each casting the
 * untyped self and wrapping the value with binding.MakeDynamic.
 */
using Zendazo.Runtime;
using System;

public static class TypeAdapter_Zalsabex_Client_Models_ScalarEditUnit
{
    public static Value property_get_is_valid(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ScalarEditUnit)self).property_is_valid);
    }
    /// <summary>
    /// currently_from is read-only through this adapter; it has no setter.
    /// </summary>
    public static Value property_get_currently_from(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ScalarEditUnit)self).property_currently_from);
    }
}
