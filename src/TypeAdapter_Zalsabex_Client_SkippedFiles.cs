/*
 * Adapts the skipped-files collection for the script binding through its count, indexed access,
 * three reflected operations and its Changed event. Index reads coerce the script key to int
 * before calling the collection's own subscript_get. subscribe and unsubscribe attach and detach
 * Binding.Handler1 as a DataSourceChangedDelegate, so the binding is notified of each change.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_SkippedFiles
{
    public static Value property_get_count (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.SkippedFiles)(arg__)).property_count);
    }

    /// <summary>
    /// The lookup matches a target whose only parameter is an Action&lt;string&gt; callback.
    /// </summary>
    public static MethodBase[] method_export ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.SkippedFiles).GetMethod ("method_export", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (System.Action<string>) }, null) };
    }

    /// <summary>
    /// sort and filter both match a target with a single string parameter.
    /// </summary>
    public static MethodBase[] method_sort ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.SkippedFiles).GetMethod ("method_sort", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string) }, null) };
    }

    public static MethodBase[] method_filter ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.SkippedFiles).GetMethod ("method_filter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string) }, null) };
    }

    /// <summary>
    /// The key is unboxed to a non-nullable int, so a null coerced result throws
    /// NullReferenceException. Bounds checking is left to the collection's subscript_get.
    /// </summary>
    public static Value subscript_get (Binding binding, object arg__, Value arg_)
    {
        return binding.MakeDynamic (((Zalsabex.Client.SkippedFiles)(arg__)).subscript_get ((int)(binding.CoerceValue (arg_, typeof (int)))));
    }

    public static void subscribe (Binding binding, object arg__)
    {
        ((Zalsabex.Client.SkippedFiles)(arg__)).Changed += (System.DataSourceChangedDelegate)(System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), binding, typeof (Zendazo.Runtime.Binding).GetMethod ("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (object) }, null)));
    }

    /// <summary>
    /// Delegate equality on target and method lets this newly created delegate remove the one that
    /// subscribe added for the same binding.
    /// </summary>
    public static void unsubscribe (Binding binding, object arg__)
    {
        ((Zalsabex.Client.SkippedFiles)(arg__)).Changed -= (System.DataSourceChangedDelegate)(System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), binding, typeof (Zendazo.Runtime.Binding).GetMethod ("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (object) }, null)));
    }
}
