/*
 * Gives the binding runtime read-only access to a playlist item base's track and item id, each
 * wrapped with MakeDynamic after a cast.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistItemBase {
public static Value property_get_track(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PlaylistItemBase)o).Track);
}

public static Value property_get_playlist_item_id(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PlaylistItemBase)o).PlaylistItemId);
}

}
