/*
 * Adapts PEQInvertPhase to the binding runtime. It offers only a Channels getter and links Changed
 * to Binding.Handler1, with no setters or call candidates.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQInvertPhase {

  public static Zendazo.Runtime.Value property_get_channels(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQInvertPhase obj = (Zalsabex.Broker.Api.PEQInvertPhase)obj_raw;
    return binding.MakeDynamic(obj.Channels);
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQInvertPhase obj = (Zalsabex.Broker.Api.PEQInvertPhase)obj_raw;
    // The delegate is bound to this binding instance, so each binding that subscribes gets its own
    // Handler1 call for every change.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQInvertPhase>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQInvertPhase>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQInvertPhase obj = (Zalsabex.Broker.Api.PEQInvertPhase)obj_raw;
    // Removal relies on delegate equality by target and method, so a delegate built for a
    // different binding would not remove this one.
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQInvertPhase>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQInvertPhase>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
