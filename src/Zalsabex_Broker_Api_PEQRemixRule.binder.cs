/*
 * Adapts PEQRemixRule, which holds an input channel, an output channel, a gain and a phase flag.
 * Four getters read these members. Four call candidates route each change to a static setter on
 * brooexposure_BROKERPEQRemixRule that takes the rule, the new value and an Action<String>.
 * subscribe and unsubscribe link Changed to Binding.Handler1.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQRemixRule {

  public static Zendazo.Runtime.Value property_get_output_channel(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQRemixRule obj = (Zalsabex.Broker.Api.PEQRemixRule)obj_raw;
    return binding.MakeDynamic(obj.OutputChannel);
  }

  public static Zendazo.Runtime.Value property_get_invert_phase(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQRemixRule obj = (Zalsabex.Broker.Api.PEQRemixRule)obj_raw;
    return binding.MakeDynamic(obj.InvertPhase);
  }

  public static Zendazo.Runtime.Value property_get_input_channel(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQRemixRule obj = (Zalsabex.Broker.Api.PEQRemixRule)obj_raw;
    return binding.MakeDynamic(obj.InputChannel);
  }

  public static Zendazo.Runtime.Value property_get_gain_db(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQRemixRule obj = (Zalsabex.Broker.Api.PEQRemixRule)obj_raw;
    return binding.MakeDynamic(obj.GainDb);
  }


  /// <summary>
  /// The flag parameter is matched as bool, which is the same type as System.Boolean, between the
  /// rule and the trailing Action&lt;String&gt;.
  /// </summary>
  public static MethodBase[] method_set_invert_phase() {
    MethodBase[] candidates = new MethodBase[1];
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQRemixRule).GetMethod("method_set_invert_phase", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQRemixRule), typeof (bool), typeof (System.Action<System.String>) }, null);
    return candidates;
  }

  public static MethodBase[] method_set_output_channel() {
    MethodBase[] candidates = new MethodBase[1];
    // Channels are passed as DspChannel objects, not integers, so a channel number must become a
    // DspChannel before this candidate fits.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQRemixRule).GetMethod("method_set_output_channel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQRemixRule), typeof (Zalsabex.Broker.Api.DspChannel), typeof (System.Action<System.String>) }, null);
    return candidates;
  }

  public static MethodBase[] method_set_input_channel() {
    MethodBase[] candidates = new MethodBase[1];
    // Has the same parameter list as the output-channel lookup; only the method name separates the
    // two, so a misspelled name yields a null candidate.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQRemixRule).GetMethod("method_set_input_channel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQRemixRule), typeof (Zalsabex.Broker.Api.DspChannel), typeof (System.Action<System.String>) }, null);
    return candidates;
  }

  public static MethodBase[] method_set_gain_db() {
    MethodBase[] candidates = new MethodBase[1];
    // The gain is matched as Double. As with the other candidates, the single slot is null when no
    // static method has exactly this signature.
    candidates[0] = typeof (Zalsabex.Client.Models.brooexposure_BROKERPEQRemixRule).GetMethod("method_set_gain_db", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof (Zalsabex.Broker.Api.PEQRemixRule), typeof (System.Double), typeof (System.Action<System.String>) }, null);
    return candidates;
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQRemixRule obj = (Zalsabex.Broker.Api.PEQRemixRule)obj_raw;
    // Handler1 receives the changed PEQRemixRule as its object argument each time Changed is
    // raised.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQRemixRule>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQRemixRule>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQRemixRule obj = (Zalsabex.Broker.Api.PEQRemixRule)obj_raw;
    // Removing a rebuilt delegate takes out only the last matching entry, so each call undoes
    // exactly one subscribe.
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQRemixRule>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQRemixRule>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
