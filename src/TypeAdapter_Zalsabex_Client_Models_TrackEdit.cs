/*
 * Exposes a TrackEdit to the Zendazo runtime. Thirteen getters cast the untyped self and wrap one
 * property each with binding.MakeDynamic. Three resolvers return MethodBase arrays for
 * method_discard, method_save and method_load, and the runtime makes the call itself. There are no
 * setters, so the runtime can only read these properties and invoke the resolved methods. Each
 * call works on the TrackEdit it is given, with nothing kept between calls.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Broker.Api;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Client_Models_TrackEdit
{
    /// <summary>
    /// The cast requires a TrackEdit; any other self throws InvalidCastException, and a null self
    /// fails on the property read.
    /// </summary>
    public static Value property_get_credits(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_credits);
    }
    public static Value property_get_import_date(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_import_date);
    }
    public static Value property_get_is_hidden(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_is_hidden);
    }
    public static Value property_get_is_explicit(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_is_explicit);
    }
    public static Value property_get_is_pick(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_is_pick);
    }
    public static Value property_get_is_live(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_is_live);
    }
    public static Value property_get_track_number(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_track_number);
    }
    public static Value property_get_media_number(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_media_number);
    }
    public static Value property_get_performance_end_date(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_performance_end_date);
    }
    public static Value property_get_performance_start_date(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_performance_start_date);
    }
    public static Value property_get_performance_location(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_performance_location);
    }
    public static Value property_get_title(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_title);
    }
    /// <summary>
    /// track is read like the other properties; this adapter offers no way to replace it.
    /// </summary>
    public static Value property_get_track(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackEdit)self).property_track);
    }
    /// <summary>
    /// Type.EmptyTypes limits the match to a parameterless method_discard, found whether it is
    /// public or not.
    /// </summary>
    public static MethodBase[] method_discard()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.TrackEdit).GetMethod("method_discard", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes)};
    }
    /// <summary>
    /// Only the method_save overload with a single Action&lt;string&gt; parameter matches; other
    /// overloads with the same name are ignored.
    /// </summary>
    public static MethodBase[] method_save()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.TrackEdit).GetMethod("method_save", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new Type[] { typeof(Action<string>) })};
    }
    /// <summary>
    /// The match needs the exact signature TrackBase followed by Action&lt;string&gt;. With the
    /// order swapped or either type changed, GetMethod returns null, and null becomes the array's
    /// only element.
    /// </summary>
    public static MethodBase[] method_load()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.TrackEdit).GetMethod("method_load", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new Type[] { typeof(TrackBase), typeof(Action<string>) })};
    }
}
