/*
 * Connects the Zendazo runtime to a VirtualBrowser closed over PerformerLite, PerformerBase,
 * PerformerFocus and VirtualPerformerLiteQuery. property_get_focus reads the focus property and
 * wraps it through Binding.MakeDynamic. The method_ members return one-element MethodBase arrays
 * found by reflection on that exact closed generic type. subscribe hooks Binding.Handler1 onto the
 * browser's Changed event and unsubscribe takes it off again. No state is kept here, so each call
 * repeats its cast or its reflection lookup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_PerformerLite_c_Zalsabex_Broker_Api_PerformerBase_c_Zalsabex_Client_Models_PerformerFocus_c_Zalsabex_Broker_Api_VirtualPerformerLiteQuery_l
{
	/// <summary>
	/// Casting to the closed generic type means a VirtualBrowser with other type arguments fails
	/// with InvalidCastException, even if it shares the same base.
	/// </summary>
	public static Value property_get_focus(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Broker.Api.VirtualPerformerLiteQuery>)o).property_focus);}
	/// <summary>
	/// The lookup asks for an instance method taking exactly one Action&lt;VirtualBrowserBase&gt;,
	/// public or not. When nothing matches, the returned array holds a single null rather than
	/// being empty.
	/// </summary>
	public static  MethodBase[] method_unregister_on_refresh() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Broker.Api.VirtualPerformerLiteQuery>).GetMethod("method_unregister_on_refresh", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};}
	public static  MethodBase[] method_register_on_refresh() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Broker.Api.VirtualPerformerLiteQuery>).GetMethod("method_register_on_refresh", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};}
	/// <summary>
	/// The selected-items callback is typed over IList&lt;PerformerBase&gt;, matching the second
	/// type argument. That is the parameter type used to pick the method.
	/// </summary>
	public static  MethodBase[] method_get_selected_items() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Broker.Api.VirtualPerformerLiteQuery>).GetMethod("method_get_selected_items", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<IList<Zalsabex.Broker.Api.PerformerBase>>)}, null)};}
	/// <summary>
	/// Handler1 is looked up on Binding with one object parameter and bound to this Binding
	/// instance. It is then attached to Changed, so each raise of the event calls Handler1 on b
	/// with the browser as its argument.
	/// </summary>
	public static void subscribe(Binding b, object o) {((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Broker.Api.VirtualPerformerLiteQuery>)o).Changed += (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Binding).GetMethod("Handler1", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(object)}, null));}
	/// <summary>
	/// Removal works with a newly created delegate because delegate equality checks target and
	/// method. Each call removes at most one earlier subscription for the same Binding.
	/// </summary>
	public static void unsubscribe(Binding b, object o) {((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Broker.Api.VirtualPerformerLiteQuery>)o).Changed -= (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Binding).GetMethod("Handler1", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(object)}, null));}
}

} /* Broo */
