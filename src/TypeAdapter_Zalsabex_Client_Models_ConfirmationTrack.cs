/*
 * Exposes a ConfirmationTrack row to scripts. track, tracknumber, medianumber, title and
 * has_metadata can be read, and tracknumber, medianumber and title can be written. Each write
 * coerces the script value to the property's declared type before assigning it. subscribe and
 * unsubscribe attach and detach the binding's Handler1 on the track's Changed event.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_ConfirmationTrack
{
    public static Value property_get_track(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_track);
    }
    public static Value property_get_tracknumber(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_tracknumber);
    }
    public static Value property_get_medianumber(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_medianumber);
    }
    public static Value property_get_title(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_title);
    }
    /// <summary>
    /// has_metadata has no matching setter, so scripts can only read it.
    /// </summary>
    public static Value property_get_has_metadata(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_has_metadata);
    }
    /// <summary>
    /// The value is coerced to Nullable&lt;Int32&gt;, so unlike an Int32 target, such as the
    /// album's selected_index, this property can receive a value that holds no number.
    /// </summary>
    public static void property_set_tracknumber(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_tracknumber = (System.Nullable<Int32>)binding.CoerceValue(value, typeof(System.Nullable<Int32>));
    }
    /// <summary>
    /// Uses the same nullable coercion as tracknumber, applied to the media number.
    /// </summary>
    public static void property_set_medianumber(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_medianumber = (System.Nullable<Int32>)binding.CoerceValue(value, typeof(System.Nullable<Int32>));
    }
    /// <summary>
    /// The title is coerced to String and stored as is, with no trimming or length check here.
    /// </summary>
    public static void property_set_title(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).property_title = (String)binding.CoerceValue(value, typeof(String));
    }
    /// <summary>
    /// Handler1 is bound to this binding instance, so each binding gets its own subscription on the
    /// track.
    /// </summary>
    public static void subscribe(Binding binding, object boxedThis)
    {
        ((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).Changed += (System.Action<Zalsabex.Client.Models.ConfirmationTrack>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ConfirmationTrack>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Because delegates compare equal by target and method, this fresh delegate cancels the one
    /// subscribe added for the same binding.
    /// </summary>
    public static void unsubscribe(Binding binding, object boxedThis)
    {
        ((Zalsabex.Client.Models.ConfirmationTrack)boxedThis).Changed -= (System.Action<Zalsabex.Client.Models.ConfirmationTrack>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ConfirmationTrack>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
