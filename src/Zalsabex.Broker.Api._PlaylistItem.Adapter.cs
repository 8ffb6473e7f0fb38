/*
 * Adapts a playlist item for the binding runtime with four read-only getters plus subscribe and
 * unsubscribe. The last two tie the item's Changed event to the binding's Handler1 method, so
 * Handler1 runs whenever the item raises Changed. The export flag comes from a static helper in
 * the client models, not from a property on the item.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistItem {
public static Value property_get_is_export_supported(Binding binding, object o) {
  return binding.MakeDynamic (global::Zalsabex.Client.Models.brooexposure_BROKERPlaylistItem.property_get_is_export_supported((global::Zalsabex.Broker.Api.PlaylistItem)o));
}

public static Value property_get_track(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PlaylistItem)o).Track);
}

public static Value property_get_playlist_item_id(Binding binding, object o) {
  // Casts to PlaylistItemBase, so this works for any object whose runtime type is that base or
  // derives from it.
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PlaylistItemBase)o).PlaylistItemId);
}

public static Value property_get_index(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PlaylistItem)o).Index);
}

public static void subscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.PlaylistItem)o).Changed += (global::System.Action<global::Zalsabex.Broker.Api.PlaylistItem>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.PlaylistItem>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

/// <summary>
/// Removal works because a second delegate built for the same binding and method compares equal to
/// the one that subscribe added.
/// </summary>
public static void unsubscribe(Binding binding, object o) {
  ((global::Zalsabex.Broker.Api.PlaylistItem)o).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.PlaylistItem>)System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.PlaylistItem>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[]{typeof(object)}, null));
}

}
