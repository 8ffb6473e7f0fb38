/*
 * Adapts PEQGain to the binding runtime. GainDb and Channels are exposed as getters. Setting the
 * gain is routed to the static method_set_gain_db on brooexposure_BROKERPEQGain, which takes the
 * PEQGain itself as its first argument, and Changed is forwarded to Binding.Handler1.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQGain {

  public static Zendazo.Runtime.Value property_get_gain_db(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQGain obj = (Zalsabex.Broker.Api.PEQGain)obj_raw;
    return binding.MakeDynamic(obj.GainDb);
  }

  public static Zendazo.Runtime.Value property_get_channels(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQGain obj = (Zalsabex.Broker.Api.PEQGain)obj_raw;
    return binding.MakeDynamic(obj.Channels);
  }


  /// <summary>
  /// With both Public and NonPublic static flags, the lookup finds the method whatever its access.
  /// The array always has exactly one slot, which holds null if no method has this exact signature.
  /// </summary>
  public static MethodBase[] method_set_gain_db() {
    MethodBase[] candidates = new MethodBase[1];
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQGain).GetMethod("method_set_gain_db", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQGain), typeof (System.Double), typeof (System.Action<System.String>) }, null);
    return candidates;
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQGain obj = (Zalsabex.Broker.Api.PEQGain)obj_raw;
    // If Binding had no instance Handler1(object), GetMethod would return null and
    // Delegate.CreateDelegate would throw, so subscribe fails at once instead of silently
    // attaching nothing.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQGain>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQGain>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQGain obj = (Zalsabex.Broker.Api.PEQGain)obj_raw;
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQGain>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQGain>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
