/*
 * Attaches and detaches the given binding's Handler1 method on a BackupDestination's Changed
 * event, so Handler1 runs whenever that event fires. Unsubscribe must receive the same binding and
 * object that subscribe received.
 */
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_BackupDestination
{
    /// <summary>
    /// Handler1 is found by reflection as an instance method, public or not, that takes one object,
    /// and it is bound to binding. CreateDelegate throws if no such method is found.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.BackupDestination)value).Changed += (System.Action<Zalsabex.Broker.Api.BackupDestination>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackupDestination>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }

    /// <summary>
    /// A newly built delegate with the same target and method compares equal to the one that was
    /// added, which is what lets -= remove it.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.BackupDestination)value).Changed -= (System.Action<Zalsabex.Broker.Api.BackupDestination>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackupDestination>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }
}
