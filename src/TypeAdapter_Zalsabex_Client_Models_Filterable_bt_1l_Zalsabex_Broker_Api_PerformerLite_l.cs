/// <summary>
/// Exposes Filterable&lt;PerformerLite&gt; to the Zendazo runtime. Two getters (items, can_invert)
/// wrap values with binding.MakeDynamic. The method_* and constmethod_* members return one-element
/// arrays holding a MethodBase found by reflection, so the runtime can call the filter's
/// operations. subscribe and unsubscribe attach and detach the binding's Handler1 on Changed.
/// IsSelected and IsRequired have both a method_ and a constmethod_ entry. Select, Invert, Deselect
/// and Clear have only a method_ entry.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Filterable_bt_1l_Zalsabex_Broker_Api_PerformerLite_l
{
	/// <summary>
	/// Casts the target and wraps its Items value for the runtime.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_items( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>)target). Items );
	/// <summary>
	/// Wraps CanInvert. The value comes from the filter, not from a check of whether the Invert
	/// method exists.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_can_invert( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>)target). CanInvert );
	
	/// <summary>
	/// Finds the instance method IsSelected that takes exactly one PerformerLite, including
	/// non-public ones. If no overload matches, GetMethod returns null and the array's only slot is
	/// null.
	/// </summary>
	public static System.Reflection.MethodBase[] method_is_selected()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("IsSelected", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// Performs the same lookup as method_is_selected and yields the same MethodBase.
	/// </summary>
	public static System.Reflection.MethodBase[] constmethod_is_selected()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("IsSelected", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// Finds IsRequired(PerformerLite) the same way as IsSelected.
	/// </summary>
	public static System.Reflection.MethodBase[] method_is_required()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("IsRequired", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// Mirrors method_is_required with an identical lookup.
	/// </summary>
	public static System.Reflection.MethodBase[] constmethod_is_required()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("IsRequired", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// Finds Select(PerformerLite). Select, Invert and Deselect all take one PerformerLite
	/// parameter.
	/// </summary>
	public static System.Reflection.MethodBase[] method_select()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("Select", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// Finds Invert with a single PerformerLite parameter.
	/// </summary>
	public static System.Reflection.MethodBase[] method_invert()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("Invert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// Finds Deselect(PerformerLite).
	/// </summary>
	public static System.Reflection.MethodBase[] method_deselect()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("Deselect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methods;
	}
	
	/// <summary>
	/// The empty Type array matches only a parameterless Clear. An overload that takes arguments
	/// would not be found here.
	/// </summary>
	public static System.Reflection.MethodBase[] method_clear()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>). GetMethod("Clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
		return methods;
	}
	
	/// <summary>
	/// Binds the binding's Handler1(object) as an Action&lt;Filterable&lt;PerformerLite&gt;&gt; and
	/// adds it to Changed.
	/// </summary>
	public static void subscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>)target). Changed += (System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>>)System.Delegate. CreateDelegate( typeof(System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>>), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

	/// <summary>
	/// Removes a freshly built but equal delegate, undoing subscribe for the same binding.
	/// </summary>
	public static void unsubscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>)target). Changed -= (System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>>)System.Delegate. CreateDelegate( typeof(System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.PerformerLite>>), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

}
