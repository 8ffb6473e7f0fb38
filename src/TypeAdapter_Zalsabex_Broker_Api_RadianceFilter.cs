/// <summary>
/// Gives the Zendazo runtime read-only access to a RadianceFilter. Five getters cast the root and
/// pass an id, a display name or the measurement timestamp through Binding.MakeDynamic. No method
/// lookups are provided. subscribe and unsubscribe tie the filter's Changed event to the binding's
/// Handler1.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RadianceFilter {
  /// <summary>
  /// The timestamp is passed to MakeDynamic without any conversion in this adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_measure_timestamp(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).MeasureTimestamp);
  /// <summary>
  /// The endpoint and the broker each have an id and a display name, read here as four separate
  /// members.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_endpoint_id(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).EndpointId);
  public static Zendazo.Runtime.Value property_get_endpoint_display_name(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).EndpointDisplayName);
  public static Zendazo.Runtime.Value property_get_broker_id(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).BrokerId);
  public static Zendazo.Runtime.Value property_get_broker_display_name(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    binding.MakeDynamic(((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).BrokerDisplayName);
  /// <summary>
  /// Handler1 is found by reflection and bound to this binding, so every Changed raise calls it
  /// with the filter.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).Changed += ((System.Action<Zalsabex.Broker.Api.RadianceFilter>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RadianceFilter>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
  /// <summary>
  /// Removal works on a newly built delegate because delegates with equal target and method compare
  /// equal.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, System.Object nativeRoot) =>
    ((Zalsabex.Broker.Api.RadianceFilter) nativeRoot).Changed -= ((System.Action<Zalsabex.Broker.Api.RadianceFilter>) (object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.RadianceFilter>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, [ typeof(System.Object) ], null)));
}
