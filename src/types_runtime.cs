/*
 * Lets a Zendazo.Runtime Binding read, write and invoke members of several model types without
 * compile-time knowledge of them. Each getter casts the untyped target to its concrete type, reads
 * one member and hands the result to b.MakeDynamic to produce a runtime Value. Each setter first
 * passes the incoming Value through b.CoerceValue with the member's declared type, then casts the
 * result and assigns it. The method_* members invoke nothing: they find the target method by
 * reflection and return it in a one-element MethodBase array for the caller to invoke. All the
 * classes are static and have no fields, so the adapters hold no state between calls.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Adapter for AlbumEdit. It gives read access to many album members, lets only disc_filter be
/// written, and looks up four instance methods: clear_disc_result, discard, save and load.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumEdit
{
    /// <summary>
    /// Every getter in these classes works the same way. The explicit cast throws
    /// InvalidCastException when target is some other type, and a null target fails with
    /// NullReferenceException when the member is read. Nothing is cached, so each call reads the
    /// member's current value.
    /// </summary>
    public static Value property_get_performance_grouping(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_performance_grouping);
    }

    public static Value property_get_credits(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_credits);
    }

    public static Value property_get_main_image(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_main_image);
    }

    /// <summary>
    /// This reads AlbumEdit's property_type member. The getter name drops the property_ prefix but
    /// keeps the rest of the member name, which is how all the AlbumEdit getters here are named.
    /// </summary>
    public static Value property_get_type(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_type);
    }

    public static Value property_get_labels(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_labels);
    }

    public static Value property_get_genres(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_genres);
    }

    public static Value property_get_main_performers(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_main_performers);
    }

    public static Value property_get_rating(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_rating);
    }

    public static Value property_get_is_hidden(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_is_hidden);
    }

    public static Value property_get_is_explicit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_is_explicit);
    }

    public static Value property_get_is_pick(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_is_pick);
    }

    public static Value property_get_is_bootleg(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_is_bootleg);
    }

    public static Value property_get_is_live(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_is_live);
    }

    public static Value property_get_is_compilation(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_is_compilation);
    }

    public static Value property_get_recording_end_date(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_recording_end_date);
    }

    public static Value property_get_recording_start_date(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_recording_start_date);
    }

    public static Value property_get_release_date(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_release_date);
    }

    public static Value property_get_original_release_date(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_original_release_date);
    }

    public static Value property_get_catalog_number(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_catalog_number);
    }

    public static Value property_get_product_code(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_product_code);
    }

    public static Value property_get_country(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_country);
    }

    public static Value property_get_performed_by(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_performed_by);
    }

    public static Value property_get_version(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_version);
    }

    public static Value property_get_title(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_title);
    }

    public static Value property_get_last_disc_title(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_last_disc_title);
    }

    public static Value property_get_last_disc(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_last_disc);
    }

    /// <summary>
    /// The adapter reads filtered_discs as AlbumEdit holds it. Whatever relation it has to
    /// disc_filter lives inside AlbumEdit, not here.
    /// </summary>
    public static Value property_get_filtered_discs(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_filtered_discs);
    }

    /// <summary>
    /// disc_filter is the only AlbumEdit member in this adapter with both a getter and a setter.
    /// The setter follows the lookup methods' neighbour, property_set_disc_filter.
    /// </summary>
    public static Value property_get_disc_filter(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_disc_filter);
    }

    public static Value property_get_identified_disc_count(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_identified_disc_count);
    }

    /// <summary>
    /// disc_count and identified_disc_count are separate members read independently. This adapter
    /// neither compares nor combines them.
    /// </summary>
    public static Value property_get_disc_count(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_disc_count);
    }

    public static Value property_get_discs(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_discs);
    }

    public static Value property_get_album(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_album);
    }

    public static Value property_get_images(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.AlbumEdit)target).property_images);
    }

    /// <summary>
    /// The incoming Value is coerced toward string and then cast. If CoerceValue returns an object
    /// that is not a string, the cast throws InvalidCastException. A null result is assigned as a
    /// null filter.
    /// </summary>
    public static void property_set_disc_filter(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Client.Models.AlbumEdit)target).property_disc_filter = (string)b.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// Looks up the parameterless instance method. The empty Type array limits the match to an
    /// overload with no parameters. The Public | NonPublic | Instance flags let a non-public method
    /// be found but exclude static ones. If nothing matches, GetMethod returns null, so the array
    /// still has one element and that element is null. A new array is built on each call.
    /// </summary>
    public static MethodBase[] method_clear_disc_result()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.AlbumEdit).GetMethod("method_clear_disc_result", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
            }, null),
        };
    }

    /// <summary>
    /// Same lookup pattern as clear_disc_result: only a zero-parameter instance overload of
    /// method_discard matches.
    /// </summary>
    public static MethodBase[] method_discard()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.AlbumEdit).GetMethod("method_discard", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
            }, null),
        };
    }

    /// <summary>
    /// Only an overload with exactly one System.Action&lt;string&gt; parameter matches. An overload
    /// with another parameter type or count is not returned.
    /// </summary>
    public static MethodBase[] method_save()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.AlbumEdit).GetMethod("method_save", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
                typeof(System.Action<string>),
            }, null),
        };
    }

    /// <summary>
    /// The parameter types must match by position, AlbumBase first and Action&lt;string&gt; second.
    /// A method declaring them in the other order would not be found, and the single entry would be
    /// null.
    /// </summary>
    public static MethodBase[] method_load()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.AlbumEdit).GetMethod("method_load", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
                typeof(global::Zalsabex.Broker.Api.AlbumBase),
                typeof(System.Action<string>),
            }, null),
        };
    }
}


/// <summary>
/// Adapter for the constructed type EditRefUnit&lt;PerformanceGrouping&gt;. Getters cover changed,
/// preference, the has_* flags and the value_* members; only preference and value_edit can be
/// written, and revert is the one method looked up. Every cast names this exact constructed type,
/// so a unit built over a different type argument fails with InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditRefUnit_bt_1l_Zalsabex_Broker_Api_PerformanceGrouping_l
{
    public static Value property_get_changed(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_changed);
    }

    public static Value property_get_preference(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_preference);
    }

    public static Value property_get_has_final(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_has_final);
    }

    public static Value property_get_has_edit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_has_edit);
    }

    public static Value property_get_has_meta(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_has_meta);
    }

    public static Value property_get_has_base(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_has_base);
    }

    public static Value property_get_has_file(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_has_file);
    }

    /// <summary>
    /// value_final is read as the unit itself provides it. This adapter does no choosing among the
    /// edit, meta, file and base values.
    /// </summary>
    public static Value property_get_value_final(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_value_final);
    }

    public static Value property_get_value_edit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_value_edit);
    }

    public static Value property_get_value_meta(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_value_meta);
    }

    public static Value property_get_value_file(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_value_file);
    }

    public static Value property_get_value_base(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_value_base);
    }

    /// <summary>
    /// The coerced object is cast to EditUnitChoice. A result of any other type makes the cast
    /// throw InvalidCastException, so any conversion has to happen inside CoerceValue.
    /// </summary>
    public static void property_set_preference(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_preference = (global::Zalsabex.Client.Models.EditUnitChoice)b.CoerceValue(value, typeof(global::Zalsabex.Client.Models.EditUnitChoice));
    }

    /// <summary>
    /// The cast target is the plain PerformanceGrouping type. By contrast, the AlbumType adapter
    /// below casts its value_edit to Nullable&lt;AlbumType&gt;.
    /// </summary>
    public static void property_set_value_edit(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>)target).property_value_edit = (global::Zalsabex.Broker.Api.PerformanceGrouping)b.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.PerformanceGrouping));
    }

    /// <summary>
    /// Parameterless instance lookup on EditRefUnit&lt;PerformanceGrouping&gt;. It yields a
    /// one-element array whose entry is null if no such method exists.
    /// </summary>
    public static MethodBase[] method_revert()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.EditRefUnit<global::Zalsabex.Broker.Api.PerformanceGrouping>).GetMethod("method_revert", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
            }, null),
        };
    }
}


/// <summary>
/// Unlike the other adapters, these members map the snake_case exposed names onto the PascalCase
/// properties TrackCount and PerformanceCount rather than property_* members. Both properties are
/// readable and writable through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformanceGrouping
{
    public static Value property_get_track_count(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Broker.Api.PerformanceGrouping)target).TrackCount);
    }

    public static Value property_get_performance_count(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Broker.Api.PerformanceGrouping)target).PerformanceCount);
    }

    /// <summary>
    /// Casting the coerced object to int is an unboxing. It succeeds only when CoerceValue returns
    /// a boxed int. A boxed long or double throws InvalidCastException, and a null result throws
    /// NullReferenceException.
    /// </summary>
    public static void property_set_track_count(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Broker.Api.PerformanceGrouping)target).TrackCount = (int)b.CoerceValue(value, typeof(int));
    }

    /// <summary>
    /// The same unboxing rule applies to PerformanceCount. No range check is made here, so zero or
    /// negative counts are stored as given.
    /// </summary>
    public static void property_set_performance_count(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Broker.Api.PerformanceGrouping)target).PerformanceCount = (int)b.CoerceValue(value, typeof(int));
    }
}


/// <summary>
/// Adapter for EditValUnit&lt;AlbumType&gt;. It has the same member set as the EditRefUnit adapter
/// above: getters for changed, preference, has_* and value_*, setters for preference and
/// value_edit, and a revert lookup.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditValUnit_bt_1l_Zalsabex_Broker_Api_AlbumType_l
{
    public static Value property_get_changed(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_changed);
    }

    public static Value property_get_preference(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_preference);
    }

    public static Value property_get_has_final(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_has_final);
    }

    public static Value property_get_has_edit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_has_edit);
    }

    public static Value property_get_has_meta(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_has_meta);
    }

    public static Value property_get_has_file(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_has_file);
    }

    public static Value property_get_has_base(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_has_base);
    }

    public static Value property_get_value_final(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_value_final);
    }

    public static Value property_get_value_edit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_value_edit);
    }

    public static Value property_get_value_meta(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_value_meta);
    }

    public static Value property_get_value_file(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_value_file);
    }

    public static Value property_get_value_base(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_value_base);
    }

    /// <summary>
    /// Same preference conversion as in the EditRefUnit adapter: the coerced result must be an
    /// EditUnitChoice or the cast throws.
    /// </summary>
    public static void property_set_preference(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_preference = (global::Zalsabex.Client.Models.EditUnitChoice)b.CoerceValue(value, typeof(global::Zalsabex.Client.Models.EditUnitChoice));
    }

    /// <summary>
    /// value_edit is cast to Nullable&lt;AlbumType&gt;. A null result from CoerceValue is therefore
    /// accepted and assigned as null, while a boxed AlbumType is unwrapped into the nullable. An
    /// object of an unrelated type throws InvalidCastException.
    /// </summary>
    public static void property_set_value_edit(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>)target).property_value_edit = (System.Nullable<global::Zalsabex.Broker.Api.AlbumType>)b.CoerceValue(value, typeof(System.Nullable<global::Zalsabex.Broker.Api.AlbumType>));
    }

    /// <summary>
    /// Parameterless instance lookup on EditValUnit&lt;AlbumType&gt;. A missing method gives a
    /// one-element array holding null.
    /// </summary>
    public static MethodBase[] method_revert()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.EditValUnit<global::Zalsabex.Broker.Api.AlbumType>).GetMethod("method_revert", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
            }, null),
        };
    }
}


/// <summary>
/// The StringsEditUnit adapter exposes no getters or setters, only the lookup for
/// method_add_value_edit.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_StringsEditUnit
{
    /// <summary>
    /// Only an instance overload with exactly one string parameter matches. Overloads taking other
    /// types are ignored, and a missing method yields an array holding a single null.
    /// </summary>
    public static MethodBase[] method_add_value_edit()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.StringsEditUnit).GetMethod("method_add_value_edit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
                typeof(string),
            }, null),
        };
    }
}


/// <summary>
/// Adapter for EditListUnit&lt;string&gt;. Unlike the value and reference unit adapters, it has no
/// has_final or value_final getter but adds value_adds and value_removes. Only preference can be
/// written; value_edit is read-only through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditListUnit_bt_1l_System_String_l
{
    public static Value property_get_changed(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_changed);
    }

    public static Value property_get_preference(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_preference);
    }

    public static Value property_get_has_edit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_has_edit);
    }

    public static Value property_get_has_base(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_has_base);
    }

    public static Value property_get_has_meta(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_has_meta);
    }

    public static Value property_get_has_file(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_has_file);
    }

    /// <summary>
    /// value_removes and value_adds are each read straight from the unit. The adapter builds
    /// nothing from them before passing them to MakeDynamic.
    /// </summary>
    public static Value property_get_value_removes(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_value_removes);
    }

    public static Value property_get_value_adds(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_value_adds);
    }

    public static Value property_get_value_edit(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_value_edit);
    }

    public static Value property_get_value_base(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_value_base);
    }

    public static Value property_get_value_meta(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_value_meta);
    }

    public static Value property_get_value_file(Binding b, object target)
    {
        return b.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_value_file);
    }

    /// <summary>
    /// The coerced result must be an EditUnitChoice. Any other type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public static void property_set_preference(Binding b, object target, Value value)
    {
        ((global::Zalsabex.Client.Models.EditListUnit<string>)target).property_preference = (global::Zalsabex.Client.Models.EditUnitChoice)b.CoerceValue(value, typeof(global::Zalsabex.Client.Models.EditUnitChoice));
    }

    /// <summary>
    /// Parameterless instance lookup on EditListUnit&lt;string&gt;. Its single array entry is null
    /// when the method is absent.
    /// </summary>
    public static MethodBase[] method_revert()
    {
        return new MethodBase[]
        {
            typeof(global::Zalsabex.Client.Models.EditListUnit<string>).GetMethod("method_revert", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]
            {
            }, null),
        };
    }
}
