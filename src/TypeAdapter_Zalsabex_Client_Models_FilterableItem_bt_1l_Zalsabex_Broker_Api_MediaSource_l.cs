/*
 * Gives the Zendazo runtime the state and item values of a FilterableItem<MediaSource> by casting
 * the untyped target and wrapping each member through binding.MakeDynamic; a wrong-typed target
 * throws InvalidCastException.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_MediaSource_l
{
	
	public static global::Zendazo.Runtime.Value property_get_state(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>)arg1).property_state);
	}
	
	public static global::Zendazo.Runtime.Value property_get_item(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>)arg1).property_item);
	}
}
