/*
 * Adapts Zalsabex.Client.OneBoxPromise for the Zendazo runtime, exposing its LoadState and Box and
 * forwarding its Changed event to the binding's Handler1.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_OneBoxPromise {
    /// <summary>
    /// Reads LoadState as it is at call time. A binding learns of later changes only through
    /// Changed, after subscribe.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_load_state(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.OneBoxPromise)obj).LoadState);
    }
    public static Zendazo.Runtime.Value property_get_box(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Client.OneBoxPromise)obj).Box);
    }

    /// <summary>
    /// Same pairing rule as the other adapters: each subscribe adds one handler, and each
    /// unsubscribe with the same binding removes one.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) {
        ((Zalsabex.Client.OneBoxPromise)obj).Changed += (Action<Zalsabex.Client.OneBoxPromise>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.OneBoxPromise>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) {
        ((Zalsabex.Client.OneBoxPromise)obj).Changed -= (Action<Zalsabex.Client.OneBoxPromise>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.OneBoxPromise>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

}
