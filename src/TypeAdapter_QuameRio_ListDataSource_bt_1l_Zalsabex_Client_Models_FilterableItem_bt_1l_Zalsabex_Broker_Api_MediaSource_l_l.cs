/*
 * Gives the Zendazo runtime access to a ListDataSource of FilterableItem<MediaSource>, casting the
 * untyped target in every entry point. Getters for count and indexed items wrap their result with
 * binding.MakeDynamic, the index_of entries return reflected MethodBase arrays rather than
 * invoking anything, and subscribe and unsubscribe hook the binding's Handler1 onto and off the
 * Changed event, so calls to them should be balanced.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_MediaSource_l_l
{
	
	/// <summary>
	/// A target that is not this list type throws InvalidCastException, and a null target throws
	/// before the count is read.
	/// </summary>
	public static global::Zendazo.Runtime.Value property_get_count(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>>)arg1).property_count);
	}
	
	/// <summary>
	/// Finds an instance method, public or not, named constmethod_index_of whose only parameter is
	/// a FilterableItem&lt;MediaSource&gt;; the same search is repeated in constmethod_index_of,
	/// and if it fails the single array slot holds null.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_index_of()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] constmethod_index_of()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>) }, null);
		return result;
	}
	
	public static global::Zendazo.Runtime.Value subscript_get(Binding binding, object arg1, global::Zendazo.Runtime.Value arg2)
	{
		// The index passes through CoerceValue and is cast to int, so a script value of 3 becomes
		// the call subscript_get(3).
		return binding.MakeDynamic(((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>>)arg1).subscript_get((int)binding.CoerceValue(arg2, typeof(int))));
	}
	
	public static void subscribe(Binding binding, object arg1)
	{
		var this1 = ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>>)arg1);
		// Handler1 is bound to this binding instance; if no Handler1 taking one object exists,
		// GetMethod yields null and CreateDelegate throws ArgumentNullException.
		this1.Changed += (DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding binding, object arg1)
	{
		var this1 = ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FilterableItem<global::Zalsabex.Broker.Api.MediaSource>>)arg1);
		// The new delegate equals the subscribed one because both share target and method, so
		// removal works; each earlier subscribe needs its own unsubscribe.
		this1.Changed -= (DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
}
