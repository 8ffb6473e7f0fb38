/// <summary>
/// Adapts a RadianceItem for the Zendazo runtime. Getters cast the root to RadianceItem and pass
/// one member to Binding.MakeDynamic, including the current Filter and the AvailableFilters
/// collection. Three reflection lookups return static helpers on brooexposure_BROKERRadianceItem,
/// each taking the item, the new value and an Action&lt;string&gt; callback. method_set_filter
/// takes a RadianceFilter, the type that TypeAdapter_Zalsabex_Broker_Api_RadianceFilter exposes.
/// subscribe and unsubscribe add and remove the binding's Handler1 on the item's Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RadianceItem {
  /// <summary>
  /// target_curve and supported_target_curves are read independently, and nothing here checks that
  /// one is contained in the other.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_target_curve(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).TargetCurve);
  public static Zendazo.Runtime.Value property_get_supports_target_curve(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).SupportsTargetCurve);
  public static Zendazo.Runtime.Value property_get_supports_mix(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).SupportsMix);
  public static Zendazo.Runtime.Value property_get_supported_target_curves(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).SupportedTargetCurves);
  public static Zendazo.Runtime.Value property_get_mix(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).Mix);
  /// <summary>
  /// is_licensed is only read; none of the lookups below depend on it.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_licensed(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).IsLicensed);
  /// <summary>
  /// filter and available_filters are separate reads, and method_set_filter does not consult either
  /// of them.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_filter(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).Filter);
  public static Zendazo.Runtime.Value property_get_available_filters(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceItem) nativeRoot).AvailableFilters);
  /// <summary>
  /// The value parameter is a RadianceFilter object, unlike the double and string setters. If no
  /// helper matches these types, GetMethod returns null and the array's single element is null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_filter() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERRadianceItem).GetMethod("method_set_filter", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.RadianceItem), typeof(Zalsabex.Broker.Api.RadianceFilter), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// Same shape as the mix setter in the Audeze adapter: the item, a double and an
  /// Action&lt;string&gt;.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_mix() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERRadianceItem).GetMethod("method_set_mix", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.RadianceItem), typeof(System.Double), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// The target curve is passed as a string.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_target_curve() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERRadianceItem).GetMethod("method_set_target_curve", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.RadianceItem), typeof(System.String), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// Handler1(object) is bound to this binding as an Action&lt;RadianceItem&gt;. If Handler1 cannot
  /// be found, CreateDelegate throws before anything is attached.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.RadianceItem) nativeRoot).Changed += ((System.Action<Zalsabex.Broker.Api.RadianceItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RadianceItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
  /// <summary>
  /// Builds an equal delegate (same binding, same Handler1) so that it removes one handler added by
  /// subscribe.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.RadianceItem) nativeRoot).Changed -= ((System.Action<Zalsabex.Broker.Api.RadianceItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RadianceItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
}
