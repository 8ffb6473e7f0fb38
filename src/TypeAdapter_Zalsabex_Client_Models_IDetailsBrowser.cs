/// <summary>
/// Lets the Zendazo runtime read selection state from any IDetailsBrowser and find its selection
/// methods by reflection. It has three getters (selected_count, items, all_selected), each wrapped
/// with binding.MakeDynamic. Five lookups on the interface type each return a one-element
/// MethodBase array. Because the target is cast to the interface, any class that implements
/// IDetailsBrowser can be used.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_IDetailsBrowser
{
	/// <summary>
	/// Reads SelectedCount through the interface and wraps it.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_selected_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.IDetailsBrowser)target). SelectedCount );
	public static Zendazo.Runtime.Value property_get_items( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.IDetailsBrowser)target). Items );
	public static Zendazo.Runtime.Value property_get_all_selected( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.IDetailsBrowser)target). AllSelected );
	
	/// <summary>
	/// Matches SelectToggle(IDetailsBrowserItem, bool) on the interface. Parameter order and types
	/// must match exactly, or GetMethod returns null.
	/// </summary>
	public static System.Reflection.MethodBase[] method_select_toggle()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.IDetailsBrowser). GetMethod("SelectToggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Client.Models.IDetailsBrowserItem), typeof(bool) }, null);
		return methods;
	}
	
	/// <summary>
	/// Matches SelectRange with two IDetailsBrowserItem arguments followed by a bool, in that
	/// order.
	/// </summary>
	public static System.Reflection.MethodBase[] method_select_range()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.IDetailsBrowser). GetMethod("SelectRange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(Zalsabex.Client.Models.IDetailsBrowserItem), typeof(Zalsabex.Client.Models.IDetailsBrowserItem), typeof(bool) }, null);
		return methods;
	}
	
	/// <summary>
	/// Only the parameterless SelectNone matches. SelectAll and Discard below are looked up the
	/// same way.
	/// </summary>
	public static System.Reflection.MethodBase[] method_select_none()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.IDetailsBrowser). GetMethod("SelectNone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
		return methods;
	}
	
	public static System.Reflection.MethodBase[] method_select_all()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.IDetailsBrowser). GetMethod("SelectAll", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
		return methods;
	}
	
	public static System.Reflection.MethodBase[] method_discard()
	{
		System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
		methods[ 0] = typeof(Zalsabex.Client.Models.IDetailsBrowser). GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
		return methods;
	}
	
}
