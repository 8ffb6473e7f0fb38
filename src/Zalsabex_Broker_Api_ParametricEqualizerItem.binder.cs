/*
 * Adapts ParametricEqualizerItem with the same shape as the PEQParametricEqualizer adapter but a
 * different helper class. Design comes from a static getter on
 * brooexposure_BROKERParametricEqualizerItem, the reset and preset-loading candidates point at
 * static methods there, and Changed is forwarded to Binding.Handler1.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_ParametricEqualizerItem {

  public static Zendazo.Runtime.Value property_get_design(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.ParametricEqualizerItem obj = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj_raw;
    // The helper receives the item and returns its design; MakeDynamic wraps whatever value the
    // helper returns.
    return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERParametricEqualizerItem.property_get_design(obj));
  }


  public static MethodBase[] method_reset_to_default() {
    MethodBase[] candidates = new MethodBase[1];
    // The method is static, so the item is its sole parameter and must be passed explicitly as the
    // first argument when the candidate is invoked.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERParametricEqualizerItem).GetMethod("method_reset_to_default", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.ParametricEqualizerItem) }, null);
    return candidates;
  }

  public static MethodBase[] method_load_preset() {
    MethodBase[] candidates = new MethodBase[1];
    // Matches (ParametricEqualizerItem, ParametricEqualizerPreset) exactly; if the helper's
    // signature differs, the element is null.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERParametricEqualizerItem).GetMethod("method_load_preset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.ParametricEqualizerItem), typeof (Zalsabex.Broker.Api.ParametricEqualizerPreset) }, null);
    return candidates;
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.ParametricEqualizerItem obj = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj_raw;
    // The delegate is built through reflection on every call, so the method lookup cost is paid on
    // each subscribe and each unsubscribe.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.ParametricEqualizerItem>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.ParametricEqualizerItem>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.ParametricEqualizerItem obj = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj_raw;
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.ParametricEqualizerItem>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.ParametricEqualizerItem>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
