/*
 * Adapts PEQMute to the binding runtime. Channels is readable through MakeDynamic, and Changed is
 * relayed to Binding.Handler1, which receives the PEQMute instance as its argument.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQMute {

  public static Zendazo.Runtime.Value property_get_channels(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQMute obj = (Zalsabex.Broker.Api.PEQMute)obj_raw;
    // obj_raw must be a PEQMute; any other type makes this cast throw InvalidCastException before
    // MakeDynamic is reached.
    return binding.MakeDynamic(obj.Channels);
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQMute obj = (Zalsabex.Broker.Api.PEQMute)obj_raw;
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQMute>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQMute>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQMute obj = (Zalsabex.Broker.Api.PEQMute)obj_raw;
    // Pass the same binding given to subscribe. If the two calls are unbalanced, Changed keeps a
    // reference to the binding and keeps calling Handler1.
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQMute>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQMute>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
