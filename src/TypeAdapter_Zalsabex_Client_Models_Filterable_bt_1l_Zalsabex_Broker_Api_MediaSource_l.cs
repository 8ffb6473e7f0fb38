/*
 * Exposes a Filterable<MediaSource> selection model to the Zendazo runtime. Items and CanInvert
 * are read by casting the untyped target and passing the value through binding.MakeDynamic.
 * IsSelected, IsRequired, Select, Invert, Deselect and Clear are never invoked here: each lookup
 * returns a one-element MethodBase array for the runtime to call, and only the two query methods
 * also get a constmethod_ lookup. subscribe and unsubscribe put the binding's Handler1 on and off
 * the Changed event and should be called in matching pairs.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_Filterable_bt_1l_Zalsabex_Broker_Api_MediaSource_l
{
	
	/// <summary>
	/// Casting a target of another type throws InvalidCastException, and a null target throws
	/// before Items is read.
	/// </summary>
	public static global::Zendazo.Runtime.Value property_get_items(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>)arg1).Items);
	}
	
	public static global::Zendazo.Runtime.Value property_get_can_invert(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>)arg1).CanInvert);
	}
	
	/// <summary>
	/// Public and non-public instance methods are searched for IsSelected with exactly one
	/// MediaSource parameter; a failed match makes GetMethod return null, which is what the array
	/// then holds.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_is_selected()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("IsSelected", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	/// <summary>
	/// Repeats the method_is_selected search under the constmethod_ name.
	/// </summary>
	public static global::System.Reflection.MethodBase[] constmethod_is_selected()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("IsSelected", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	/// <summary>
	/// IsRequired is matched by name and by its one MediaSource parameter, in the same way.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_is_required()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("IsRequired", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	/// <summary>
	/// Repeats the method_is_required search under the constmethod_ name.
	/// </summary>
	public static global::System.Reflection.MethodBase[] constmethod_is_required()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("IsRequired", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	/// <summary>
	/// Select, Invert and Deselect each match exactly one MediaSource parameter, and none of them
	/// has a constmethod_ lookup.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_select()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("Select", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] method_invert()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("Invert", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] method_deselect()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("Deselect", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] method_clear()
	{
		var result = new global::System.Reflection.MethodBase[1];
		// Passing Type.EmptyTypes finds only a Clear with no parameters; a Clear overload with
		// arguments would be skipped.
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>).GetMethod("Clear", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, Type.EmptyTypes, null);
		return result;
	}
	
	public static void subscribe(Binding binding, object arg1)
	{
		var this1 = ((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>)arg1);
		// The delegate is bound to this binding instance, so Handler1 runs on it;
		// Action<Filterable<MediaSource>> can use a method with an object parameter only because
		// the event argument reaches object by reference conversion. A missing Handler1 leaves
		// GetMethod null and makes CreateDelegate throw ArgumentNullException.
		this1.Changed += (Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>>)global::System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>>), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding binding, object arg1)
	{
		var this1 = ((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>)arg1);
		// Detaching with a new delegate works because equality compares target and method,
		// matching what subscribe attached; if subscribe ran twice, the event keeps one copy until
		// a second unsubscribe.
		this1.Changed -= (Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>>)global::System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.MediaSource>>), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
}
