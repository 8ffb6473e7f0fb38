/*
 * Connects the Zendazo runtime to a VirtualBrowser closed over AlbumLite, AlbumBase, AlbumFocus
 * and VirtualAlbumLiteQuery. The focus getter casts the object and wraps its focus property with
 * Binding.MakeDynamic. The three method_ members find instance methods of that closed type by name
 * and exact parameter list through reflection, and each returns a one-element MethodBase array.
 * subscribe and unsubscribe attach and detach a Binding handler on the browser's Changed event. A
 * handler added with one Binding and object is removed only by unsubscribe with the same pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_AlbumLite_c_Zalsabex_Broker_Api_AlbumBase_c_Zalsabex_Client_Models_AlbumFocus_c_Zalsabex_Broker_Api_VirtualAlbumLiteQuery_l
{
	public static Value property_get_focus(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Broker.Api.VirtualAlbumLiteQuery>)o).property_focus);}
	/// <summary>
	/// NonPublic is included in the binding flags, so the lookup also finds a private or internal
	/// method. The parameter list must be exactly one Action&lt;VirtualBrowserBase&gt;. If no
	/// method matches, GetMethod returns null and the array's single element is null.
	/// </summary>
	public static  MethodBase[] method_unregister_on_refresh() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Broker.Api.VirtualAlbumLiteQuery>).GetMethod("method_unregister_on_refresh", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};}
	public static  MethodBase[] method_register_on_refresh() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Broker.Api.VirtualAlbumLiteQuery>).GetMethod("method_register_on_refresh", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};}
	/// <summary>
	/// The callback is an Action over an IList of AlbumBase, the second type argument, not
	/// AlbumLite. A lookup written with any other element type would not match.
	/// </summary>
	public static  MethodBase[] method_get_selected_items() {return new MethodBase[]{ typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Broker.Api.VirtualAlbumLiteQuery>).GetMethod("method_get_selected_items", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(Action<IList<Zalsabex.Broker.Api.AlbumBase>>)}, null)};}
	/// <summary>
	/// Builds a delegate bound to b for Binding's instance method Handler1, which takes an object.
	/// An Action&lt;VirtualBrowserBase&gt; can wrap it because its VirtualBrowserBase argument
	/// converts to object. Subscribing twice with the same Binding adds the handler twice.
	/// </summary>
	public static void subscribe(Binding b, object o) {((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Broker.Api.VirtualAlbumLiteQuery>)o).Changed += (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Binding).GetMethod("Handler1", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(object)}, null));}
	/// <summary>
	/// A new delegate is built here, but delegates compare equal by target and method. That lets -=
	/// remove one handler added by subscribe; if none was added, Changed is left unchanged.
	/// </summary>
	public static void unsubscribe(Binding b, object o) {((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Broker.Api.VirtualAlbumLiteQuery>)o).Changed -= (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Binding).GetMethod("Handler1", BindingFlags.Public| BindingFlags.NonPublic| BindingFlags.Instance, null, new Type[]{typeof(object)}, null));}
}

} /* Broo */
