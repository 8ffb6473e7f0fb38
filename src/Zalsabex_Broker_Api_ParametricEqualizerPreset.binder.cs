/*
 * Adapts ParametricEqualizerPreset to the binding runtime. Only Name can be read, and Changed is
 * linked to Binding.Handler1 so the binding is told when the preset changes.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_ParametricEqualizerPreset {

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.ParametricEqualizerPreset obj = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj_raw;
    // This adapter has no setter, so Name can be read through the binding but not written.
    return binding.MakeDynamic(obj.Name);
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.ParametricEqualizerPreset obj = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj_raw;
    // The delegate type must be Action<ParametricEqualizerPreset> to match Changed; Handler1's
    // object parameter accepts that argument.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.ParametricEqualizerPreset>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.ParametricEqualizerPreset>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.ParametricEqualizerPreset obj = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj_raw;
    // Calling this without a matching subscribe leaves Changed as it was, since no equal delegate
    // is found to remove.
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.ParametricEqualizerPreset>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.ParametricEqualizerPreset>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
