/*
 * Adapts PEQDelayRule to the binding runtime. IsHidden, DelayMs and Channel have getters only.
 * Writing the delay goes through a static method on brooexposure_BROKERPEQDelayRule that is
 * returned as a call candidate. subscribe and unsubscribe attach the binding's Handler1 to
 * Changed.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQDelayRule {

  public static Zendazo.Runtime.Value property_get_is_hidden(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelayRule obj = (Zalsabex.Broker.Api.PEQDelayRule)obj_raw;
    return binding.MakeDynamic(obj.IsHidden);
  }

  public static Zendazo.Runtime.Value property_get_delay_ms(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelayRule obj = (Zalsabex.Broker.Api.PEQDelayRule)obj_raw;
    return binding.MakeDynamic(obj.DelayMs);
  }

  public static Zendazo.Runtime.Value property_get_channel(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelayRule obj = (Zalsabex.Broker.Api.PEQDelayRule)obj_raw;
    return binding.MakeDynamic(obj.Channel);
  }


  /// <summary>
  /// Returns a one-element candidate list. GetMethod matches the static method by name and by the
  /// exact parameter list (PEQDelayRule, Double, Action&lt;String&gt;), so any change to that
  /// signature leaves the element null instead of failing here.
  /// </summary>
  public static MethodBase[] method_set_delay_ms() {
    MethodBase[] candidates = new MethodBase[1];
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQDelayRule).GetMethod("method_set_delay_ms", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQDelayRule), typeof (System.Double), typeof (System.Action<System.String>) }, null);
    return candidates;
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelayRule obj = (Zalsabex.Broker.Api.PEQDelayRule)obj_raw;
    // Each call adds another handler, so subscribing twice makes Handler1 run twice per Changed
    // until unsubscribe has been called just as often.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQDelayRule>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQDelayRule>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelayRule obj = (Zalsabex.Broker.Api.PEQDelayRule)obj_raw;
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQDelayRule>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQDelayRule>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
