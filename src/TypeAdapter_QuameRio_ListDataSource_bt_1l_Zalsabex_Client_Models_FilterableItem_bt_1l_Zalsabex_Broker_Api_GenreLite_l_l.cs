/*
 * Bridges a ListDataSource of FilterableItem<GenreLite> to the Zendazo runtime: every entry point
 * gets the Binding plus an untyped target and casts it to that list type. count and indexed items
 * are read and wrapped with binding.MakeDynamic, the index_of lookups return reflected methods for
 * the runtime to call, and subscribe and unsubscribe add and remove the binding's Handler1 on the
 * Changed event, so each subscribe needs a later unsubscribe.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_GenreLite_l_l
{
	
	/// <summary>
	/// Throws InvalidCastException for a target of another type and throws for a null target before
	/// reading the count.
	/// </summary>
	public static global::Zendazo.Runtime.Value property_get_count(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>>)arg1).property_count);
	}
	
	/// <summary>
	/// Searches public and non-public instance methods for the name constmethod_index_of with a
	/// parameter list of exactly one FilterableItem&lt;GenreLite&gt;; constmethod_index_of below
	/// runs the identical search, and a failed match leaves null in the one-element array.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_index_of()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] constmethod_index_of()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>) }, null);
		return result;
	}
	
	public static global::Zendazo.Runtime.Value subscript_get(Binding binding, object arg1, global::Zendazo.Runtime.Value arg2)
	{
		// CoerceValue turns the script index into an int first, so a value holding 0 reads the
		// first element through subscript_get(0).
		return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>>)arg1).subscript_get((int)binding.CoerceValue(arg2, typeof(int))));
	}
	
	public static void subscribe(Binding binding, object arg1)
	{
		var this1 = ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>>)arg1);
		// CreateDelegate makes the binding the delegate's target, so the handler runs on this
		// Binding; a missing Handler1(object) makes GetMethod return null and CreateDelegate throw
		// ArgumentNullException.
		this1.Changed += (DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding binding, object arg1)
	{
		var this1 = ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.GenreLite>>)arg1);
		// Removal matches on target and method, so this fresh delegate detaches the one subscribe
		// attached; two subscribes leave two handlers, and one unsubscribe removes just one of
		// them.
		this1.Changed -= (DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
}
