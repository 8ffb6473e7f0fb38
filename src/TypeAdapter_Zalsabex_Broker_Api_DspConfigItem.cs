/// <summary>
/// Adapts a DspConfigItem for the Zendazo runtime, mostly as something to read. Fifteen getters
/// each cast the root to DspConfigItem and pass one member through Binding.MakeDynamic. The only
/// write path is method_set_enabled, which returns through reflection a static helper on
/// brooexposure_BROKERDspConfigItem that takes the item, a bool and an Action&lt;string&gt;
/// callback. subscribe and unsubscribe add and remove the binding's Handler1 on the item's Changed
/// event, so every change the item raises reaches that binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DspConfigItem {
  public static Zendazo.Runtime.Value property_get_supports_set_enabled(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).SupportsSetEnabled);
  /// <summary>
  /// supports_remove is exposed only as a flag; no remove method is resolved in this adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_supports_remove(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).SupportsRemove);
  public static Zendazo.Runtime.Value property_get_speaker_setup(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).SpeakerSetup);
  public static Zendazo.Runtime.Value property_get_sonarworks_sr(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).SonarworksSR);
  public static Zendazo.Runtime.Value property_get_sample_rate_conversion(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).SampleRateConversion);
  /// <summary>
  /// Radiance and, further down, AudezePresets are read whole and passed unchanged to MakeDynamic,
  /// like every other member here.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_radiance(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).Radiance);
  /// <summary>
  /// peq and parametric_equalizer read two distinct members, PEQ and ParametricEqualizer.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_peq(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).PEQ);
  public static Zendazo.Runtime.Value property_get_parametric_equalizer(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).ParametricEqualizer);
  /// <summary>
  /// The runtime name ohd_presets maps to the OpenHeadphoneDatabase member, so searching for either
  /// name alone will miss the other.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_ohd_presets(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).OpenHeadphoneDatabase);
  /// <summary>
  /// is_enabled reads the state that method_set_enabled below takes a bool for.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_enabled(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).IsEnabled);
  public static Zendazo.Runtime.Value property_get_headroom_adjustment(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).HeadroomAdjustment);
  public static Zendazo.Runtime.Value property_get_convolution(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).Convolution);
  public static Zendazo.Runtime.Value property_get_bs2b(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).BS2B);
  public static Zendazo.Runtime.Value property_get_audeze_spatializer(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).AudezeSpatializer);
  public static Zendazo.Runtime.Value property_get_audeze_presets(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).AudezePresets);
  /// <summary>
  /// Returns a one-element array. If no static method with parameters accepting (DspConfigItem,
  /// bool, Action&lt;string&gt;) exists, GetMethod yields null, and that null becomes the single
  /// element.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_enabled() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERDspConfigItem).GetMethod("method_set_enabled", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.DspConfigItem), typeof(System.Boolean), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// Handler1(object) is found by reflection and bound to this binding as an
  /// Action&lt;DspConfigItem&gt;, so the changed item is passed to it. A missing Handler1 makes
  /// CreateDelegate throw.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).Changed += ((System.Action<Zalsabex.Broker.Api.DspConfigItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.DspConfigItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
  /// <summary>
  /// The delegate built here is new, but it still removes the one added by subscribe because
  /// delegates with the same target and method compare equal.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.DspConfigItem) nativeRoot).Changed -= ((System.Action<Zalsabex.Broker.Api.DspConfigItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.DspConfigItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
}
