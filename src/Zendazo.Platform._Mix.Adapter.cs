/*
 * Exposes a mix's two description objects and its description type to the binding runtime. It also
 * offers one callable operation that fetches the mix's items, and links the mix's Changed event to
 * the binding. Reflection resolves the item fetch as a static method on a client class. That
 * method takes the mix and a callback receiving a string and a DataList of MixItem, so results
 * arrive through the callback, not as a return value.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_Mix {
public static Value property_get_performer_mix_description(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Mix)o).PerformerMixDescription);
}

public static Value property_get_genre_mix_description(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Mix)o).GenreMixDescription);
}

public static Value property_get_description_type(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.Mix)o).DescriptionType);
}

/// <summary>
/// Returns a one-element array whose entry is null if no method with exactly these parameter types
/// exists.
/// </summary>
public static MethodBase[] method_get_items() {
  return new MethodBase[] { typeof(global::Zalsabex.Client.brooexposure_BROKERMix).GetMethod("method_get_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[]{typeof(global::Zalsabex.Broker.Api.Mix), typeof(Action<string, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MixItem>>)}, null)};
}

public static void subscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.Mix)o).Changed += (global::System.Action<global::Zalsabex.Broker.Api.Mix>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.Mix>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

public static void unsubscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.Mix)o).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.Mix>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.Mix>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

}
