/*
 * Exposes five members of a skipped-file record to the Zendazo script binding through static
 * getter and setter pairs that take the target as an untyped object and cast it back before
 * access. Getters pass the member's value to binding.MakeDynamic to build a script Value. Setters
 * ask binding.CoerceValue for the member's declared type and cast the result before assigning it.
 * A target of any other type makes the cast throw InvalidCastException.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SkippedFile
{
    public static Value property_get_reason (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Broker.Api.SkippedFile)(arg__)).Reason);
    }

    public static Value property_get_modification_time (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Broker.Api.SkippedFile)(arg__)).ModificationTime);
    }

    public static Value property_get_file_size (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Broker.Api.SkippedFile)(arg__)).FileSize);
    }

    public static Value property_get_creation_time (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Broker.Api.SkippedFile)(arg__)).CreationTime);
    }

    public static Value property_get_content_location (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Broker.Api.SkippedFile)(arg__)).ContentLocation);
    }

    public static void property_set_reason (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Broker.Api.SkippedFile)(arg__)).Reason = (string)(binding.CoerceValue (arg_, typeof (string)));
    }

    /// <summary>
    /// ModificationTime, FileSize and CreationTime are coerced to nullable types, so a null from
    /// CoerceValue assigns null. A non-nullable unboxing of null would throw instead.
    /// </summary>
    public static void property_set_modification_time (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Broker.Api.SkippedFile)(arg__)).ModificationTime = (System.Nullable<System.DateTime>)(binding.CoerceValue (arg_, typeof (System.Nullable<System.DateTime>)));
    }

    public static void property_set_file_size (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Broker.Api.SkippedFile)(arg__)).FileSize = (System.Nullable<long>)(binding.CoerceValue (arg_, typeof (System.Nullable<long>)));
    }

    public static void property_set_creation_time (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Broker.Api.SkippedFile)(arg__)).CreationTime = (System.Nullable<System.DateTime>)(binding.CoerceValue (arg_, typeof (System.Nullable<System.DateTime>)));
    }

    /// <summary>
    /// The coercion target is the ContentLocation type itself, so the cast accepts a null result or
    /// an object of that type.
    /// </summary>
    public static void property_set_content_location (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Broker.Api.SkippedFile)(arg__)).ContentLocation = (Zalsabex.Broker.Api.ContentLocation)(binding.CoerceValue (arg_, typeof (Zalsabex.Broker.Api.ContentLocation)));
    }
}
