/*
 * Adapts PEQParametricEqualizer to the binding runtime. Channels is read straight from the object,
 * while Design comes from a static helper on brooexposure_BROKERPEQParametricEqualizer. The
 * reset-to-default and load-preset candidates point at static methods on that same class, and
 * Changed is forwarded to Binding.Handler1.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQParametricEqualizer {

  public static Zendazo.Runtime.Value property_get_design(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQParametricEqualizer obj = (Zalsabex.Broker.Api.PEQParametricEqualizer)obj_raw;
    // Design is not read as a member of obj: the static helper produces it from obj, and only its
    // result is wrapped by MakeDynamic.
    return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPEQParametricEqualizer.property_get_design(obj));
  }

  public static Zendazo.Runtime.Value property_get_channels(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQParametricEqualizer obj = (Zalsabex.Broker.Api.PEQParametricEqualizer)obj_raw;
    return binding.MakeDynamic(obj.Channels);
  }


  public static MethodBase[] method_reset_to_default() {
    MethodBase[] candidates = new MethodBase[1];
    // The lookup takes only the equalizer as a parameter, so this method gets no further argument
    // and, unlike the setter candidates, no trailing Action<String>.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQParametricEqualizer).GetMethod("method_reset_to_default", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQParametricEqualizer) }, null);
    return candidates;
  }

  public static MethodBase[] method_load_preset() {
    MethodBase[] candidates = new MethodBase[1];
    // Requires exactly (PEQParametricEqualizer, ParametricEqualizerPreset); a helper overload with
    // any other parameter list is not picked up, and the slot stays null.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQParametricEqualizer).GetMethod("method_load_preset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQParametricEqualizer), typeof (Zalsabex.Broker.Api.ParametricEqualizerPreset) }, null);
    return candidates;
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQParametricEqualizer obj = (Zalsabex.Broker.Api.PEQParametricEqualizer)obj_raw;
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQParametricEqualizer>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQParametricEqualizer>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQParametricEqualizer obj = (Zalsabex.Broker.Api.PEQParametricEqualizer)obj_raw;
    // Needs the same binding that was passed to subscribe, since the delegate being removed is
    // rebuilt from it.
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQParametricEqualizer>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQParametricEqualizer>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
