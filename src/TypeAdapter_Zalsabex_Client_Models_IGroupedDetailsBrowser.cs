/// <summary>
/// Exposes IGroupedDetailsBrowser to the Zendazo runtime: ItemCount and Groups as dynamic Values,
/// plus a reflection lookup of its parameterless Discard method, returned as a one-element
/// MethodBase array.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_IGroupedDetailsBrowser
{
	public static Zendazo.Runtime.Value property_get_item_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.IGroupedDetailsBrowser)target). ItemCount );
	public static Zendazo.Runtime.Value property_get_groups( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.IGroupedDetailsBrowser)target). Groups );
	
	/// <summary>
	/// Searches the IGroupedDetailsBrowser interface type itself, so the MethodBase is the
	/// interface member, which the runtime can call on any implementing object.
	/// </summary>
	public static System.Reflection.MethodBase[] method_discard()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.IGroupedDetailsBrowser). GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
		return methods;
	}
	
}
