/*
 * Lets the Zendazo runtime read the state and item members of a FilterableItem<string>: each
 * getter casts the untyped target and wraps the value with binding.MakeDynamic, so a target of
 * another type throws InvalidCastException.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_FilterableItem_bt_1l_System_String_l
{
	
	public static global::Zendazo.Runtime.Value property_get_state(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.FilterableItem<string>)arg1).property_state);
	}
	
	public static global::Zendazo.Runtime.Value property_get_item(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.FilterableItem<string>)arg1).property_item);
	}
}
