/*
 * Exposes a BackupStatus in three ways. Six of its values are boxed through arg0.MakeDynamic. Two
 * methods hand back the reflected Cancel and BreakDelay instance methods. Subscribe and
 * unsubscribe bind the given binding's Handler1 to the Changed event. The two time getters go
 * through static helpers on Zalsabex.Client.brooexposure_BROKERBackupStatus instead of reading the
 * object directly. Nothing is cached, so each call repeats its cast or reflection lookup.
 */
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_BackupStatus
{
    /// <summary>
    /// Both time getters pass the instance to a static helper, and it is the helper's result, not a
    /// BackupStatus property, that gets boxed.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_last_successful_backup_time(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERBackupStatus.property_get_last_successful_backup_time((Zalsabex.Broker.Api.BackupStatus)arg1)); }

    public static Zendazo.Runtime.Value property_get_last_failed_backup_time(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERBackupStatus.property_get_last_failed_backup_time((Zalsabex.Broker.Api.BackupStatus)arg1)); }

    public static Zendazo.Runtime.Value property_get_retention_stalled(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.BackupStatus)arg1).RetentionStalled); }

    public static Zendazo.Runtime.Value property_get_progress_state(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.BackupStatus)arg1).ProgressState); }

    public static Zendazo.Runtime.Value property_get_progress_percent(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.BackupStatus)arg1).ProgressPercent); }

    public static Zendazo.Runtime.Value property_get_last_failed_backup_error(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.BackupStatus)arg1).LastFailedBackupError); }

    /// <summary>
    /// Returns a one-element array holding Cancel as found by reflection. The empty Type array
    /// matches only a parameterless instance Cancel. If none exists, GetMethod returns null and the
    /// element is null; no exception is thrown.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cancel()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.BackupStatus).GetMethod("Cancel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { }, null);
        return bindings;
    }

    /// <summary>
    /// Same lookup for BreakDelay: renaming it or giving it a parameter makes the element null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_break_delay()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.BackupStatus).GetMethod("BreakDelay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { }, null);
        return bindings;
    }

    /// <summary>
    /// Same Handler1 binding as for BackupDestination, except the delegate type is
    /// Action&lt;BackupStatus&gt; to match this Changed event.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.BackupStatus)value).Changed += (System.Action<Zalsabex.Broker.Api.BackupStatus>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackupStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }

    public static void unsubscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.BackupStatus)value).Changed -= (System.Action<Zalsabex.Broker.Api.BackupStatus>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackupStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }
}
