/// <summary>
/// Exposes an AudezePresetsItem to the Zendazo runtime. Each getter casts the untyped root to
/// AudezePresetsItem, reads one member and passes it to Binding.MakeDynamic, so a root of any other
/// type throws InvalidCastException. The three setters write nothing themselves: each returns,
/// through reflection, a static helper on brooexposure_BROKERAudezePresetsItem that takes the item,
/// the new value and an Action&lt;string&gt; callback. subscribe and unsubscribe attach and detach
/// the binding's Handler1 on the item's Changed event, and each subscribe needs a matching
/// unsubscribe to remove it.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudezePresetsItem {
  /// <summary>
  /// The Supports* flags are read the same way as the values they relate to, and nothing here
  /// checks them before a setter is looked up.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_supports_preset(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).SupportsPreset);
  public static Zendazo.Runtime.Value property_get_supports_mix(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).SupportsMix);
  public static Zendazo.Runtime.Value property_get_supports_filter_type(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).SupportsFilterType);
  public static Zendazo.Runtime.Value property_get_supported_presets(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).SupportedPresets);
  public static Zendazo.Runtime.Value property_get_preset(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).Preset);
  public static Zendazo.Runtime.Value property_get_mix(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).Mix);
  public static Zendazo.Runtime.Value property_get_filter_type(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).FilterType);
  /// <summary>
  /// GetMethod looks for a static method whose parameters accept (item, string,
  /// Action&lt;string&gt;), and Public | NonPublic lets it find a private helper. If the helper's
  /// signature changes so that none matches, GetMethod returns null and the array holds one null
  /// entry rather than being empty.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_filter_type() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezePresetsItem).GetMethod("method_set_filter_type", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.AudezePresetsItem), typeof(System.String), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// Same lookup pattern, but the value parameter is a double.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_mix() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezePresetsItem).GetMethod("method_set_mix", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.AudezePresetsItem), typeof(System.Double), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// The preset is passed as an AudezePreset object rather than as a string or number.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_preset() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAudezePresetsItem).GetMethod("method_set_preset", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.AudezePresetsItem), typeof(Zalsabex.Broker.Api.AudezePreset), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// CreateDelegate binds Handler1(object) to this binding instance and converts it to
  /// Action&lt;AudezePresetsItem&gt;, so every Changed raise calls Handler1 on this binding with
  /// the item as its argument. If Handler1 cannot be found, CreateDelegate receives null and
  /// throws.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).Changed += ((System.Action<Zalsabex.Broker.Api.AudezePresetsItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.AudezePresetsItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
  /// <summary>
  /// A new delegate is built here instead of reusing a stored one. Removal still finds the earlier
  /// handler because two delegates compare equal when their target and method match. Two subscribes
  /// therefore need two unsubscribes.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.AudezePresetsItem) nativeRoot).Changed -= ((System.Action<Zalsabex.Broker.Api.AudezePresetsItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.AudezePresetsItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
}
