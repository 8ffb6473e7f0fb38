/*
 * Exposes four read-only signal path properties to the binding runtime and lets a binding follow
 * the path's Changed event. Subscribe builds an Action delegate over the binding's Handler1
 * method, which it finds by reflection as a method with a single object parameter. Unsubscribe
 * builds an equal delegate, so the same handler is removed. Call the two in pairs, because each
 * subscribe adds one more handler.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_SignalPath {
public static Value property_get_quality(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SignalPath)o).Quality);
}

public static Value property_get_processing_speed(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SignalPath)o).ProcessingSpeed);
}

public static Value property_get_is_clipping(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SignalPath)o).IsClipping);
}

public static Value property_get_elements(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SignalPath)o).Elements);
}

/// <summary>
/// If Binding has no Handler1 that takes an object, GetMethod returns null and CreateDelegate
/// throws before any handler is attached.
/// </summary>
public static void subscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.SignalPath)o).Changed += (global::System.Action<global::Zalsabex.Broker.Api.SignalPath>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.SignalPath>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

public static void unsubscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.SignalPath)o).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.SignalPath>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.SignalPath>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

}
