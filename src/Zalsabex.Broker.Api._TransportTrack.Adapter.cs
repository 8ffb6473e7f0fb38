/*
 * Gives the binding runtime read-only access to a transport track's current flag, track, profile
 * id and playlist item id, and forwards its Changed event to the binding. Subscribe and
 * unsubscribe each build a delegate over Binding.Handler1 by reflection. The two delegates share a
 * target and a method, so they compare equal and unsubscribe removes what subscribe added.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_TransportTrack {
public static Value property_get_track(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.TransportTrack)o).Track);
}

public static Value property_get_profile_id(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.TransportTrack)o).ProfileId);
}

public static Value property_get_playlist_item_id(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.TransportTrack)o).PlaylistItemId);
}

public static Value property_get_is_current(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.TransportTrack)o).IsCurrent);
}

/// <summary>
/// Each call adds another handler, so calling subscribe twice for one binding delivers each change
/// to Handler1 twice.
/// </summary>
public static void subscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.TransportTrack)o).Changed += (global::System.Action<global::Zalsabex.Broker.Api.TransportTrack>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.TransportTrack>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

public static void unsubscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.TransportTrack)o).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.TransportTrack>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.TransportTrack>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

}
