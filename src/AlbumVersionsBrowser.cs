/*
 * Connects the album-versions browser types to the Zendazo runtime's binding layer through static
 * adapter functions. Property getters cast the incoming object to the concrete model type and pass
 * one member's current value to Binding.MakeDynamic, which returns it as a runtime Value. The
 * method and constmethod functions each build a one-element MethodBase array by reflecting over
 * the closed Browser type for an instance method with a given name and exact parameter list.
 * subscribe and unsubscribe add and remove the binding's Handler1 on the browser's Changed event,
 * and a detach only matches when called with the same binding and browser as the attach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	/// <summary>
	/// Exposes the album-versions browser's stats; the list members come from the generic browser
	/// adapter below.
	/// </summary>
	public static class TypeAdapter_Zalsabex_Client_Models_AlbumVersionsBrowser
	{		
		/// <summary>
		/// The caller passes the model object as _struct; any other type makes the cast throw
		/// InvalidCastException, and a null _struct throws on member access.
		/// </summary>
		public static global::Zendazo.Runtime.Value property_get_stats (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// property_stats is read afresh on each call, so the Value reflects the stats at the
			// moment of the read; nothing is cached in the adapter.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.AlbumVersionsBrowser)_struct).property_stats));
		}			
	}
	
	/// <summary>
	/// Adapter for the album-version browser, keyed by its closed generic type.
	/// </summary>
	public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_AlbumLiteVersions_c_Zalsabex_Client_Models_AlbumFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_AlbumLiteVersions_c_Zalsabex_Client_Models_AlbumFocus_l_l
	{			
		/// <summary>
		/// The cast names the full closed Browser type, so a browser built over other type
		/// arguments fails the cast even when it has the same members.
		/// </summary>
		public static global::Zendazo.Runtime.Value property_get_focus (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>)_struct).property_focus));
		}			
		public static global::Zendazo.Runtime.Value property_get_items (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// Hands over whatever property_items holds at the call; the adapter keeps no reference
			// to it.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>)_struct).property_items));
		}				
		/// <summary>
		/// Both this lookup and the const variant resolve to constmethod_get_all_items.
		/// </summary>
		public static System.Reflection.MethodBase[] method_get_all_items ()
		{
			// Each call allocates a new array and repeats the reflection lookup; no result is kept
			// between calls.
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// The empty Type array matches only a parameterless method, and the flags omit
			// BindingFlags.Static, so a static member of that name is not found; on either miss
			// GetMethod returns null and m[0] stays null.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod ("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}
		
		/// <summary>
		/// A separate entry point doing the same lookup as method_get_all_items; a change to the
		/// target name or flags has to be made in both to keep them resolving alike.
		/// </summary>
		public static System.Reflection.MethodBase[] constmethod_get_all_items ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod ("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}			
		/// <summary>
		/// The callback parameter type must be exactly an action over a list of AlbumLiteVersions,
		/// or the lookup returns null.
		/// </summary>
		public static System.Reflection.MethodBase[] method_get_selected_items ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// Unlike the other lookups in this class, this one searches for a member named method_
			// rather than constmethod_, and it is the only one with a parameter.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod ("method_get_selected_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLiteVersions>>)}, null));
			// The array is returned even when its entry is null, so a caller must check m[0]
			// before invoking it.
			return m;
		}			
		/// <summary>
		/// Resolves to constmethod_get_selected_elements, the same member as the const lookup
		/// below.
		/// </summary>
		public static System.Reflection.MethodBase[] method_get_selected_elements ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// No arguments are expected, so an overload of constmethod_get_selected_elements that
			// takes parameters is skipped.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod ("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}
		
		/// <summary>
		/// Must stay in step with method_get_selected_elements above: both search for the same name
		/// with the same flags and empty parameter list.
		/// </summary>
		public static System.Reflection.MethodBase[] constmethod_get_selected_elements ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod ("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}			
		/// <summary>
		/// Handler1 must exist on Binding with one object parameter; without it CreateDelegate
		/// throws when the view binds.
		/// </summary>
		public static void subscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>) (_obj)).Changed += (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), _binding, typeof (global::Zendazo.Runtime.Binding).GetMethod ("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (object)}, null));
		}			
					
		/// <summary>
		/// The rebuilt delegate equals the one added, so the same binding's handler is removed.
		/// </summary>
		public static void unsubscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>) (_obj)).Changed -= (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), _binding, typeof (global::Zendazo.Runtime.Binding).GetMethod ("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (object)}, null));
		}			
	}
