/*
 * Maps a Backups object's three properties, nine operations and Changed event onto static entry
 * points. The getters box RestoreProgress, ImmediateBackup and AutomaticBackups through
 * arg0.MakeDynamic. Eight of the method_ members return a one-element MethodBase array holding a
 * static method of Zalsabex.Client.brooexposure_BROKERBackups whose first parameter is the Backups
 * instance. method_clear_restore_progress instead returns the parameterless instance method
 * ClearRestoreProgress. A caller therefore passes the Backups object as the first argument for the
 * static methods and as the invoke target for the instance one.
 */
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_Backups
{
    /// <summary>
    /// Each getter casts arg1 to Backups, so a different object throws InvalidCastException and a
    /// null one throws NullReferenceException.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_restore_progress(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Backups)arg1).RestoreProgress); }

    public static Zendazo.Runtime.Value property_get_immediate_backup(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Backups)arg1).ImmediateBackup); }

    public static Zendazo.Runtime.Value property_get_automatic_backups(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Backups)arg1).AutomaticBackups); }

    /// <summary>
    /// The Type array lists the helper's parameters in order: the Backups instance, a
    /// FileSystemEntry, two strings, an Action&lt;BackupStatus&gt; and an Action&lt;string&gt;. The
    /// lookup is by these parameter types, so if the helper's parameters stop fitting them, it is
    /// not found and the element is null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_backup()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_remove_backup", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(string), typeof(string), typeof(System.Action<Zalsabex.Broker.Api.BackupStatus>), typeof(System.Action<string>) }, null);
        return bindings;
    }

    /// <summary>
    /// Takes only the Backups instance and a FileSystemEntry. Unlike remove_backup, its signature
    /// has no callback delegate.
    /// </summary>
    public static System.Reflection.MethodBase[] method_start_immediate_backup()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_start_immediate_backup", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.FileSystemEntry) }, null);
        return bindings;
    }

    public static System.Reflection.MethodBase[] method_start_automatic_backup()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_start_automatic_backup", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.AutomaticBackupDestination) }, null);
        return bindings;
    }

    /// <summary>
    /// Takes the same FileSystemEntry and two strings as remove_backup, but neither callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_restore_backup()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_restore_backup", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(string), typeof(string) }, null);
        return bindings;
    }

    /// <summary>
    /// The callback type Action&lt;string, IList&lt;RestoreItem&gt;&gt; is part of the lookup, so
    /// the helper's delegate parameter must have that exact shape.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_restore_items()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_get_restore_items", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.RestoreItem>>) }, null);
        return bindings;
    }

    /// <summary>
    /// The three ints and the bool sit between the destination and the FileSystemEntry, so
    /// arguments built for this method must follow the array's order. For example, a
    /// FileSystemEntry in an int slot makes MethodBase.Invoke throw ArgumentException.
    /// </summary>
    public static System.Reflection.MethodBase[] method_edit_automatic_backup_destination()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_edit_automatic_backup_destination", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.AutomaticBackupDestination), typeof(int), typeof(int), typeof(int), typeof(bool), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(System.Action<string>) }, null);
        return bindings;
    }

    public static System.Reflection.MethodBase[] method_remove_automatic_backup_destination()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_remove_automatic_backup_destination", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(Zalsabex.Broker.Api.AutomaticBackupDestination), typeof(System.Action<string>) }, null);
        return bindings;
    }

    /// <summary>
    /// Unlike edit, add takes no destination and no bool. Its callback is Action&lt;string,
    /// BackupDestination&gt;, the only callback in this class that receives a BackupDestination.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_automatic_backup_destination()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERBackups).GetMethod("method_add_automatic_backup_destination", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.Backups), typeof(int), typeof(int), typeof(int), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(System.Action<string, Zalsabex.Broker.Api.BackupDestination>) }, null);
        return bindings;
    }

    /// <summary>
    /// This method is looked up on Backups itself with Instance flags. The Backups object is
    /// therefore the invoke target and the argument list is empty, rather than the object being the
    /// first argument as with the helpers above.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_restore_progress()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.Backups).GetMethod("ClearRestoreProgress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { }, null);
        return bindings;
    }

    /// <summary>
    /// Pair each subscribe with an unsubscribe on the same binding and Backups object, so that the
    /// rebuilt delegate matches the one that was added.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.Backups)value).Changed += (System.Action<Zalsabex.Broker.Api.Backups>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Backups>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }

    public static void unsubscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.Backups)value).Changed -= (System.Action<Zalsabex.Broker.Api.Backups>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Backups>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }
}
