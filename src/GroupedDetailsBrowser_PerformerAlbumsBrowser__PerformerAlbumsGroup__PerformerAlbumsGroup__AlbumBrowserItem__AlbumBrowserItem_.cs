/// <summary>
/// Connects a Zendazo.Runtime.Binding to the Changed event of one closed GroupedDetailsBrowser
/// type, whose five type arguments pair broker API performer-album types with client model types.
/// subscribe and unsubscribe take the target as object and cast it, so a target of another type
/// throws InvalidCastException. Both build the handler the same way, so unsubscribe detaches
/// exactly what subscribe attached when it is given the same binding instance.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_GroupedDetailsBrowser_bt_5l_Zalsabex_Broker_Api_PerformerAlbumsBrowser_c_Zalsabex_Broker_Api_PerformerAlbumsGroup_c_Zalsabex_Client_Models_PerformerAlbumsGroup_c_Zalsabex_Broker_Api_AlbumBrowserItem_c_Zalsabex_Client_Models_AlbumBrowserItem_l
{
	/// <summary>
	/// Looks up the binding's instance method Handler1 that takes one object, whether public or
	/// not, and binds it to this binding as an Action of the browser type. CreateDelegate accepts
	/// the object parameter because the browser type is a reference type. After this, each raise of
	/// Changed calls Handler1 with the value the event passes.
	/// </summary>
	public static void subscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Client.Models.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem>)target). Changed += (System.Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Client.Models.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem>>)System.Delegate. CreateDelegate( typeof(System.Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Client.Models.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem>>), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

	/// <summary>
	/// Builds a fresh delegate instead of keeping the one from subscribe. Removal still finds the
	/// earlier one because delegates with the same target and method compare equal.
	/// </summary>
	public static void unsubscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Client.Models.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem>)target). Changed -= (System.Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Client.Models.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem>>)System.Delegate. CreateDelegate( typeof(System.Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Client.Models.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem>>), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

}
