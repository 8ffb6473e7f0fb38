/*
 * Exposes a Filterable<GenreLite> selection model to the Zendazo runtime. Items and CanInvert are
 * read by casting the untyped target and wrapping the value with binding.MakeDynamic. The
 * selection operations (IsSelected, IsRequired, Select, Invert, Deselect, Clear) are not called
 * here; each lookup returns a one-element MethodBase array for the runtime to invoke, and only
 * IsSelected and IsRequired also have a constmethod_ lookup. subscribe and unsubscribe attach and
 * detach the binding's Handler1 on the Changed event and should be paired.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_Filterable_bt_1l_Zalsabex_Broker_Api_GenreLite_l
{
	
	/// <summary>
	/// A target of another type fails the cast with InvalidCastException, and a null target throws
	/// before Items is read.
	/// </summary>
	public static global::Zendazo.Runtime.Value property_get_items(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>)arg1).Items);
	}
	
	public static global::Zendazo.Runtime.Value property_get_can_invert(Binding binding, object arg1)
	{
		return binding.MakeDynamic(((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>)arg1).CanInvert);
	}
	
	/// <summary>
	/// The search covers public and non-public instance methods and matches the parameter list
	/// exactly, one GenreLite; if no overload matches, GetMethod returns null and the array holds
	/// that null.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_is_selected()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("IsSelected", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	/// <summary>
	/// Same search as method_is_selected, returned under the constmethod_ name.
	/// </summary>
	public static global::System.Reflection.MethodBase[] constmethod_is_selected()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("IsSelected", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	/// <summary>
	/// IsRequired is found the same way, by its exact single GenreLite parameter.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_is_required()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("IsRequired", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	/// <summary>
	/// Same search as method_is_required, under the constmethod_ name.
	/// </summary>
	public static global::System.Reflection.MethodBase[] constmethod_is_required()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("IsRequired", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	/// <summary>
	/// Select, Invert and Deselect below each take exactly one GenreLite, and none of the three has
	/// a constmethod_ lookup.
	/// </summary>
	public static global::System.Reflection.MethodBase[] method_select()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("Select", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] method_invert()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("Invert", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] method_deselect()
	{
		var result = new global::System.Reflection.MethodBase[1];
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("Deselect", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.GenreLite) }, null);
		return result;
	}
	
	public static global::System.Reflection.MethodBase[] method_clear()
	{
		var result = new global::System.Reflection.MethodBase[1];
		// Type.EmptyTypes restricts the match to a parameterless Clear; an overload that takes
		// arguments would not be found.
		result[0] = typeof(global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>).GetMethod("Clear", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, Type.EmptyTypes, null);
		return result;
	}
	
	public static void subscribe(Binding binding, object arg1)
	{
		var this1 = ((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>)arg1);
		// CreateDelegate binds Handler1 to this binding instance, so the binding becomes the
		// delegate's target; an Action<Filterable<GenreLite>> can point at Handler1's object
		// parameter only because the event argument converts to object by reference. If Handler1
		// is not found, CreateDelegate throws ArgumentNullException.
		this1.Changed += (Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>>)global::System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>>), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding binding, object arg1)
	{
		var this1 = ((global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>)arg1);
		// Removal works with a freshly built delegate because delegate equality compares target
		// and method, so it matches the one subscribe added; a second subscribe adds a second
		// copy, which needs its own unsubscribe.
		this1.Changed -= (Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>>)global::System.Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Client.Models.Filterable<global::Zalsabex.Broker.Api.GenreLite>>), binding, typeof(Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
	}
}
