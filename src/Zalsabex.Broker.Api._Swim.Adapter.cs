/*
 * Maps a swim object onto the binding runtime in three groups. Read-only getters wrap each
 * property with MakeDynamic. The method_ lookups give the runtime reflection handles for callable
 * operations. Subscribe and unsubscribe connect its Changed event. The first six lookups resolve
 * static methods on the client-side exposure class; each takes the swim as its first argument and
 * ends with a callback. The remaining lookups resolve instance methods on the swim itself. Every
 * lookup matches parameter types exactly, so changing a signature on either side makes the lookup
 * fail.
 */
using Zendazo.Runtime;
using System;
using System.Collections.Generic;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_Swim {
public static Value property_get_swim_type(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).SwimType);
}

public static Value property_get_swim_status(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).SwimStatus);
}

public static Value property_get_supports_library_only(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).SupportsLibraryOnly);
}

public static Value property_get_supports_get_log(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).SupportsGetLog);
}

public static Value property_get_supports_feedback(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).SupportsFeedback);
}

public static Value property_get_supports_explicit_filter(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).SupportsExplicitFilter);
}

public static Value property_get_library_only(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).LibraryOnly);
}

public static Value property_get_is_recomputing(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).IsRecomputing);
}

public static Value property_get_is_enabled(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).IsEnabled);
}

public static Value property_get_explicit_filter(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).ExplicitFilter);
}

public static Value property_get_description(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).Description);
}

public static Value property_get_debug_id(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Swim)o).DebugId);
}

/// <summary>
/// Returns a one-element array. If no static method matches this exact signature, the element is
/// null and no exception is thrown.
/// </summary>
public static MethodBase[] method_get_item_browser() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSwim).GetMethod("method_get_item_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Swim), typeof(System.Action<string, global::Zalsabex.Client.Models.SwimItemBrowser>)}, null)};
}

/// <summary>
/// The dump callback receives only a string, while the item browser callback also carries a
/// SwimItemBrowser.
/// </summary>
public static MethodBase[] method_dump_log() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSwim).GetMethod("method_dump_log", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Swim), typeof(System.Action<string>)}, null)};
}

/// <summary>
/// The new flag is a bool placed between the swim and the callback; method_set_library_only below
/// uses the same shape.
/// </summary>
public static MethodBase[] method_set_explicit_filter() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSwim).GetMethod("method_set_explicit_filter", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Swim), typeof(bool), typeof(System.Action<string>)}, null)};
}

public static MethodBase[] method_set_library_only() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSwim).GetMethod("method_set_library_only", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Swim), typeof(bool), typeof(System.Action<string>)}, null)};
}

/// <summary>
/// The lookup requires the declared parameter type to be exactly IList of TransportItem. Callers
/// can still pass an array or any other IList implementation of that element type.
/// </summary>
public static MethodBase[] method_pick_another() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSwim).GetMethod("method_pick_another", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Swim), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TransportItem>), typeof(System.Action<string>)}, null)};
}

/// <summary>
/// Uses the same parameter list as pick-another; only the resolved method name differs.
/// </summary>
public static MethodBase[] method_add_to_queue() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSwim).GetMethod("method_add_to_queue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Swim), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TransportItem>), typeof(System.Action<string>)}, null)};
}

/// <summary>
/// From here on the lookups search Swim's instance methods, so the runtime invokes them on the swim
/// itself and passes no callback argument.
/// </summary>
public static MethodBase[] method_thumbs_up() {
  return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.Swim).GetMethod("ThumbsUp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[]{typeof(global::Zalsabex.Broker.Api.TransportItem)}, null)};
}

public static MethodBase[] method_thumbs_down() {
  return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.Swim).GetMethod("ThumbsDown", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[]{typeof(global::Zalsabex.Broker.Api.TransportItem)}, null)};
}

/// <summary>
/// Resolves the two-argument overload that takes a TransportItem and a bool. This is separate from
/// ThumbsUp above, which takes the item alone.
/// </summary>
public static MethodBase[] method_set_thumbs_up() {
  return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.Swim).GetMethod("SetThumbsUp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[]{typeof(global::Zalsabex.Broker.Api.TransportItem), typeof(bool)}, null)};
}

/// <summary>
/// RemoveItems is matched on IEnumerable of TransportItem, so a method declared with an IList
/// parameter instead would not be found.
/// </summary>
public static MethodBase[] method_remove_items() {
  return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.Swim).GetMethod("RemoveItems", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[]{typeof(global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.TransportItem>)}, null)};
}

public static MethodBase[] method_feedback() {
  return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.Swim).GetMethod("Feedback", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[]{typeof(global::Zalsabex.Broker.Api.TransportItem), typeof(string)}, null)};
}

/// <summary>
/// An empty Type array selects only the parameterless Clear overload.
/// </summary>
public static MethodBase[] method_clear() {
  return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.Swim).GetMethod("Clear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[]{}, null)};
}

/// <summary>
/// Attaches the binding's Handler1 as a Changed handler; reflection finds it as a method with a
/// single object parameter. Delegate creation accepts it because Swim is a reference type
/// assignable to object.
/// </summary>
public static void subscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.Swim)o).Changed += (global::System.Action<global::Zalsabex.Broker.Api.Swim>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.Swim>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

/// <summary>
/// The delegate built here equals the one from subscribe because its target and method match, so
/// one matching handler is removed.
/// </summary>
public static void unsubscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.Swim)o).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.Swim>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.Swim>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

}
