/*
 * Exposes a RestoreStatus in the same shape as the BackupStatus adapter, but with no time or error
 * getters. The getters cast arg1 and box the property through arg0.MakeDynamic. The method_
 * members return one-element MethodBase arrays holding reflected Cancel and BreakDelay methods.
 * Subscribe and unsubscribe bind the given binding's Handler1 to Changed.
 */
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_RestoreStatus
{
    public static Zendazo.Runtime.Value property_get_result_status(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.RestoreStatus)arg1).ResultStatus); }

    public static Zendazo.Runtime.Value property_get_progress_state(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.RestoreStatus)arg1).ProgressState); }

    public static Zendazo.Runtime.Value property_get_progress_percent(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.RestoreStatus)arg1).ProgressPercent); }

    /// <summary>
    /// The lookup is on RestoreStatus, not BackupStatus, so this Cancel is a separate method from
    /// the BackupStatus one even though both lookups read the same.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cancel()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.RestoreStatus).GetMethod("Cancel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { }, null);
        return bindings;
    }

    /// <summary>
    /// BreakDelay must stay a parameterless instance method; otherwise GetMethod returns null and
    /// the array holds null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_break_delay()
    {
        System.Reflection.MethodBase[] bindings= new System.Reflection.MethodBase[1];
        bindings[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.RestoreStatus).GetMethod("BreakDelay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { }, null);
        return bindings;
    }

    /// <summary>
    /// As in the other adapters, unsubscribe rebuilds an equal delegate, so it removes the handler
    /// only when given the same binding and RestoreStatus.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.RestoreStatus)value).Changed += (System.Action<Zalsabex.Broker.Api.RestoreStatus>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RestoreStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }

    public static void unsubscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.RestoreStatus)value).Changed -= (System.Action<Zalsabex.Broker.Api.RestoreStatus>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RestoreStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }
}
