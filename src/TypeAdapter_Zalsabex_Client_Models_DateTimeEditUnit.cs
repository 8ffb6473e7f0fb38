/*
 * Reads is_valid from a DateTimeEditUnit passed in as an untyped self and hands the value to
 * binding.MakeDynamic.
 */
using Zendazo.Runtime;
using System;

public static class TypeAdapter_Zalsabex_Client_Models_DateTimeEditUnit
{
    public static Value property_get_is_valid(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.DateTimeEditUnit)self).property_is_valid);
    }
}
