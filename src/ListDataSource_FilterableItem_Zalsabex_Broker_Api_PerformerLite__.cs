/// <summary>
/// Exposes a QuameRio.ListDataSource of FilterableItem&lt;PerformerLite&gt; to the Zendazo runtime.
/// It offers a count getter, an integer subscript, reflection lookups for index_of, and attach and
/// detach of the Changed event to the binding's Handler1. Every member casts the untyped target to
/// the list type first. Values going out are wrapped with binding.MakeDynamic, and values coming in
/// are converted with binding.CoerceValue.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l_l
{
	/// <summary>
	/// Reads the list's property_count member and hands it to MakeDynamic, which returns it as a
	/// runtime Value.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>>)target).property_count );
	
	/// <summary>
	/// Returns a one-element array holding the instance method named constmethod_index_of that
	/// takes a FilterableItem&lt;PerformerLite&gt;. If no such method exists, GetMethod returns
	/// null and the array holds that null.
	/// </summary>
	public static System.Reflection.MethodBase[] method_index_of()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>>). GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>) }, null);
		return methods;
	}
	
	/// <summary>
	/// Performs the same lookup as method_index_of, so both entries resolve to the same MethodBase.
	/// </summary>
	public static System.Reflection.MethodBase[] constmethod_index_of()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>>). GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>) }, null);
		return methods;
	}
	
	/// <summary>
	/// Coerces arg1 to Int32 and unboxes it, then indexes the list with it. A coerced value that is
	/// not an Int32 makes the unboxing cast throw before the list is read.
	/// </summary>
	public static Zendazo.Runtime.Value subscript_get( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value arg1 )
		=> binding. MakeDynamic( ((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>>)target). subscript_get(
			(System.Int32)binding. CoerceValue( arg1, typeof(System.Int32))) );

	/// <summary>
	/// Binds the binding's Handler1(object) to the list's Changed event as a
	/// System.DataSourceChangedDelegate.
	/// </summary>
	public static void subscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>>)target). Changed += (System.DataSourceChangedDelegate)System.Delegate. CreateDelegate( typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

	/// <summary>
	/// Detaches the handler by rebuilding an equal delegate from the same binding and method.
	/// </summary>
	public static void unsubscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.PerformerLite>>)target). Changed -= (System.DataSourceChangedDelegate)System.Delegate. CreateDelegate( typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

}
