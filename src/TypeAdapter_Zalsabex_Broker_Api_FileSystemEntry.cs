/*
 * Reads eight values of a Zalsabex.Broker.Api.FileSystemEntry and forwards its Changed event to
 * the binding's Handler1. Seven getters read properties of the entry directly. path_components
 * instead passes the entry to a static helper in
 * Zalsabex.Client.Models.FileBrowser.brooexposure_BROKERFileSystemEntry and boxes what that helper
 * returns. No setters exist, so the entry is never modified here.
 */
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_FileSystemEntry
{
    /// <summary>
    /// Any exception from the helper propagates unchanged, since nothing here catches it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_path_components(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)Zalsabex.Client.Models.FileBrowser.brooexposure_BROKERFileSystemEntry.property_get_path_components((Zalsabex.Broker.Api.FileSystemEntry)arg1)); }

    public static Zendazo.Runtime.Value property_get_size(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).Size); }

    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).Name); }

    /// <summary>
    /// IsRoot, IsReadOnly and IsDirectory are boxed as they stand; nothing here derives them from
    /// the path or the size.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_root(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).IsRoot); }

    public static Zendazo.Runtime.Value property_get_is_read_only(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).IsReadOnly); }

    public static Zendazo.Runtime.Value property_get_is_directory(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).IsDirectory); }

    public static Zendazo.Runtime.Value property_get_drive(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).Drive); }

    public static Zendazo.Runtime.Value property_get_display_path(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.FileSystemEntry)arg1).DisplayPath); }

    /// <summary>
    /// Unsubscribe removes the handler only when given the same binding and entry, because removal
    /// compares the rebuilt delegate's target and method with those added.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.FileSystemEntry)value).Changed += (System.Action<Zalsabex.Broker.Api.FileSystemEntry>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.FileSystemEntry>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }

    public static void unsubscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.FileSystemEntry)value).Changed -= (System.Action<Zalsabex.Broker.Api.FileSystemEntry>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.FileSystemEntry>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }
}
