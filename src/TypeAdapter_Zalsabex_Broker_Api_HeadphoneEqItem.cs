/// <summary>
/// Adapts a HeadphoneEqItem for the Zendazo runtime and reaches it in two ways. Most getters read a
/// member of the item directly, but design is obtained by calling the static property_get_design on
/// brooexposure_BROKERHeadphoneEqItem. Four method lookups return static helpers on that class, and
/// two of them take no callback. set_preset and set_custom_url instead resolve instance methods on
/// HeadphoneEqItem that take a Base.ResultCallback rather than an Action&lt;string&gt;. subscribe
/// and unsubscribe wire the item's Changed event to the binding's Handler1.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HeadphoneEqItem {
  /// <summary>
  /// Unlike the other getters, this one hands the cast item to the static helper, so the result is
  /// whatever that helper returns for it. A root of the wrong type still throws
  /// InvalidCastException at the cast.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_design(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERHeadphoneEqItem.property_get_design((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot));
  public static Zendazo.Runtime.Value property_get_vendors(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).Vendors);
  /// <summary>
  /// updated_preset and selected_preset are two separate members. Both are read as they stand, and
  /// nothing here compares them.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_updated_preset(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).UpdatedPreset);
  public static Zendazo.Runtime.Value property_get_selected_preset(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).SelectedPreset);
  public static Zendazo.Runtime.Value property_get_products(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).Products);
  /// <summary>
  /// load_status is only read. method_load below is resolved separately, and nothing in this
  /// adapter orders the two.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_load_status(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).LoadStatus);
  /// <summary>
  /// custom_url and base_url are separate members, and only custom_url has a setter resolved here,
  /// through the item's own SetCustomUrl.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_custom_url(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).CustomUrl);
  public static Zendazo.Runtime.Value property_get_base_url(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).BaseUrl);
  /// <summary>
  /// The two exists lookups take the item and a string but no Action&lt;string&gt;, so nothing
  /// comes back to the caller through a callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_product_exists() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERHeadphoneEqItem).GetMethod("method_product_exists", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.HeadphoneEqItem), typeof(System.String) ], null)
  ];
  public static System.Reflection.MethodBase[] method_vendor_exists() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERHeadphoneEqItem).GetMethod("method_vendor_exists", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.HeadphoneEqItem), typeof(System.String) ], null)
  ];
  /// <summary>
  /// method_load takes only the item and the callback; no argument selects what is loaded.
  /// </summary>
  public static System.Reflection.MethodBase[] method_load() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERHeadphoneEqItem).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.HeadphoneEqItem), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// Besides the item and the callback, this helper takes one string argument.
  /// </summary>
  public static System.Reflection.MethodBase[] method_export_to_parametric_eq() => [
    typeof(Zalsabex.Client.Models.brooexposure_BROKERHeadphoneEqItem).GetMethod("method_export_to_parametric_eq", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, [ typeof(Zalsabex.Broker.Api.HeadphoneEqItem), typeof(System.String), typeof(System.Action<System.String>) ], null)
  ];
  /// <summary>
  /// Resolved with Instance flags on HeadphoneEqItem itself, so the returned MethodBase needs an
  /// item as its invocation target. By contrast, the static helpers above take the item as their
  /// first parameter.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_preset() => [
    typeof(Zalsabex.Broker.Api.HeadphoneEqItem).GetMethod("SetPreset", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(Zalsabex.Broker.Api.OHDPreset), typeof(Base.ResultCallback) ], null)
  ];
  /// <summary>
  /// Same instance lookup for SetCustomUrl with a string and a Base.ResultCallback. If no such
  /// overload exists, the array holds a single null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_custom_url() => [
    typeof(Zalsabex.Broker.Api.HeadphoneEqItem).GetMethod("SetCustomUrl", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.String), typeof(Base.ResultCallback) ], null)
  ];
  /// <summary>
  /// Handler1(object) is bound to this binding as an Action&lt;HeadphoneEqItem&gt;, so each Changed
  /// raise calls it with the item.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).Changed += ((System.Action<Zalsabex.Broker.Api.HeadphoneEqItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.HeadphoneEqItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
  /// <summary>
  /// The freshly built delegate equals the one added by subscribe (same target and method), so it
  /// removes one earlier subscription.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.HeadphoneEqItem) nativeRoot).Changed -= ((System.Action<Zalsabex.Broker.Api.HeadphoneEqItem>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.HeadphoneEqItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
}
