/*
 * Connects the Zendazo runtime to a VirtualBrowser closed over WorkLite, WorkBase, WorkFocus and
 * VirtualWorkLiteQuery. The focus getter casts and wraps the focus property through
 * Binding.MakeDynamic. The three method_ members resolve methods on the closed type by name and
 * parameter types, each returning a one-element MethodBase array. subscribe and unsubscribe add
 * and remove a delegate to Binding.Handler1 on the Changed event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_WorkLite_c_Zalsabex_Broker_Api_WorkBase_c_Zalsabex_Client_Models_WorkFocus_c_Zalsabex_Broker_Api_VirtualWorkLiteQuery_l
{
	/// <summary>
	/// The cast is to the fully closed generic type, so the object must have exactly these four
	/// type arguments.
	/// </summary>
	public static Value property_get_focus(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Client.Models.WorkFocus, Zalsabex.Broker.Api.VirtualWorkLiteQuery>)o).property_focus);}
	/// <summary>
	/// Finds a public or non-public instance method whose only parameter is
	/// Action&lt;VirtualBrowserBase&gt;. A missing method yields an array holding null.
	/// </summary>
	public static  MethodBase[] method_unregister_on_refresh() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Client.Models.WorkFocus, Zalsabex.Broker.Api.VirtualWorkLiteQuery>).GetMethod("method_unregister_on_refresh", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};}
	public static  MethodBase[] method_register_on_refresh() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Client.Models.WorkFocus, Zalsabex.Broker.Api.VirtualWorkLiteQuery>).GetMethod("method_register_on_refresh", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};}
	/// <summary>
	/// The parameter type Action&lt;IList&lt;WorkBase&gt;&gt; is part of the match. A method with
	/// the same name but another list element type would not be found.
	/// </summary>
	public static  MethodBase[] method_get_selected_items() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Client.Models.WorkFocus, Zalsabex.Broker.Api.VirtualWorkLiteQuery>).GetMethod("method_get_selected_items", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<IList<Zalsabex.Broker.Api.WorkBase>>)}, null)};}
	/// <summary>
	/// CreateDelegate binds Handler1, which takes object, to b and returns an
	/// Action&lt;VirtualBrowserBase&gt;, which is valid because the browser argument converts to
	/// object. Repeated calls stack repeated handlers.
	/// </summary>
	public static void subscribe(Binding b, object o) {((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Client.Models.WorkFocus, Zalsabex.Broker.Api.VirtualWorkLiteQuery>)o).Changed += (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Binding).GetMethod("Handler1", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(object)}, null));}
	/// <summary>
	/// The freshly built delegate equals the one subscribed because both share target b and method
	/// Handler1, so one matching handler is removed.
	/// </summary>
	public static void unsubscribe(Binding b, object o) {((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Client.Models.WorkFocus, Zalsabex.Broker.Api.VirtualWorkLiteQuery>)o).Changed -= (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Binding).GetMethod("Handler1", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(object)}, null));}
}

} /* Broo */
