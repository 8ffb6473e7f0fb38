/*
 * Gives the Zendazo runtime read access to two timestamps on an ImportDateTimeEditUnit, the file
 * modification and file creation date-times. Each getter casts the untyped self and wraps the
 * value with binding.MakeDynamic, and neither can be set from here.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts;
using System;

public static class TypeAdapter_Zalsabex_Client_Models_ImportDateTimeEditUnit
{
    public static Value property_get_file_modification_datetime(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ImportDateTimeEditUnit)self).property_file_modification_datetime);
    }
    public static Value property_get_file_creation_datetime(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ImportDateTimeEditUnit)self).property_file_creation_datetime);
    }
}
