/*
 * Exposes models to a view-binding runtime through static adapter classes. Property getters cast
 * the bound object to the model type and hand the current value to Binding.MakeDynamic. Method
 * lookups return the model's instance methods found by reflection. subscribe and unsubscribe
 * attach and detach the binding's Handler1 on the model's Changed event. Nothing is cached: each
 * getter reads the model at call time, and each lookup repeats the reflection search. subscribe
 * and unsubscribe must be paired with the same binding and object so that the handler added is the
 * one removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

	/// <summary>
	/// Read-only adapter: every property here has a getter and no setter, so views cannot write
	/// these values.
	/// </summary>
	public static class TypeAdapter_Zalsabex_Client_Models_ExplicitTagItemBrowser
	{		
		/// <summary>
		/// Each getter casts the bound object, so passing any other type throws an
		/// InvalidCastException.
		/// </summary>
		public static global::Zendazo.Runtime.Value property_get_work_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// WorkCount is read only when the binding asks for it, so the view sees a changed
			// count only after it reads this property again.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).WorkCount));
		}			
		public static global::Zendazo.Runtime.Value property_get_track_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// TrackCount follows the same cast-then-read path, so a null _struct throws a
			// NullReferenceException once the cast has passed.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).TrackCount));
		}			
		public static global::Zendazo.Runtime.Value property_get_tag_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).TagCount));
		}			
		public static global::Zendazo.Runtime.Value property_get_playlist_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).PlaylistCount));
		}			
		public static global::Zendazo.Runtime.Value property_get_performer_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).PerformerCount));
		}			
		public static global::Zendazo.Runtime.Value property_get_genre_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).GenreCount));
		}			
		/// <summary>
		/// Deleted goes through the same path as the counts. Whatever type the model declares is
		/// passed straight to MakeDynamic, with no conversion done here.
		/// </summary>
		public static global::Zendazo.Runtime.Value property_get_deleted (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).Deleted));
		}			
		public static global::Zendazo.Runtime.Value property_get_composer_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).ComposerCount));
		}			
		public static global::Zendazo.Runtime.Value property_get_album_count (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// AlbumCount is the last of the nine getters. A model property with no getter of this
			// shape cannot be read through this adapter.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.ExplicitTagItemBrowser)_struct).AlbumCount));
		}			
	}
	
	/// <summary>
	/// Adapter for the tag browser, keyed by its closed generic type; the same member set is
	/// repeated for the album-version and performer-work browsers.
	/// </summary>
	public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_TagItem_c_Zalsabex_Client_Models_TagItemFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_TagItem_c_Zalsabex_Client_Models_TagItemFocus_l_l
	{			
		public static global::Zendazo.Runtime.Value property_get_focus (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// The cast names all three type arguments, including the nested Element type. An
			// object built with any other arguments fails the cast and throws
			// InvalidCastException.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>)_struct).property_focus));
		}			
		public static global::Zendazo.Runtime.Value property_get_items (global::Zendazo.Runtime.Binding _binding, object _struct)
		{
			// property_items is read on each call like property_focus. The adapter holds no
			// reference to the returned collection.
			return _binding.MakeDynamic ((((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>)_struct).property_items));
		}				
		/// <summary>
		/// Both this lookup and the const variant resolve to constmethod_get_all_items, so the
		/// binding calls the same member under either name.
		/// </summary>
		public static System.Reflection.MethodBase[] method_get_all_items ()
		{
			// A new one-element array is built on every call, so a caller that changes the array
			// affects no other lookup.
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// The search covers public and non-public instance members and requires an empty
			// parameter list. If no such method exists, GetMethod returns null and the array holds
			// a null entry instead of throwing.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>).GetMethod ("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}
		
		/// <summary>
		/// Gives the same result as method_get_all_items. Each call repeats the reflection search
		/// instead of reusing a cached MethodBase.
		/// </summary>
		public static System.Reflection.MethodBase[] constmethod_get_all_items ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>).GetMethod ("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}			
		/// <summary>
		/// Unlike the others this takes a callback receiving the selected tags, so the parameter
		/// type must match exactly or the lookup returns null.
		/// </summary>
		public static System.Reflection.MethodBase[] method_get_selected_items ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// The Type array lists only the callback type, so an overload taking extra parameters
			// is not matched.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>).GetMethod ("method_get_selected_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.TagItem>>)}, null));
			return m;
		}			
		/// <summary>
		/// Resolves to constmethod_get_selected_elements, the same member as the const lookup
		/// below.
		/// </summary>
		public static System.Reflection.MethodBase[] method_get_selected_elements ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// As with the all-items pair, the name searched for carries the const prefix even
			// though this lookup's own name does not.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>).GetMethod ("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}
		
		public static System.Reflection.MethodBase[] constmethod_get_selected_elements ()
		{
			System.Reflection.MethodBase[] m = new System.Reflection.MethodBase[1];
			// The flags exclude static members, so a static method with this name leaves the entry
			// null.
			m [0] = (System.Reflection.MethodBase) (typeof (global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>).GetMethod ("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null));
			return m;
		}			
		/// <summary>
		/// Handler1 must exist on Binding with one object parameter; without it CreateDelegate
		/// throws when the view binds.
		/// </summary>
		public static void subscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>) (_obj)).Changed += (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), _binding, typeof (global::Zendazo.Runtime.Binding).GetMethod ("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (object)}, null));
		}			
					
		/// <summary>
		/// The delegate is rebuilt here and compares equal to the one added, so the same binding's
		/// handler is removed.
		/// </summary>
		public static void unsubscribe (global::Zendazo.Runtime.Binding _binding, object _obj)
		{
			((global::Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>) (_obj)).Changed -= (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate (typeof (System.DataSourceChangedDelegate), _binding, typeof (global::Zendazo.Runtime.Binding).GetMethod ("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof (object)}, null));
		}			
	}
