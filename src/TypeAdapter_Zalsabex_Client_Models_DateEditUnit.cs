/*
 * Reads is_valid from a DateEditUnit passed in as an untyped self and returns it wrapped by
 * binding.MakeDynamic.
 */
using Zendazo.Runtime;
using System;

public static class TypeAdapter_Zalsabex_Client_Models_DateEditUnit
{
    public static Value property_get_is_valid(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.DateEditUnit)self).property_is_valid);
    }
}
