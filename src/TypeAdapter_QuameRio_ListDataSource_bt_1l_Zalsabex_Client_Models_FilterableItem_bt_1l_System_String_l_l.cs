/*
 * Exposes a ListDataSource of FilterableItem<string> to the Zendazo runtime through static entry
 * points that each receive the Binding and the target as an untyped object. Reads cast the target
 * to the list type and pass the member value through binding.MakeDynamic. Method lookups return
 * reflected MethodBase arrays and call nothing themselves. subscribe and unsubscribe attach and
 * detach the binding's Handler1 on the list's Changed event, so they belong in matching pairs.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Client.Models;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FilterableItem_bt_1l_System_String_l_l
{
	
	/// <summary>
	/// A target of another type fails the cast with InvalidCastException, and a null target throws
	/// before any count is read.
	/// </summary>
	public static global::Zendazo.Runtime.Value property_get_count(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<string>>)arg1).property_count);
	}
	
	/// <summary>
	/// This and constmethod_index_of do the same search, for an instance method named
	/// constmethod_index_of with exactly one FilterableItem&lt;string&gt; parameter; if nothing
	/// matches, GetMethod gives null and that null fills the single slot.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_index_of()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<string>>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FilterableItem<string>) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] constmethod_index_of()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<string>>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FilterableItem<string>) }, null);
		return result;
	}
	
	public static global::Zendazo.Runtime.Value subscript_get(Binding binding, object arg1, global::Zendazo.Runtime.Value arg2)
	{
		// The index goes through CoerceValue before the call, so a script value holding 2 reaches
		// subscript_get as the int 2.
		return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<string>>)arg1).subscript_get((int)binding.CoerceValue(arg2, typeof(int))));
	}
	
	public static void subscribe(Binding binding, object arg1)
	{
		var this1 = ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<string>>)arg1);
		// The delegate is bound to this binding instance as its target; if Handler1(object) is not
		// found, CreateDelegate throws ArgumentNullException.
		this1.Changed += (DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding binding, object arg1)
	{
		var this1 = ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<string>>)arg1);
		// A newly built delegate still removes the one subscribe added, because delegates compare
		// equal by target and method; subscribing twice adds two handlers and each unsubscribe
		// removes only one.
		this1.Changed -= (DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
}
