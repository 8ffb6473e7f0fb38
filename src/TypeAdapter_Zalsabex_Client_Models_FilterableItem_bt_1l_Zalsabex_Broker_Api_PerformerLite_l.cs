/// <summary>
/// Exposes two values of FilterableItem&lt;PerformerLite&gt; to the Zendazo runtime as dynamic
/// Values: its property_state member as state and its property_item member as item.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l
{
	public static Zendazo.Runtime.Value property_get_state( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>)target). property_state );
	public static Zendazo.Runtime.Value property_get_item( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>)target). property_item );
	
}
